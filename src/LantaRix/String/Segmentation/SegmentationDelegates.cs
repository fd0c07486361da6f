/*
 * Callback types for sentence segmentation: end-point checks and sentence-pair notifications.
 */
namespace LantaRix.String.Segmentation
{
    public delegate bool IsValidSentenceEndPointDelegate(int endPoint);

    public delegate void SentenceDifferentDelegate(string sentence1, string sentence2);
}
