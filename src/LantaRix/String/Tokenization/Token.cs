using System;
using LantaRix.Data.Collections;

namespace LantaRix.String.Tokenization
{
    /// <summary>
    /// A token container
    /// </summary>
    [Serializable]
    public class Token
    {
        /// <summary>
        /// The token's string value
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// The start position this token's string starts at (set by DocumentStorage)
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// The end position this token's string ends at (set by DocumentStorage)
        /// </summary>
        public int EndOffset { get { return Offset + Value.Length; } }

        /// <summary>
        /// Returns a string representing this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Shows the token value followed by its start offset, for example "word, 12".
            return Value + ", " + Offset;
        }
    }
}
