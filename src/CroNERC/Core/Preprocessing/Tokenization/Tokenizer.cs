using System;
using System.Text.RegularExpressions;
using LantaRix.String;
using LantaRix.String.Tokenization;
using LantaRix.Extensions;

namespace CroNERC.Core.Preprocessing.Tokenization
{
  /// <summary>
  /// Regular expression based tokenizer of words, numbers, punctuations, URLs and e-mails.
  /// </summary>
  public sealed class Tokenizer : ITokenizer
  {
    private string wordBaseLettersLower = null;
    private string wordBaseLettersUpper = null;
    private string wordSpecialInitials = null;
    private string word = null;
    private string number = null;
    private string punctuations = null;
    private string whitespace = null;
    private string utfToken = null;
    private Regex regMain = null;
    public UrlRegexGenerator UrlRegex { get; private set; }
    /// <summary>
    /// Indicates how to tokenize URL and e-mail clues in input text. If value of this property is true, URLs and 
    /// e-mails will be detected and tokenized, otherwise URLs and e-mails will be broken into many other tokens.
    /// </summary>
    public bool DetectUrlAndEmail { get; set; }

    /// <summary>
    /// Indicates how to tokenize punctuations in input text. If value of this property is true, punctuations 
    /// will be tokenized, otherwise punctuations will be ignored.
    /// </summary>
    public bool TokenizePunctuations { get; set; }

    /// <summary>
    /// Indicates how to tokenize other characters in input text, other than a-z, A-Z, URLs, e-mail, numbers and
    /// punctuations. If value of this property is true, other characters will be tokenized, otherwise they 
    /// will be ignored.
    /// </summary>
    public bool TokenizeOtherCharacters { get; set; }
    public string UrlRegexString { get { return UrlRegex.GetUrlRegexString(); } }
    public string EmailRegexString { get { return UrlRegex.GetEmailRegexString(); } }
    #region Tokenizer Init/Create

    public Tokenizer()
    {
      UrlRegex = new UrlRegexGenerator();
      DetectUrlAndEmail = true;
      TokenizePunctuations = true;
      TokenizeWhitespace = false;
      TokenizeOtherCharacters = true;
    }

    /// <summary>
    /// Rebuilds the pattern from the current flags. Returns true only when it differs from the last
    /// one, so the Compiled regex is not rebuilt for every text.
    /// </summary>
    private bool InitRegex()
    {
      wordBaseLettersLower = @"\p{Ll}";
      wordBaseLettersUpper = @"\p{Lu}";
      string wordBase1 = "((" + wordBaseLettersLower + @"|\d)\w*)";
      string wordBase2 = "((" + wordBaseLettersUpper + @"|\d)\w*)";

      string wordSubword = "((" + wordBaseLettersUpper + "-" + wordBase1 + @")|(\d-\w+)|(" +
        wordBaseLettersLower + "-" + wordBase2 + ")|(" + wordBaseLettersUpper + "-" + wordBase2 + "))";

      // Matches initials such as letter-dot-letter, for example "A.B". The lookahead stops it when
      // a word character follows.
      wordSpecialInitials = @"(\p{L}([.]\p{L})+(?!\w))";
      word = "(" + wordSpecialInitials + @"|(\w+" + wordSubword + ")|" + wordSubword + @"|\w+)";

      // A number may hold single .,/- separators followed by word characters. The lookbehind
      // rejects a match that ends in a separator followed by letters.
      number = @"(\d(\d|([.,/-]\w)|\w)*(?<![.,/]\p{L}+))";

      punctuations = @"[.!?]+";

      whitespace = @"\s+";


      // Alternation order sets priority: the regex takes the first alternative that matches at a
      // position, so URLs and e-mails come before punctuation, numbers and words. The Length > 2
      // check only decides whether a '|' is needed.
      string currentRegex = "";
      if (DetectUrlAndEmail)
      {
        currentRegex += (currentRegex.Length > 2 ? "|" : "") + "(" + UrlRegex.GetUrlRegexString() + ")|(" + UrlRegex.GetEmailRegexString() + ")";
      }
      if (TokenizePunctuations)
      {
        currentRegex += (currentRegex.Length > 2 ? "|" : "") + punctuations;
      }
      currentRegex += (currentRegex.Length > 2 ? "|" : "") + number;
      currentRegex += (currentRegex.Length > 2 ? "|" : "") + word;
      if (TokenizeWhitespace)
      {
        currentRegex += (currentRegex.Length > 2 ? "|" : "") + whitespace;
      }
      if (TokenizeOtherCharacters)
      {
        // Single characters other than whitespace and . ! ? become tokens one at a time. Those
        // three are left to the punctuations rule.
        currentRegex += (currentRegex.Length > 2 ? "|" : "") + @"[^\s.!?]";  // uzastopni []! != [! ]!
      }

      bool reinit = utfToken == null || utfToken != currentRegex;
      utfToken = currentRegex;
      return reinit;
    }

    private void InitTokenizer()
    {
      if (InitRegex())
      {
        // ExplicitCapture keeps the many unnamed groups from capturing, which only Value and Index
        // need.
        regMain = new Regex(utfToken, RegexOptions.Compiled | RegexOptions.ExplicitCapture);
      }
    }

    /// <summary>
    /// Called at initialization state of tokenizer.
    /// </summary>
    /// <param name="text">Text to match currently if ends at once.</param>
    /// <returns></returns>
    protected override TokenMatch StartTokenizeInternal(string text, int offset)
    {
      // Recomputed on every start, so flag changes between texts take effect. regMain is shared by
      // all matches of this instance.
      InitTokenizer();
      return new TokenizerMatch()
      {
        StartOffset = offset
      };
    }

    /// <summary>
    /// Returns next token in the input sequence.
    /// </summary>
    /// <param name="match">Token match determining position and activity of the match.</param>
    /// <returns>Next token in input sequence. If token is not found, it returns null.</returns>
    public override bool GetNextToken(TokenMatch match)
    {
      TokenizerMatch tmatch = match as TokenizerMatch;
      if (tmatch == null || tmatch.Text == null)
      {
        return false;
      }

      if (tmatch.CurMatch == null)
      {
        // Matching starts at StartOffset. Later calls continue with NextMatch, which never goes
        // back over text already matched.
        tmatch.CurMatch = regMain.Match(tmatch.Text, tmatch.StartOffset);
      }
      else
      {
        tmatch.CurMatch = tmatch.CurMatch.NextMatch();
      }

      if (tmatch.CurMatch.Success)
      {
        tmatch.Token = new Token()
        {
          Value = tmatch.CurMatch.Value,
          Offset = tmatch.CurMatch.Index
        };
        return true;
      }

      tmatch.Token = null;
      return false;
    }
    #endregion

    class TokenizerMatch : TokenMatch
    {
      public Match CurMatch { get; set; }
      public int StartOffset { get; set; }
    }
  }
}
