/*
 * Checks how SentenceSplitter handles text after the last sentence end, trailing punctuation and
 * empty input, with sentence and token offsets counted from the start of the whole input.
 */
using System.Collections.Generic;
using System.Linq;
using CroNERC.Core.Preprocessing.SentenceSplitting;
using Xunit;

namespace LantaRix.Tests
{
    public class SentenceSplitterTests
    {
        [Fact]
        public void TextAfterTheLastEndIsTheLastSentence()
        {
            List<SentenceInfo> sentences = new SentenceSplitter().GetSentences("Ovo je test. Drugi dio bez točke");

            Assert.Equal(new[] { "Ovo je test.", " Drugi dio bez točke" }, sentences.Select(s => s.Text));
            Assert.Equal(new[] { 0, 12 }, sentences.Select(s => s.StartPosition));
            // The second sentence starts at 12, the space after "test.", and its tokens sit at 13,
            // 19, 23 and 27 of the full text rather than of the sentence.
            Assert.Equal(new[] { 13, 19, 23, 27 }, sentences[1].Tokens.Select(t => t.Offset));
        }

        [Fact]
        public void TrailingPunctuationAloneIsNoSentence()
        {
            Assert.Single(new SentenceSplitter().GetSentences("Ovo je test.\n ... "));
            Assert.Empty(new SentenceSplitter().GetSentences(""));
        }
    }
}
