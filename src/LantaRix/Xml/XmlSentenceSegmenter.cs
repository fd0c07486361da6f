using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LantaRix.String.Segmentation;
using LantaRix.String.Tokenization;
using LantaRix.Data.Collections;
using System.Linq;
using System.Text;

namespace LantaRix.Xml
{    
    /// <summary>
    /// Tool for input text segmentation with a XML-aware text reader and sentence tags as output.
    /// </summary>
    public sealed class XmlSentenceSegmenter
    {   
        /// <summary>
        /// Gets or sets the segmenter version string.
        /// </summary>
        /// <value>The segmenter version.</value>
        public string SegmenterVersion { get; set; } 
        /// <summary>
        /// Gets or sets the sentence tag string.
        /// </summary>
        /// <value>The sentence tag.</value>
        public string SentenceTag { get; set; }
        /// <summary>
        /// Gets or sets the document tag string.
        /// </summary>
        /// <value>The document tag.</value>
        public string DocumentTag { get; set; }
        /// <summary>
        /// Gets or sets the list of skip split tags (text within skip split tags is not considered for segmentation).
        /// </summary>
        /// <value>The skip split tags.</value>
        public string[] SkipSplitTags { get; set; }
        /// <summary>
        /// Gets or sets the list of tags considered to imply sentence ends.
        /// </summary>
        /// <value>The implicit sentence tags.</value>
        public string[] ImplicitSentenceTags { get; set; }
        /// <summary>
        /// Gets or sets a value that enables/disables the output sentence enumeration.
        /// </summary>
        /// <value><c>true</c> to enumerate sentences; otherwise, <c>false</c>.</value>
        public bool EnumerateSentences { get; set; } 
        /// <summary>
        /// Gets or sets a value that indicates whether newline symbols \n and \r mark a sentence end.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if newline symbols mark a sentence end; otherwise, <c>false</c>.
        /// </value>
        public bool NewlineMarksSentenceEnd
        {
            get
            {
                // The wrapped SentenceSegmenter holds this flag, so it has no backing field here.
                return segmenter.NewlineMarksSentenceEnd;
            }
            set
            {
                segmenter.NewlineMarksSentenceEnd = value;
            }
        }
        /// <summary>
        /// Gets the number of documents processed in the last execution.
        /// </summary>
        /// <value>The number of documents processed.</value>
        public int DocumentCount { get; private set; }
        /// <summary>
        /// Gets the number of sentences processed in the last execution.
        /// </summary>
        /// <value>The number of sentences processed.</value>
        public int SentenceCount { get; private set; }

        private SentenceSegmenter segmenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlSentenceSegmenter"/> class.
        /// </summary>
        public XmlSentenceSegmenter()
        {
            // The inner segmenter must exist before any property touches it, because
            // NewlineMarksSentenceEnd forwards to it.
            segmenter = new SentenceSegmenter();
            segmenter.NewlineMarksSentenceEnd = true;
            // The version written to the output combines this wrapper's prefix with the inner
            // segmenter's own version.
            SegmenterVersion = "2.1-" + segmenter.SegmenterVersion;
            SentenceTag = "s";
            DocumentTag = "doc";
            SkipSplitTags = new string[] {};
            // Closing or opening any of these elements flushes the buffered text, so no sentence
            // spans across them. In text output, other elements leave the text buffered.
            ImplicitSentenceTags = new string[] {"doc", "title", "body", "section", "p"};
            EnumerateSentences = false;
        }

        /// <summary>
        /// Sets a custom abbreviation list.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void SetAbbreviationList(string fileName)
        {
            segmenter.SetAbbreviationList(fileName);
        }

        /// <summary>
        /// Sets a custom abbreviation list.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="addFirstUppercase">if set to <c>true</c> [add first uppercase].</param>
        public void SetAbbreviationList(string fileName, bool addFirstUppercase)
        {
            segmenter.SetAbbreviationList(fileName, addFirstUppercase);
        }

        /// <summary>
        /// Segment XML document inputFile into outputFile
        /// </summary>
        /// <param name="inputFileName">Name of the input file</param>
        /// <param name="outputFileName">Name of the output file</param>
        public void SegmentXmlDocument(string inputFileName, string outputFileName)
        {
            // Any output extension other than ".xml" (in any letter case) selects plain
            // sentence-per-line text output.
            SegmentXmlDocument(inputFileName, outputFileName, Path.GetExtension(outputFileName).ToLower() != ".xml");
        }

        /// <summary>
        /// Segment XML document inputFileName into outputFileName
        /// </summary>
        /// <param name="inputFileName">Name of the input file</param>
        /// <param name="outputFileName">Name of the output file</param>
        /// <param name="outputTextFile">Output an extracted text file instead of XML word tags</param>
        public void SegmentXmlDocument(string inputFileName, string outputFileName, bool outputTextFile)
        {
            // The document delimiter lines default to on for text output.
            SegmentXmlDocument(inputFileName, outputFileName, outputTextFile, true);
        }

        /// <summary>
        /// Segment XML document inputFileName into outputFileName
        /// </summary>
        /// <param name="inputFileName">Name of the input file</param>
        /// <param name="outputFileName">Name of the output file</param>
        /// <param name="outputTextFile">Output an extracted text file instead of XML word tags</param>
        /// <param name="outputTextFileDocDelimiter">Output doc tags in the extracted text file</param>
        public void SegmentXmlDocument(string inputFileName, string outputFileName, bool outputTextFile, bool outputTextFileDocDelimiter)
        {
            // create XML reader settings
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            // DTDs are ignored and the resolver is null, so the input never fetches external
            // entities or schemas.
            xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
            xmlReaderSettings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;
            xmlReaderSettings.ValidationType = ValidationType.None;
            xmlReaderSettings.IgnoreComments = true;
            xmlReaderSettings.IgnoreProcessingInstructions = true;
            // With IgnoreWhitespace set, whitespace-only text nodes are usually not reported, so
            // the whitespace branches below seldom run.
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.XmlResolver = null;
            xmlReaderSettings.CloseInput = true;
            // create xml reader
            XmlReader xmlReader = XmlReader.Create(new StreamReader(inputFileName), xmlReaderSettings);
    
            // create XML writer or use StreamWriter
            xmlWriter = null;
            // Exactly one of the two writers is non-null for a run, and the rest of the code tests
            // streamWriter to choose the output mode.
            streamWriter = null;
            if (outputTextFile)
                streamWriter = new StreamWriter(outputFileName, false, Encoding.UTF8);
            else
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriter = XmlWriter.Create(outputFileName, xmlWriterSettings);
                xmlWriter.WriteStartDocument();
            }
    
            // Per-run state is held in fields so SplitAndWriteText can reach it. This makes
            // concurrent calls on one instance share that state.
            elementStack = new Stack<string>();
            sbTemp = new StringBuilder(128);
    
            // process XML content
            DocumentCount = 0;
            SentenceCount = 0;
            // The document tag always counts as an implicit sentence boundary, even when the
            // configured list leaves it out. XML output writes every element where it stands, so
            // it flushes the text at every element.
            HashSet<string> implicitElem = new HashSet<string>(ImplicitSentenceTags);
            if (!implicitElem.Contains(DocumentTag))
                implicitElem.Add(DocumentTag);
            bool docOn = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // Element names are compared to DocumentTag case-sensitively, while the stack
                    // stores lower-cased names.
                    if (xmlReader.Name == DocumentTag)
                    {
                        DocumentCount++;
                        docOn = true;
                        if (outputTextFileDocDelimiter && streamWriter != null)
                            streamWriter.WriteLine("<doc>");
                        // Progress goes to the console once every 173 documents, overwriting the
                        // same line through "\r".
                        if (DocumentCount % 173 == 0)
                            Console.Write("\rDocuments processed: {0} ({1} sentences)", DocumentCount.ToString("N0"), SentenceCount.ToString("N0"));
                    }
                    // Empty elements have no EndElement node, so pushing one would leave an
                    // unmatched stack entry.
                    if (!xmlReader.IsEmptyElement)
                        elementStack.Push(xmlReader.Name.ToLower());
                    //processText
                    if (streamWriter == null || implicitElem.Contains(xmlReader.Name))
                        SplitAndWriteText(docOn);
                    if (streamWriter == null)
                    {
                        if (!xmlReader.IsEmptyElement)
                        {
                            // start new element
                            bool firstElem = (xmlReader.Depth == 0);
                            xmlWriter.WriteStartElement(xmlReader.Name); 
                            // perform writing of element attributes (except namespace prefix attributes, except creationDate and segmenterVersion on the first element)
                            while (xmlReader.MoveToNextAttribute())
                                if (!firstElem || (xmlReader.Name != "creationDate" && xmlReader.Name != "segmenterVersion"))
                                     if (!xmlReader.Name.StartsWith("xmlns") && !xmlReader.Name.Contains(':'))
                                        xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                            if (firstElem)
                            {
                                xmlWriter.WriteAttributeString("segmenterVersion", SegmenterVersion);
                                xmlWriter.WriteAttributeString("creationDate", DateTime.Now.ToString());
                                DocumentSet.WriteDocumentSetSchema(xmlWriter); 
                            }
                        }
                        else
                        {
                            xmlWriter.WriteStartElement(xmlReader.Name);
                            xmlWriter.WriteAttributes(xmlReader, false);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    //process text
                    if (streamWriter == null || implicitElem.Contains(xmlReader.Name))
                        SplitAndWriteText(docOn);
                    // close element
                    if (streamWriter == null)
                        xmlWriter.WriteEndElement(); 
                    // The end tag must match the last opened element, compared without regard to
                    // case. Otherwise processing stops with an exception.
                    string top = elementStack.Pop();
                    if (top != xmlReader.Name.ToLower())
                        throw new Exception("Invalid end tag " + xmlReader.Name + " (expected tag " + top + ")");
                    // docOn is cleared only after the text has been flushed, so the last sentences
                    // of a document are still segmented.
                    if (docOn && xmlReader.Name == DocumentTag)
                    {
                        docOn = false;
                        if (outputTextFileDocDelimiter && streamWriter != null)
                            streamWriter.WriteLine("</doc>");
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.Attribute)
                {
                    // write attributes for last opened element
                    if (xmlWriter != null)
                        xmlWriter.WriteAttributeString(xmlReader.Name, xmlReader.Value);
                }
                else
                {
                    // Text outside a document tag is copied through unchanged and never segmented.
                    // In text mode it is dropped.
                    if (!docOn)
                    {
                        if (xmlWriter != null)
                        {
                            if (xmlReader.NodeType == XmlNodeType.Text)
                            {
                                xmlWriter.WriteString(xmlReader.Value);
                            }
                            else if (xmlReader.NodeType == XmlNodeType.Whitespace || xmlReader.NodeType == XmlNodeType.SignificantWhitespace)
                            {
                                xmlWriter.WriteWhitespace(xmlReader.Value);
                            }
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Text || xmlReader.NodeType == XmlNodeType.SignificantWhitespace || xmlReader.NodeType == XmlNodeType.Whitespace)
                        sbTemp.Append(xmlReader.Value);
                }                
            }
            // The writers are closed only on normal completion. If an exception is thrown, the
            // files stay open.
            xmlReader.Close();
            if (streamWriter != null)
                streamWriter.Close();
            else
                xmlWriter.Close();
        }

        private XmlWriter xmlWriter;
        private StreamWriter streamWriter;
        private Stack<string> elementStack;
        private StringBuilder sbTemp;

        /// <summary>
        /// Split sbTemp into sentences and insert located sentence between sentence tags into the xmlWriter.
        /// </summary>
        private void SplitAndWriteText(bool isInDocument) 
        {    
            string text = sbTemp.ToString();
            // Whitespace-only text, or text outside a document, is written as-is and is not
            // counted as a sentence. In text mode it is discarded.
            bool writeWhitespace = TokenTester.IsWhitespace(text);
            if (writeWhitespace || !isInDocument)
            {
                if (streamWriter == null)
                {
                    if (!writeWhitespace)
                        xmlWriter.WriteString(text);
                    else
                        xmlWriter.WriteWhitespace(text);
                }
            }
            else
            {
                // SegmentText returns end positions in increasing order. Each position is
                // exclusive and becomes the start of the next sentence.
                List<int> sentenceEnds = segmenter.SegmentText(text);
                
                int sentStartPos = 0;
                if (streamWriter != null)
                {
                    for (int i = 0; i < sentenceEnds.Count; i++)
                    {
                        SentenceCount++;
                        // In text mode each sentence is flattened to one line: CR is removed, LF
                        // becomes a space, and the result is trimmed.
                        string sent = text.Substring(sentStartPos, sentenceEnds[i] - sentStartPos).Replace("\r", "").Replace("\n", " ").Trim();
                        streamWriter.WriteLine(sent);
                        // Example: with ends [10, 25], the sentences are [0,10) and [10,25). Any
                        // text from 25 onward is the remainder.
                        sentStartPos = sentenceEnds[i];
                    }
                    // Trailing text after the last detected end is still emitted as a sentence,
                    // unless it trims to empty.
                    if (sentStartPos < sbTemp.Length)
                    {
                        //process rest
                        string sent = text.Substring(sentStartPos).Replace("\r", "").Replace("\n", " ").Trim();
                        if (sent.Length > 0)
                        {
                            SentenceCount++;
                            streamWriter.WriteLine(sent);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sentenceEnds.Count; i++)
                    {
                        SentenceCount++;
                        // In XML mode, sentences keep their original whitespace and line breaks.
                        // Only the trailing remainder is trimmed.
                        string sent = sbTemp.ToString(sentStartPos, sentenceEnds[i] - sentStartPos);
                        xmlWriter.WriteStartElement(SentenceTag);
                        if (EnumerateSentences)
                            xmlWriter.WriteAttributeString("num", SentenceCount.ToString());
                        xmlWriter.WriteString(sent);
                        xmlWriter.WriteEndElement();
                        sentStartPos = sentenceEnds[i];
                    }
                    if (sentStartPos < sbTemp.Length)
                    {
                        //process rest
                        string sent = text.Substring(sentStartPos).Replace("\r", "").Replace("\n", " ").Trim();
                        if (sent.Length > 0)
                        {
                            SentenceCount++;
                            xmlWriter.WriteStartElement(SentenceTag);
                            if (EnumerateSentences)
                                xmlWriter.WriteAttributeString("num", SentenceCount.ToString());
                            xmlWriter.WriteString(sent);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }
            }
            // Clearing the buffer here keeps already-written text from being emitted again at the
            // next element boundary.
            sbTemp.Length = 0;
        }
    }
}
