/*
 * Static predicates that classify token strings, with the regexes built once in the static
 * constructor. On an empty string, IsWord and IsWordOrNumber return false, while the whitespace,
 * separator and punctuation predicates return true.
 */
using System.Text.RegularExpressions;
using System;

namespace LantaRix.String.Tokenization
{
    public static class TokenTester
    {
        private static Regex regInitials;
        private static Regex regNumber;

        static TokenTester()
        {
            // Initials are a letter followed by one or more dot-letter pairs: "J.R" matches, while
            // "J.R." (with its trailing dot) and "J" do not.
            regInitials = new Regex(@"^\p{L}([.]\p{L})+$", RegexOptions.Singleline | RegexOptions.Compiled);
            // A number starts with a digit, followed by word characters or by a ., ,, / or - that
            // precedes a word character. The lookbehind rejects strings ending in ., , or / plus
            // letters: "12.5", "3rd" and "1-a" match, but "1.a" does not.
            regNumber = new Regex(@"^(\d(\d|([.,/-]\w)|\w)*(?<![.,/]\p{L}+))$", RegexOptions.Singleline | RegexOptions.Compiled);
        }

        public static bool IsWord(string val)
        {
            for (int i = 0; i < val.Length; i++)
                if (char.IsLetter(val[i]))
                    return true;
            return false;
        }

        public static bool IsWordOrNumber(string val)
        {
            for (int i = 0; i < val.Length; i++)
                if (char.IsLetterOrDigit(val[i]))
                    return true;
            return false;
        }

        public static bool IsNotWordOrNumber(string val)
        {
            return ! IsWordOrNumber(val);
        }

        public static bool IsInitials(string val)
        {
            return regInitials.IsMatch(val);
        }

        public static bool IsNumber(string val)
        {
            return regNumber.IsMatch(val);
        }

        public static bool IsDate(string val)
        {
            DateTime dt;
            // Parsing follows the current culture, so the result depends on the machine's
            // settings.
            return DateTime.TryParse(val, out dt);
        }

        public static bool IsNewline(string val)
        {
            return val.IndexOf('\n') >= 0;
        }

        public static bool IsWhitespace(string val)
        {
            for (int i = 0; i < val.Length; i++)
                if (!char.IsWhiteSpace(val[i]))
                    return false;
            return true;
        }

        public static bool IsSeparator(string val)
        {
            // The Unicode separator category excludes tabs and newlines, so "\t" is false here
            // although IsWhitespace accepts it.
            for (int i = 0; i < val.Length; i++)
                if (!char.IsSeparator(val[i]))
                    return false;
            return true;
        }

        public static bool IsWhitespaceOrSeparator(string val)
        {
            for (int i = 0; i < val.Length; i++)
                if (!char.IsWhiteSpace(val[i]) && !char.IsSeparator(val[i]))
                    return false;
            return true;
        }

        public static bool IsPunctuation(string val)
        {
            // Only ., ! and ? count; commas, semicolons and brackets make this false.
            for (int i = 0; i < val.Length; i++)
                if (val[i] != '.' && val[i] != '!' && val[i] != '?')
                    return false;
            return true;
        }
    }
}
