/*
 * Lazily created single instance around an FSALemmatization dictionary, with the path separators
 * chosen per platform. Lookups fall back to the lowercased word when the original form gives
 * nothing useful. GetWordEnding and GetWordStem apply simple vowel heuristics to the first lemma,
 * using ASCII vowels only.
 */
using System.Linq;
using System.Collections.Generic;
using System;

using LantaRix.String.Lemmatization;
using LantaRix.String;

namespace NLPCommonCode.LantaRix.String.Lemmatization
{
	/// <summary>
	/// Croatian language lemmatizer.
	/// </summary>
	public class CroLemmatizer
	{
		private static CroLemmatizer instance;

		private FSALemmatization lemmatizer;

		public static CroLemmatizer Instance
		{
			get
			{
				if (instance == null)
					instance = new CroLemmatizer();
				return instance;
			}
		}

		private CroLemmatizer()
		{
			PlatformID platform = Environment.OSVersion.Platform;
			if (platform == PlatformID.Unix || platform == PlatformID.MacOSX || (int)platform == 128)	// linux, mac
				lemmatizer = new FSALemmatization("LantaRix/String/Lemmatization/dict2.fsa.gz");
			else
				lemmatizer = new FSALemmatization(@"LantaRix\String\Lemmatization\dict2.fsa.gz");
		}

		/// <summary>
		/// When the lemma is just the word unchanged, as with a capitalized sentence-initial word,
		/// the lowercased form is tried, and its result is returned even if it too is unchanged.
		/// </summary>
		public string GetFirstLemma(string word)
		{
			string lem = lemmatizer.GetFirstLemma(word, true);
			if (lem == word)
				return lemmatizer.GetFirstLemma(word.ToLower(), true);

			return lem;
		}

		/// <summary>
		/// When there are no lemmas, the word itself is returned as its only lemma, so callers
		/// never get an empty list.
		/// </summary>
		public List<string> GetLemmas(string word)
		{
			List<string> lemma = lemmatizer.GetLemmas(word).ToList();
			if (lemma == null || lemma.Count == 0)
				return new List<string>() { word };

			return lemma;
		}

		public List<string> GetAllMSDs(string word)
		{
			List<string> msd = lemmatizer.GetMSDs(word);
			// An empty result for the original form is retried once in lowercase.
			if (msd.Count == 0)
				return lemmatizer.GetMSDs(word.ToLower());

			return msd;
		}

		/// <summary>
		/// Lemmas of up to 3 characters are returned whole. Otherwise the text from the last vowel
		/// before the final character is returned: "knjiga" gives "iga". The whole lemma is
		/// returned when that vowel is at index 0 or there is none.
		/// </summary>
		public string GetWordEnding(string word)
		{
			word = GetFirstLemma(word);
			if (word.Length <= 3)
				return word;

			int idx = -1;
			for (int i = word.Length - 2; i >= 0; i--)
			{
				if (word[i] == 'a' || word[i] == 'e' || word[i] == 'i' || word[i] == 'o' || word[i] == 'u' ||
					word[i] == 'A' || word[i] == 'E' || word[i] == 'I' || word[i] == 'O' || word[i] == 'U')
				{
					idx = i;
					break;
				}
			}

			if (idx > 0)
				return word.Substring(idx);
			return word;
		}

		/// <summary>
		/// Lemmas of up to 4 characters are returned whole. Otherwise everything before the last
		/// vowel is the stem: "knjiga" gives "knjig". A stem of 4 or fewer characters, or no vowel
		/// at all, returns the whole lemma.
		/// </summary>
		public string GetWordStem(string word)
		{
			word = GetFirstLemma(word);
			if (word.Length <= 4)
				return word;

			int idx = -1;
			int i;
			for (i = word.Length - 1; i >= 0; i--)
			{
				if (word[i] == 'a' || word[i] == 'e' || word[i] == 'i' || word[i] == 'o' || word[i] == 'u' ||
					word[i] == 'A' || word[i] == 'E' || word[i] == 'I' || word[i] == 'O' || word[i] == 'U')
				{
					idx = i;
					break;
				}
			}

			string stm = string.Empty;
			if (idx > 0)
				stm = word.Substring(0, idx);

			if (stm.Length <= 4)
				return word;
			return stm;
		}
	}
}
