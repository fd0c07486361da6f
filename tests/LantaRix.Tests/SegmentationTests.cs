/*
 * Tests the two segmenters on short Croatian texts. SentenceSegmenter returns the index just past
 * each sentence end, while SentenceSegmenterChars returns the index of the end character itself.
 * In the cases here, text after the last end mark gets no entry. The other tests cover
 * abbreviation lists, switches, the end-check delegate, document output as XML or text, comparing
 * two segmentations, and keeping settings through serialization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using LantaRix.String.Segmentation;
using Xunit;

namespace LantaRix.Tests
{
    public class SegmentationTests : TempDirectoryTests
    {
        /// <summary>
        /// Each end is an exclusive index, so a sentence runs from the previous end up to it; Trim
        /// drops the space carried over from between sentences.
        /// </summary>
        private static List<string> Sentences(string text, List<int> ends)
        {
            List<string> result = new List<string>();
            int start = 0;
            foreach (int end in ends)
            {
                result.Add(text.Substring(start, end - start).Trim());
                start = end;
            }
            return result;
        }

        [Fact]
        public void SegmentTextFindsSentenceEnds()
        {
            string text = "Ovo je prva rečenica. Je li ovo druga? Jest! Kraj.";

            // "Ovo je prva rečenica." is 21 chars long, so its end is 21, just past the full stop;
            // the last end, 50, is the text's length.
            Assert.Equal(new[] { 21, 38, 44, 50 }, new SentenceSegmenter().SegmentText(text));
        }

        [Fact]
        public void AbbreviationsNumbersAndInitialsDoNotEndASentence()
        {
            string text = "Kupi voće, npr. Jabuke. Dr. Horvat je došao 5. Svibnja. I. G. Kovačić piše.";
            SentenceSegmenter segmenter = new SentenceSegmenter();
            // Without a list, "npr." and "Dr." end sentences, while a number before a full stop
            // ("5.") and single initials ("I. G.") do not.
            Assert.Equal(new[] { "Kupi voće, npr.", "Jabuke.", "Dr.", "Horvat je došao 5. Svibnja.", "I. G. Kovačić piše." },
                Sentences(text, segmenter.SegmentText(text)));

            // The list holds "dr." in lower case, yet "Dr." in the text stops ending a sentence as
            // well.
            segmenter.SetAbbreviationList(WriteFile("abbr.txt", "npr.\ndr.\n"), true);

            Assert.Equal(new[] { "Kupi voće, npr. Jabuke.", "Dr. Horvat je došao 5. Svibnja.", "I. G. Kovačić piše." },
                Sentences(text, segmenter.SegmentText(text)));
        }

        [Fact]
        public void BracketsAndQuotesKeepTheirFullStops()
        {
            string text = "On je (vidi str. 5. Dalje) rekao \"Ne znam. Možda\" i otišao. Kraj.";

            // Full stops inside the brackets and the quotes do not split the text; only the ones
            // outside do.
            Assert.Equal(new[] { "On je (vidi str. 5. Dalje) rekao \"Ne znam. Možda\" i otišao.", "Kraj." },
                Sentences(text, new SentenceSegmenter().SegmentText(text)));
        }

        [Fact]
        public void NewlineEndsASentenceUnlessTurnedOff()
        {
            string text = "Naslov bez točke\nPrva rečenica. Druga.";
            SentenceSegmenter segmenter = new SentenceSegmenter();
            // The title has 16 chars, so the newline at 16 ends it at 17, and "Prva rečenica."
            // adds 14, giving 31. With the switch off, the title joins the first sentence.
            Assert.Equal(new[] { 17, 31, 38 }, segmenter.SegmentText(text));

            segmenter.NewlineMarksSentenceEnd = false;
            Assert.Equal(new[] { 31, 38 }, segmenter.SegmentText(text));
        }

        [Fact]
        public void CheckDelegateCanRefuseAnEnd()
        {
            string text = "Prva. Druga. Treća.";
            SentenceSegmenter segmenter = new SentenceSegmenter();
            // The delegate sees each candidate end. Since 5 falls just past "Prva.", refusing it
            // merges the first two sentences, ending at 12.
            segmenter.SentenceEndPointCheckDelegate = end => end != 5;

            Assert.Equal(new[] { 12, 19 }, segmenter.SegmentText(text));
        }

        [Fact]
        public void SegmentDocumentWritesTheSentencesOfAFile()
        {
            string input = WriteFile("in.txt", "Prva rečenica. Druga rečenica.\nOstatak bez točke\n");
            string xml = Path.Combine(dir, "out.xml");
            string txt = Path.Combine(dir, "out.txt");

            new SentenceSegmenter().SegmentDocumentToXml(input, xml, "s", true);
            new SentenceSegmenter().SegmentDocumentToText(input, txt);

            XElement root = XElement.Load(xml);
            Assert.Equal("segmentation", root.Name.LocalName);
            // Each sentence keeps its own whitespace, so the second starts with a space and the
            // third keeps the newlines around "Ostatak bez točke". \r is dropped so the check
            // holds with any line ending. The text output puts each trimmed sentence on its own
            // line, and the part with no full stop still becomes a sentence.
            Assert.Equal(new[] { "1:Prva rečenica.", "2: Druga rečenica.", "3:\nOstatak bez točke\n" },
                root.Elements("s").Select(s => s.Attribute("num").Value + ":" + s.Value.Replace("\r", "")));
            Assert.Equal(new[] { "Prva rečenica.", "Druga rečenica.", "Ostatak bez točke" }, File.ReadAllLines(txt));

            new SentenceSegmenter().SegmentDocumentToXml(input, xml, "s", false);
            Assert.All(XElement.Load(xml).Elements("s"), s => Assert.Null(s.Attribute("num")));
        }

        [Fact]
        public void CompareSegmentationsCountsDifferentSentences()
        {
            string first = WriteFile("a.xml", "<segmentation><s>Prva.</s><s>Druga &amp; treća.</s><s>Kraj.</s></segmentation>");
            string second = WriteFile("b.xml", "<x><s>Prva.</s><s>Druga <b>&amp;</b> treća.</s><s>Drukčiji kraj.</s></x>");
            List<string> seen = new List<string>();

            // Only the text of the s elements counts. The root names differ and the bold markup
            // around "&amp;" is ignored, so a single pair differs and is passed to the callback.
            int differ = ISentenceSegmenter.CompareSegmemtations(first, second, (a, b) => seen.Add(a + "|" + b));

            Assert.Equal(1, differ);
            Assert.Equal(new[] { "Kraj.|Drukčiji kraj." }, seen);
            // Opening both files with FileShare.None succeeds only if the comparison has closed
            // its handles.
            using (File.Open(first, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            using (File.Open(second, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void SettingsSurviveSerialization()
        {
            SentenceSegmenter segmenter = new SentenceSegmenter()
            {
                NewlineMarksSentenceEnd = false,
                SemicolonMarksSentenceEnd = true,
                SentenceMustBeginWithCapitalLetter = false,
                WhitespaceAfterSentenceEnd = false,
            };
            MemoryStream stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, segmenter);
            stream.Position = 0;
            SentenceSegmenter copy = (SentenceSegmenter)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011

            // The version string and the four switches come back from the stream.
            Assert.Equal("1.3", copy.SegmenterVersion);
            Assert.False(copy.NewlineMarksSentenceEnd);
            Assert.True(copy.SemicolonMarksSentenceEnd);
            Assert.False(copy.SentenceMustBeginWithCapitalLetter);
            Assert.False(copy.WhitespaceAfterSentenceEnd);
            // With semicolon ends on and lower-case starts allowed, "prvo;" ends at 5. With
            // newline ends off, "drugo\nx" has no end, so only 5 is returned.
            Assert.Equal(new[] { 5 }, copy.SegmentText("prvo; drugo\nx"));
        }

        [Fact]
        public void SentenceSegmenterCharsGivesEndCharacters()
        {
            string text = "Prva rečenica. Druga; Treća? Kraj";
            SentenceSegmenterChars segmenter = new SentenceSegmenterChars();
            // These are the indices of the marks themselves: the full stop at 13, the semicolon at
            // 20 and the question mark at 27, while "Kraj" has no mark. Turning semicolons off
            // drops 20.
            Assert.Equal(new[] { 13, 20, 27 }, segmenter.SegmentText(text));

            segmenter.SemicolonMarksSentenceEnd = false;
            Assert.Equal(new[] { 13, 27 }, segmenter.SegmentText(text));
        }

        [Fact]
        public void SentenceSegmenterCharsSkipsUrlsQuotesAndAbbreviations()
        {
            string text = "Vidi www.fer.hr/O.Nama za više. Rekao je \"Ne. Da.\" Npr. Ovo. Broj 5. Ostaje.";
            SentenceSegmenterChars segmenter = new SentenceSegmenterChars();
            // The dots in the address, the full stops inside the quotes and the one after "5" do
            // not end sentences, and the quoted sentence ends at the closing quote, 49. "Npr."
            // ends a sentence at 54 until the list is loaded.
            Assert.Equal(new[] { 30, 49, 54, 59, 75 }, segmenter.SegmentText(text));

            segmenter.SetAbbreviationList(WriteFile("abbr.txt", "npr.\n"), true);
            Assert.Equal(new[] { 30, 49, 59, 75 }, segmenter.SegmentText(text));
        }

        [Fact]
        public void SentenceSegmenterCharsWritesADocument()
        {
            string input = WriteFile("in.txt", "Prva rečenica. Druga.\nOstatak\n");
            string output = Path.Combine(dir, "out.xml");

            // The root carries the given version as split-version, and each s element gets a num
            // counted from 1.
            new SentenceSegmenterChars().SegmentDocument(input, output, "s", "1.0", true);

            XElement root = XElement.Load(output);
            Assert.Equal("1.0", root.Attribute("split-version").Value);
            Assert.Equal(new[] { "1:Prva rečenica.", "2: Druga.", "3:Ostatak\n" },
                root.Elements("s").Select(s => s.Attribute("num").Value + ":" + s.Value.Replace("\r", "")));

            new SentenceSegmenterChars().SegmentDocument(input, output, "s", "1.0", false);
            Assert.All(XElement.Load(output).Elements("s"), s => Assert.Null(s.Attribute("num")));

            new SentenceSegmenterChars().SegmentDocument(WriteFile("control.txt", "Prva. Ostatak\u0001"), output, "s", "1.0", false);
            // The U+0001 after "Ostatak" does not appear in the element's text.
            Assert.Equal(new[] { "Prva.", " Ostatak" }, XElement.Load(output).Elements("s").Select(s => s.Value));
        }
    }
}
