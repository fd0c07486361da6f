/*
 * Splits a string into tokens one call at a time with a hand-run state machine. GetNextToken
 * restores its positions from the match, classifies each character through CharToRe2C, and steps
 * through the State cases until Emit returns a token or end of text returns false. The local
 * marker m2 and the accept level record where a shorter token was last complete. When a longer
 * pattern such as a domain, port or path fails, Backtrack returns there, and BackUp also drops a
 * trailing separator. The Next* helpers pick each following state, and the domain states build
 * lowercase candidates that are checked against DomainEndings.
 */
using System;
using System.Globalization;

namespace LantaRix.String.Tokenization
{
    /// <summary>
    /// A Tokenizer that tokenizes a string. It runs a state machine built from re2c rules
    /// that recognizes words, numbers, host names with known domain endings, paths and
    /// runs of sentence punctuation.
    /// </summary>
    public sealed class TokenizerFast : ITokenizer
    {
        /// <summary>
        /// Non-ASCII characters are coded as 128 plus their UnicodeCategory value, so these codes
        /// can never clash with an ASCII code from 0 to 127. They run from 128 for UppercaseLetter
        /// to 132 for OtherLetter, with 139 for SpaceSeparator and 142 for Control. The letter
        /// range 128 to 132 also takes in titlecase and modifier letters.
        /// </summary>
        private const int UppercaseLetterCode = 128 + (int)UnicodeCategory.UppercaseLetter;
        private const int LowercaseLetterCode = 128 + (int)UnicodeCategory.LowercaseLetter;
        private const int OtherLetterCode = 128 + (int)UnicodeCategory.OtherLetter;
        private const int SpaceSeparatorCode = 128 + (int)UnicodeCategory.SpaceSeparator;
        private const int ControlCode = 128 + (int)UnicodeCategory.Control;

        /// <summary>
        /// Every entry is lowercase ASCII with at least two letters, so a single letter after a dot
        /// can begin a candidate through IsDomainPrefix but never completes one. IsDomainEnding
        /// needs an exact match, while IsDomainPrefix needs a strictly longer entry with the same
        /// start.
        /// </summary>
        private static readonly string[] DomainEndings =
        {
            "ad", "al", "am", "at", "az",
            "ba", "be", "bg", "biz", "by",
            "ch", "com", "cy", "cz",
            "de", "dk",
            "edu", "ee", "es",
            "fi", "fo", "fr",
            "ge", "gi", "gov", "gr",
            "hr", "hu",
            "ie", "im", "info", "is", "it",
            "je", "jp",
            "li", "lt", "lu", "lv",
            "md", "mil", "mt",
            "net", "nl", "no",
            "org",
            "pl", "pt",
            "ro", "ru",
            "se",
            "ua", "uk",
            "yu"
        };

        public TokenizerFast()
        {
            // Whitespace runs are skipped rather than returned as tokens unless TokenizeWhitespace
            // is set to true. GetNextToken reads the flag once at the start of each call.
            TokenizeWhitespace = false;
        }

        /// <summary>
        /// Carries scan state between GetNextToken calls. P is the position to resume from, L is
        /// the start of the next token, and M is the marker that GetNextToken copies into its m2
        /// local. Ctx is written back with the others; within GetNextToken only BackUp assigns it.
        /// </summary>
        private class TokenizerFastMatch : TokenMatch
        {
            public int P { get; set; }
            public int M { get; set; }
            public int L { get; set; }
            public int Ctx { get; set; }
        }

        /// <summary>
        /// There is one case per machine state. The Ascii and Unicode word states record whether
        /// the last character was a digit, an uppercase letter or a lowercase letter, which decides
        /// what may follow a hyphen. AsciiLowerOnly means every character so far was an ASCII
        /// lowercase letter, the only case in which ':' may start a scheme.
        /// </summary>
        private enum State
        {
            Start,
            Whitespace,
            WhitespaceEnd,
            Punctuation,
            Single,
            EndOfText,
            Emit,
            Backtrack,
            BackUp,
            Extra,
            DashWord,
            Word,
            WordLoop,
            Tail,
            AsciiDigit,
            AsciiUpper,
            AsciiLower,
            AsciiLowerOnly,
            AsciiDashAfterDigit,
            AsciiDashAfterUpper,
            AsciiDashAfterLower,
            Scheme,
            UnicodeDigit,
            UnicodeUpper,
            UnicodeLower,
            UnicodeOther,
            UnicodeDashAfterDigit,
            UnicodeDashAfterUpper,
            UnicodeDashAfterLower,
            UnicodeDot,
            UnicodeDomain,
            UnicodeDomainDot,
            Number,
            NumberDash,
            NumberDot,
            NumberSeparator,
            NumberGroup,
            NumberGroupDash,
            Dot,
            DomainDot,
            HostDot,
            HostDomainDot,
            DomainLetter,
            DomainEnd,
            DomainDash,
            Port,
            PortDigits,
            PathSlash,
            PathSymbol,
            PathWord,
            PathDot
        }

        protected override TokenMatch StartTokenizeInternal(string text, int offset)
        {
            // All four positions start at offset, so the first token begins there. GetNextToken
            // reads the text from the match's Text property, which is not set here.
            TokenizerFastMatch m = new TokenizerFastMatch();
            m.P = m.M = m.L = m.Ctx = offset;
            return m;
        }

        /// <summary>
        /// Gets the next token.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <returns></returns>
        public override bool GetNextToken(TokenMatch match)
        {
            // A match of another TokenMatch type fails the cast and, like a match with no text,
            // makes the call return false at once.
            TokenizerFastMatch m = (match as TokenizerFastMatch);
            if (m == null || m.Text == null)
                return false;

            // Positions are copied into locals and written back only in Emit. A call that reaches
            // end of text therefore leaves the match unchanged, and every later call returns false
            // again.
            int p = m.P;
            int m2 = m.M;
            int l = m.L;
            int ctx = m.Ctx;

            string s = m.Text;
            bool tokenizeWhitespace = TokenizeWhitespace;

            State state = State.Start;
            // accept records how the marker was last set. At 0 or 1 the token may end right at m2.
            // At 2, m2 lies just after a separator (dot, dash, colon, slash or path symbol), and
            // BackUp drops that separator.
            int accept = 0;
            int code = 0;
            // first stays true only until the character after the token's opening character is
            // examined. This is how a one-character word followed by a dot, such as "J.", reaches
            // HostDot instead of Dot.
            bool first = false;
            bool host = false;
            // domain holds the lowercase letters gathered after a dot while they can still form an
            // entry of DomainEndings. host is true when the dot followed a one-character opening
            // word.
            string domain = null;

            while (true)
            {
                switch (state)
                {
                    case State.Start:
                        accept = 0;
                        first = true;
                        // Start does not advance p. The state chosen here consumes the current
                        // character first, so the classifying character is part of the token.
                        // Digits go straight to Number, not AsciiDigit; ASCII uppercase goes to
                        // AsciiUpper and lowercase to AsciiLowerOnly.
                        code = CharToRe2C(s, p);
                        if (code == 0)
                            state = State.EndOfText;
                        else if (IsWhitespace(code))
                            state = State.Whitespace;
                        else if (code == '!' || code == '.' || code == '?')
                            state = State.Punctuation;
                        else if (code == '-' || code == '_')
                            state = State.DashWord;
                        else if (IsDigit(code))
                            state = State.Number;
                        else if (IsUpper(code))
                            state = State.AsciiUpper;
                        else if (IsLower(code))
                            state = State.AsciiLowerOnly;
                        else if (code == UppercaseLetterCode)
                            state = State.UnicodeUpper;
                        else if (code == LowercaseLetterCode)
                            state = State.UnicodeLower;
                        else if (IsUnicodeLetter(code))
                            state = State.UnicodeOther;
                        else
                            state = State.Single;
                        break;

                    // eat spaces
                    case State.Whitespace:
                        // p advances before the next code is read, so the run always contains the
                        // character that Start saw.
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (!IsWhitespace(code))
                            state = State.WhitespaceEnd;
                        break;

                    case State.WhitespaceEnd:
                        // When whitespace is tokenized, l still points at the first space, so the
                        // emitted token is the whole run. Otherwise l jumps past the run and
                        // scanning starts over.
                        if (tokenizeWhitespace)
                        {
                            state = State.Emit;
                            break;
                        }
                        // loop at spaces
                        l = p;
                        state = State.Start;
                        break;

                    case State.Punctuation:
                        // A whole run of sentence marks becomes one token, so "?!" or "..." is
                        // emitted once. The run ends at the first other character or at end of
                        // text, where code is 0.
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (code != '!' && code != '.' && code != '?')
                            state = State.Emit;
                        break;

                    case State.Single:
                        // Any character with no other rule becomes a one-character token. This
                        // includes ASCII control characters other than tab, LF and CR.
                        p += 1;
                        state = State.Emit;
                        break;

                    // handle the end of the string
                    case State.EndOfText:
                        p += 1;
                        // Clearing Token leaves no earlier token on the match after false is
                        // returned. A NUL character inside the text also maps to code 0 and so
                        // ends tokenization here too.
                        m.Token = null;
                        return false;

                    case State.Emit:
                        {
                            // The token spans l to p, and Offset is l as an index into the whole
                            // text. l then moves to p so the next call starts right after this
                            // token.
                            Token t = new Token { Value = s.Substring(l, p - l), Offset = l };
                            l = p;
                            m.Token = t;
                            m.P = p;
                            m.M = m2;
                            m.L = l;
                            m.Ctx = ctx;
                            return true;
                        }

                    // return to the last accepted position
                    case State.Backtrack:
                        // Here the longer pattern has failed, and accept 0 and 1 behave alike: the
                        // token ends exactly at the marker. In "end. Next", m2 was set on the dot
                        // while scanning "end"; Dot then finds a space and backtracks, and "end"
                        // is emitted.
                        p = m2;
                        state = accept > 1 ? State.BackUp : State.Emit;
                        break;

                    // the accepted position lies one before the marker
                    case State.BackUp:
                        // Example: in "J.R. ", HostDomainDot sets m2 after the second dot and the
                        // space fails NextHostStart. Backtrack moves p to m2, and this step moves
                        // it back one, so the token is "J.R" and the dot is left for the next
                        // call.
                        p -= 1;
                        ctx = p;
                        m2 = p;
                        state = State.Emit;
                        break;

                    case State.Extra:
                        // Extra handles a character that cannot extend the pattern when the text
                        // before it is complete. p moves forward here and BackUp moves it back, so
                        // the token ends just before that character, as with the space after
                        // "example.com ".
                        p += 1;
                        state = State.BackUp;
                        break;

                    case State.DashWord:
                        // A leading '-' or '_' stays a token by itself unless the word characters
                        // after it later reach an accepting state. m2, set just after the dash, is
                        // the fallback point.
                        accept = 1;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextWord(code);
                        break;

                    case State.Word:
                        // Word never moves m2, so its characters stay in the token only if a later
                        // state accepts. Otherwise NextWord backtracks to the marker. For "abc-def
                        // " the marker stays on the hyphen and the token is "abc".
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = NextWord(code);
                        break;

                    case State.WordLoop:
                        // Unlike Word, WordLoop moves m2 with each character, so the token may end
                        // anywhere inside it. ASCII letters and digits keep the state, '-' or '_'
                        // fall into Word, a dot goes to Dot, and a non-ASCII letter switches to
                        // Tail.
                        accept = 0;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        if (code == '-' || code == '_')
                            state = State.Word;
                        else if (code == '.')
                            state = State.Dot;
                        else if (!IsAsciiLetterOrDigit(code))
                            state = IsUnicodeLetter(code) ? State.Tail : State.Emit;
                        break;

                    case State.Tail:
                        // Tail takes letters of any kind and ASCII digits, then emits at the first
                        // other character. It never continues past '-', '.' or '_'.
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (!IsLetterOrDigit(code))
                            state = State.Emit;
                        break;

                    case State.AsciiDigit:
                    case State.AsciiUpper:
                    case State.AsciiLower:
                    case State.AsciiLowerOnly:
                        // Each step extends the accepted token by one character, since m2 follows
                        // p. NextAsciiWord picks the next state from the character now at p and
                        // from the kind of character before it.
                        accept = 0;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextAsciiWord(state, code, first);
                        first = false;
                        break;

                    case State.AsciiDashAfterDigit:
                    case State.AsciiDashAfterUpper:
                    case State.AsciiDashAfterLower:
                        p += 1;
                        code = CharToRe2C(s, p);
                        // A hyphen joins its two sides only when CanFollowDash allows it.
                        // "abc-Def" and "ABC-def" continue in WordLoop. "abc-def" falls to Word
                        // and backtracks to the hyphen unless a dot leads on to an ending.
                        if (!CanFollowDash(state, code))
                            state = NextWord(code);
                        else
                            state = IsUnicodeLetter(code) ? State.Tail : State.WordLoop;
                        break;

                    // "://" after a scheme name
                    case State.Scheme:
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (code != '/')
                        {
                            state = State.Backtrack;
                            break;
                        }
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (code != '/')
                        {
                            state = State.Backtrack;
                            break;
                        }
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = code == '.' ? State.Backtrack : NextWord(code);
                        break;

                    case State.UnicodeDigit:
                    case State.UnicodeUpper:
                    case State.UnicodeLower:
                    case State.UnicodeOther:
                        // These states extend the token the same way as the ASCII word states. The
                        // difference is that NextUnicodeWord ends the token at a dot unless the
                        // dot directly follows the opening character.
                        accept = 0;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextUnicodeWord(state, code, first);
                        first = false;
                        break;

                    case State.UnicodeDashAfterDigit:
                    case State.UnicodeDashAfterUpper:
                    case State.UnicodeDashAfterLower:
                        p += 1;
                        code = CharToRe2C(s, p);
                        // Unlike the ASCII dash states, a refused character here backtracks
                        // straight to the hyphen instead of trying Word.
                        state = CanFollowDash(state, code) ? State.Tail : State.Backtrack;
                        break;

                    case State.UnicodeDot:
                        // Each segment after the dot must be exactly one letter. A second letter
                        // or digit, or end of text, backtracks to the marker. So "É.B. " becomes
                        // "É.B" with the final dot dropped by BackUp, while "É.Bc" falls back to
                        // "É".
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = IsLetter(code) ? State.UnicodeDomain : State.Backtrack;
                        break;

                    case State.UnicodeDomain:
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (code == 0 || IsLetterOrDigit(code))
                            state = State.Backtrack;
                        else if (code == '.')
                            state = State.UnicodeDomainDot;
                        else
                            state = State.Extra;
                        break;

                    case State.UnicodeDomainDot:
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = IsLetter(code) ? State.UnicodeDomain : State.BackUp;
                        break;

                    case State.Number:
                        // Digits and ASCII letters stay in Number, so "3rd" or "10px" is one
                        // token. m2 follows each character, so a separator not followed by what it
                        // needs is left out.
                        accept = 0;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        if (code == ',' || code == '/')
                            state = State.NumberSeparator;
                        else if (code == '-')
                            state = State.NumberDash;
                        else if (code == '.')
                            state = State.NumberDot;
                        else if (code == '_')
                            state = State.Word;
                        else if (IsUnicodeLetter(code))
                            state = State.NumberGroup;
                        else if (!IsAsciiLetterOrDigit(code))
                            state = State.Emit;
                        break;

                    case State.NumberDash:
                        p += 1;
                        // After a hyphen, a digit returns to Number, as in "2010-2020", and a
                        // letter continues as a word. Other characters go through NextWord, which
                        // backtracks to the hyphen unless a dash, underscore or dot follows.
                        code = CharToRe2C(s, p);
                        if (IsDigit(code))
                            state = State.Number;
                        else if (IsUpper(code) || IsLower(code))
                            state = State.WordLoop;
                        else if (IsUnicodeLetter(code))
                            state = State.Tail;
                        else
                            state = NextWord(code);
                        break;

                    case State.NumberDot:
                        // A digit after the dot gives a decimal such as "3.14". Otherwise the dot
                        // may start a domain ending, as in "1.com ", or the scan backtracks to
                        // leave the number alone.
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (IsDigit(code))
                        {
                            state = State.Number;
                        }
                        else
                        {
                            state = NextDomainStart(code, out domain);
                            host = false;
                        }
                        break;

                    case State.NumberSeparator:
                        // A separator joins only when a digit follows: "1,000" and "3/4" stay
                        // whole, while "5, " backtracks to "5".
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = IsDigit(code) ? State.NumberGroup : State.Backtrack;
                        break;

                    case State.NumberGroup:
                        // Once a separator or a non-ASCII letter has been seen, the number
                        // continues here. Letters of any kind are kept, and '.' now acts as a
                        // group separator rather than starting a domain.
                        accept = 0;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        if (code == ',' || code == '.' || code == '/')
                            state = State.NumberSeparator;
                        else if (code == '-')
                            state = State.NumberGroupDash;
                        else if (!IsLetterOrDigit(code))
                            state = State.Emit;
                        break;

                    case State.NumberGroupDash:
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (IsDigit(code))
                            state = State.NumberGroup;
                        else if (IsLetter(code))
                            state = State.Tail;
                        else
                            state = State.Backtrack;
                        break;

                    case State.Dot:
                        // A plain dot sets no marker. If no domain ending follows, the token falls
                        // back to the marker left on the dot.
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = NextDomainStart(code, out domain);
                        host = false;
                        break;

                    case State.DomainDot:
                        // A dot after a complete ending is an accept point whose dot BackUp can
                        // drop. "example.com." yields "example.com", while "example.com.ua " goes
                        // on into a second ending and stays whole.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextDomainStart(code, out domain);
                        host = false;
                        break;

                    case State.HostDot:
                        // HostDot follows a one-character opening word. Unlike Dot, NextHostStart
                        // lets an uppercase or non-ASCII letter start the next segment, so
                        // single-letter groups such as "J.R." can join.
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = NextHostStart(code, out domain);
                        host = true;
                        break;

                    case State.HostDomainDot:
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextHostStart(code, out domain);
                        host = true;
                        break;

                    case State.DomainLetter:
                        // domain grows one lowercase letter at a time while it is still the start
                        // of some entry, and the exact match is tested before the prefix. After
                        // "example.", the letters c, o, m give "c" and "co" (prefixes), then "com"
                        // (an ending), which leads to DomainEnd. With "example.cx " the string
                        // "cx" is neither, so Word takes over and the space backtracks to
                        // "example".
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (IsLower(code) && domain != null)
                        {
                            string ending = domain + (char)code;
                            if (IsDomainEnding(ending))
                            {
                                state = State.DomainEnd;
                            }
                            else if (IsDomainPrefix(ending))
                            {
                                domain = ending;
                                host = false;
                            }
                            else
                            {
                                state = State.Word;
                            }
                        }
                        else if (host)
                        {
                            // In a host segment any single letter is allowed, and NextHostLetter
                            // then expects a separator. Another ASCII letter or digit turns the
                            // run into a plain Word.
                            state = NextHostLetter(code);
                        }
                        else
                        {
                            state = NextWord(code);
                        }
                        break;

                    case State.DomainEnd:
                        // After a complete ending, a dot, a hyphen or underscore, a slash, or a
                        // colon continues into another ending, a dash accept, a path or a port.
                        // Another ASCII letter or digit means the ending was only part of a longer
                        // word. End of text or a non-ASCII letter backtracks, and any other
                        // character ends the token just before it through Extra.
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (code == 0 || IsUnicodeLetter(code))
                            state = State.Backtrack;
                        else if (code == '-' || code == '_')
                            state = State.DomainDash;
                        else if (code == '.')
                            state = State.DomainDot;
                        else if (code == '/')
                            state = State.PathSlash;
                        else if (code == ':')
                            state = State.Port;
                        else if (IsAsciiLetterOrDigit(code))
                            state = State.Word;
                        else
                            state = State.Extra;
                        break;

                    case State.DomainDash:
                        // A hyphen after an ending stays only if the word that follows later
                        // reaches an accept. Otherwise BackUp drops it and the token ends with the
                        // ending.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextWord(code);
                        break;

                    case State.Port:
                        // A colon after an ending needs at least one digit, or BackUp drops the
                        // colon. "example.com:8080 " stays one token, and a slash after the digits
                        // continues into a path.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = IsDigit(code) ? State.PortDigits : State.BackUp;
                        break;

                    case State.PortDigits:
                        // Digits loop here without moving the marker. A letter right after them
                        // backtracks past both digits and colon, so "example.com:80x" yields
                        // "example.com".
                        p += 1;
                        code = CharToRe2C(s, p);
                        if (IsDigit(code))
                            break;
                        if (code == '/')
                            state = State.PathSlash;
                        else if (code == 0 || IsLetter(code))
                            state = State.Backtrack;
                        else
                            state = State.Extra;
                        break;

                    case State.PathSlash:
                        // Each slash is an accept point whose slash BackUp can drop. A dot right
                        // after a slash goes to Extra, so the token ends after the slash and the
                        // dot is left for the next call.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextPath(code, State.Extra);
                        break;

                    case State.PathSymbol:
                        // Like a slash, a path symbol is an accept point. A dot after it goes to
                        // PathDot instead of ending the token.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = NextPath(code, State.PathDot);
                        break;

                    case State.PathWord:
                        // Letters and digits in a path do not move the marker. The token ends
                        // through Extra at the first character outside the path set, or falls back
                        // to the last slash, symbol or dot on end of text or a non-ASCII letter.
                        p += 1;
                        code = CharToRe2C(s, p);
                        state = NextPath(code, State.PathDot);
                        break;

                    case State.PathDot:
                        // A dot inside a path must be followed by a path symbol, letter or digit.
                        // Otherwise BackUp drops it, so a sentence-ending dot after a URL is not
                        // part of the token.
                        accept = 2;
                        p += 1;
                        m2 = p;
                        code = CharToRe2C(s, p);
                        state = (IsPathSymbol(code) || IsAsciiLetterOrDigit(code)) ? State.PathWord : State.BackUp;
                        break;
                }
            }
        }

        /// <summary>
        /// Shared continuation for word-like runs. ASCII letters, digits, '-' and '_' continue a
        /// Word, and a dot may start a domain ending. Anything else, end of text (code 0) included,
        /// backtracks to the marker.
        /// </summary>
        private static State NextWord(int code)
        {
            if (code == '-' || code == '_' || IsAsciiLetterOrDigit(code))
                return State.Word;
            if (code == '.')
                return State.Dot;
            return State.Backtrack;
        }

        /// <summary>
        /// The hyphen states remember the kind of the character before the hyphen for
        /// CanFollowDash; AsciiLower and AsciiLowerOnly both map to AsciiDashAfterLower. A
        /// non-ASCII letter moves the word into the Unicode states. Any other character emits the
        /// token as scanned so far, ending before that character.
        /// </summary>
        private static State NextAsciiWord(State current, int code, bool first)
        {
            if (code == '-')
            {
                if (current == State.AsciiDigit)
                    return State.AsciiDashAfterDigit;
                if (current == State.AsciiUpper)
                    return State.AsciiDashAfterUpper;
                return State.AsciiDashAfterLower;
            }
            if (code == '.')
                return first ? State.HostDot : State.Dot;
            // Only an all-lowercase ASCII run can become a URL scheme. "Http:" and "h2:" never
            // reach Scheme, and both end before the colon.
            if (code == ':' && current == State.AsciiLowerOnly)
                return State.Scheme;
            if (IsDigit(code))
                return State.AsciiDigit;
            if (IsUpper(code))
                return State.AsciiUpper;
            if (IsLower(code))
                return current == State.AsciiLowerOnly ? State.AsciiLowerOnly : State.AsciiLower;
            if (code == '_')
                return State.Word;
            if (code == UppercaseLetterCode)
                return State.UnicodeUpper;
            if (code == LowercaseLetterCode)
                return State.UnicodeLower;
            if (IsUnicodeLetter(code))
                return State.UnicodeOther;
            return State.Emit;
        }

        /// <summary>
        /// Both ASCII and non-ASCII letters keep their case class here. Only ASCII digits count as
        /// digits. A hyphen after an uncased letter, or a dot anywhere but right after the opening
        /// character, ends the token.
        /// </summary>
        private static State NextUnicodeWord(State current, int code, bool first)
        {
            if (code == '-')
            {
                if (current == State.UnicodeDigit)
                    return State.UnicodeDashAfterDigit;
                if (current == State.UnicodeUpper)
                    return State.UnicodeDashAfterUpper;
                if (current == State.UnicodeLower)
                    return State.UnicodeDashAfterLower;
                return State.Emit;
            }
            if (code == '.')
                return first ? State.UnicodeDot : State.Emit;
            if (IsDigit(code))
                return State.UnicodeDigit;
            if (IsUpper(code) || code == UppercaseLetterCode)
                return State.UnicodeUpper;
            if (IsLower(code) || code == LowercaseLetterCode)
                return State.UnicodeLower;
            if (IsUnicodeLetter(code))
                return State.UnicodeOther;
            return State.Emit;
        }

        /// <summary>
        /// Decides by the character before the hyphen. After a lowercase letter, only a digit or an
        /// uppercase letter (ASCII or not) may follow. After an uppercase letter, an ASCII letter
        /// or digit or a non-ASCII upper- or lowercase letter may follow. After a digit, the
        /// default case, any letter or digit may follow.
        /// </summary>
        private static bool CanFollowDash(State dash, int code)
        {
            switch (dash)
            {
                case State.AsciiDashAfterLower:
                case State.UnicodeDashAfterLower:
                    return IsDigit(code) || IsUpper(code) || code == UppercaseLetterCode;
                case State.AsciiDashAfterUpper:
                case State.UnicodeDashAfterUpper:
                    return IsAsciiLetterOrDigit(code) || code == UppercaseLetterCode || code == LowercaseLetterCode;
                default:
                    return IsLetterOrDigit(code);
            }
        }

        /// <summary>
        /// Starts a domain ending after a plain dot. Only an ASCII lowercase letter that begins
        /// some entry leads to DomainLetter; "c" qualifies as the start of "com". Other lowercase
        /// letters, uppercase letters, digits, '-' and '_' only continue as a word, and anything
        /// else backtracks.
        /// </summary>
        private static State NextDomainStart(int code, out string domain)
        {
            domain = null;
            if (IsLower(code))
            {
                domain = ((char)code).ToString();
                return IsDomainPrefix(domain) ? State.DomainLetter : State.Word;
            }
            if (code == '-' || code == '_' || IsDigit(code) || IsUpper(code))
                return State.Word;
            return State.Backtrack;
        }

        /// <summary>
        /// Host variant used after a one-character opening word. Any ASCII letter goes to
        /// DomainLetter, but domain is set only when a lowercase letter begins an entry; other
        /// letters are handled by the host branch there. A non-ASCII letter goes to UnicodeDomain,
        /// which allows only one-letter segments.
        /// </summary>
        private static State NextHostStart(int code, out string domain)
        {
            domain = null;
            if (IsLower(code))
            {
                string letter = ((char)code).ToString();
                if (IsDomainPrefix(letter))
                    domain = letter;
                return State.DomainLetter;
            }
            if (IsUpper(code))
                return State.DomainLetter;
            if (IsUnicodeLetter(code))
                return State.UnicodeDomain;
            if (code == '-' || code == '_' || IsDigit(code))
                return State.Word;
            return State.Backtrack;
        }

        /// <summary>
        /// Step after a single-letter host segment. A dot opens another segment, and '-' or '_' is
        /// a dash accept. A second ASCII letter or digit makes it a plain word. End of text or a
        /// non-ASCII letter backtracks, and any other character ends the token before it.
        /// </summary>
        private static State NextHostLetter(int code)
        {
            if (code == 0 || IsUnicodeLetter(code))
                return State.Backtrack;
            if (code == '-' || code == '_')
                return State.DomainDash;
            if (code == '.')
                return State.HostDomainDot;
            if (IsAsciiLetterOrDigit(code))
                return State.Word;
            return State.Extra;
        }

        /// <summary>
        /// dotState lets the caller decide what a dot means: right after a slash it ends the token
        /// through Extra, and elsewhere it becomes PathDot.
        /// </summary>
        private static State NextPath(int code, State dotState)
        {
            if (code == 0 || IsUnicodeLetter(code))
                return State.Backtrack;
            if (code == '.')
                return dotState;
            if (code == '/')
                return State.PathSlash;
            if (IsPathSymbol(code))
                return State.PathSymbol;
            if (IsAsciiLetterOrDigit(code))
                return State.PathWord;
            return State.Extra;
        }

        private static bool IsDomainEnding(string text)
        {
            // This is an exact, case-sensitive lookup; the candidates built by the domain states
            // contain only lowercase letters.
            return Array.IndexOf(DomainEndings, text) >= 0;
        }

        /// <summary>
        /// Returns true only if some entry is strictly longer than text and starts with it, so a
        /// complete ending such as "com" is not a prefix of itself. The whole list is scanned on
        /// each call.
        /// </summary>
        private static bool IsDomainPrefix(string text)
        {
            foreach (string ending in DomainEndings)
            {
                if (ending.Length > text.Length && ending.StartsWith(text, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        private static bool IsDigit(int code)
        {
            // These ASCII tests never match a non-ASCII character, because such characters arrive
            // as codes of 128 and above.
            return code >= '0' && code <= '9';
        }

        private static bool IsUpper(int code)
        {
            return code >= 'A' && code <= 'Z';
        }

        private static bool IsLower(int code)
        {
            return code >= 'a' && code <= 'z';
        }

        private static bool IsUnicodeLetter(int code)
        {
            // Matches codes 128 to 132, the five letter categories from UppercaseLetter to
            // OtherLetter. ASCII letters are not included.
            return code >= UppercaseLetterCode && code <= OtherLetterCode;
        }

        private static bool IsAsciiLetterOrDigit(int code)
        {
            return IsDigit(code) || IsUpper(code) || IsLower(code);
        }

        private static bool IsLetter(int code)
        {
            return IsUpper(code) || IsLower(code) || IsUnicodeLetter(code);
        }

        private static bool IsLetterOrDigit(int code)
        {
            return IsDigit(code) || IsLetter(code);
        }

        private static bool IsWhitespace(int code)
        {
            // ASCII tab, LF, CR and space count, plus any non-ASCII space separator or control
            // character. Other ASCII control characters, such as vertical tab, do not count and
            // become Single tokens.
            return code == '\t' || code == '\n' || code == '\r' || code == ' '
                || code == SpaceSeparatorCode || code == ControlCode;
        }

        private static bool IsPathSymbol(int code)
        {
            // Characters allowed inside a path in addition to letters, digits, '.' and '/'. Each
            // one is also an accept point through PathSymbol.
            return code == '!' || code == '#' || code == '%' || code == '&'
                || code == '-' || code == '=' || code == '?' || code == '@';
        }

        /// <summary>
        /// Maps a position to the code the state machine works on: 0 past the end, the character
        /// itself for ASCII, and 128 plus the Unicode category otherwise. For example 'é', a
        /// LowercaseLetter (category 1), becomes 129, which equals LowercaseLetterCode.
        /// </summary>
        static int CharToRe2C(string s, int pos)
        {
            if (pos >= s.Length)
                return 0;
            char c = s[pos];
            if (c <= 127)
                return c;
            return 128 + (int)char.GetUnicodeCategory(c);
        }
    }
}
