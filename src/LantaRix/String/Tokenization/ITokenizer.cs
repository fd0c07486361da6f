using System;
using System.Collections.Generic;

namespace LantaRix.String.Tokenization
{
  public abstract class ITokenizer
  {
    /// <summary>
    /// Indicates how to tokenize whitespace characters. If value of this property is true, whitespace
    /// characters will be tokenized, otherwise whitespace characters will be ignored.
    /// </summary>
    public bool TokenizeWhitespace { get; set; }
    public TokenMatch StartTokenize(string text)
    {
      return StartTokenize(text, 0);
    }

    /// <summary>
    /// Text is set after StartTokenizeInternal, so implementations must not depend on match.Text
    /// while building the match.
    /// </summary>
    public TokenMatch StartTokenize(string text, int offset)
    {
      TokenMatch match = StartTokenizeInternal(text, offset);
      match.Text = text;
      return match;
    }

    protected abstract TokenMatch StartTokenizeInternal(string text, int offset);

    public abstract bool GetNextToken(TokenMatch match);

    public virtual void EndTokenize()
    {
    }

    /// <summary>
    /// Counts tokens in the specified text.
    /// </summary>
    /// <param name="text">Text to be counted for tokens.</param>
    /// <returns>Number of tokens in the text.</returns>
    public int CountTokens(string text)
    {
      int count = 0;

      TokenMatch match = StartTokenize(text);
      while (GetNextToken(match))
      {
        count++;
      }

      return count;
    }

    /// <summary>
    /// Tokenizes a given input text into a series of tokens.
    /// </summary>
    /// <param name="text">The text to be tokenized.</param>
    /// <returns>A series of tokens extracted from the input text.</returns>
    public virtual List<Token> Tokenize(string text)
    {
      List<Token> list = new List<Token>();

      TokenMatch match = StartTokenize(text);
      while (GetNextToken(match))
      {
        list.Add(match.Token);
      }

      return list;
    }

    /// <summary>
    /// Tokenizes a given input text into a series of tokens. Tokenization considers only words or numbers, and ignores all other characters.
    /// </summary>
    /// <param name="text">The text to be tokenized.</param>
    /// <returns>A series of tokens extracted from the input text.</returns>
    public virtual List<Token> TokenizeWords(string text)
    {
      List<Token> list = new List<Token>();

      TokenMatch match = StartTokenize(text);
      while (GetNextToken(match))
      {
        // Filters each token after matching. Words are not re-split.
        if (TokenTester.IsWordOrNumber(match.Value))
          list.Add(match.Token);
      }

      return list;
    }
  }
}
