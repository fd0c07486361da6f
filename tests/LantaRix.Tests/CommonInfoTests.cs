/*
 * Exercises code that leans on the runtime helpers: finding a resource file by its bare name, the
 * memory estimate of a string map, and decoding bytes held in a List or a BitArray. Runs in the
 * working-directory collection because one test changes the process's current directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LantaRix.Common;
using LantaRix.Extensions;
using LantaRix.String.Dictionary;
using LantaRix.String.Segmentation;
using Xunit;

namespace LantaRix.Tests
{
    /// <summary>
    /// The jobs that rest on CommonInfo: resource files, reflection over private fields and size
    /// estimates.
    /// </summary>
    [Collection(CurrentDirectory.Name)]
    public class CommonInfoTests
    {
        [Fact]
        public void AbbreviationListIsFoundBesideTheProgramByItsBareName()
        {
            // A unique name keeps this file from meeting a stale or parallel copy.
            string name = "abbreviations-" + Guid.NewGuid().ToString("N") + ".txt";
            string path = Path.Combine(AppContext.BaseDirectory, name);
            File.WriteAllLines(path, new[] { "npr." });
            string cwd = Environment.CurrentDirectory;
            try
            {
                // From the temp directory the bare name does not resolve, so the list can be found
                // only beside the program.
                Environment.CurrentDirectory = Path.GetTempPath();
                SentenceSegmenter segmenter = new SentenceSegmenter();
                segmenter.SetAbbreviationList(name);

                // One sentence means "npr." was read as an abbreviation, so the full stop before
                // "Jabuke" did not end a sentence.
                Assert.Single(segmenter.SegmentText("Kupi voće, npr. Jabuke i kruške."));
            }
            finally
            {
                // Restored before the delete, so later tests see the directory they started with.
                Environment.CurrentDirectory = cwd;
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingAbbreviationListThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new SentenceSegmenter().SetAbbreviationList("no-such-list.txt"));
            Assert.Throws<FileNotFoundException>(() => new SentenceSegmenterChars().SetAbbreviationList("no-such-list.txt"));
        }

        [Fact]
        public void EstimatedMemorySizeGrowsWithTheWordsAdded()
        {
            StringMapStrings map = new StringMapStrings();
            long empty = map.GetEstimatedMemorySize();
            map.AddWord("kuća");
            long one = map.GetEstimatedMemorySize();
            map.AddWord("rečenica");
            long two = map.GetEstimatedMemorySize();

            Assert.True(empty > 0);
            Assert.True(one > empty + 8);
            // The two words differ by four chars at two bytes each, so the second step must equal
            // the first plus 8.
            Assert.Equal(one - empty + 8, two - one);
        }

        [Fact]
        public void ListBytesDecodeThroughTheListsInternalArray()
        {
            List<byte> bytes = new List<byte>(Encoding.UTF8.GetBytes("xžaba ćuk"));
            StringBuilder sb = new StringBuilder();

            // "x" takes one byte, so from offset 1 the ten bytes cover "žaba ćuk" exactly, with ž
            // and ć at two bytes each.
            Assert.Equal(10, ArrayTools.UTF8AppendString(bytes, 1, 10, false, sb));
            Assert.Equal("žaba ćuk", sb.ToString());
            Assert.Equal("žaba ćuk", ArrayTools.UTF8GetString2(bytes, 1, 10));
        }

        [Fact]
        public void BitArrayGivesItsBytes()
        {
            // 13 bits need two bytes. Bit i goes to byte i / 8 at bit i % 8, so bit 0 gives 0x01,
            // and bits 9 and 12 give 0x02 + 0x10 = 0x12. The null buffer is allocated by the call.
            BitArray bits = new BitArray(13);
            bits[0] = true;
            bits[9] = true;
            bits[12] = true;
            byte[] buff = null;

            bits.GetBytes(ref buff);

            Assert.Equal(new byte[] { 0x01, 0x12 }, buff);
        }
    }
}
