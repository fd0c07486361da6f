/*
 * Defines the shared shape of a lemmatizer. Subclasses supply the lookups between word forms,
 * lemmas and MSD tags, while this base keeps stopword and ignoreword sets loaded from text files.
 * FillWordData ties these together: it classifies a word form against the two sets and collects
 * each lemma with its MSDs. When there is nothing to look up, it falls back to the form itself
 * tagged StopwordMSD or NotfoundMSD, so its result is never empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LantaRix.Common;

namespace LantaRix.String.Lemmatization
{
    public abstract class ILemmatization
    {
		/// <summary>
		/// Placed by FillWordData as the only MSD of a stopword's single LemmaData.
		/// </summary>
		public const string StopwordMSD = "X";
        /// <summary>
        /// Placed as the only MSD when GetLemmas finds no lemma for a word that is not a stopword.
        /// </summary>
        public const string NotfoundMSD = "F";

        /// <summary>
        /// Both sets start empty from the constructor and are replaced whole by LoadStopwords and
        /// LoadIgnorewords. Lookups use the default case-sensitive comparer, so 'The' and 'the'
        /// differ.
        /// </summary>
        private HashSet<string> stopwords;
        private HashSet<string> ignorewords;

		/// <summary>
		/// Stopword wins over Ignoreword for a word in both sets, because FillWordData tests
		/// stopwords first.
		/// </summary>
		public enum WordType
		{
			Stopword = 0,
            Ignoreword = 1,
            Normal = 2
		}

		public class LemmaData
		{
            public string Lemma
            {
                get;
                set;
            }

            public List<string> Msd
            {
                get;
                set;
            }

            /// <summary>
            /// Msd starts as an empty list so callers can Add to it without a null check;
            /// FillWordData replaces it with the list from GetMSDs.
            /// </summary>
            public LemmaData()
            {
                Msd = new List<string>();
            }
		}

		public class WordData
		{
			public List<LemmaData> Lemmas
			{
				get;
				set;
			}

            public WordType Type
            {
                get;
                set;
            }

			public WordData()
			{
                Lemmas = new List<LemmaData>();
			}
		}

        public ILemmatization()
        {
            stopwords = new HashSet<string>();
            ignorewords = new HashSet<string>();
        }

		public static HashSet<string> LoadWordSet(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Word set file not found: " + path);
			}

			string[] lines = File.ReadAllLines(path);
			HashSet<string> wordSet = new HashSet<string>();
			string word;
			int nCommentIndex;

			foreach (string line in lines)
			{
				// Everything from the first ';' on is dropped and the rest is trimmed. For
				// example, '  sam ; note' yields 'sam', and a line starting with ';' yields
				// nothing.
				nCommentIndex = line.IndexOf(';');
				
				if (nCommentIndex >= 0)
				{
					word = line.Substring(0, nCommentIndex).Trim();
				}
				else
				{
					word = line.Trim();
				}

				// Blank results are skipped, and a repeated word keeps only its first occurrence.
				if (word.Length > 0 && !wordSet.Contains(word))
				{
					wordSet.Add(word);
				}
			}

			return wordSet;
		}

		public static void SaveWordSet(List<string> wordSet, string path)
		{
			// Words are joined by CRLF with no trailing newline. LoadWordSet can read the file
			// back, but it would cut any word containing ';' at that character.
			File.WriteAllText(path, string.Join("\r\n", wordSet.ToArray()));
		}

		public void LoadStopwords(string fileName)
		{
            // The name is resolved before the existence check, so the exception message shows the
            // resolved path.
            fileName = CommonInfo.FindResourceFile(fileName);

            if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("Stopwords file not found: " + fileName);
			}

            // The previous set is replaced, not merged; a missing file throws before this point
            // and leaves the old set in place.
            stopwords = LoadWordSet(fileName);
		}

		public void LoadIgnorewords(string fileName)
		{
            fileName = CommonInfo.FindResourceFile(fileName);

            if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("Ignorewords file not found: " + fileName);
			}

            ignorewords = LoadWordSet(fileName);
		}

		public bool IsStopword(string word)
		{
			return stopwords != null && stopwords.Contains(word);
		}

		private bool IsIgnoreword(string word)
		{
			return ignorewords != null && ignorewords.Contains(word);
		}

        /// <returns>Number of lemmatization items. For PSCTools that's number of
        /// 'lexems' (first line before all POS inflections are listed).</returns>
        public abstract int CountItems();

        /// <returns>Number of word forms.</returns>
        public abstract int CountWords();

        /// <returns>Number of different lemmas.</returns>
        public abstract int CountLemmas();

        public abstract bool ContainsLemma(string word);
        public abstract bool ContainsWordForm(string word);

        /// <returns>String.Empty if no key exists.</returns>
        public abstract string GetWordForm(string lemma, string msd);
		/// <returns>String.Empty if no key exists.</returns>
		public abstract string GetLemma(string wordForm, string msd);
        public abstract List<string> GetWordForms(string lemma);
        public abstract List<string> GetLemmas(string wordForm);
        public abstract List<char> GetPOSTags(string wordForm);
        public abstract List<string> GetMSDs(string wordForm);
        public abstract List<string> GetMSDs(string lemma, string wordForm);

        /// <summary>
        /// For example, MSDs ["Ncmsn", "Ncmsa"] with '|' give "Ncmsn|Ncmsa", and no MSDs give an
        /// empty string.
        /// </summary>
        public virtual string GetConcatenatedMSDs(string lemma, string wordForm, char concatenator)
        {
            return string.Join(concatenator.ToString(), GetMSDs(lemma, wordForm).ToArray());
        }

		/// <summary>
		/// Returns the first lemma GetLemmas yields. When there is none, forced returns the word
		/// form unchanged; otherwise it returns an empty string.
		/// </summary>
		public virtual string GetFirstLemma(string wordForm, bool forced)
		{
			List<string> lemmas = GetLemmas(wordForm);

			if (lemmas.Count > 0)
			{
				return lemmas[0];
			}
			else
			{
				if (forced)
				{
					return wordForm;
				}
				else
				{
					return "";
				}
			}
		}

        public virtual WordData FillWordData(string wordForm)
        {
            WordData rez = new WordData();

            // Stopwords skip the lemma lookup entirely and get one lemma equal to the word form,
            // tagged StopwordMSD.
            if (IsStopword(wordForm))
            {
                rez.Type = WordType.Stopword;
                rez.Lemmas.Add(new LemmaData());
                rez.Lemmas[0].Lemma = wordForm;
                rez.Lemmas[0].Msd.Add(StopwordMSD);

                return rez;                
            }


            // Ignorewords are only marked; they are still looked up like normal words.
            if(IsIgnoreword(wordForm))
            {
                rez.Type = WordType.Ignoreword;
            }
            else
            {
                rez.Type = WordType.Normal;
            }

            List<string> wordLemmas = GetLemmas(wordForm);
            rez.Lemmas.Capacity = wordLemmas.Count;

            // Each lemma gets the MSDs it has for this particular word form, through the
            // two-argument GetMSDs.
            wordLemmas.ForEach(l => rez.Lemmas.Add(new LemmaData() {
                Lemma = l,
                Msd = GetMSDs(l, wordForm)
            }));

            // If no lemmas found, keep the word as is
            if (rez.Lemmas.Count == 0)
            {
                // This fallback means every WordData returned holds at least one LemmaData.
                rez.Lemmas.Add(new LemmaData());
                rez.Lemmas[0].Lemma = wordForm;
                rez.Lemmas[0].Msd.Add(NotfoundMSD);
            }

            return rez;
        }
    }
}
