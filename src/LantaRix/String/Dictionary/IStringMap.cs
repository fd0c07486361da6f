using System;
using System.IO;
using System.Text;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LantaRix.Data.Serialization;
using LantaRix.Extensions;

namespace LantaRix.String.Dictionary
{
	/// <summary>
	/// Mapping between strings and ids.
	/// </summary>
	[Serializable]
	public abstract class IStringMap : SerializableObject, ISerializable
	{
        #region Properties

        /// <summary>
        /// While this is set, GetWordID returns -1 for unknown words and does not add them.
        /// </summary>
        public bool Locked
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of string lengths of all words, in characters. It is used by Overhead and by the
        /// memory estimate.
        /// </summary>
        public long TotalWordLength
        {
			get;
			protected set;
        }

		public abstract int WordCount
		{
			get;
		}

        public abstract string this[int index]
        {
            get;
        }

        public abstract int this[string word]
        {
            get;
        }

        /// <summary>
        /// Percentage of a overhead above the sum of word lengths.
        /// </summary>
		public double Overhead
		{
			get
			{
				// Example: an estimate of 300 bytes with a TotalWordLength of 100 gives 200
				// percent. The estimate counts two bytes per character, so it is compared against
				// a count of characters.
				return 100 * (GetEstimatedMemorySize() - TotalWordLength) / (double)TotalWordLength;
			}
		}

        #endregion

        #region Constructors

        public IStringMap()
        {
            Locked = false;
        }

        /// <summary>
        /// The serialization keys read here must match the ones written in GetObjectData.
        /// </summary>
        protected IStringMap(SerializationInfo info, StreamingContext context)
        {
            Locked = info.GetBoolean("Locked");
			TotalWordLength = info.GetInt64("TotalWordLength");
        }

        #endregion

		public void Lock()
		{
			Locked = true;
		}

		public void Unlock()
		{
			Locked = false;
		}

		/// <summary>
		/// Unlocks as well as resetting the length, so after clearing the map accepts new words
		/// again.
		/// </summary>
		public virtual void Clear()
		{
			Locked = false;
			TotalWordLength = 0;
		}

        public abstract bool ContainsWord(string word);

        public abstract void AddWord(string word);
        
		/// <summary>
		/// Get the id of the specified word. If the map is locked and the word is not found, -1 is returned.
		/// </summary>
        public abstract int GetWordID(string word);

        public abstract List<string> GetWords();

		/// <summary>
		/// Must be called after all words are added.
		/// </summary>
		public virtual void EndAddingWords()
		{
		}

		/// <summary>
		/// Get an estimation of memory size in bytes.
		/// </summary>
		public abstract long GetEstimatedMemorySize();

		public virtual string GetMapStatistics()
		{
			return "Cannot calculate.";
		}

		/// <summary>
		/// Stream layout: one lock byte (any nonzero value means locked), an Int64 total length,
		/// then the data of the derived class. It must stay in step with SaveData.
		/// </summary>
		public override void LoadData(Stream stream)
		{
			try
			{
				Locked = (stream.ReadByte() == 0 ? false : true);
				TotalWordLength = stream.ReadInt64();

                // A negative length can only come from a damaged or foreign stream. Rejecting it
                // here stops the derived data from being read.
                if (TotalWordLength < 0)
                {
                    throw new System.Exception(string.Format("Total word length cannot be less than zero: {0}", TotalWordLength));
                }

                LoadDataInternal(stream);
			}
			catch (Exception ex)
			{
				// Every failure, this check included, is wrapped so that callers see a single
				// exception type.
				throw new ObjectSerializationException("Error loading string map.", ex);
			}
		}

        protected abstract void LoadDataInternal(Stream stream);

		public override void SaveData(Stream stream)
		{
            try
            {
                // Writes the same layout that LoadData reads: the lock byte, then the length, then
                // the derived data.
                stream.WriteByte(Locked ? (byte)1 : (byte)0);
				stream.WriteInt64(TotalWordLength);
                SaveDataInternal(stream);
            }
            catch (Exception ex)
            {
                throw new ObjectSerializationException("Error saving string map.", ex);
            }
		}

        /// <summary>
        /// Save all the words (one per line) as UTF-8 encoded text.
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveWordsToText(string fileName)
        {
            // Words go out in id order, so line i holds the word with id i.
            using StreamWriter wr = new StreamWriter(fileName, false, Encoding.UTF8);

            int n = WordCount;

            for (int i = 0; i < n; i++)
            {
                wr.WriteLine(this[i]);
            }

            wr.Close();
        }

        protected abstract void SaveDataInternal(Stream stream);

		/// <summary>
		/// These key names must match the ones read by the serialization constructor.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Locked", Locked);
			info.AddValue("TotalWordLength", TotalWordLength);
		}

		public override string ToString()
		{
			return string.Format("Words: {0}, total length: {1}", WordCount, TotalWordLength);
		}
	}
}
