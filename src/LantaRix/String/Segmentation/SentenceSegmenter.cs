/*
 * Rule-based sentence segmenter. It walks a token stream that includes whitespace and decides,
 * token by token, whether a sentence ends after it. Candidates are tokens accepted by puncts (.,
 * !, ? and optionally ;) or, when enabled, any other token containing a newline. A candidate is
 * rejected while brackets or quotes are open, after abbreviations, numbers, initials or single
 * letters, when the next letter is not uppercase, or when whitespace does not follow. The cursor
 * carries the tokenizer position and the bracket and quote stacks between calls, so each cursor
 * belongs to one text read in order. The options are serialized, but the abbreviation list is not.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.IO;

using LantaRix.Common;
using LantaRix.Data;
using LantaRix.Data.Indexes;
using LantaRix.String.Tokenization;
using LantaRix.String;

namespace LantaRix.String.Segmentation
{
    [Serializable]
    public sealed class SentenceSegmenter : ISentenceSegmenter, ISerializable
    {
        /// <summary>
        /// Case-sensitive, exact-match set whose entries have their trailing dots stripped.
        /// </summary>
        private HashSet<string> dictAbbreviations;
        private CharArrayIndex puncts;
        private CharArrayIndex bracketOpen;
        private CharArrayIndex bracketClose;
        private CharArrayIndex quoteOpen;
        private CharArrayIndex quoteClose;
        private Regex regWordBeforePunct;
        private Regex regAllDigit;
        private Regex regIsStartSentenceOrEndOfText;
        private Regex regQuoteEndsWithPunct;
        /// <summary>
        /// Used to demand at least one word character between the previous end and a new one, so
        /// punctuation-only fragments never become sentences.
        /// </summary>
        private Regex regNotEmpty = new Regex(@"\w");

        private ITokenizer tokenizer;
        public bool NewlineMarksSentenceEnd { get; set; }

        private bool semicolonMarksSentenceEnd;
        public bool SemicolonMarksSentenceEnd
        {
            get
            {
                return semicolonMarksSentenceEnd;
            }
            set
            {
                // The null check matters because the field already defaults to false: the
                // constructor's assignment of false would otherwise never build puncts.
                if (semicolonMarksSentenceEnd != value || puncts == null)
                    puncts = new CharArrayIndex(value ? ".!?;" : ".!?");
                semicolonMarksSentenceEnd = value;
            }
        }

        /// <summary>
        /// When set, the next letter after an end must be uppercase, or a digit must come first
        /// (see IsValidSentenceEnd).
        /// </summary>
        public bool SentenceMustBeginWithCapitalLetter { get; set; }

        public bool WhitespaceAfterSentenceEnd { get; set; }

        #region Inner Classes

        /// <summary>
        /// On a stack this holds the closing character that is expected, not the opening one.
        /// </summary>
        private class BSData
        {
            public char Bracket { get; set; }
            public override string ToString()
            {
                return Bracket.ToString();
            }
        }

        /// <summary>
        /// Per-text cursor state that survives between GetNextSentenceEndPoint calls.
        /// </summary>
        private class SentenceEndPointInternal : SentenceEndPoint
        {
            public TokenMatch curTokenMatch;
            public Stack<BSData> bracketStack;
            public Stack<BSData> quoteStack;

            public SentenceEndPointInternal()
            {
                curTokenMatch = null;
                bracketStack = new Stack<BSData>();
                quoteStack = new Stack<BSData>();
            }
        }

        #endregion

        public SentenceSegmenter()
        {
            SegmenterVersion = "1.3";
            NewlineMarksSentenceEnd = true;
            SemicolonMarksSentenceEnd = false;
            SentenceMustBeginWithCapitalLetter = true;
            WhitespaceAfterSentenceEnd = true;
            // Init must follow the property setters only for the other fields; puncts is built by
            // the SemicolonMarksSentenceEnd setter.
            Init();
        }

        protected SentenceSegmenter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            NewlineMarksSentenceEnd = info.GetBoolean("NewlineMarksSentenceEnd");
            SemicolonMarksSentenceEnd = info.GetBoolean("SemicolonMarksSentenceEnd");
            SentenceMustBeginWithCapitalLetter = info.GetBoolean("SentenceMustBeginWithCapitalLetter");
            WhitespaceAfterSentenceEnd = info.GetBoolean("WhitespaceAfterSentenceEnd");
            // Init empties the abbreviation list, so after deserialization SetAbbreviationList has
            // to be called again.
            Init();
        }

        private void Init()
        {
            dictAbbreviations = new HashSet<string>();
            bracketOpen = new CharArrayIndex("{([");
            bracketClose = new CharArrayIndex("})]");
            quoteOpen = new CharArrayIndex("“");
            quoteClose = new CharArrayIndex("”");
            // Matched right-to-left against the text before a dot, this finds the word directly
            // before it, provided whitespace precedes that word.
            regWordBeforePunct = new Regex(@"(?<=\s)\w+$", RegexOptions.RightToLeft | RegexOptions.Singleline);
            regAllDigit = new Regex(@"^\d+$", RegexOptions.Singleline);
            regIsStartSentenceOrEndOfText = new Regex(@"\G\W*([\p{Lu}\p{Nd}]|$)", RegexOptions.Singleline);
            // Requires ., ! or ? (optionally followed by whitespace) at the very end of the quoted
            // text before a closing quote.
            regQuoteEndsWithPunct = new Regex(@"[.!?]\s*$", RegexOptions.RightToLeft | RegexOptions.Singleline);
            regNotEmpty = new Regex(@"\w");

            // Whitespace is tokenized too, so newlines reach IsSentenceEndToken, and prevToken for
            // a dot is whatever token precedes it, including whitespace.
            tokenizer = new TokenizerFast() { TokenizeWhitespace = true };
        }

        public void SetAbbreviationList(string fileName)
        {
            SetAbbreviationList(fileName, false);
        }

        /// <summary>
        /// Replaces the whole list. Trailing dots are stripped from each line; with
        /// addFirstUppercase, "npr." adds both "npr" and "Npr". The name is resolved through
        /// FindResourceFile, and a missing file throws FileNotFoundException.
        /// </summary>
        public void SetAbbreviationList(string fileName, bool addFirstUppercase)
        {
            fileName = CommonInfo.FindResourceFile(fileName);
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Abbreviation list file not found: " + fileName);

            dictAbbreviations = new HashSet<string>();
            string[] lines = File.ReadAllLines(fileName);
            foreach (string s in lines)
            {
                string token = s.TrimEnd('.');
                if (!dictAbbreviations.Contains(token))
                    dictAbbreviations.Add(token);
                if (addFirstUppercase && token.Length > 0)
                {
                    string nt = char.ToUpper(token[0]) + token.Substring(1, token.Length - 1);
                    if (!dictAbbreviations.Contains(nt))
                        dictAbbreviations.Add(nt);
                }
            }
        }

        public override SentenceEndPoint BeginSegmentText(string text, int offset)
        {
            SentenceEndPointInternal endPoint = new SentenceEndPointInternal()
            {
                curTokenMatch = tokenizer.StartTokenize(text, offset),
                Text = text
            };
            return endPoint;
        }

        /// <summary>
        /// A sentence is counted only when an end is found. When the tokens run out, the position
        /// becomes -1 and false is returned.
        /// </summary>
        public override bool GetNextSentenceEndPoint(SentenceEndPoint endPoint)
        {
            SentenceEndPointInternal ep = (SentenceEndPointInternal)endPoint;
            int idxEnd = -1;
            Token prevToken = null;
            Token token = null;
            while (tokenizer.GetNextToken(ep.curTokenMatch))
            {
                token = ep.curTokenMatch.Token;

                if (IsSentenceEndToken(ep, token, prevToken, ref idxEnd))
                {
                    SentenceCount++;
                    break;
                }

                prevToken = token;
                // IsSentenceEndToken may set idxEnd (newline or quote cases) and still reject, so
                // the value is cleared before the next token.
                idxEnd = -1;
            }
            ep.EndPointPosition = idxEnd;
            return ep.EndPointPosition >= 0;
        }

        /// <summary>
        /// Returns true when the sentence ends at this token; idxEnd then holds the end offset.
        /// Bracket and quote tokens also update the cursor's stacks here as a side effect.
        /// </summary>
        private bool IsSentenceEndToken(SentenceEndPointInternal ep, Token token, Token prevToken, ref int idxEnd)
        {
            int offset = token.Offset;

            if (token.Value.Length == 1)
            {
                char ch = token.Value[0];
                if (ch == '"')
                {
                    // check if quotes starts or ends sentence
                    if (ep.quoteStack.Count == 0 || ep.quoteStack.Peek().Bracket != '"')
                    {
                        // && binds tighter than ||, so this is not an opening quote when a letter
                        // or digit precedes it, or when exactly one punctuation character follows
                        // it. For example, a quote right after a word, or a quote followed by ". "
                        // does not count.
                        if ((offset > 0 && char.IsLetterOrDigit(ep.Text[offset - 1])) ||
                            (offset + 1 < ep.Text.Length && puncts.Contains(ep.Text[offset + 1])) &&
                            (offset + 2 >= ep.Text.Length || !puncts.Contains(ep.Text[offset + 2])))
                        {
                            //do nothing, its not a quotation
                        }
                        else
                            ep.quoteStack.Push(new BSData() { Bracket = '"' });
                        return false;
                    }

                    // we've reached the closing quote
                    ep.quoteStack.Pop();
                    // A closing quote directly followed by punctuation leaves the decision to that
                    // punctuation token.
                    if (offset + 1 < ep.Text.Length && puncts.Contains(ep.Text[offset + 1]))
                        return false;

                    Match quoteMatch = regQuoteEndsWithPunct.Match(ep.Text, 0, offset);
                    // Inside open brackets the quote does not end a sentence either.
                    if (!quoteMatch.Success || ep.bracketStack.Count > 0)
                        return false;

                    if (SentenceMustBeginWithCapitalLetter && !IsValidSentenceEnd(ep.Text, token.EndOffset))
                        return false;

                    // The end is placed after the closing quote, not after the punctuation inside
                    // it.
                    idxEnd = token.EndOffset;
                    // The sentence ends only if the external delegate accepts it and some word
                    // character lies between the previous end and this one.
                    return (this.SentenceEndPointCheckDelegate == null || this.SentenceEndPointCheckDelegate(idxEnd)) &&
                        idxEnd > ep.EndPointPosition && regNotEmpty.Match(ep.Text, ep.EndPointPosition, idxEnd - ep.EndPointPosition).Success;
                }

                // opening brackets
                int idxBrckOpen = bracketOpen.IndexOf(ch);
                // An opening bracket pushes its expected closer. A closing bracket pops until its
                // match, discarding unmatched openers, and a stray closer on an empty stack is
                // ignored.
                if (idxBrckOpen >= 0)
                    ep.bracketStack.Push(new BSData() { Bracket = bracketClose[idxBrckOpen] });
                // closing brackets
                else if (bracketClose.Contains(ch))
                {
                    while (ep.bracketStack.Count > 0)
                    {
                        BSData bd = ep.bracketStack.Pop();
                        if (bd.Bracket == ch)
                            break;
                    }
                }
            }

            // tokens made only of sentence-ending punctuation are candidates
            bool isTockee = true;
            if (puncts.ContainsAllChars(token.Value))
                isTockee = false;

            // For a token "  \n  " at offset 10, the end becomes 10 + 2 + 1 = 13, just past the
            // newline. All open brackets and quotes are dropped so they cannot suppress ends past
            // the line.
            bool newlineEnd = false;
            if (isTockee && this.NewlineMarksSentenceEnd)
            {
                int hasNewline = token.Value.IndexOf('\n');
                if (hasNewline >= 0)
                {
                    newlineEnd = true;
                    isTockee = false;
                    idxEnd = token.Offset + hasNewline + 1;
                    // kadar se nađe novi red, zaboravimo sve otvorene zagrade
                    while (ep.bracketStack.Count > 0)
                        ep.bracketStack.Pop();

                    while (ep.quoteStack.Count > 0)
                        ep.quoteStack.Pop();
                }
            }

            // Non-candidate tokens, and any candidate inside open brackets or quotes, are rejected
            // here.
            if (isTockee || ep.bracketStack.Count > 0 || ep.quoteStack.Count > 0)
                return false;

            if (token.Value.Length == 1 && token.Value[0] == '.')
            {
                // a dot followed by a comma does not end the sentence
                if (offset < ep.Text.Length - 2 && ep.Text[offset + 1] == ',')
                    return false;

                // These reject a dot after a single letter or digit, after lj, nj or dž (treated
                // like single letters), after a listed abbreviation such as "dr", after a number
                // such as "2" and after initials.
                if (prevToken != null)
                {
                    // trazi se rijec prije tocke u tokenizeru
                    if (prevToken.Value.Length == 1 && Char.IsLetterOrDigit(prevToken.Value[0]))
                        return false;
                    if (prevToken.Value.Length == 2)
                    {
                        string fol = prevToken.Value.ToLower();
                        if (fol == "lj" || fol == "nj" || fol == "dž")
                            return false;
                    }

                    if (dictAbbreviations.Contains(prevToken.Value))
                        return false;

                    if (TokenTester.IsNumber(prevToken.Value))
                        return false;

                    if (TokenTester.IsInitials(prevToken.Value))
                        return false;
                }
                else if (offset > 0)
                {
                    // prevToken is null when the dot is the first token since the previous end, so
                    // the word before it is found in the text instead. Digits only, an
                    // abbreviation, or a single character rejects the end.
                    Match r = regWordBeforePunct.Match(ep.Text, 0, offset);
                    if (r.Success && (regAllDigit.IsMatch(r.Value) || dictAbbreviations.Contains(r.Value) || r.Value.Length == 1))
                        return false;
                }
            }

            // provjera da li slijedi veliko slovo
            if (!newlineEnd && this.SentenceMustBeginWithCapitalLetter)
            {
                if (!IsValidSentenceEnd(ep.Text, token.EndOffset))
                    return false;
            }

            // provjeri razmak nakon točke
            if (!newlineEnd && this.WhitespaceAfterSentenceEnd)
            {
                // The check is skipped within the last two characters of the text. For example,
                // with length 10 and EndOffset 8, no whitespace is required.
                if ((token.EndOffset < ep.Text.Length - 2) && !Char.IsWhiteSpace(ep.Text[token.EndOffset]))
                    return false;
            }

            // sve ostalo je kraj rečenice
            if (idxEnd < 0)
                idxEnd = token.EndOffset;

            // The external delegate can veto the end. The end must also lie past the previous one,
            // with a word character in between; for example, a previous end of 20 and a candidate
            // of 22 over " ." is rejected.
            if (this.SentenceEndPointCheckDelegate == null || this.SentenceEndPointCheckDelegate(idxEnd))
            {
                if (idxEnd > ep.EndPointPosition && regNotEmpty.Match(ep.Text, ep.EndPointPosition, idxEnd - ep.EndPointPosition).Success)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the base class copy: the first uppercase letter or digit means true, any
        /// other letter means false, and the end of the text means true.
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
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the four options are stored; the abbreviation list and the check delegate are
            // not.
            base.GetObjectData(info, context);

            info.AddValue("NewlineMarksSentenceEnd", NewlineMarksSentenceEnd);
            info.AddValue("SemicolonMarksSentenceEnd", SemicolonMarksSentenceEnd);
            info.AddValue("SentenceMustBeginWithCapitalLetter", SentenceMustBeginWithCapitalLetter);
            info.AddValue("WhitespaceAfterSentenceEnd", WhitespaceAfterSentenceEnd);
        }
    }
}
