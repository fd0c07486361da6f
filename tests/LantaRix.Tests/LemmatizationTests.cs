/*
 * Runs the lemmatizers over the shipped compressed dictionary and over small gzip files written
 * into the temp directory. CroLemmatizer is reached through its shared Instance, while the other
 * classes are built from the dictionary path in each test. The counts asserted follow from the
 * dictionary's word list. The hand-made files test how the two FSA loaders refuse bad input and
 * read long data. The class joins the working-directory collection, so no test there runs
 * alongside these.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LantaRix.Common;
using LantaRix.Data.Compression;
using LantaRix.String.Lemmatization;
using NLPCommonCode.LantaRix.String.Lemmatization;
using Xunit;

namespace LantaRix.Tests
{
    /// <summary>
    /// The lemmatizer over the shipped dictionary, built from the word list dict2.txt: 90 lines,
    /// 82 word forms, 35 lemmas.
    /// </summary>
    [Collection(CurrentDirectory.Name)]
    public class LemmatizationTests : TempDirectoryTests
    {
        /// <summary>
        /// Built from the program's base directory, so the path does not depend on the working
        /// directory.
        /// </summary>
        private static readonly string DictionaryPath =
            Path.Combine(AppContext.BaseDirectory, "LantaRix", "String", "Lemmatization", "dict2.fsa.gz");

        [Fact]
        public void CroLemmatizerFindsLemmasTagsEndingsAndStems()
        {
            CroLemmatizer lemmatizer = CroLemmatizer.Instance;

            // "je" is a form of two lemmas, and both come back.
            Assert.Equal(new[] { "biti", "ona" }, lemmatizer.GetLemmas("je"));
            // GetLemmas keeps the case and gives back the capitalised form itself, while
            // GetFirstLemma finds "kuća" and lowers an unknown word.
            Assert.Equal(new[] { "Kuće" }, lemmatizer.GetLemmas("Kuće"));
            Assert.Equal("kuća", lemmatizer.GetFirstLemma("Kuće"));
            Assert.Equal("nepoznato", lemmatizer.GetFirstLemma("Nepoznato"));
            // Tags are sorted ordinally, so the check does not rest on the order the dictionary
            // yields them; "Je" with a capital still finds both.
            Assert.Equal(new[] { "Ncfpa", "Ncfpn", "Ncfsg" }, lemmatizer.GetAllMSDs("kuće").OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(new[] { "Pp3fsa--y", "Vaip3s" }, lemmatizer.GetAllMSDs("Je").OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal("uća", lemmatizer.GetWordEnding("kuće"));
            Assert.Equal("rečenic", lemmatizer.GetWordStem("rečenice"));
            // "kućom" yields the full lemma "kuća" as its stem.
            Assert.Equal("kuća", lemmatizer.GetWordStem("kućom"));
        }

        [Fact]
        public void FindsWordFormsAndLemmasByTag()
        {
            FSALemmatization lemmatizer = new FSALemmatization(DictionaryPath);

            Assert.Equal(new[] { "kuća", "kuće", "kući", "kućom", "kuću" }, lemmatizer.GetWordForms("kuća").OrderBy(x => x, StringComparer.Ordinal));
            // Lookup runs from lemma and tag to the form. "najbolji" is an irregular form whose
            // stem differs from the lemma's.
            Assert.Equal("kućom", lemmatizer.GetWordForm("kuća", "Ncfsi"));
            Assert.Equal("najbolji", lemmatizer.GetWordForm("dobar", "Afsmsn"));
            Assert.Equal("dobar", lemmatizer.GetLemma("najbolji", "Afsmsn"));
            Assert.Equal("ona", lemmatizer.GetLemma("je", "Pp3fsa--y"));
            // A form with no entry under the given tag gives an empty string, and an unknown lemma
            // gives "" or an empty list, not null.
            Assert.Equal("", lemmatizer.GetLemma("je", "Ncfsn"));
            Assert.Equal("", lemmatizer.GetWordForm("nepoznato", "Ncfsn"));
            Assert.Empty(lemmatizer.GetWordForms("nepoznato"));
        }

        [Fact]
        public void TellsTagsAndWhatTheDictionaryContains()
        {
            FSALemmatization lemmatizer = new FSALemmatization(DictionaryPath);

            // The tags P and V match the first chars of the two MSDs of "je".
            Assert.Equal(new[] { 'P', 'V' }, lemmatizer.GetPOSTags("je").OrderBy(x => x));
            Assert.Empty(lemmatizer.GetPOSTags("nepoznato"));
            Assert.Equal(new[] { "Vaip3s" }, lemmatizer.GetMSDs("biti", "je"));
            Assert.True(lemmatizer.ContainsLemma("biti"));
            // "je" is only a word form and "kuć" only a prefix of forms, so each is absent from
            // the set it is checked against.
            Assert.False(lemmatizer.ContainsLemma("je"));
            Assert.True(lemmatizer.ContainsWordForm("je"));
            Assert.False(lemmatizer.ContainsWordForm("kuć"));
            // 180 items is twice the 90 lines. The dump below holds paths that start from the word
            // form with '>' and paths that start from the lemma with '<'.
            Assert.Equal(180, lemmatizer.CountItems());
            Assert.Equal(82, lemmatizer.CountWords());
            Assert.Equal(35, lemmatizer.CountLemmas());
        }

        [Fact]
        public void FillWordDataMarksStopwordsAndUnknownWords()
        {
            FSALemmatization lemmatizer = new FSALemmatization(DictionaryPath);
            // The file has an annotation after a semicolon and a blank line, and "i" is still
            // found as a stopword.
            lemmatizer.LoadStopwords(WriteFile("stop.txt", "i ; veznik\n\nda\n"));

            ILemmatization.WordData stop = lemmatizer.FillWordData("i");
            Assert.Equal(ILemmatization.WordType.Stopword, stop.Type);
            // A stopword gets one lemma, which carries the single StopwordMSD.
            Assert.Equal(ILemmatization.StopwordMSD, stop.Lemmas.Single().Msd.Single());

            ILemmatization.WordData je = lemmatizer.FillWordData("je");
            Assert.Equal(ILemmatization.WordType.Normal, je.Type);
            // Each lemma of "je" is listed with its tags, in this order.
            Assert.Equal(new[] { "biti:Vaip3s", "ona:Pp3fsa--y" }, je.Lemmas.Select(l => l.Lemma + ":" + string.Join(",", l.Msd)));

            ILemmatization.WordData unknown = lemmatizer.FillWordData("nepoznato");
            Assert.Equal("nepoznato", unknown.Lemmas.Single().Lemma);
            // An unknown word stands as its own lemma, with the NotfoundMSD.
            Assert.Equal(ILemmatization.NotfoundMSD, unknown.Lemmas.Single().Msd.Single());

            Assert.Throws<FileNotFoundException>(() => lemmatizer.LoadStopwords(Path.Combine(dir, "missing.txt")));
        }

        [Fact]
        public void ExportsListTheDictionary()
        {
            FSALemmatization lemmatizer = new FSALemmatization(DictionaryPath);
            string file = Path.Combine(dir, "out.txt");

            Assert.Equal(90, lemmatizer.OutputDictionaryFormatted(file));
            Assert.Contains("najbolji dobar Afsmsn", File.ReadAllLines(file));
            // 83 lines against 82 word forms, because "je", which has two lemmas, gives a line for
            // each.
            Assert.Equal(83, lemmatizer.OutputWordFormsAndLemmas(file));
            Assert.Contains("je ona", File.ReadAllLines(file));
            Assert.Equal(82, lemmatizer.OutputWordForms(file));
            Assert.Contains("čovjeka", File.ReadAllLines(file));
            Assert.Equal(35, lemmatizer.OutputLemmas(file));
            Assert.Contains("đak", File.ReadAllLines(file));
            Assert.Equal(180, lemmatizer.OutputDictionaryRaw(file));
        }

        [Fact]
        public void FSADictionaryListsEveryStoredPath()
        {
            FSADictionary dictionary = new FSADictionary(DictionaryPath);
            string file = Path.Combine(dir, "out.txt");

            Assert.Equal(180, dictionary.OutputDictionary(file));
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(180, lines.Distinct().Count());
            // A path of each direction appears among the 180 distinct lines.
            Assert.Contains("je>AACbiti Vaip3s", lines);
            Assert.Contains("kuća<AABom Ncfsi", lines);
        }

        [Fact]
        public unsafe void UnsafeDictionaryWalksKeepTheGivenPrefix()
        {
            FSADictionaryUnsafe dictionary = new FSADictionaryUnsafe(DictionaryPath);
            byte[] stem = Encoding.UTF8.GetBytes("gra");
            byte[] prefix = Encoding.UTF8.GetBytes("grad>");
            List<string> words = new List<string>();
            FSADictionaryUnsafe.ProcessFinalTransitionDelegate add = (data, count) =>
            {
                words.Add(ArrayTools.UTF8GetString(data, 0, count));
                return true;
            };

            // After following "gra" from the start, the walk collects every path up to a '>'. The
            // delegate decodes from byte 0 to count, so each word includes the given stem, and
            // returning true lets the walk go on.
            dictionary.ProcessToTransition(dictionary.FollowPath(dictionary.InitialTransitionPtr, stem), (byte)'>', stem, 3, add);
            Assert.Equal(new[] { "grad", "grada", "gradom", "gradu" }, words);

            words.Clear();
            // With "grad>" already followed, only the one full path remains.
            dictionary.ProcessToFinalTransitions(dictionary.FollowPath(dictionary.InitialTransitionPtr, prefix), prefix, 5, add);
            Assert.Equal(new[] { "grad>AAA Ncmsn" }, words);
        }

        private string WriteGzip(byte[] content)
        {
            string path = Path.Combine(dir, "dict.fsa.gz");
            using (GZipStream gz = new GZipStream(File.Create(path), CompressionMode.Compress))
                gz.Write(content, 0, content.Length);
            return path;
        }

        [Fact]
        public void MissingOrCorruptDictionariesAreRefused()
        {
            // The two loaders report a missing file with different exception types.
            Assert.Throws<ArgumentException>(() => new FSADictionary(Path.Combine(dir, "missing.fsa.gz")));
            Assert.Throws<FileNotFoundException>(() => new FSADictionaryUnsafe(Path.Combine(dir, "missing.fsa.gz")));

            // The same four leading bytes as the valid file built below, followed by only two
            // bytes where a four-byte length belongs; both loaders must report "corrupt".
            string header = WriteGzip(new byte[] { 0xC7, 0xD1, 0xA0, 0xF5, 0x00, 0x00 });
            Assert.Contains("corrupt", Assert.Throws<Exception>(() => new FSADictionary(header)).Message);
            Assert.Contains("corrupt", Assert.Throws<Exception>(() => new FSADictionaryUnsafe(header)).Message);

            // The length field says 100 bytes follow, but only 40 do.
            List<byte> shortData = new List<byte> { 0xC7, 0xD1, 0xA0, 0xF5, 100, 0, 0, 0 };
            shortData.AddRange(new byte[40]);
            string truncated = WriteGzip(shortData.ToArray());
            Assert.Contains("corrupt", Assert.Throws<Exception>(() => new FSADictionary(truncated)).Message);
            Assert.Contains("corrupt", Assert.Throws<Exception>(() => new FSADictionaryUnsafe(truncated)).Message);
        }

        [Fact]
        public void UnsafeDictionaryReadsDataLongerThanOneRead()
        {
            // 400 KiB of seeded random bytes between the same header and length fields, followed
            // by a final int 7.
            const int length = 400 * 1024;
            List<byte> content = new List<byte> { 0xC7, 0xD1, 0xA0, 0xF5 };
            content.AddRange(BitConverter.GetBytes(length));
            // Filler that does not compress, so GZipStream gives it out in small pieces.
            byte[] filler = new byte[length];
            new Random(1).NextBytes(filler);
            content.AddRange(filler);
            content.AddRange(BitConverter.GetBytes(7));

            FSADictionaryUnsafe dictionary = new FSADictionaryUnsafe(WriteGzip(content.ToArray()));

            // MaxDepth comes from the int after the data, so it is 7 only if the loader kept
            // reading until all 400 KiB had arrived.
            Assert.Equal(7, dictionary.MaxDepth);
        }
    }
}
