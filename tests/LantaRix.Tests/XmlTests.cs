/*
 * Tests the XML helpers: XmlSentenceSegmenter, which marks sentences inside the documents of a set
 * and writes XML or plain text; XLantaRix escaping and tag removal; and DocumentSet, which reads,
 * writes, surveys and splits such sets. Every input file is written to the per-test folder, and
 * SetXml is a shared two-document set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LantaRix.Data.Collections;
using LantaRix.Xml;
using Xunit;

namespace LantaRix.Tests
{
    public class XmlTests : TempDirectoryTests
    {
        /// <summary>
        /// The first document has a title, an inline i element and whitespace inside content; the
        /// second has an escaped ampersand and an empty table.
        /// </summary>
        private const string SetXml =
            "<documentSet name=\"test\">" +
            "<doc name=\"prvi\"><content>\n  <title>Naslov</title>\n  <body><p>Prva rečenica. Druga <i>rečenica</i>.</p></body></content></doc>" +
            "<doc name=\"drugi\"><content><body><p>Treća &amp; zadnja.</p><table/></body></content></doc>" +
            "</documentSet>";

        [Fact]
        public void XmlSentenceSegmenterTagsSentencesInXmlOutput()
        {
            // Only text inside doc elements is segmented, so the note outside stays as it is, and
            // the hr attribute must be copied unchanged.
            string input = WriteFile("set.xml", "<documentSet><doc name=\"a\"><p>Prva rečenica. Druga rečenica</p><hr size=\"2\"/></doc><note>Izvan. Dokumenta.</note></documentSet>");
            string output = Path.Combine(dir, "out.xml");
            XmlSentenceSegmenter segmenter = new XmlSentenceSegmenter() { EnumerateSentences = true };

            segmenter.SegmentXmlDocument(input, output);

            XElement root = XElement.Load(output);
            Assert.Equal(segmenter.SegmenterVersion, root.Attribute("segmenterVersion").Value);
            // With EnumerateSentences, each s element gets a num counting from 1, and the final
            // piece without a full stop still forms a sentence.
            Assert.Equal(new[] { "1:Prva rečenica.", "2:Druga rečenica" },
                root.Descendants("s").Select(s => s.Attribute("num").Value + ":" + s.Value.Trim()));
            Assert.Equal("Izvan. Dokumenta.", root.Element("note").Value);
            Assert.Equal(1, segmenter.DocumentCount);
            Assert.Equal(2, segmenter.SentenceCount);
            Assert.Equal("2", root.Descendants("hr").Single().Attribute("size").Value);

            // Feeding the output back in must work and stamp the current SegmenterVersion again.
            segmenter.SegmentXmlDocument(output, Path.Combine(dir, "again.xml"));
            Assert.Equal(segmenter.SegmenterVersion, XElement.Load(Path.Combine(dir, "again.xml")).Attribute("segmenterVersion").Value);
        }

        [Fact]
        public void XmlSentenceSegmenterWritesSentencesOneALineInTextOutput()
        {
            string input = WriteFile("set.xml", SetXml);
            string output = Path.Combine(dir, "out.txt");
            XmlSentenceSegmenter segmenter = new XmlSentenceSegmenter();

            segmenter.SegmentXmlDocument(input, output);

            // Text output wraps each document in <doc> lines with one sentence per line: the title
            // gets its own line, inline tags are dropped and entities decoded.
            Assert.Equal(new[] { "<doc>", "Naslov", "Prva rečenica.", "Druga rečenica.", "</doc>", "<doc>", "Treća & zadnja.", "</doc>" },
                File.ReadAllLines(output));
            Assert.Equal(2, segmenter.DocumentCount);
            Assert.Equal(4, segmenter.SentenceCount);
        }

        [Fact]
        public void EscapingAndInvalidCharacters()
        {
            // XMLEscape escapes <, & and " but not ', drops control characters and gives "" for
            // null. Both methods drop lone surrogates but keep a valid pair, and
            // RemoveInvalidXmlChars keeps tab and drops U+FFFE.
            Assert.Equal("a&lt;b &amp; &quot;c&quot;'", XLantaRix.XMLEscape("a<b & \"c\"'\u0001"));
            // Unescaping runs only once, so "&amp;lt;" becomes "&lt;", not "<".
            Assert.Equal("a<b &lt;", XLantaRix.XMLUnescape("a&lt;b &amp;lt;"));
            Assert.Equal("ab\tc", XLantaRix.RemoveInvalidXmlChars("a\u0001b\tc\uFFFE"));
            Assert.Equal("", XLantaRix.XMLEscape(null));
            Assert.Equal("a😀b&lt;", XLantaRix.XMLEscape("a😀\uD800b<\uDC00"));
            Assert.Equal("a😀b", XLantaRix.RemoveInvalidXmlChars("a😀\uDC00b\uD800"));
        }

        [Fact]
        public void RemoveTagsFromXmlKeepsTheTextOfRemovedTags()
        {
            // Names match regardless of case, so "B" goes, and a tag with attributes or a line
            // break inside it is still found. "bold" stays because only whole names match, and the
            // text of removed tags is kept.
            string input = WriteFile("in.xml", "<doc><B class=\"x\">Jako</B> <i>važno</i><br/> i <bold>ostalo</bold><b\nid=\"1\">!</b></doc>");
            string output = Path.Combine(dir, "out.xml");

            XLantaRix.RemoveTagsFromXml(input, output, new[] { "b", "br" });

            Assert.Equal("<doc>Jako <i>važno</i> i <bold>ostalo</bold>!</doc>", File.ReadAllText(output));
        }

        [Fact]
        public void DocumentSetReadsDocuments()
        {
            string file = WriteFile("set-2.xml", SetXml);
            using (DocumentSet set = new DocumentSet(file))
            {
                Assert.Equal(2, set.DocumentCount);
                // Blocks are joined by blank lines, so the second document, which has no title,
                // begins with the separator; null marks the end of the set.
                Assert.Equal("Naslov\r\n\r\nPrva rečenica. Druga rečenica.", set.ReadNextDocument());
                Assert.Equal("\r\n\r\nTreća & zadnja.", set.ReadNextDocument());
                Assert.Null(set.ReadNextDocument());
            }
            using (DocumentSet set = new DocumentSet(file))
            {
                Assert.StartsWith("<doc name=\"prvi\">", set.ReadNextDocumentXml());
                Assert.StartsWith("<doc name=\"drugi\">", set.ReadNextDocumentXml());
                Assert.Null(set.ReadNextDocumentXml());
            }
            // Same content under a name without "-2" gives -1, so DocumentCount is taken from the
            // file name.
            using (DocumentSet set = new DocumentSet(WriteFile("set.xml", SetXml)))
                Assert.Equal(-1, set.DocumentCount);
        }

        [Fact]
        public void DocumentSetWriterCopiesDocuments()
        {
            string doc = WriteFile("doc.xml", "<?xml version=\"1.0\"?><wrap><doc name=\"d\"><content><body>Tekst.</body></content></doc></wrap>");
            string output = Path.Combine(dir, "out.xml");

            // CreateWriter opens the root with name and type and leaves out description when it is
            // null; the caller closes the root and the document.
            XmlWriter writer = DocumentSet.CreateWriter(new XmlWriterSettings(), output, "skup", "vijesti", null);
            // WriteDocument copies the doc element out of its wrapper, by path or from a stream,
            // so the set ends up with two copies.
            DocumentSet.WriteDocument(writer, doc);
            using (FileStream stream = File.OpenRead(doc))
                DocumentSet.WriteDocument(writer, stream);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();

            XElement root = XElement.Load(output);
            Assert.Equal("skup", root.Attribute("name").Value);
            Assert.Equal("vijesti", root.Attribute("type").Value);
            Assert.Null(root.Attribute("description"));
            Assert.Equal(new[] { "Tekst.", "Tekst." }, root.Elements().Select(e => e.Value));
        }

        [Fact]
        public void CheckDocumentSetBodyTagsListsTagsByDocument()
        {
            string file = WriteFile("set.xml", SetXml);

            // Each tag name maps to the names of the documents that use it; "content" itself is
            // listed only when the second argument is true.
            Dictionary<string, HashSet<string>> tags = DocumentSet.CheckDocumentSetBodyTags(file);
            Assert.Equal(new[] { "body", "i", "p", "table", "title" }, tags.Keys.OrderBy(x => x));
            Assert.Equal(new[] { "drugi", "prvi" }, tags["p"].OrderBy(x => x));
            Assert.Equal(new[] { "prvi" }, tags["i"]);

            Assert.Contains("content", DocumentSet.CheckDocumentSetBodyTags(file, true).Keys);
        }

        [Fact]
        public void SplitToFilesWritesOneFilePerDocument()
        {
            string file = WriteFile("set-2.xml", SetXml.Replace("name=\"drugi\"", "name=\"../izvan\""));
            string output = Directory.CreateDirectory(Path.Combine(dir, "split")).FullName;

            // With 1 document per part, each document gets its own part folder; the second
            // document's path-like name is not used, so it is saved as doc1.xml and no izvan.xml
            // appears in the output folder.
            DocumentSet.SplitToFiles(file, output, 1);

            Assert.Equal(new[] { "part-0", "part-1" }, Directory.GetDirectories(output).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Contains("Prva rečenica.", File.ReadAllText(Path.Combine(output, "part-0", "prvi.xml")));
            Assert.Contains("zadnja", File.ReadAllText(Path.Combine(output, "part-1", "doc1.xml")));
            Assert.False(File.Exists(Path.Combine(output, "izvan.xml")));
        }
    }
}
