using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using CroNERC.Core.Preprocessing.Tokenization;
using LantaRix.Common;
using LantaRix.Data.Indexes;
using LantaRix.Xml;

namespace LantaRix.String.Segmentation
{
    public sealed class SentenceSegmenterChars
    {
        HashSet<string> dictAbbreviations = null;
        // puncts – index reprezentira chars kojima se označava kraj rečenice
        CharArrayIndex puncts, bracketOpen, bracketClose;
        CharArrayIndex quoteOpen, quoteClose = null;
        /// <summary>
        /// RightToLeft plus the end anchor finds the whitespace-preceded word ending at the dot
        /// being examined.
        /// </summary>
        Regex regWordBeforePunct = null; // regex koji se koristi za pronalaženje pojedine riječi koja završava sa '.'
        Regex regAllDigit = null; // regex koji se koristi za pronalaženje cijelih brojeva
        Regex regNumOrCharInFrontOfStartQuote = null; // koristi se kako bi se prepoznali navodnici
        Regex regDotAfterStartQuote = null; // koristi se kako bi se prepoznali navodnici
        Regex regIsStartSentenceOrEnd = null; // određuje je li sljedeći znak == slovo || broj || isEof
        Regex regIsStartSentence = null; // određuje je li sljedeći znak == slovo || broj
        Regex regQuoteEndsWithPunct = null; // koristi se kako bi se prepoznali navodnici
        Tokenizer tokenizer;
        Regex regUrlOrEmail = null;

        /// <summary>
        ///Representing class for saving indexes for text brackets or quotes.
        /// </summary>
        public class BSData
        {
            public char Bracket { get; set; }
            public int Level { get; set; }

            public override string ToString()
            {
                return Bracket + "-" + Level;
            }
        }

        public bool NewlineMarksSentenceEnd { get; set; }
        public bool SemicolonMarksSentenceEnd { get; set; }
        public string Text { get; private set; }
        public int SentenceCount { get; private set; }
        public Stack<BSData> BracketStack { get; private set; }
        public Stack<BSData> QuoteStack { get; private set; }

        /// <summary>
        /// Class used for saving ranges of URLs and email addresses.
        /// </summary>
        public class UrlRange
        {
            public int Start { get; set; }
            public int End { get; set; }
            public string Value { get; set; }

            public override string ToString()
            {
                return Start + "-" + End + " - " + Value;
            }
        }
        List<UrlRange> urlList = new List<SentenceSegmenterChars.UrlRange>();
        int currentUrl;

        public SentenceSegmenterChars()
        {
            // inicijal. pojedine varijable i regexe
            this.NewlineMarksSentenceEnd = true;
            this.SemicolonMarksSentenceEnd = true;
            SentenceCount = 0;
            dictAbbreviations = new HashSet<string>();
            // Built here from the default true; BeginSegmentText rebuilds it so later changes to
            // SemicolonMarksSentenceEnd take effect.
            puncts = new CharArrayIndex(SemicolonMarksSentenceEnd ? ".!?;" : ".!?");
            bracketOpen = new CharArrayIndex("{([");
            bracketClose = new CharArrayIndex("})]");
            quoteOpen = new CharArrayIndex("“");
            quoteClose = new CharArrayIndex("”");
            BracketStack = new Stack<BSData>();
            QuoteStack = new Stack<BSData>();
            regWordBeforePunct = new Regex(@"(?<=\s)\w+\.$", RegexOptions.Singleline | RegexOptions.RightToLeft);
            regAllDigit = new Regex(@"^\d+$", RegexOptions.Singleline);
            regNumOrCharInFrontOfStartQuote = new Regex(@"[A-Za-z0-9]$", RegexOptions.Singleline | RegexOptions.RightToLeft);
            regDotAfterStartQuote = new Regex(@"^[.]", RegexOptions.Singleline);
            // \G anchors at the start index passed to Match, so only the characters right after
            // the punctuation are tested.
            regIsStartSentenceOrEnd = new Regex(@"\G\W*([\p{Lu}\p{Nd}]|$)", RegexOptions.Singleline);
            regIsStartSentence = new Regex(@"\G\W*([\p{Lu}\p{Nd}])", RegexOptions.Singleline);
            regQuoteEndsWithPunct = new Regex(@"[.!?]\s*$", RegexOptions.Singleline | RegexOptions.RightToLeft);
            tokenizer = new Tokenizer();
            // URL and e-mail ranges are collected before scanning so dots inside them do not end a
            // sentence.
            regUrlOrEmail = new Regex("(" + tokenizer.UrlRegexString + ")|(" + tokenizer.EmailRegexString + ")",
                RegexOptions.Compiled);
        }

        /// <summary>
        /// Initializes abbreviation list for sentence segmenter from the provided file.
        /// </summary>
        /// <param name="fileName">Name of the file containing abbreviations. One abbreviation per line.</param>
        public void SetAbbreviationList(string fileName)
        {
            this.SetAbbreviationList(fileName, false);
        }

        /// <summary>
        /// Initializes abbreviation list for sentence segmenter from the provided file.
        /// </summary>
        /// <param name="fileName">Name of the file containing abbreviations. One abbreviation per line.</param>
        /// <param name="addFirstUppercase">If true first letter of each abbreviation will be also set to uppercase and added to the list.</param>
        public void SetAbbreviationList(string fileName, bool addFirstUppercase)
        {
            fileName = CommonInfo.FindResourceFile(fileName);
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Abbreviation list file not found: " + fileName);

            dictAbbreviations = new HashSet<string>();
            var lines = File.ReadAllLines(fileName);
            string newAbbr;
            foreach (var abbr in lines)
            {
                // HashSet.Add already ignores duplicates; the Contains check changes nothing.
                if (!dictAbbreviations.Contains(abbr))
                    dictAbbreviations.Add(abbr);
                if (addFirstUppercase && abbr.Length > 0)
                {
                    // Only the first character is raised; "npr." also adds "Npr.".
                    newAbbr = char.ToUpper(abbr[0]) + abbr.Substring(1, abbr.Length - 1);
                    if (!dictAbbreviations.Contains(newAbbr))
                        dictAbbreviations.Add(newAbbr);
                }
            }
        }

        /// <summary>
        /// Segments document.
        /// </summary>
        /// <param name="inputFile">Input document for segmentation.</param>
        /// <param name="outputFile">Output document with segmentation results.</param>
        /// <param name="sentenceTag">Element name in XML that will group sentence results. Usually "s".</param>
        /// <param name="splitVersion">Split version of XML output.</param>
        /// <param name="enumerateSentences">If true "num" attribute is written to element sentenceTag.</param>
        public void SegmentDocument(string inputFile, string outputFile, string sentenceTag, 
            string splitVersion, bool enumerateSentences)
        {
            this.BeginSegmentText(File.ReadAllText(inputFile));
            // Each document numbers its sentences from 1.
            SentenceCount = 0;
            Regex printableCharMatch = new Regex(@"\w");

            using XmlWriter writer = XmlWriter.Create(outputFile);
            writer.WriteStartDocument();
            writer.WriteStartElement("segmentation");
            writer.WriteAttributeString("split-version", splitVersion);

            int endpoint;
            string content;
            int lastBoundry = 0;
            // Each sentence runs from the previous boundary through the endpoint character
            // inclusive.
            while ((endpoint = this.GetNextSentenceEndPoint()) >= 0)
            {
                content = Text.Substring(lastBoundry, endpoint + 1 - lastBoundry);
                // Chunks with no word character are written as bare text and the increment from
                // GetNextSentenceEndPoint is taken back.
                if (endpoint > lastBoundry && printableCharMatch.Match(content).Success)
                {
                    writer.WriteStartElement(sentenceTag);
                    if (enumerateSentences)
                        writer.WriteAttributeString("num", SentenceCount.ToString());
                    // Ovdje je writer.WriteString() da bi se napravio escape;
                    writer.WriteString(XLantaRix.RemoveInvalidXmlChars(content));
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteString(XLantaRix.RemoveInvalidXmlChars(content));
                    // ne povecava se varijabla ovdje
                    --SentenceCount;
                }

                lastBoundry = endpoint + 1;

                // Progress is printed every 13th sentence to limit console output.
                if (SentenceCount % 13 == 0)
                    Console.Write("\rSentences processed: {0}", SentenceCount);
            }
            // Text after the last boundary is written as a final element, without num.
            if (lastBoundry < Text.Length)
                writer.WriteElementString(sentenceTag, XLantaRix.RemoveInvalidXmlChars(Text.Substring(lastBoundry)));
            // Counts the trailing chunk even when it was empty.
            Console.Write("\rSentences processed: " + ++SentenceCount);

            writer.WriteEndElement(); // ends segmentation
            writer.WriteEndDocument();
            writer.Close();
        }

        /// <summary>
        /// Segments text.
        /// </summary>
        /// <param name="text">Text to segment.</param>
        /// <returns>Returns list of text boundaries.</returns>
        public List<int> SegmentText(string text)
        {
            return SegmentText(text, 0);
        }

        /// <summary>
        /// Segments text.
        /// </summary>
        /// <param name="depth">Parsing depth. Used to determine when to pop from text brackets and quotes stacks after newline.</param>
        /// <param name="text">Text to segment.</param>
        /// <returns>Returns list of text boundaries.</returns>
        public List<int> SegmentText(string text, int depth)
        {
            List<int> endpoints = new List<int>();
            this.BeginSegmentText(text, depth);
            int endpoint;
            while ((endpoint = this.GetNextSentenceEndPoint()) >= 0)
            {
                endpoints.Add(endpoint);
            }
            return endpoints;
        }

        /// <summary>
        /// Prepares segmenter for segmenting of provided text.
        /// </summary>
        /// <param name="text">Text that will be segmented.</param>
        public void BeginSegmentText(string text)
        {
            this.BeginSegmentText(text, 0);
        }

        /// <summary>
        /// Prepares segmenter for segmenting of provided text.
        /// </summary>
        /// <param name="text">Text that will be segmented.</param>
        /// <param name="depth">Parsing depth. Used to determine when to pop from text brackets and quotes stacks after newline.</param>
        public void BeginSegmentText(string text, int depth)
        {
            // inicijalizira se cjela segmentacija u funkciji, kako bi positions bio clean za svaki redak koji se učita
            puncts = new CharArrayIndex(SemicolonMarksSentenceEnd ? ".!?;" : ".!?");
            Text = text;
            curTextPos = 0;

            textDepth = depth;

            // The URL cursor only moves forward, so ranges must be rebuilt for each new text.
            urlList.Clear();
            for (Match urlMatch = regUrlOrEmail.Match(Text); urlMatch.Success; urlMatch = urlMatch.NextMatch())
            {
                urlList.Add(new UrlRange() { Start = urlMatch.Index, End = urlMatch.Index + urlMatch.Value.Length, Value = urlMatch.Value });
            }
            currentUrl = 0;
        }

        int curTextPos;
        int textDepth;
        /// <summary>
        /// If returned value is -1 then there are no more understandable boundaries.
        /// </summary>
        public int GetNextSentenceEndPoint()
        {
            // curTextPos persists between calls; each return first advances past the returned
            // character.
            for (; curTextPos < Text.Length; curTextPos++)
            {
                char curChar = Text[curTextPos];

                if (curChar == '\"')
                {
                    // A straight quote opens when none is pending on top of the stack, otherwise
                    // it closes the pending one.
                    if (QuoteStack.Count <= 0 || QuoteStack.Peek().Bracket != '\"') // if it is open quote
                    {
                        // ako je prije navodnika broj || je iza znak ili broj onda preskoči
                        if (regNumOrCharInFrontOfStartQuote.Match(Text, 0, curTextPos).Success ||
                            regDotAfterStartQuote.Match(Text, curTextPos + 1, Text.Length - curTextPos - 1).Success)
                        {
                            continue;
                        }
                        QuoteStack.Push(new BSData() { Bracket = '\"', Level = this.textDepth });
                    }
                    else // if it is a close quote
                    {
                        QuoteStack.Pop();
                        // A closing quote ends the sentence when the quoted part ends in . ! or ?
                        // and no dot follows the quote.
                        if (!(regDotAfterStartQuote.Match(Text, curTextPos + 1, Text.Length - curTextPos - 1).Success)
                            && (regQuoteEndsWithPunct.Match(Text, 0, curTextPos).Success))
                        {
                            SentenceCount++;
                            return curTextPos++;
                        }
                    }
                }
                else
                {
                    int operIndex = bracketOpen.IndexOf(curChar);
                    if (operIndex >= 0)
                        BracketStack.Push(new BSData() { Bracket = bracketClose[operIndex], Level = this.textDepth });
                    else if (bracketClose.Contains(curChar))
                    {
                        // Pops until the matching bracket, discarding unclosed brackets opened
                        // inside it; an unmatched close empties the stack.
                        while (BracketStack.Count > 0)
                        {
                            // If some text within brackets, skip it!
                            BSData popped = BracketStack.Pop();
                            if (popped.Bracket == curChar)
                                break;
                        }
                    }
                }

                if (NewlineMarksSentenceEnd && curChar == '\n')
                {
                    // Newline drops brackets and quotes opened at this depth or deeper, so an
                    // unclosed one cannot suppress later sentences.
                    while (BracketStack.Count > 0 && BracketStack.Peek().Level >= this.textDepth)
                    {
                        BracketStack.Pop();
                    }
                    while (QuoteStack.Count > 0 && QuoteStack.Peek().Level >= this.textDepth)
                    {
                        QuoteStack.Pop();
                    }
                }

                // if char is punctuation or newline
                if (puncts.Contains(curChar) || (NewlineMarksSentenceEnd && curChar == '\n'))
                {
                    // Punctuation followed directly by the expected closing bracket, as in ";)",
                    // is skipped.
                    if(BracketStack.Count > 0 && curTextPos < Text.Length - 1 && Text[curTextPos + 1] == BracketStack.Peek().Bracket /*just opened a smilie so skip*/)
                        continue;
                    if (QuoteStack.Count > 0 /* pada li unutar navodnika, ako je onda ne smije čepati */)
                        continue;

                    if (currentUrl < urlList.Count)
                    {
                        // Advances past ranges already behind the position; the last range is kept
                        // so the index stays valid.
                        while (currentUrl < urlList.Count-1 && curTextPos >= urlList[currentUrl].End)
                            currentUrl++;
                        if (curTextPos >= urlList[currentUrl].Start && curTextPos < urlList[currentUrl].End)
                            continue;
                    }

                    bool curPuncRead = false;
                    // Runs like "?!" or "..." are consumed so the boundary lands on the last
                    // punctuation character.
                    if (curTextPos < Text.Length - 1 && puncts.Contains(Text[curTextPos + 1]))
                    {
                        curPuncRead = true;
                        while (curTextPos < Text.Length - 1 && puncts.Contains(Text[curTextPos + 1]))
                            curTextPos++;
                    }
                    // A single dot after a number, a listed abbreviation or a one-letter word
                    // (match length 2) is not a boundary.
                    if(!curPuncRead && curTextPos > 0 && curChar == '.')
                    {
                        // test je li prethodna riječ kratica || je broj
                        var match = regWordBeforePunct.Match(Text, 0, curTextPos + 1);
                        if (match.Success)
                        {
                            if (regAllDigit.IsMatch(match.Value.Remove(match.Length - 1)) ||
                                dictAbbreviations.Contains(match.Value) || match.Value.Length == 2)
                            {
                                continue;
                            }
                        }
                    }

                    // poslije mora ici newline ili nesto veliko slovo
                    if (regIsStartSentenceOrEnd.Match(Text, curTextPos+1).Success)
                    {
                        SentenceCount++;
                        return curTextPos++;
                    }
                }
            }
            // -1 is also returned on every later call until BeginSegmentText resets the position.
            return -1;
        }
    }
}
