/*
 * Exercises StringMapStrings, which hands out word IDs in the order words are added, and
 * MSDInfoHr, which turns morphosyntactic tag strings into text. The map tests follow one object
 * through adding, lookup, locking and clearing. They also save it through its own
 * SaveData/LoadData format and through BinaryFormatter, and check that the IDs, the ignore-case
 * flag and the lock survive. The MSD tests compare the decoded text and the case read from each
 * tag.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LantaRix.Data.Serialization;
using LantaRix.String.Dictionary;
using LantaRix.String.Lemmatization;
using Xunit;

namespace LantaRix.Tests
{
    public class StringMapTests : TempDirectoryTests
    {
        [Fact]
        public void IdsFollowTheOrderOfAdding()
        {
            StringMapStrings map = new StringMapStrings();
            map.AddWord("kuća");

            // GetWordID on an unseen word adds it while the map is unlocked, so "grad" gets the
            // next ID, 1.
            Assert.Equal(0, map.GetWordID("kuća"));
            Assert.Equal(1, map.GetWordID("grad"));
            Assert.Equal("grad", map[1]);
            Assert.Equal(1, map["grad"]);
            // TotalWordLength sums characters: "kuća" and "grad" have 4 each, giving 8.
            Assert.Equal(8, map.TotalWordLength);
            // AddWord, unlike GetWordID, rejects a word that is already present, and the failed
            // call leaves the count at 2.
            Assert.Throws<ArgumentException>(() => map.AddWord("grad"));
            Assert.Equal(2, map.WordCount);

            // Once locked, unknown words get -1 and are not added.
            map.Lock();
            Assert.Equal(-1, map.GetWordID("selo"));
            Assert.False(map.ContainsWord("selo"));

            // After Clear the map accepts new words again, so "selo" is added with ID 0.
            map.Clear();
            Assert.Equal(0, map.WordCount);
            Assert.Equal(0, map.GetWordID("selo"));
        }

        [Fact]
        public void IgnoreCaseMapsBothCasesToOneId()
        {
            StringMapStrings ignoreCase = new StringMapStrings(true);
            StringMapStrings matchCase = new StringMapStrings();
            ignoreCase.AddWord("Kuća");
            matchCase.AddWord("Kuća");

            // With ignore case, "KUĆA" finds the ID of "Kuća"; the case-sensitive map treats it as
            // a new word and gives it ID 1.
            Assert.Equal(0, ignoreCase.GetWordID("KUĆA"));
            Assert.Equal(1, matchCase.GetWordID("KUĆA"));

            MemoryStream stream = new MemoryStream();
            ignoreCase.SaveData(stream);
            stream.Position = 0;
            StringMapStrings loaded = new StringMapStrings(true);
            loaded.LoadData(stream);
            Assert.Equal(0, loaded.GetWordID("kuća"));

            stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, ignoreCase);
            stream.Position = 0;
            StringMapStrings copy = (StringMapStrings)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
            Assert.True(copy.IsIgnoreCase);
            Assert.Equal(0, copy.GetWordID("kuća"));
        }

        [Fact]
        public void SaveAndLoadRoundTripThroughAFile()
        {
            StringMapStrings map = new StringMapStrings();
            map.AddWord("kuća");
            map.AddWord("grad");
            map.Lock();
            // dir comes from TempDirectoryTests, a per-test folder that is deleted on dispose.
            string file = Path.Combine(dir, "map.bin");

            map.SaveData(file);
            StringMapStrings loaded = new StringMapStrings();
            loaded.LoadData(file);

            // The lock state and the total length come back from the file along with the words.
            Assert.True(loaded.Locked);
            Assert.Equal(8, loaded.TotalWordLength);
            Assert.Equal(new[] { "kuća", "grad" }, loaded.GetWords());
            Assert.Equal(1, loaded["grad"]);

            // A valid file cut short by 10 bytes and a short stream of arbitrary bytes must both
            // fail with ObjectSerializationException.
            byte[] damaged = File.ReadAllBytes(file);
            Array.Resize(ref damaged, damaged.Length - 10);
            Assert.Throws<ObjectSerializationException>(() => new StringMapStrings().LoadData(new MemoryStream(damaged)));
            Assert.Throws<ObjectSerializationException>(() => new StringMapStrings().LoadData(new MemoryStream(new byte[] { 0, 255, 255, 255, 255, 255, 255, 255, 255 })));
        }

        [Fact]
        public void SaveWordsToTextWritesOneWordALineInIdOrder()
        {
            StringMapStrings map = new StringMapStrings();
            // Words added through GetWordID alone are saved too, one per line in ID order, and
            // non-ASCII letters must survive the text round trip.
            map.GetWordID("žaba");
            map.GetWordID("đak");
            string file = Path.Combine(dir, "words.txt");

            map.SaveWordsToText(file);

            Assert.Equal(new[] { "žaba", "đak" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MsdInfoDecodesTags()
        {
            // DecodeMSD writes an "MSD:" header and the category line, then one "Attribute: code -
            // value" line per tag position, each ending in CRLF.
            Assert.Equal("MSD: Ncfsg\r\nNoun (N)\r\nType: c - common\r\nGender: f - feminine\r\nNumber: s - singular\r\nCase: g - genitive\r\n",
                MSDInfoHr.DecodeMSD("Ncfsg"));
            Assert.Equal("MSD: Vmip3s\r\nVerb (V)\r\nType: m - main\r\nVForm: i - indicative\r\nTense: p - present\r\nPerson: 3 - third\r\nNumber: s - singular\r\n",
                MSDInfoHr.DecodeMSD("Vmip3s"));
            // An unknown code in a known position is reported inline, while an unknown category or
            // an empty tag gives just "Unknown".
            Assert.Contains("Gender: x - unknown value", MSDInfoHr.DecodeMSD("Ncxsn"));
            Assert.Equal("Unknown", MSDInfoHr.DecodeMSD("Zq"));
            Assert.Equal("Unknown", MSDInfoHr.DecodeMSD(""));
        }

        [Fact]
        public void MsdInfoFindsTheCase()
        {
            // The case position differs by category, as noun, pronoun and adjective tags show. A
            // verb, a tag too short to reach the case, an unknown category and a "-" placeholder
            // all give null.
            Assert.Equal("genitive", MSDInfoHr.GetCase("Ncfsg"));
            Assert.Equal("accusative", MSDInfoHr.GetCase("Pp3fsa--y"));
            Assert.Equal("locative", MSDInfoHr.GetCase("Afpfsl"));
            Assert.Null(MSDInfoHr.GetCase("Vmip3s"));
            Assert.Null(MSDInfoHr.GetCase("Ncf"));
            Assert.Null(MSDInfoHr.GetCase("Ynmsv"));
            Assert.Null(MSDInfoHr.GetCase("Ncms-"));
            // IsNominative holds even when positions follow the case, as in "Afpmsnn", and gives
            // false for null.
            Assert.True(MSDInfoHr.IsNominative("Ncmsn"));
            Assert.True(MSDInfoHr.IsNominative("Afpmsnn"));
            Assert.False(MSDInfoHr.IsNominative("Ncmsg"));
            Assert.False(MSDInfoHr.IsNominative("Vmip3s"));
            Assert.False(MSDInfoHr.IsNominative(null));
        }
    }
}
