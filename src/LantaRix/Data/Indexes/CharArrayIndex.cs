/*
 * Maps each character of a fixed string to its position through a table indexed by character code,
 * so membership and position lookups are one bounds check and one array read.
 */
using System.Linq;

namespace LantaRix.Data.Indexes
{
  public sealed class CharArrayIndex
  {
    private string valueChars;
    private int[] valueList;

    public CharArrayIndex(string s)
    {
      this.valueChars = s;
      // The table covers codes 0 up to the largest character, e.g. "ab" gives 99 slots. An empty
      // string makes Max throw.
      this.valueList = new int[valueChars.ToCharArray().Max(c => (int)c) + 1];

      for (int i = 0; i < valueList.Length; i++)
      {
        valueList[i] = -1;
      }

      int idx = 0;
      foreach (char c in valueChars)
      {
        // If a character appears more than once, its last position wins.
        valueList[c] = idx++;
      }
    }

    public char this[int index]
    {
      get
      {
        return valueChars[index];
      }
    }
    public bool Contains(char c)
    {
      if (c >= valueList.Length)
      {
        return false;
      }
      return valueList[c] >= 0;
    }
      
    public bool ContainsAllChars(string s)
    {
        for(int i = 0; i< s.Length; i++)
        {
            if(s[i] >= valueList.Length || valueList[s[i]] < 0)
            {
                return false;
            }
        }
        return true;
    }
      
    public int IndexOf(char c)
    {
      if (c >= valueList.Length)
      {
        return -1;
      }
      return valueList[c];
    }

    public override string ToString()
    {
      return valueChars;
    }
  }
}
