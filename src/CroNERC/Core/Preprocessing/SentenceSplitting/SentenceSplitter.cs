/*
 * Cuts a text into contiguous SentenceInfo pieces at the end positions a SentenceSegmenter
 * returns, then adds any trailing remainder. Instance lazily creates one shared splitter, while
 * the public constructor builds a separate one with its own segmenter.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LantaRix.String.Segmentation;

namespace CroNERC.Core.Preprocessing.SentenceSplitting
{
    public class SentenceSplitter
    {
        private static SentenceSplitter instance;
        private ISentenceSegmenter segmenter;

        public static SentenceSplitter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SentenceSplitter();
                }
                return instance;
            }
        }

        public SentenceSplitter()
        {
            segmenter = new SentenceSegmenter();
        }

        /// <summary>
        /// Text after the last end position returned by the segmenter becomes the last SentenceInfo
        /// when it holds a word character. Empty input yields an empty list.
        /// </summary>
        public List<SentenceInfo> GetSentences(string text)
        {
            List<SentenceInfo> returnValue = new List<SentenceInfo>();
            List<int> sentenceEnds = segmenter.SegmentText(text);

            for(int i = 0; i < sentenceEnds.Count; i++)
            {
                if (i == 0)
                {
                    returnValue.Add(new SentenceInfo() { StartPosition = 0, Text = text.Substring(0,sentenceEnds[0]) });
                }
                else
                {
                    // Each piece runs from the previous end up to this end, so the pieces cover
                    // the text without gaps; e.g. ends [5, 12] give pieces [0,5) and [5,12) with
                    // start positions 0 and 5.
                    returnValue.Add(new SentenceInfo() { StartPosition = sentenceEnds[i - 1], Text = text.Substring(sentenceEnds[i - 1], sentenceEnds[i] - sentenceEnds[i - 1]) });
                }
            }
            // With no ends, the remainder is the whole text starting at position 0.
            int last = sentenceEnds.Count == 0 ? 0 : sentenceEnds[sentenceEnds.Count - 1];
            string rest = text.Substring(last);
            if (Regex.IsMatch(rest, @"\w"))
                returnValue.Add(new SentenceInfo() { StartPosition = last, Text = rest });
            return returnValue;
        }
    }
}
