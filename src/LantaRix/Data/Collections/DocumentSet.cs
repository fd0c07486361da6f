namespace LantaRix.Data.Collections
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;

    using LantaRix.Common;
    using LantaRix.String;
    using LantaRix.String.Tokenization;
    using LantaRix.Threading;

    /// <summary>
    /// Class representing a set of documents defined in document set format.
    /// </summary>
    public class DocumentSet : IDisposable
    {
        /// <summary>
        /// Current position in the document set file stream in bytes.
        /// </summary>
        public long Position { get { return inputFs.Position; } }

        /// <summary>
        /// Number of documents in the set (if -1, number unknown).
        /// </summary>
        public int DocumentCount { get; private set; }

        /// <summary>
        /// Input stream for reading documents.
        /// </summary>
        private XmlReader reader;

        /// <summary>
        /// A stream associated with the input file.
        /// </summary>
        private FileStream inputFs;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSet"/> class.
        /// </summary>
        /// <param name="inputFile">Document set input file.</param>
        public DocumentSet(string inputFile)
        {
            inputFs = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
            reader = XmlReader.Create(inputFs);
            DocumentCount = -1;
            // The document count comes from digits right before a trailing ".xml" in the file
            // name, for example "set-2500.xml" gives 2500. Without such digits it stays -1.
            Match m = Regex.Match(inputFile, "(?<num>[0-9]+)[.]xml$", RegexOptions.Singleline);
            if (m.Success) DocumentCount = int.Parse(m.Groups["num"].Value);
        }

        /// <summary>
        /// Reads the next document from the document set file in an xml string format.
        /// </summary>
        /// <returns>Next document from the document set file as an xml string.</returns>
        public string ReadNextDocumentXml()
        {
            // ReadOuterXml leaves the reader on the node after the document, which may already be
            // the next "doc". Seeking only when not already there keeps every second document from
            // being skipped.
            if (reader.Name != "doc") if (!reader.ReadToFollowing("doc")) return null;
            return reader.ReadOuterXml();
        }

        /// <summary>
        /// Reads the next document from the document set file, concatenates all tags into one string.
        /// </summary>
        /// <returns>Concatenated document.</returns>
        public string ReadNextDocument()
        {
            // This method always seeks the next following "doc", so it should not be mixed with
            // ReadNextDocumentXml on the same set. It returns null when that document has no
            // "content" descendant.
            if (!reader.ReadToFollowing("doc")) return null;
            if (!reader.ReadToDescendant("content")) return null;
            string title = "";
            string body = "";
            // The title is optional. "body" is the first child of "content" or a following
            // sibling of it.
            reader.Read();
            reader.MoveToContent();
            if (reader.Name == "title") title = reader.ReadString();
            if (reader.Name == "body" || reader.ReadToNextSibling("body"))
            {
                XmlDocument bodyDoc = new XmlDocument();
                // The body is loaded as a subtree, so nested markup collapses to plain text
                // through InnerText.
                bodyDoc.Load(reader.ReadSubtree());
                body = bodyDoc.InnerText;
            }
            // Title and body are separated by a blank line. A missing part becomes an empty
            // string.
            return String.Format("{0}\r\n\r\n{1}", title, body);
        }

        /// <summary>
        /// Close the document set file.
        /// </summary>
        public void Close()
        {
            reader.Close();
        }

        /// <summary>
        /// Creates a document set output writer.
        /// </summary>
        /// <param name="settings">Settings for creating the writer.</param>
        /// <param name="fileName">File name of the document set.</param>
        /// <param name="setName">Name of the document set.</param>
        /// <param name="setType">Type of the document set.</param>
        /// <param name="setDescription">Description of the document set.</param>
        /// <returns>A document set file writer.</returns>
        public static XmlWriter CreateWriter(XmlWriterSettings settings, string fileName, string setName, string setType, string setDescription)
        {
            // The returned writer still has the "documentSet" element open. The caller writes
            // documents into it and then ends the element and document.
            XmlWriter writer = XmlWriter.Create(fileName, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("documentSet", "http://docset.example");
            writer.WriteAttributeString("name", setName ?? "");
            if (!String.IsNullOrEmpty(setType)) writer.WriteAttributeString("type", setType);
            if (!String.IsNullOrEmpty(setDescription)) writer.WriteAttributeString("description", setDescription);
            // The creation date is written in the current culture's format.
            writer.WriteAttributeString("creationDate", DateTime.Now.ToString());
            WriteDocumentSetSchema(writer);
            return writer;
        }

        /// <summary>
        /// Writes document set schema to a document set output writer.
        /// </summary>
        /// <param name="writer">The writer to which to output.</param>
        public static void WriteDocumentSetSchema(XmlWriter writer)
        {
            writer.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://docset.example http://docset.example/download/documentSet.xsd");
        }

        /// <summary>
        /// Writes a document from a given file to a document set output writer.
        /// </summary>
        /// <param name="writer">Document set output writer.</param>
        /// <param name="file">File to be written to output.</param>
        public static void WriteDocument(XmlWriter writer, string file)
        {
            // Whitespace is kept so document text is copied as is. WriteRaw inserts the markup
            // without escaping or checking it.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = false;
            XmlReader r = XmlReader.Create(file, settings);
            r.ReadToDescendant("doc");
            writer.WriteRaw(r.ReadOuterXml());
        }

        /// <summary>
        /// Writes a document from a given stream to a document set output writer.
        /// </summary>
        /// <param name="writer">Document set output writer.</param>
        /// <param name="stream">Stream to be writte to output.</param>
        public static void WriteDocument(XmlWriter writer, Stream stream)
        {
            // Same as the file overload. Only the first "doc" element of the stream is copied.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = false;
            XmlReader r = XmlReader.Create(stream, settings);
            r.ReadToDescendant("doc");
            writer.WriteRaw(r.ReadOuterXml());
        }

        /// <summary>
        /// Checks for all tag names in a document set (exclusively in body tags) and lists them.
        /// </summary>
        /// <param name="documentSetFile">Document set file to check.</param>
        /// <returns>A dictionary of tags with a set of documents containing them.</returns>
        public static Dictionary<string, HashSet<string>> CheckDocumentSetBodyTags(string documentSetFile)
        {
            return CheckDocumentSetBodyTags(documentSetFile, false);
        }

        /// <summary>
        /// Checks for all tag names in a document set and lists them.
        /// </summary>
        /// <param name="documentSetFile">Document set file to check.</param>
        /// <param name="checkAllTagsInDoc">If true, all tags in a document will be checked, not just in the body tag.</param>
        /// <returns>A dictionary of tags with a set of documents containing them.</returns>
        public static Dictionary<string, HashSet<string>> CheckDocumentSetBodyTags(string documentSetFile, bool checkAllTagsInDoc)
        {
            // These settings make the scan count elements only: no DTD handling, no external
            // resolution, and comments, processing instructions and whitespace are skipped.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None,
                ValidationType = ValidationType.None,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                XmlResolver = null
            };
            var inputFs = new FileStream(documentSetFile, FileMode.Open);
            XmlReader reader = XmlReader.Create(inputFs, settings);
            Dictionary<string, HashSet<string>> tags = new Dictionary<string, HashSet<string>>();
            int numDocs = 0; long size = inputFs.Length;
            while (reader.ReadToFollowing("doc"))
            {
                numDocs++;
                // A document is identified by its "name" attribute, or by its 1-based position
                // when it has none.
                string name = (reader.MoveToAttribute("name") ? reader.Value : null);
                reader.MoveToElement();
                if (name == null) name = numDocs.ToString();
                // Unless all tags are requested, the reader steps to the first child of "doc" and
                // only the "content" element (that child or a later sibling) is scanned.
                if (checkAllTagsInDoc || (reader.Read() && (reader.Name == "content" || reader.ReadToNextSibling("content"))))
                {
                    // The loop ends when depth falls back to d, at the end of the scanned
                    // element's subtree.
                    int d = reader.Depth;
                    while (reader.Read() && reader.Depth > d) //depth will increase if we move into body tag
                    {
                        if (reader.NodeType != XmlNodeType.Element) continue; //not an element
                        HashSet<string> h;
                        if (!tags.TryGetValue(reader.Name, out h)) tags.Add(reader.Name, h = new HashSet<string>());
                        h.Add(name);
                    }
                    // Progress is printed every 1173 documents, not on each one.
                    if (numDocs % 1173 == 0)
                        Console.Write("\rProcessed {0:N0} documents, found {1} different tags ({2:0.0} %)", numDocs, tags.Count, 100.0 * inputFs.Position / size);
                }
            }
            Console.WriteLine("\rProcessed {0:N0} documents, found {1} different tags (100,0 %)    ", numDocs, tags.Count);
            reader.Close();
            return tags;
        }

        /// <summary>
        /// Splits a document set file into multiple xml files with one document per file.
        /// Directory hierarchy that can be split to 10000 files per directory is created.
        /// </summary>
        /// <param name="setFileName">Document set file.</param>
        /// <param name="outputDirectory">Path of the output directory.</param>
        public static void SplitToFiles(string setFileName, string outputDirectory)
        {
            SplitToFiles(setFileName, outputDirectory, 10000, false);
        }

        /// <summary>
        /// Splits a document set file into multiple xml files with one document per file.
        /// Directory hierarchy that can be split to a given number of files per directory is created.
        /// </summary>
        /// <param name="setFileName">Document set file.</param>
        /// <param name="outputDirectory">Path of the output directory.</param>
        /// <param name="maxFilesInDirectory">Maximum number of files per directory.</param>
        public static void SplitToFiles(string setFileName, string outputDirectory, int maxFilesInDirectory)
        {
            SplitToFiles(setFileName, outputDirectory, maxFilesInDirectory, false);
        }

        /// <summary>
        /// Splits a document set file into multiple xml files with one document per file.
        /// Directory hierarchy that can be split to a given number of files per directory is created.
        /// </summary>
        /// <param name="setFileName">Document set file.</param>
        /// <param name="outputDirectory">Path of the output directory.</param>
        /// <param name="maxFilesInDirectory">Maximum number of files per directory.</param>
        /// <param name="overrideDocumentName">If true, use directory hierarchy and file naming convention instead of document names.</param>
        public static void SplitToFiles(string setFileName, string outputDirectory, int maxFilesInDirectory, bool overrideDocumentName)
        {
            DocumentSet reader = new DocumentSet(setFileName);
            long inSize = new FileInfo(setFileName).Length;
            string doc; int d = 0; int d0 = 0;
            // This is the zero-padding width for directory and file numbers. 2500 documents give
            // ceiling(log10 2500) = 4 digits, and an unknown count gives 6.
            int numDigits = reader.DocumentCount >= 0 ? (int)Math.Ceiling(Math.Log10(reader.DocumentCount)) : 6;
            string outDir = null;
            if (reader.DocumentCount > 0) Console.WriteLine("Spliting document set of {0} files (size: {1})...", reader.DocumentCount, LantaRix.String.StringTools.FormatSize(inSize));
            else Console.WriteLine("Spliting document set of size {0}...", LantaRix.String.StringTools.FormatSize(inSize));
            while ((doc = reader.ReadNextDocumentXml()) != null)
            {
                // A new directory starts every maxFilesInDirectory documents. d0 is the index of
                // its first document, so with a limit of 10000 and 6 digits the second directory
                // is "part-010000".
                if (d % maxFilesInDirectory == 0)
                {
                    if (d > 0) d0 += maxFilesInDirectory;
                    outDir = Path.Combine(outputDirectory, "part-" + d0.ToString().PadLeft(numDigits, '0'));
                    // An existing output directory of the same name is deleted with all its
                    // contents.
                    if (Directory.Exists(outDir)) Directory.Delete(outDir, true);
                    Directory.CreateDirectory(outDir);
                }
                string fName;
                Match m;
                // The name is taken only when "name" is the first attribute right after "<doc" and
                // uses double quotes.
                if (!overrideDocumentName && (m = Regex.Match(doc, "^<doc name=\"(?<name>[^\"]+)\"")).Success)
                {
                    fName = m.Groups["name"].Value;
                    if (fName.Length > 0) fName = Path.Combine(outDir, fName) + (!fName.EndsWith(".xml") ? ".xml" : "");
                    // It falls back to the ordinal name when the given name is empty or resolves
                    // outside outDir, for example through ".." segments.
                    if (fName.Length == 0 || !IsInsideDirectory(fName, outDir)) fName = Path.Combine(outDir, "doc" + d.ToString().PadLeft(numDigits, '0') + ".xml");
                }
                else fName = Path.Combine(outDir, "doc" + d.ToString().PadLeft(numDigits, '0') + ".xml");
                // The extracted outer XML has no declaration, so one is prepended to each file.
                File.WriteAllText(fName, "<?xml version=\"1.0\"?>\r\n" + doc);
                d++;
                Console.Write("\rProcessed {0} files ({1:0.0} % done)", d, 100.0 * reader.Position / inSize);
            }
            reader.Close();
            Console.WriteLine();
        }

        private static bool IsInsideDirectory(string path, string directory)
        {
            // A single trailing separator is forced so that "out\part-1" does not count as inside
            // "out\part-10x". The comparison ignores case.
            string dir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(dir, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            if (inputFs != null)
                inputFs.Dispose();
        }

    }
}
