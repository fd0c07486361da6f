/*
 * Abstract base for sentence segmenters. A subclass's BeginSegmentText creates a cursor
 * (SentenceEndPoint) over a text, and its GetNextSentenceEndPoint advances that cursor to the next
 * sentence-end offset, returning false when none remain. The shared methods here drive that loop
 * to produce a list of offsets, a UTF-8 text file with one sentence per line, or an XML file with
 * one element per sentence. In both file outputs, text left after the last end point becomes a
 * final sentence if it is not blank. SentenceCount is advanced by subclasses and keeps growing
 * across calls. This base only serializes the version string.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LantaRix.String.Segmentation
{
    [Serializable]
    public abstract class ISentenceSegmenter : ISerializable
    {
        public string SegmenterVersion { get; set; }
        public int SentenceCount { get; protected set; }
        public IsValidSentenceEndPointDelegate SentenceEndPointCheckDelegate { get; set; }

        public ISentenceSegmenter()
        {
            SegmenterVersion = "";
            SentenceCount = 0;
        }

        /// <summary>
        /// Runs the default constructor first, so SentenceCount starts at 0, and then restores the
        /// version.
        /// </summary>
        protected ISentenceSegmenter(SerializationInfo info, StreamingContext context)
            : this()
        {
            SegmenterVersion = info.GetString("SegmenterVersion");
        }

        /// <summary>
        /// Reads the whole input into memory. Each sentence is the span from the previous end point
        /// to the current one, so whitespace that precedes a sentence stays inside its element.
        /// </summary>
        public void SegmentDocumentToXml(string inputFile, string outputFile, string sentenceTag, bool enumerateSentences)
        {
            string text = File.ReadAllText(inputFile);
            SentenceEndPoint endPoint = BeginSegmentText(text);

            using System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(outputFile);
            writer.WriteStartDocument();
            writer.WriteStartElement("segmentation");
            writer.WriteAttributeString("creationDate", DateTime.Now.ToString());
            writer.WriteAttributeString("splitVersion", SegmenterVersion);

            int pos = 0;
            while (GetNextSentenceEndPoint(endPoint))
            {
                // End points at 12 and 25 yield the spans [0,12) and [12,25).
                string s = text.Substring(pos, endPoint.EndPointPosition - pos);
                writer.WriteStartElement(sentenceTag);
                if (enumerateSentences)
                    writer.WriteAttributeString("num", SentenceCount.ToString());
                writer.WriteString(Xml.XLantaRix.RemoveInvalidXmlChars(s));
                writer.WriteEndElement();
                pos = endPoint.EndPointPosition;
                // Progress is written to the console only when the count is a multiple of 37,
                // which keeps output cheap; the final total is printed after the loop.
                if (SentenceCount % 37 == 0)
                    Console.Write("\rSentences processed: {0}", SentenceCount.ToString("N0"));
            }

            // The tail after the last end point is cleaned first and only then checked for
            // non-whitespace, so a tail of only spaces or invalid characters adds no sentence.
            if (pos < text.Length)
            {
                string s = Xml.XLantaRix.RemoveInvalidXmlChars(text.Substring(pos));
                if (s.Trim().Length > 0)
                {
                    SentenceCount++;
                    writer.WriteStartElement(sentenceTag);
                    if (enumerateSentences)
                        writer.WriteAttributeString("num", SentenceCount.ToString());
                    writer.WriteString(s);
                    writer.WriteEndElement();
                }
            }

            Console.Write("\rSentences processed: {0}", SentenceCount.ToString("N0"));

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        /// <summary>
        /// Unlike the XML variant, each piece is cleaned and trimmed, and empty pieces are skipped.
        /// Any count the subclass already added for such a piece is not taken back.
        /// </summary>
        public void SegmentDocumentToText(string inputFile, string outputFile)
        {
            string text = File.ReadAllText(inputFile);
            SentenceEndPoint endPoint = BeginSegmentText(text);

            using StreamWriter writer = new StreamWriter(outputFile, false, Encoding.UTF8);

            int pos = 0;
            while (GetNextSentenceEndPoint(endPoint))
            {
                string s = text.Substring(pos, endPoint.EndPointPosition - pos);
                s = Xml.XLantaRix.RemoveInvalidXmlChars(s).Trim();
                pos = endPoint.EndPointPosition;
                if (s.Length == 0)
                    continue;
                writer.WriteLine(s);
                if (SentenceCount % 37 == 0)
                    Console.Write("\rSentences processed: {0}", SentenceCount.ToString("N0"));
            }

            if (pos < text.Length)
            {
                string s = text.Substring(pos);
                s = Xml.XLantaRix.RemoveInvalidXmlChars(s).Trim();
                if (s.Length > 0)
                {
                    SentenceCount++;
                    writer.WriteLine(s);
                }
            }

            Console.Write("\rSentences processed: {0}", SentenceCount.ToString("N0"));

            writer.Close();
        }

        public List<int> SegmentText(string text)
        {
            return SegmentText(text, 0);
        }

        /// <summary>
        /// The offset is handed to BeginSegmentText. The returned list holds the end positions the
        /// cursor reports, in order, and is empty when there are none.
        /// </summary>
        public List<int> SegmentText(string text, int offset)
        {
            List<int> indexes = new List<int>();
            SentenceEndPoint endPoint = BeginSegmentText(text, offset);
            while (GetNextSentenceEndPoint(endPoint))
                indexes.Add(endPoint.EndPointPosition);
            return indexes;
        }

        public abstract SentenceEndPoint BeginSegmentText(string text, int offset);
        public abstract bool GetNextSentenceEndPoint(SentenceEndPoint endPoint);

        public SentenceEndPoint BeginSegmentText(string text)
        {
            return BeginSegmentText(text, 0);
        }

        /// <summary>
        /// Walks the "s" elements of both files in parallel and stops when either file runs out, so
        /// extra sentences in the longer file are not counted. The first file's sentences are
        /// compared as text content. The second file's inner XML has its tags stripped and is then
        /// unescaped, so markup inside its sentences is ignored. Returns the number of differing
        /// pairs and passes each pair to the callback when one is given.
        /// </summary>
        public static int CompareSegmemtations(string fileName1, string fileName2, SentenceDifferentDelegate sentenceDifferent)
        {
            using System.Xml.XmlReader r1 = System.Xml.XmlReader.Create(fileName1);
            using System.Xml.XmlReader r2 = System.Xml.XmlReader.Create(fileName2);
            int sentenceIdx = 1;
            int diffCount = 0;
            // After ReadElementContentAsString or ReadInnerXml the reader may already sit on the
            // next "s" element, and calling ReadToFollowing there would skip it; hence the Name
            // check comes first.
            while ((r1.Name == "s" || r1.ReadToFollowing("s")) && (r2.Name == "s" || r2.ReadToFollowing("s")))
            {
                string r1s = r1.ReadElementContentAsString();
                string r2s = Xml.XLantaRix.XMLUnescape(System.Text.RegularExpressions.Regex.Replace(r2.ReadInnerXml(), @"<[^>]+>", ""));
                if (r1s != r2s)
                {
                    diffCount++;
                    if (sentenceDifferent != null)
                        sentenceDifferent(r1s, r2s);
                }
                sentenceIdx++;
            }
            return diffCount;
        }

        /// <summary>
        /// Scans forward from offset past non-letters. It returns true at the first uppercase
        /// letter or digit, false at the first other letter, and true at the end of the text. For
        /// example, " the" gives false and " 3" gives true.
        /// </summary>
        private bool IsValidSentenceEnd(string text, int offset)
        {
            while (offset < text.Length)
            {
                if (Char.IsUpper(text, offset) || Char.IsNumber(text, offset))
                    return true;
                if (Char.IsLetter(text, offset))
                    return false;
                offset++;
            }
            return true;
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key name must match the one read in the deserialization constructor.
            info.AddValue("SegmenterVersion", SegmenterVersion);
        }
    }
}
