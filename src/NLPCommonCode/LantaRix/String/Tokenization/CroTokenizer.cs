/*
 * Wraps a TokenizerFast behind one lazily created instance and exposes only Tokenize, which passes
 * the text straight to that tokenizer and returns its token list.
 */
namespace NLPCommonCode.LantaRix.String.Tokenization
{
    using System.Collections.Generic;

    using global::LantaRix.String.Tokenization;

    public class CroTokenizer
    {
        // singleton class instance
        private static CroTokenizer instance;

        public static CroTokenizer Instance
        {
            get
            {
                // The instance is built on the first read of Instance and reused after that; the
                // private constructor leaves this getter as the only way to get one.
                if (instance == null)
                {
                    instance = new CroTokenizer();
                }
                return instance;
            }
        }

        private ITokenizer tokenizer;

        private CroTokenizer()
            : base()
        {
            this.tokenizer = new TokenizerFast();            
        }

        public List<Token> Tokenize(string text)
        {
            return this.tokenizer.Tokenize(text);
        }
    }
}
