/*
 * Counts events, and separately the ones flagged as errors, against a stopwatch, and derives
 * progress, remaining time and rates from them. The recent rate comes from a
 * CounterIntervalAverage helper, and the whole-run average comes from the stopwatch. IncCounter
 * can call an optional stats callback every callInterval increments and again when Count reaches
 * CountEnd. Every method that changes state locks on the stopwatch object, but the property
 * getters read without locking. Time-based values stay zero until Start has been called.
 */
using System.Diagnostics;

using LantaRix.String;

namespace LantaRix.Common.Counters
{
    public class CounterSpeed
    {
        public delegate void WriteStatsDelegate(CounterSpeed counter);

        private Stopwatch timer;
        private CounterIntervalAverage counterInterval;
        private WriteStatsDelegate writeStatsDelegate;
        private long callInterval;
        private long curCallInterval;

        public long Count { get; private set; }
        public long CountEnd { get; set; }
        public long ErrorCount { get; private set; }
        public bool IsRunning { get { return timer.IsRunning; } }
        public double ElapsedSeconds { get { return timer.Elapsed.TotalSeconds; } }
        /// <summary>
        /// With no end set (CountEnd 0) this returns 0 rather than dividing by zero; for example,
        /// Count 25 and CountEnd 200 give 12.5.
        /// </summary>
        public double PercentComplete { get { return (CountEnd != 0 ? 100.0 * Count / CountEnd : 0); } }
        /// <summary>
        /// Uses the recent-interval SecPerCount, not the whole-run average, so the estimate follows
        /// the current speed. It is 0 when there is no end or once Count has reached CountEnd.
        /// </summary>
        public double EstimatedTimeRemaining { get { return (CountEnd != 0 && Count < CountEnd ? SecPerCount * (CountEnd - Count) : 0); } }
        public double EstimatedTotalTime { get { return ElapsedSeconds + EstimatedTimeRemaining; } }
        public double CountPerSecAvg { get { return (timer.Elapsed.TotalSeconds != 0 ? Count / timer.Elapsed.TotalSeconds : 0); } }
        public double CountPerSec { get { return counterInterval.CountPerSec; } }
        public double SecPerCountAvg { get { return (Count != 0 ? timer.Elapsed.TotalSeconds / Count : 0); } }
        public double SecPerCount { get { return counterInterval.SecPerCount; } }

        public CounterSpeed()
        {
            timer = new Stopwatch();
            counterInterval = new CounterIntervalAverage();
            callInterval = 1;
        }

        public void IncCounter()
        {
            IncCounter(false);
        }

        public void IncCounter(bool isError)
        {
            // The stopwatch object doubles as the lock for all counter state, so increments from
            // several threads stay consistent with the callback schedule.
            lock (timer)
            {
                Count++;
                if (isError)
                    ErrorCount++;
                counterInterval.IncCounter();

                curCallInterval++;
                // With callInterval 100 the callback runs on increments 100, 200 and so on, and
                // also on the increment where Count equals CountEnd, even if that falls between
                // intervals.
                if (curCallInterval == callInterval || Count == CountEnd)
                {
                    // Exceptions from the callback are swallowed, so a failing writer never stops
                    // the counting.
                    try
                    {
                        if (writeStatsDelegate != null)
                            writeStatsDelegate(this);
                    }
                    catch { }
                }
                // The interval counter is reset only when the interval itself is hit, so an extra
                // CountEnd call does not shift the regular schedule.
                if (curCallInterval == callInterval)
                    curCallInterval = 0;
            }
        }

        public void SetWriteStatsDelegate(WriteStatsDelegate writeStatsDelegate)
        {
            SetWriteStatsDelegate(writeStatsDelegate, 1);
        }

        /// <summary>
        /// A callInterval below 1 is never reached, because curCallInterval is incremented before
        /// the comparison; only the CountEnd trigger remains. Setting a new delegate restarts the
        /// interval count.
        /// </summary>
        public void SetWriteStatsDelegate(WriteStatsDelegate writeStatsDelegate, long callInterval)
        {
            lock (timer)
            {
                this.writeStatsDelegate = writeStatsDelegate;
                this.callInterval = callInterval;
                curCallInterval = 0;
            }
        }

        public void SetAveragingInterval(int interval)
        {
            lock (timer)
                counterInterval.SetInterval(interval);
        }

        public void Start()
        {
            lock (timer)
            {
                timer.Start();
                counterInterval.Start();
            }
        }

        /// <summary>
        /// Clears the counts, the stopwatch (which also stops it) and the interval averager.
        /// CountEnd, the callback and its interval are kept.
        /// </summary>
        public void Reset()
        {
            lock (timer)
            {
                Count = 0;
                ErrorCount = 0;
                timer.Reset();
                counterInterval.Reset();
                curCallInterval = 0;
            }
        }

        public void Stop()
        {
            lock (timer)
            {
                timer.Stop();
                counterInterval.Stop();
            }
        }

        /// <summary>
        /// Reports the whole-run average speed, not the recent-interval one.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Count: {0}, end: {1}, time: {2}, speed: {3})", Count, CountEnd, StringTools.FormatTime(ElapsedSeconds), StringTools.FormatNumber(CountPerSecAvg));
        }
    }
}
