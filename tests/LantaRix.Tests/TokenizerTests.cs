/*
 * Covers TokenizerFast, TokenizerSplit, Tokenizer and CroTokenizer.Instance, along with
 * UrlRegexGenerator and TokenTester. Each case tokenizes short Croatian text and compares the
 * token values, often together with each token's start index in the input.
 */
using System.Collections.Generic;
using System.Linq;
using CroNERC.Core.Preprocessing.Tokenization;
using LantaRix.String.Tokenization;
using NLPCommonCode.LantaRix.String.Tokenization;
using Xunit;

namespace LantaRix.Tests
{
    public class TokenizerTests
    {
        /// <summary>
        /// Renders each token as value@offset so one assertion checks both.
        /// </summary>
        private static IEnumerable<string> Show(List<Token> tokens)
        {
            return tokens.Select(t => t.Value + "@" + t.Offset);
        }

        [Fact]
        public void TokenizerFastGivesTokensWithOffsets()
        {
            TokenizerFast tokenizer = new TokenizerFast();
            string text = "Idem u Zagreb, 12.5 km daleko...";

            // "12.5" stays one token, "..." stays together, and the comma after Zagreb is its own
            // token at 13.
            Assert.Equal(new[] { "Idem@0", "u@5", "Zagreb@7", ",@13", "12.5@15", "km@20", "daleko@23", "...@29" }, Show(tokenizer.Tokenize(text)));
            // TokenizeWords keeps words and numbers but drops punctuation, while CountTokens
            // counts all 8 tokens.
            Assert.Equal(new[] { "Idem", "u", "Zagreb", "12.5", "km", "daleko" }, tokenizer.TokenizeWords(text).Select(t => t.Value));
            Assert.Equal(8, tokenizer.CountTokens(text));
        }

        [Fact]
        public void TokenizerFastKeepsWhitespaceWhenAsked()
        {
            TokenizerFast tokenizer = new TokenizerFast() { TokenizeWhitespace = true };

            // With TokenizeWhitespace, the run " \n " becomes one token at offset 4 instead of
            // being skipped.
            Assert.Equal(new[] { "Prvi@0", " \n @4", "red@7", ".@10" }, Show(tokenizer.Tokenize("Prvi \n red.")));
        }

        [Fact]
        public void TokenizerFastJoinsWordsNumbersAndHosts()
        {
            TokenizerFast tokenizer = new TokenizerFast();

            // "A-1", "žuta-Kuća" and the www host stay whole, while "plavo-crveno" splits into
            // three tokens and "x.com" splits at its dot.
            Assert.Equal(new[] { "Vidi", "www.fer.hr", "i", "A-1", "te", "1,000", "Kn", "ili", "žuta-Kuća", "." },
                tokenizer.Tokenize("Vidi www.fer.hr i A-1 te 1,000 Kn ili žuta-Kuća.").Select(t => t.Value));
            Assert.Equal(new[] { "plavo", "-", "crveno", "i", "x", ".", "com" }, tokenizer.Tokenize("plavo-crveno i x.com").Select(t => t.Value));
        }

        [Fact]
        public void TokenizerSplitSplitsOnSeparatorsOnly()
        {
            // By default only whitespace separates, so punctuation stays inside tokens. With ";"
            // as the separator, spaces stay inside tokens and the empty piece between ";;" gives
            // no token.
            Assert.Equal(new[] { "a,b@2", "cc.@6", "d@12" }, Show(new TokenizerSplit().Tokenize("  a,b\tcc.\r\n d ")));
            Assert.Equal(new[] { "a@0", "b c@2" }, Show(new TokenizerSplit(";").Tokenize("a;b c;;")));
        }

        [Fact]
        public void TokenizerKeepsUrlsAndEmailsWhole()
        {
            Tokenizer tokenizer = new Tokenizer();
            string text = "Pišite na ivan.horvat@fer.hr ili vidi http://www.fer.hr/studij danas.";

            // URLs and e-mail addresses stay whole; with DetectUrlAndEmail off they break into
            // words and single punctuation marks.
            Assert.Equal(new[] { "Pišite", "na", "ivan.horvat@fer.hr", "ili", "vidi", "http://www.fer.hr/studij", "danas", "." },
                tokenizer.Tokenize(text).Select(t => t.Value));

            tokenizer.DetectUrlAndEmail = false;
            Assert.Equal(new[] { "Pišite", "na", "ivan", ".", "horvat", "@", "fer", ".", "hr", "ili", "vidi", "http", ":", "/", "/", "www", ".", "fer", ".", "hr", "/", "studij", "danas", "." },
                tokenizer.Tokenize(text).Select(t => t.Value));
        }

        [Fact]
        public void TokenizerOptionsDropPunctuationAndOtherCharacters()
        {
            Tokenizer tokenizer = new Tokenizer() { TokenizePunctuations = false, TokenizeOtherCharacters = false };

            // The comma, the "!" and the dot after "A.B" are dropped, but dots inside initials and
            // numbers stay.
            Assert.Equal(new[] { "A.B", "je", "došao", "3.5", "puta" }, tokenizer.Tokenize("A.B. je došao, 3.5 puta!").Select(t => t.Value));
        }

        [Fact]
        public void UrlRegexOptionsDecideWhatIsAUrl()
        {
            UrlRegexGenerator generator = new UrlRegexGenerator();
            // The pattern is anchored here to match whole strings. By default an unlisted
            // top-level domain fails until RestrictTopLevelDomains is off, and ProtocolObligatory
            // then demands a scheme.
            Assert.Matches("^" + generator.GetUrlRegexString() + "$", "www.fer.hr");
            Assert.DoesNotMatch("^" + generator.GetUrlRegexString() + "$", "primjer.xyz");

            generator.RestrictTopLevelDomains = false;
            Assert.Matches("^" + generator.GetUrlRegexString() + "$", "primjer.xyz");

            generator.ProtocolObligatory = true;
            Assert.DoesNotMatch("^" + generator.GetUrlRegexString() + "$", "www.fer.hr");
            Assert.Matches("^" + generator.GetUrlRegexString() + "$", "https://www.fer.hr");
        }

        [Fact]
        public void TokenTesterClassifiesTokens()
        {
            // IsNumber accepts "12-abc" but not "12.abc" or "a12", IsInitials rejects a trailing
            // dot, and IsPunctuation accepts "?!." but not ",".
            Assert.True(TokenTester.IsNumber("12.5"));
            Assert.True(TokenTester.IsNumber("12-abc"));
            Assert.False(TokenTester.IsNumber("12.abc"));
            Assert.False(TokenTester.IsNumber("a12"));
            Assert.True(TokenTester.IsInitials("A.B"));
            Assert.False(TokenTester.IsInitials("A.B."));
            Assert.True(TokenTester.IsWord("a1"));
            Assert.False(TokenTester.IsWord("123"));
            Assert.True(TokenTester.IsPunctuation("?!."));
            Assert.False(TokenTester.IsPunctuation(","));
        }

        [Fact]
        public void CroTokenizerTokenizesText()
        {
            // Offsets count characters, so "vode" starts at 5 after the four-letter "Čaša" and a
            // space.
            Assert.Equal(new[] { "Čaša@0", "vode@5", "!@9" }, Show(CroTokenizer.Instance.Tokenize("Čaša vode!")));
        }
    }
}
