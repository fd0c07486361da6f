/*
 * Splits text into maximal runs of characters outside a separator set, which defaults to space,
 * tab, carriage return and newline. Each token records its offset. The match object keeps the scan
 * position between calls, so callers use StartTokenize once and then GetNextToken until it returns
 * false.
 */
using System;
using LantaRix.Data;
using LantaRix.Data.Indexes;

namespace LantaRix.String.Tokenization
{
  public sealed class TokenizerSplit : ITokenizer
  {
    private CharArrayIndex splitChars;

    public TokenizerSplit() : this(" \t\r\n")
    { }

    public TokenizerSplit(string splitChars)
    {
      this.splitChars = new CharArrayIndex(splitChars);
    }

    protected override TokenMatch StartTokenizeInternal(string text, int offset)
    {
      return new TokenizerSplitMatch()
      {
        CurTokenOffset = offset
      };
    }

    public unsafe override bool GetNextToken(TokenMatch match)
    {
      TokenizerSplitMatch tmatch = match as TokenizerSplitMatch;
      if (tmatch == null || match.Text == null)
      {
        return false;
      }

      int offset = tmatch.CurTokenOffset;
      fixed (char* txt = match.Text)
      {
        // Separators are skipped first, and the token starts where this loop stops. In "  ab c"
        // the first token is "ab" at offset 2.
        for (; offset < match.Text.Length && splitChars.Contains(txt[offset]); offset++)
        { }
        tmatch.CurTokenOffset = offset;
        for (; offset < match.Text.Length && !splitChars.Contains(txt[offset]); offset++)
        { }
      }

      // Equal offsets mean only separators or the end of text remained.
      if (offset > tmatch.CurTokenOffset)
      {
        tmatch.Token = new Token()
        {
          Value = match.Text.Substring(tmatch.CurTokenOffset, offset - tmatch.CurTokenOffset),
          Offset = tmatch.CurTokenOffset
        };
        tmatch.CurTokenOffset = offset;
        return true;
      }
      return false;
    }

    private class TokenizerSplitMatch : TokenMatch
    {
      public int CurTokenOffset
      {
        get;
        set;
      }
    }
  }
}
