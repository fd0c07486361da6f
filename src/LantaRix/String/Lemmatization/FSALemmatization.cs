/*
 * Looks up word forms, lemmas and MSDs in the automaton held in dict. Each entry is stored as a
 * byte path in one of two directions. One direction is a word form, the '>' separator, a code that
 * rebuilds the lemma from the word form, a space and the MSD; the other is a lemma, '<', a code
 * that rebuilds the word form, a space and the MSD. Lookups follow the known word's bytes from the
 * initial transition, then walk the remaining paths with callbacks that split each tail into code
 * and MSD and pass the code to DecodeWord. Counting and export methods traverse the whole
 * automaton from its initial transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LantaRix.Data.Compression;
using LantaRix.Common;
using LantaRix.Algorithm;

namespace LantaRix.String.Lemmatization
{
    /// <summary>
    /// dict is assigned only in the constructor, and the members here only read from it.
    /// </summary>
    public sealed class FSALemmatization : ILemmatization
    {
        /// <summary>
        /// Follows a word form and begins the code that yields its lemma.
        /// </summary>
        private const char WordFormToLemmaSeparator = '>';
        /// <summary>
        /// Follows a lemma and begins the code that yields a word form.
        /// </summary>
        private const char LemmaToWordFormSeparator = '<';
        /// <summary>
        /// The ASCII space, which ends the code part of a path and precedes the MSD bytes.
        /// </summary>
        private const byte MsdSeparator = 32;

        /// <summary>
        /// Navigated through raw byte pointers; results of FollowPath and FindTransitionLabeled are
        /// checked with IsValid before further use.
        /// </summary>
        private readonly FSADictionaryUnsafe dict;
        
        public FSALemmatization(string fileName)
        {
            dict = new FSADictionaryUnsafe(fileName);
        }
        
        /// <summary>
        /// True when the word's bytes lead to a state that has a '&lt;' transition, that is, the
        /// word begins at least one lemma-side path; a word stored only as a word form gives false.
        /// </summary>
        public override unsafe bool ContainsLemma(string word)
        {
            byte* b = dict.FollowPath(dict.InitialTransitionPtr, ArrayTools.UTF8GetBytes(word));
            return dict.IsValid(b) && dict.IsValid(dict.FindTransitionLabeled(b, (byte)LemmaToWordFormSeparator));
        }

        /// <summary>
        /// Same test with '&gt;', so it is true for any word stored as a word form.
        /// </summary>
        public override unsafe bool ContainsWordForm(string word)
        {
            byte* b = dict.FollowPath(dict.InitialTransitionPtr, ArrayTools.UTF8GetBytes(word));
            return dict.IsValid(b) && dict.IsValid(dict.FindTransitionLabeled(b, (byte)WordFormToLemmaSeparator));
        }

        public override string GetWordForm(string lemma, string msd)
        {
            return GetWord(lemma, msd, LemmaToWordFormSeparator);
        }

        public override string GetLemma(string wordForm, string msd)
        {
            return GetWord(wordForm, msd, WordFormToLemmaSeparator);
        }      

        public override List<string> GetWordForms(string lemma)
        {
            return GetWords(lemma, LemmaToWordFormSeparator);
        }

        public override List<string> GetLemmas(string wordForm)
        {
            return GetWords(wordForm, WordFormToLemmaSeparator);
        }

        /// <summary>
        /// Collects the first MSD byte of each entry for the word form, cast to a char, as its tag;
        /// duplicates collapse in the HashSet, so the list order follows the set, not the
        /// dictionary.
        /// </summary>
        public override unsafe List<char> GetPOSTags(string wordForm)
        {
            HashSet<char> res = new HashSet<char>();

            byte[] w = ArrayTools.UTF8GetBytes(wordForm);
            // The word is extended by '>' so that FollowPath lands directly at the start of the
            // lemma codes.
            byte[] wordData = new byte[w.Length + 1];

            for (int i = 0; i < w.Length; i++) wordData[i] = w[i];
            wordData[w.Length] = (byte)WordFormToLemmaSeparator;

            byte* b = dict.FollowPath(dict.InitialTransitionPtr, wordData);
            if (!dict.IsValid(b)) return new List<char>();

            dict.ProcessToFinalTransitions(
                b,
                delegate(byte* labels, int labelsLength)
                {
                    // The search for the space starts at 3 because the shortest code is three
                    // bytes: the prefix count and the two trim counts.
                    int i = 3;
                    while (i < labelsLength && labels[i] != MsdSeparator) i++;
                    res.Add((char)labels[i + 1]);
                    return true;
                });
            return res.ToList();
        }

        /// <summary>
        /// Lists the distinct MSDs stored for the word form across all its lemmas, in the order the
        /// traversal meets them.
        /// </summary>
        public override unsafe List<string> GetMSDs(string wordForm)
        {
            List<byte[]> res = new List<byte[]>();
            byte[] w = ArrayTools.UTF8GetBytes(wordForm);
            byte[] wordData = new byte[w.Length + 1];

            for (int i = 0; i < w.Length; i++) wordData[i] = w[i];
            wordData[w.Length] = (byte)WordFormToLemmaSeparator;

            byte* b = dict.FollowPath(dict.InitialTransitionPtr, wordData);
            if (!dict.IsValid(b)) return new List<string>();

            dict.ProcessToFinalTransitions(
                b,
                delegate(byte* labels, int labelsLength)
                {
                    int i = 3;
                    while (i < labelsLength && labels[i] != MsdSeparator) i++;

                    // Linear duplicate check against the MSDs already kept, comparing the bytes
                    // after the space in place without copying them.
                    if (!res.Any(x => ArrayAlgorithms.IsEqualArray(x, labels, i + 1, labelsLength - i - 1)))
                        res.Add(ArrayTools.CopyFrom(labels, i + 1, labelsLength - i - 1));
                    return true;
                });

            List<string> l = new List<string>(res.Count);
            foreach (byte[] r in res)
                l.Add(ArrayTools.UTF8GetString(r));
            return l.ToList();
        }

        /// <summary>
        /// Like GetMSDs(wordForm), but keeps an MSD only when the entry's code, applied to this
        /// word form, decodes to exactly the given lemma.
        /// </summary>
        public override unsafe List<string> GetMSDs(string lemma, string wordForm)
        {
            List<byte[]> res = new List<byte[]>();
            byte[] lemmaData = ArrayTools.UTF8GetBytes(lemma);
            byte[] wordFormData = ArrayTools.UTF8GetBytes(wordForm);
            byte[] w = new byte[wordFormData.Length + 1];
            for (int i = 0; i < wordFormData.Length; i++) w[i] = wordFormData[i];
            w[wordFormData.Length] = (byte)WordFormToLemmaSeparator;
            byte* b = dict.FollowPath(dict.InitialTransitionPtr, w);
            if (!dict.IsValid(b)) return new List<string>();

            dict.ProcessToFinalTransitions(
                b,
                delegate(byte* labels, int labelsLength)
                {
                    int i = 3;
                    while (i < labelsLength && labels[i] != MsdSeparator) 
                        i++;
                    // An MSD already in res is skipped before any decoding; otherwise the lemma is
                    // rebuilt and compared byte for byte.
                    if (!res.Any(x => ArrayAlgorithms.IsEqualArray(x, labels, i + 1, labelsLength - i - 1)))
                    {
                        // i is the length of the code, the bytes before the space.
                        byte[] lemmaCandidate = DecodeWord(wordFormData, labels, i);
                        if (ArrayAlgorithms.IsEqualArray(lemmaCandidate, lemmaData))
                            res.Add(ArrayTools.CopyFrom(labels, i + 1, labelsLength - i - 1));
                    }
                    return true;
                });

            List<string> l = new List<string>(res.Count);
            foreach (byte[] r in res)
                l.Add(ArrayTools.UTF8GetString(r));
            return l.ToList();
        }

        /// <summary>
        /// With forced set, an unknown word form comes back as itself; otherwise an unknown word
        /// gives "".
        /// </summary>
        public override string GetFirstLemma(string wordForm, bool forced)
        {
            string res = GetFirstWord(wordForm, WordFormToLemmaSeparator);
            if (res != null) return res;
            if (forced) return wordForm;
            return "";
        }

        /// <summary>
        /// Shared by GetWordForm and GetLemma: follows the word plus the separator, then scans the
        /// entries for the first whose MSD equals msd and decodes its code against the word.
        /// Returns "" when the path is missing or no MSD matches.
        /// </summary>
        private unsafe string GetWord(string word, string msd, char separator)
        {
            byte[] msdData = ArrayTools.UTF8GetBytes(msd);
            byte[] wordData = ArrayTools.UTF8GetBytes(word);
            byte[] w = new byte[wordData.Length + 1];

            for (int i = 0; i < wordData.Length; i++) w[i] = wordData[i];
            w[wordData.Length] = (byte)separator;

            byte* b = dict.FollowPath(dict.InitialTransitionPtr, w);
            if (!dict.IsValid(b)) return "";

            string res = "";
            dict.ProcessToFinalTransitions(
                b,
                delegate(byte* labels, int labelsLength)
                {
                    int i = 3;
                    while (i < labelsLength && labels[i] != MsdSeparator) i++;

                    // The whole remainder after the space must equal msdData, so a mere prefix of
                    // a stored MSD does not match.
                    if (ArrayAlgorithms.IsEqualArray(msdData, labels, i + 1, labelsLength - i - 1))
                    {
                        res = ArrayTools.UTF8GetString(DecodeWord(wordData, labels, i));
                        // Returning false signals that no further entries are needed once a match
                        // is decoded.
                        return false;
                    }
                    return true;
                });
            return res;
        }

        /// <summary>
        /// Shared by GetWordForms and GetLemmas: reaches the state after the separator in three
        /// checked steps, then decodes each code met before an MSD against the word. An unknown
        /// word, or one without that separator, gives an empty list.
        /// </summary>
        private unsafe List<string> GetWords(string word, char separator)
        {
            byte[] wordData = ArrayTools.UTF8GetBytes(word);
            byte* b = dict.FollowPath(dict.InitialTransitionPtr, wordData);
            if (!dict.IsValid(b)) return new List<string>();
            if (!dict.IsValid(b = dict.FindTransitionLabeled(b, (byte)separator))) return new List<string>();
            // FollowTransition moves across the separator so the traversal starts at the first
            // code byte.
            if (!dict.IsValid(b = dict.FollowTransition(b))) return new List<string>();

            List<byte[]> res = new List<byte[]>();
            dict.ProcessToTransitionOrFinalTransition(
                b,
                MsdSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    // labelsLength is passed as the code length, so the labels here hold only the
                    // bytes before the space.
                    byte[] w = DecodeWord(wordData, labels, labelsLength);
                    res.Add(w);
                    return true;
                });

            List<string> l = new List<string>(res.Count);
            foreach (byte[] r in res)
                l.Add(ArrayTools.UTF8GetString(r));
            return l;
        }

        /// <summary>
        /// Like GetWords but keeps only the first decoded word, and returns null rather than an
        /// empty result when nothing is found; GetFirstLemma relies on that null.
        /// </summary>
        private unsafe string GetFirstWord(string word, char separator)
        {
            byte[] wordData = ArrayTools.UTF8GetBytes(word);
            byte* b = dict.FollowPath(dict.InitialTransitionPtr, wordData);
            if (!dict.IsValid(b)) return null;
            if (!dict.IsValid(b = dict.FindTransitionLabeled(b, (byte)separator))) return null;
            if (!dict.IsValid(b = dict.FollowTransition(b))) return null;

            string res = null;
            dict.ProcessToTransitionOrFinalTransition(
                b,
                MsdSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    res = ArrayTools.UTF8GetString(DecodeWord(wordData, labels, labelsLength));
                    return false;
                });
            return res;
        }

        /// <summary>
        /// Rebuilds a word from a source word and a code. code[0] minus 'A' (65) gives add1, the
        /// number of bytes to put in front, and the next add1 bytes are that prefix. The two bytes
        /// after them, minus 65, say how many bytes to cut from the start and the end of the
        /// source, and any bytes after that are appended. Example: source "walked" with code "AAC"
        /// gives add1 0, sub1 0, sub2 2, m 6-0-2 = 4 and add2 3-3 = 0, so the result is "walk".
        /// </summary>
        private static byte[] DecodeWord(byte[] wordData, byte[] code, int codeLen)
        {
            int add1 = code[0] - 65;
            int sub1 = code[add1 + 1] - 65;
            int sub2 = code[add1 + 2] - 65;
            int m = wordData.Length - sub1 - sub2;
            int add2 = codeLen - (add1 + 3);

            byte[] t = new byte[add1 + m + add2];

            if (add1 > 0)
                Array.Copy(code, 1, t, 0, add1);
            if (m > 0)
                Array.Copy(wordData, sub1, t, add1, m);
            if (add2 > 0)
                Array.Copy(code, add1 + 3, t, add1 + m, add2);

            return t;
        }

        /// <summary>
        /// Same decoding, with the source taken as the first wordDataLen bytes of wordData and the
        /// code starting at codeOffset.
        /// </summary>
        private static byte[] DecodeWord(byte[] wordData, int wordDataLen, byte[] code, int codeOffset, int codeLen)
        {
            int add1 = code[codeOffset] - 65;
            int sub1 = code[codeOffset + add1 + 1] - 65;
            int sub2 = code[codeOffset + add1 + 2] - 65;
            int m = wordDataLen - sub1 - sub2;
            int add2 = codeLen - (add1 + 3);

            byte[] t = new byte[add1 + m + add2];

            if (add1 > 0)
                Array.Copy(code, codeOffset + 1, t, 0, add1);
            if (m > 0)
                Array.Copy(wordData, sub1, t, add1, m);
            if (add2 > 0)
                Array.Copy(code, codeOffset + add1 + 3, t, add1 + m, add2);

            return t;
        }

        /// <summary>
        /// Pointer form of the first overload, for codes read straight from traversal labels;
        /// prefix and suffix are copied byte by byte.
        /// </summary>
        private static unsafe byte[] DecodeWord(byte[] wordData, byte* code, int codeLen)
        {
            int add1 = code[0] - 65;
            int sub1 = code[add1 + 1] - 65;
            int sub2 = code[add1 + 2] - 65;
            int m = wordData.Length - sub1 - sub2;
            int add2 = codeLen - (add1 + 3);

            byte[] t = new byte[add1 + m + add2];

            if (add1 > 0)
            {
                for (int j = 0, i = 1; j < add1; j++, i++)
                    t[j] = code[i];
            }
            if (m > 0)
                Array.Copy(wordData, sub1, t, add1, m);
            if (add2 > 0)
            {
                for (int j = 0, i = 3 + add1, k = add1 + m; j < add2; j++, i++, k++)
                    t[k] = code[i];
            }

            return t;
        }

        /// <summary>
        /// Pointer form with a source length and a code offset, used when the source word and its
        /// code lie in the same label buffer.
        /// </summary>
        private static unsafe byte[] DecodeWord(byte* wordData, int wordDataLen, byte* code, int codeOffset, int codeLen)
        {
            int add1 = code[codeOffset] - 65;
            int sub1 = code[codeOffset + add1 + 1] - 65;
            int sub2 = code[codeOffset + add1 + 2] - 65;
            int m = wordDataLen - sub1 - sub2;
            int add2 = codeLen - (add1 + 3);

            byte[] t = new byte[add1 + m + add2];

            if (add1 > 0)
                ArrayTools.Copy(code + codeOffset + 1, t, 0, add1);
            if (m > 0)
                ArrayTools.Copy(wordData + sub1, t, add1, m);
            if (add2 > 0)
                ArrayTools.Copy(code + codeOffset + 3 + add1, t, add1 + m, add2);

            return t;
        }

        /// <summary>
        /// Counts every complete path from the initial transition, so word-form-side and lemma-side
        /// entries are both included.
        /// </summary>
        public override unsafe int CountItems()
        {
            int n=0;
            dict.ProcessToFinalTransitions(
                dict.InitialTransitionPtr,
                delegate(byte* labels, int labelsLength)
                {
                    n++;
                    return true;
                });
            return n;
        }

        /// <summary>
        /// Counts the delegate calls for prefixes that reach a '&gt;' transition, the same word
        /// forms IterateWordForms passes on.
        /// </summary>
        public override unsafe int CountWords()
        {
            int n = 0;
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)WordFormToLemmaSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    n++;
                    return true;
                });
            return n;
        }

        /// <summary>
        /// Same count for '&lt;', giving the lemmas.
        /// </summary>
        public override unsafe int CountLemmas()
        {
            int n = 0;
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)LemmaToWordFormSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    n++;
                    return true;
                });
            return n;
        }

        public delegate bool ProcessWordDelegate(string word);

        /// <summary>
        /// Passes each word form, decoded from the path bytes before '&gt;', to action; the
        /// action's bool is returned unchanged to the traversal as its continue flag.
        /// </summary>
        public unsafe void IterateWordForms(ProcessWordDelegate action)
        {
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)WordFormToLemmaSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    string s = ArrayTools.UTF8GetString(labels, 0, labelsLength);
                    return action(s);
                });
        }
        public unsafe void IterateLemmas(ProcessWordDelegate action)
        {
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)LemmaToWordFormSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    string s = ArrayTools.UTF8GetString(labels, 0, labelsLength);
                    return action(s);
                });
        }

        public int OutputDictionaryRaw(string file)
        {
            return dict.OutputDictionary(file);
        }

        /// <summary>
        /// Writes one line per word-form-side entry as "wordForm lemma msd" with LF line endings
        /// and returns the number written; lemma-side paths are skipped.
        /// </summary>
        public unsafe int OutputDictionaryFormatted(string file)
        {
            System.IO.StreamWriter fs = new System.IO.StreamWriter(file);
            fs.NewLine = "\n";
            int n = 0;
            dict.ProcessToFinalTransitions(
                dict.InitialTransitionPtr,
                delegate(byte* labels, int labelsLength)
                {
                    int i=0;
                    while (i < labelsLength && labels[i] != (byte)WordFormToLemmaSeparator && labels[i] != (byte)LemmaToWordFormSeparator) i++;
                    // i is the first separator, and a '<' there marks a lemma-side path.
                    if (labels[i] == (byte)LemmaToWordFormSeparator) return true;

                    // The code runs from i + 1 up to the space at j; the search for j starts
                    // inside the shortest three-byte code.
                    int j = i + 3;
                    while (j < labelsLength && labels[j] != MsdSeparator) j++;
                    // The word-form bytes 0..i are the source and the code at i + 1 of length j -
                    // i - 1 is the code, both read from the same label buffer.
                    byte[] l = DecodeWord(labels, i, labels, i + 1, j - i - 1);

                    string wordForm = ArrayTools.UTF8GetString(labels, 0, i);
                    string lemma = ArrayTools.UTF8GetString(l);
                    string msd = ArrayTools.UTF8GetString(labels, j + 1, labelsLength - j - 1);
                    fs.WriteLine("{0} {1} {2}", wordForm, lemma, msd);

                    n++;
                    return true;
                });
            fs.Close();

            return n;
        }

        /// <summary>
        /// Writes "wordForm lemma" lines, stopping each path at the space so MSDs are left out;
        /// AutoFlush writes each line out as it is produced.
        /// </summary>
        public unsafe int OutputWordFormsAndLemmas(string file)
        {
            System.IO.StreamWriter fs = new System.IO.StreamWriter(file);
            fs.NewLine = "\n";
            fs.AutoFlush = true;
            int n = 0;
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                MsdSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    int i = 0;
                    while (i < labelsLength && labels[i] != (byte)WordFormToLemmaSeparator && labels[i] != (byte)LemmaToWordFormSeparator) i++;
                    if (labels[i] == (byte)LemmaToWordFormSeparator) return true;

                    // Here the labels end before the space, so the code runs from i + 1 to
                    // labelsLength.
                    byte[] l = DecodeWord(labels, i, labels, i + 1, labelsLength - i - 1);

                    string wordForm = ArrayTools.UTF8GetString(labels, 0, i);
                    string lemma = ArrayTools.UTF8GetString(l);
                    fs.WriteLine("{0} {1}", wordForm, lemma);

                    n++;
                    return true;
                });
            fs.Close();
            return n;
        }

        /// <summary>
        /// Writes each word form on its own line and returns how many were written; OutputLemmas
        /// does the same for '&lt;'.
        /// </summary>
        public unsafe int OutputWordForms(string file)
        {
            System.IO.StreamWriter fs = new System.IO.StreamWriter(file);
            fs.NewLine = "\n";
            int n = 0;
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)WordFormToLemmaSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    fs.WriteLine(ArrayTools.UTF8GetString(labels, 0, labelsLength));
                    n++;
                    return true;
                });
            fs.Close();
            return n;
        }

        public unsafe int OutputLemmas(string file)
        {
            System.IO.StreamWriter fs = new System.IO.StreamWriter(file);
            fs.NewLine = "\n";
            int n = 0;
            dict.ProcessToTransition(
                dict.InitialTransitionPtr,
                (byte)LemmaToWordFormSeparator,
                delegate(byte* labels, int labelsLength)
                {
                    fs.WriteLine(ArrayTools.UTF8GetString(labels, 0, labelsLength));
                    n++;
                    return true;
                });
            fs.Close();
            return n;
        }
    }
}
