/*
 * Wraps a 64-bit counter whose reads and changes all go through Interlocked, so several threads
 * can update and read it without a lock.
 */
using System.Threading;

namespace LantaRix.Threading
{
    public class LongThreadSafe
    {
        private long value;

        public LongThreadSafe() : this(0)
        {
        }

        public LongThreadSafe(long value)
        {
            this.value = value;
        }

        public long Value
        {
            get { return Interlocked.Read(ref this.value); }
        }

        public void Inc(long value)
        {
            Interlocked.Add(ref this.value, value);
        }

        /// <summary>
        /// Changes the given instance and returns that same object, so x++ and ++x both leave x on
        /// the same, already changed object.
        /// </summary>
        public static LongThreadSafe operator ++(LongThreadSafe i)
        {
            Interlocked.Increment(ref i.value);
            return i;
        }

        public static LongThreadSafe operator --(LongThreadSafe i)
        {
            Interlocked.Decrement(ref i.value);
            return i;
        }

        public static implicit operator LongThreadSafe(long i)
        {
            return new LongThreadSafe(i);
        }

        public static implicit operator long(LongThreadSafe i)
        {
            return i.Value;
        }
    }
}
