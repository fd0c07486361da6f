using System;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LantaRix.Extensions;
using LantaRix.Common;

namespace LantaRix.String.Dictionary
{
    /// <summary>
    /// Mapping between strings and ids. Ids start with 0 and progress by one until the last one that
    /// represents the number of words in the map.
    /// </summary>
    [Serializable]
    public class StringMapStrings : IStringMap, ISerializable
    {
        #region Public properties

        /// <summary>
        /// This is set only by the constructor. Init reads it to pick the comparer.
        /// </summary>
        public bool IsIgnoreCase
        {
            get;
            protected set;
        }

        public override int WordCount
        {
            get
            {
                return wordList.Count;
            }
        }

        public override string this[int index]
        {
            get
            {
                return wordList[index];
            }
        }

        public override int this[string word]
        {
            get
            {
                // Unlike GetWordID, this throws KeyNotFoundException for an unknown word and never
                // adds it.
                return wordIds[word];
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Maps the word to its index.
        /// </summary>
        private Dictionary<string, int> wordIds;

        /// <summary>
        /// Maps the index to its word.
        /// </summary>
        private List<string> wordList;
        
        #endregion

        #region Constructors

        public StringMapStrings()
            : this(false)
        {
        }

        /// <summary>
        /// When ignoreCase is true, the map compares words with the current culture's
        /// case-insensitive comparer.
        /// </summary>
        public StringMapStrings(bool ignoreCase)
        {
            IsIgnoreCase = ignoreCase;
            Init();
        }

        protected StringMapStrings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialized maps rebuild the dictionary with the comparer of the saved ignoreCase.
            IsIgnoreCase = info.GetBoolean("IsIgnoreCase");
            Init();
            wordList = (List<string>)info.GetValue("wordList", typeof(List<string>));

            // A word's id is its position in the list, which keeps the dictionary and the list as
            // inverses.
            wordList.ForEach((x, i) => wordIds.Add(x, i));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called from the constructors, from Clear and when loading. The comparer depends on
        /// IsIgnoreCase, so that property must be set first.
        /// </summary>
        private void Init()
        {
            if (IsIgnoreCase)
            { 
                wordIds = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            }
            else
            {
                wordIds = new Dictionary<string, int>();
            }

            wordList = new List<string>();
        }

        /// <summary>
        /// Allows only the types of a word list to be deserialized.
        /// </summary>
        private sealed class WordListBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }

                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }

                // The generic type name carries the assembly of the element type after the comma,
                // so only the prefix is compared.
                if (typeName.StartsWith("System.Collections.Generic.List`1[[System.String,", StringComparison.Ordinal))
                {
                    return typeof(List<string>);
                }

                throw new SerializationException("Unexpected type in word list: " + typeName);
            }
        }

        #endregion

        #region Public methods

        public override bool ContainsWord(string word)
        {
            return wordIds.ContainsKey(word);
        }

        /// <summary>
        /// The new id equals the current count, so ids stay dense from 0. A duplicate word throws
        /// in Dictionary.Add before the list is touched, so both stay in step.
        /// </summary>
        public override void AddWord(string word)
        {
            // The dictionary is updated before the list, so a duplicate leaves both unchanged.
            // Swapping the two lines would leave the list one entry longer than the dictionary.
            wordIds.Add(word, wordIds.Count);
            wordList.Add(word);
            TotalWordLength += word.Length;
        }

        /// <summary>
        /// Returns the existing id. Otherwise, an unlocked map adds the word and returns the new
        /// id, and a locked map returns -1. Example: in an empty unlocked map, "a" gets 0 and then
        /// "b" gets 1.
        /// </summary>
        public override int GetWordID(string word)
        {
            int id;

            if (wordIds.TryGetValue(word, out id))
            {
                return id;
            }
            else
            {
                if (Locked)
                {
                    return -1;
                }
                else
                {
                    wordIds.Add(word, wordIds.Count);
                    wordList.Add(word);
                    TotalWordLength += word.Length;

                    // The count after the insert minus one is the id that was just assigned.
                    return wordIds.Count - 1;
                }
            }
        }

        public override List<string> GetWords()
        {
            // Returns a copy, so callers cannot change the list behind the dictionary.
            return wordList.ToList();
        }

		public override void Clear()
		{
			// Resets the lock and the total length first, then builds new collections with the
			// same case setting.
			base.Clear();
            Init();
		}

        /// <summary>
        /// Must be called after all words are added.
        /// </summary>
        public override void EndAddingWords()
        {
            // Trims spare capacity once no more words will be added. Adding words later still
            // works, but the list grows again.
            wordList.Capacity = wordList.Count;
        }

        #endregion

        #region Serialization methods

        /// <summary>
        /// Get an estimation of memory size in bytes.
        /// </summary>
        public override long GetEstimatedMemorySize()
        {
            int wordCount = WordCount;

            long size = 0;

            size += CommonInfo.GetObjectTypeSize(this);
            size += CommonInfo.GetObjectTypeSize(wordIds);
            size += CommonInfo.GetObjectTypeSize(wordList);

            // Each dictionary entry is counted as one reference for the key plus four bytes for
            // the int id.
            size += wordCount * (CommonInfo.ObjectReferenceSizeBytes + 4); // dictionary
            size += wordCount * CommonInfo.ObjectReferenceSizeBytes;       // list of words
            // Each string is counted once, because the dictionary and the list share the same
            // instances. Each character takes two bytes. Example: 10 words with 50 characters in
            // total add 10 times StringObjectSize plus 100.
            size += wordCount * CommonInfo.StringObjectSize + TotalWordLength * 2; // all strings (including dictionary)

            return size;
        }

        protected override void LoadDataInternal(Stream stream)
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Without the binder, the stream could name any type and have it created.
            bf.Binder = new WordListBinder();

            // Load word list and build the wordIds dictionary from it, with the comparer that
            // IsIgnoreCase sets on this instance.
            List<string> words = (List<string>)bf.Deserialize(stream);
            Init();
            wordList = words;

            // Throws if the stored list holds the same word twice, and LoadData wraps that
            // failure.
            wordList.ForEach((x, i) => wordIds.Add(x, i));
        }

        protected override void SaveDataInternal(Stream stream)
        {
            BinaryFormatter bf = new BinaryFormatter();

            // Only the list is written, because the dictionary can be rebuilt from the positions
            // in it.
            bf.Serialize(stream, wordList);
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base values go in first, under the key names the serialization constructor
            // reads.
            base.GetObjectData(info, context);
            info.AddValue("IsIgnoreCase", IsIgnoreCase);
            info.AddValue("wordList", wordList);
        }

        #endregion
    }
}
