/*
 * Measures an event rate over a sliding window split into ten slots, each a Stopwatch plus a
 * count. A System.Threading.Timer fires once per tenth of the interval, and MarkInterval then
 * moves to the next slot in a ring, clearing and restarting it, so the oldest tenth of the window
 * drops out. IncCounter adds to the current slot, and CountPerSec divides the summed counts by the
 * summed elapsed seconds. Start, Stop, Reset, IncCounter, the tick and the rate read all lock the
 * slot list, because the timer callback runs on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace LantaRix.Common.Counters
{
    /// <summary>
    /// Class used for counting objects per second.
    /// Whole period is divided in 10 subperiods: every update in current subperiod and at subperiod end transition is performed.
    /// </summary>
    public class CounterIntervalAverage
    {
        private Timer timerMarkInterval;
        private List<CounterData> counters;
        /// <summary>
        /// Slot length in milliseconds: the interval divided by ten with integer division, e.g.
        /// 5000 gives 500.
        /// </summary>
        private int updateInterval;
        private int curCounter;

        private class CounterData
        {
            public Stopwatch Timer { get; private set; }
            public long Count { get; set; }

            public CounterData()
            {
                this.Timer = new Stopwatch();
            }

            public void Start()
            {
                this.Timer.Start();
            }

            public void Reset()
            {
                this.Timer.Reset();
                this.Count = 0;
            }

            public void Stop()
            {
                this.Timer.Stop();
            }
        }

        public CounterIntervalAverage()
            : this(5000)
        {
        }

        public CounterIntervalAverage(int interval)
        {
            // Created with no due time, so the timer stays idle until Start arms it.
            this.timerMarkInterval = new Timer(MarkInterval);
            this.SetInterval(interval);
        }

        public double CountPerSec
        {
            get
            {
                lock (counters)
                {
                    long cntAll = 0;
                    double timerAll = 0;
                    for (int i = 0; i < counters.Count; i++)
                    {
                        cntAll += counters[i].Count;
                        timerAll += counters[i].Timer.Elapsed.TotalSeconds;
                    }
                    // Example: 1000 increments over ten 0.5 s slots give 1000 / 5.0 = 200 per
                    // second. With zero elapsed time it returns 0 rather than dividing by zero.
                    return timerAll == 0 ? 0 : cntAll / timerAll;
                }
            }
        }

        public double SecPerCount
        {
            get
            {
                double cps = CountPerSec;
                // Returns 0 instead of infinity when no rate has been measured.
                return cps == 0 ? 0 : 1 / cps;
            }
        }

        public void SetInterval(int interval)
        {
            int countersNum = 10;
            this.updateInterval = interval / countersNum;
            this.counters = new List<CounterData>();
            for (int i = 0; i < countersNum; i++)
            {
                this.counters.Add(new CounterData());
            }
        }

        /// <summary>
        /// Starts the subperiod timer and the current counter.
        /// </summary>
        public void Start()
        {
            lock (counters)
            {
                // First tick after one slot length, then once every slot length.
                timerMarkInterval.Change(updateInterval, updateInterval);
                counters[curCounter].Start();
            }
        }

        /// <summary>
        /// Resets current counters and pointer to current counter.
        /// </summary>
        public void Reset()
        {
            lock (counters)
            {
                this.curCounter = 0;
                // Stopwatch.Reset also stops timing, so no slot gains time until Start or the next
                // tick restarts one.
                this.counters.ForEach(x => x.Reset());
            }
        }

        /// <summary>
        /// Stops the subperiod timer and the current counter.
        /// </summary>
        public void Stop()
        {
            lock (counters)
            {
                timerMarkInterval.Change(-1, -1);
                counters[curCounter].Stop();
            }
        }

        /// <summary>
        /// Increments current count.
        /// </summary>
        public void IncCounter()
        {
            lock (counters)
            {
                counters[curCounter].Count++;
            }
        }

        private void MarkInterval(object o)
        {
            lock (counters)
            {
                // Stops the current slot, then advances in a ring, so index 9 wraps to 0. The slot
                // reached holds the oldest data, so it is cleared before it restarts, which keeps
                // the window sliding.
                counters[curCounter].Stop();
                if (++curCounter >= counters.Count)
                {
                    curCounter = 0;
                }
                counters[curCounter].Reset();
                counters[curCounter].Start();
            }
        }
    }
}
