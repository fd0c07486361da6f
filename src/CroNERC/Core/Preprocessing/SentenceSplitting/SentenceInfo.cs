/*
 * Holds one sentence's text and its start position within a larger text, and tokenizes the
 * sentence only on first access to Tokens, caching the result.
 */
using System.Collections.Generic;
using NLPCommonCode.LantaRix.String.Tokenization;
using LantaRix.String.Tokenization;

namespace CroNERC.Core.Preprocessing.SentenceSplitting
{
    public class SentenceInfo
    {
        private List<Token> _Tokens;
        public string Text { get; set; }
        public int StartPosition { get; set; }

        public List<Token> Tokens
        {
            get
            {
                if (_Tokens == null)
                {
                    _Tokens = CroTokenizer.Instance.Tokenize(Text);
                    // The tokenizer only sees Text, so adding StartPosition turns its offsets into
                    // positions in the whole text; e.g. a token at 3 in a sentence starting at 40
                    // becomes 43.
                    _Tokens.ForEach(x => x.Offset += StartPosition);
                }
                return _Tokens;
            }
        }
    }
}
