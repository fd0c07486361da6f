/*
 * Provides helpers for XML text: escaping and unescaping markup characters, dropping characters
 * outside the XML 1.0 Char range, and a streaming pass that deletes selected start and end tags
 * from a file. The file pass reads fixed-size blocks and keeps its scanner state in captured
 * locals across blocks, so a tag or name split at a block edge is still handled whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using LantaRix.Common;
using LantaRix.String;

namespace LantaRix.Xml
{
  public static class XLantaRix
  {
    /// <summary>
    /// Null or empty input gives "".
    /// </summary>
    public static string XMLEscape(string src)
    {
      if (string.IsNullOrEmpty(src)) return "";
      // The capacity is twice the length to leave room for added entities.
      StringBuilder sb = new StringBuilder(src.Length * 2);
      XMLEscape(src, sb);
      return sb.ToString();
    }
    /// <summary>
    /// Characters outside the XML 1.0 Char range are dropped, not escaped, and an apostrophe passes
    /// through unchanged. Characters above U+FFFF are kept as their surrogate pairs.
    /// </summary>
    public static void XMLEscape(string src, StringBuilder trg)
    {
      if (string.IsNullOrEmpty(src)) return;

      for (int i = 0; i < src.Length; i++)
      {
        char c = src[i];
        // A char passes when it is a tab, line feed or carriage return, lies in one of the two BMP
        // ranges, or is either half of a well-formed surrogate pair; a lone surrogate is dropped.
        if (c == 0x9 || c == 0xA || c == 0xD ||
            (c >= 0x20 && c <= 0xD7FF) ||
            (c >= 0xE000 && c <= 0xFFFD) ||
            char.IsSurrogatePair(src, i) || (i > 0 && char.IsSurrogatePair(src, i - 1)))
        {
          switch (src[i])
          {
            case '"': trg.Append("&quot;"); break;
            case '<': trg.Append("&lt;"); break;
            case '>': trg.Append("&gt;"); break;
            case '&': trg.Append("&amp;"); break;
            default: trg.Append(src[i]); break;
          }
        }
      }
    }

    /// <summary>
    /// Only these four entities are decoded; any other reference is left as it is.
    /// </summary>
    public static string XMLUnescape(string src)
    {
      if (string.IsNullOrEmpty(src)) return "";
      // "&amp;" is replaced last so that "&amp;lt;" becomes "&lt;" and not "<".
      return src
        .Replace("&quot;", "\"")
        .Replace("&lt;", "<")
        .Replace("&gt;", ">")
        .Replace("&amp;", "&");
    }

    /// <summary>
    /// Applies the same character filter as XMLEscape without escaping anything.
    /// </summary>
    public static string RemoveInvalidXmlChars(string src)
    {
      if (string.IsNullOrEmpty(src)) return "";

      StringBuilder sb = new StringBuilder(src.Length);
      for (int i = 0; i < src.Length; i++)
      {
        char c = src[i];
        if (c == 0x9 || c == 0xA || c == 0xD ||
            (c >= 0x20 && c <= 0xD7FF) ||
            (c >= 0xE000 && c <= 0xFFFD) ||
            char.IsSurrogatePair(src, i) || (i > 0 && char.IsSurrogatePair(src, i - 1)))
        {
          sb.Append(c);
        }
      }

      return sb.ToString();
    }

    public static void RemoveTagsFromXml(string inputFile, string outputFile, string[] tagsToRemove)
    {
      RemoveTagsFromXml(inputFile, outputFile, tagsToRemove.ToList());
    }
    /// <summary>
    /// Only the markup of matching tags, from '&lt;' to '&gt;', is removed, and the text between
    /// tags is kept; names match regardless of case.
    /// </summary>
    public static void RemoveTagsFromXml(string inputFile, string outputFile, List<string> tagsToRemove)
    {
      // Keys carry the '<' or '</' prefix because the scanned name includes the bytes from '<' on.
      HashSet<string> tags = new HashSet<string>(tagsToRemove.Select(x => "<" + x.ToLower()));
      tagsToRemove.ForEach(x => tags.Add("</" + x.ToLower()));

      FileStream fr = new FileStream(inputFile, FileMode.Open);
      FileStream fw = new FileStream(outputFile, FileMode.Create);

      long nRead = 0, nTotal = fr.Length;
      int nnn = 0;
      bool inTag=false;
      bool inTagName=false;
      bool skipTag = false;
      // When a name spans a block edge, this holds how many chars of it came from the earlier
      // block, which were not written then; -1 means no split.
      int tagNameBreakedChars = -1;
      StringBuilder tagName = new StringBuilder();

      // The callback runs once per 1 MiB block; the flags persist between calls, while startPtr
      // restarts at 0 in each block.
      FileTools.BlockRead(fr, fr.Length, new byte[1024 * 1024], delegate(byte[] b, int n)
      {
        nRead += n;

        int startPtr=0;
        int endPtr=0;

        for (int p=0; p<n;)
        {
          // Inside a name, the scan stops at whitespace or '>'; otherwise it stops at the next '>'
          // inside a tag or at '<' outside one.
          if (inTagName)
            while (p < n && b[p] != ' ' && b[p] != '>' && b[p] != '\t' && b[p] != '\n' && b[p] != '\r') p++;
          else
            for (byte endSeparator = inTag ? (byte)'>' : (byte)'<'; p < n && b[p] != endSeparator; p++) ;

          if (inTagName)
          {
            // part of tag name is extracted
            tagName.Append(Encoding.UTF8.GetString(b, startPtr, p - startPtr));
            nnn++;

            // The block ended inside the name, so what was read is kept and the decision waits
            // until the next block completes it.
            if (p == n)
            {
              tagNameBreakedChars = tagName.Length;
              break;
            }

            // The slash of a self-closing tag such as <br/> is not part of its name.
            skipTag = tags.Contains(tagName.ToString().ToLower().TrimEnd('/'));
            // The part of a split name from the earlier block is written only after the whole name
            // shows that the tag is kept.
            if (tagNameBreakedChars > 0)
            {
              if (!skipTag)
              {
                byte[] bb = Encoding.UTF8.GetBytes(tagName.ToString(0, tagNameBreakedChars));
                fw.Write(bb, 0, bb.Length);
              }
              tagNameBreakedChars = -1;
            }

            inTag = true;
            inTagName = false;
          }
          else if (inTag)
          {
            // skipTag carries over to the next block, so a tag spanning blocks is kept or dropped
            // as a whole.
            if (p == n)
            {
              endPtr = n;
              if (!skipTag && endPtr - startPtr > 0) fw.Write(b, startPtr, endPtr - startPtr);
              break;
            }

            // p is advanced past '>' so that the closing bracket is written with the tag.
            endPtr = ++p;
            if (!skipTag && endPtr - startPtr > 0) fw.Write(b, startPtr, endPtr - startPtr);
            startPtr = p;
            inTag = false;
          }
          else
          {
            if (p == n)
            {
              endPtr = n;
              if (endPtr - startPtr > 0) fw.Write(b, startPtr, endPtr - startPtr);
              break;
            }

            // startPtr stays at the '<', so the name read next starts with it.
            endPtr = p;
            if (endPtr - startPtr > 0) fw.Write(b, startPtr, endPtr - startPtr);
            startPtr = p;
            inTag = true;
            inTagName = true;
            tagName.Length = 0;
          }
        }

        // Progress goes to the console with a carriage return so each update overwrites the same
        // line.
        Console.Write("\rProcessed {0} ({1:0.0} %)   ", StringTools.FormatSize(nRead, 1), 100.0*nRead/nTotal);  
      });

      fr.Close();
      fw.Close();
    }  
  }
}
