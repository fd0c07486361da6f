/*
 * Declares a callback that receives a byte buffer and a count.
 */
namespace LantaRix.Common
{
    public delegate void BlockReadDelegate(byte[] buff, int count);
}
