namespace LantaRix.String.Segmentation
{
    /// <summary>
    /// Represents a sentence end point (typically a full point)
    /// </summary>
    public abstract class SentenceEndPoint
    {
        /// <summary>
        /// Gets or sets the end point position.
        /// </summary>
        /// <value>The end point position.</value>
        public int EndPointPosition { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }
    }
}
