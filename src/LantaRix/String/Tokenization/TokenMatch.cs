using System;

namespace LantaRix.String.Tokenization
{
  /// <summary>
  /// Token match class which holds match information.
  /// </summary>
  public abstract class TokenMatch
  {
    public string Text
    {
      get;
      set;
    }

    public Token Token
    {
      get;
      set;
    }

    /// <summary>
    /// Throws NullReferenceException when Token is null, as after a failed Tokenizer.GetNextToken.
    /// </summary>
    public string Value
    {
      get
      {
        return this.Token.Value;
      }
    }

    public TokenMatch()
    {
      Text = "";
    }
  }
}
