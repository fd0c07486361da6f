/*
 * Tests WorkQueue, which runs queued delegates on a pool of workers and passes each one data made
 * by the factory given to the constructor. A task's bool result feeds Counter, and a thrown
 * exception is logged to a file in the current directory. Other tests check
 * StringTools.CountTokensInFile against TokenizerFast on a large file and LongThreadSafe under
 * concurrent updates. The class is placed in the CurrentDirectory.Name collection so that it does
 * not run in parallel with the rest of that collection, because one test changes the process-wide
 * current directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LantaRix.String;
using LantaRix.String.Tokenization;
using LantaRix.Threading;
using Xunit;

namespace LantaRix.Tests
{
    [Collection(CurrentDirectory.Name)]
    public class ThreadingTests : TempDirectoryTests
    {
        [Fact]
        public void EveryTaskRunsWithItsWorkersData()
        {
            // The three workers' data must all be among "radnik 1" to "radnik 3", so the factory
            // numbers start at 1.
            WorkQueue queue = new WorkQueue(3, n => "radnik " + n);
            ConcurrentBag<string> seen = new ConcurrentBag<string>();

            for (int i = 0; i < 50; i++)
            {
                queue.EnqueueTask((task, data) =>
                {
                    Thread.Sleep(1);
                    seen.Add(task + ":" + data);
                    // Returning false counts as an error: tasks 0, 10, 20, 30 and 40 give the 5
                    // errors checked below.
                    return (int)task % 10 != 0;
                }, i);
            }
            // WaitAndFinish blocks until every queued task is done; after it the counter shows 50
            // runs and is no longer running.
            queue.WaitAndFinish();

            Assert.Equal(Enumerable.Range(0, 50), seen.Select(s => int.Parse(s.Split(':')[0])).OrderBy(x => x));
            Assert.Subset(new HashSet<string> { "radnik 1", "radnik 2", "radnik 3" }, seen.Select(s => s.Split(':')[1]).ToHashSet());
            Assert.Equal(50, queue.Counter.Count);
            Assert.Equal(5, queue.Counter.ErrorCount);
            Assert.False(queue.Counter.IsRunning);
        }

        [Fact]
        public void PriorityTasksRunBeforeQueuedOnes()
        {
            WorkQueue queue = new WorkQueue(1);
            ManualResetEvent gate = new ManualResetEvent(false);
            List<string> order = new List<string>();

            // This task holds the single worker at the gate, so the next two stay queued and the
            // priority task moves ahead of "prvi".
            queue.EnqueueTask((task, data) => gate.WaitOne(), null);
            queue.EnqueueTask((task, data) => { order.Add("prvi"); return true; }, null);
            queue.EnqueuePriorityTask((task, data) => { order.Add("hitno"); return true; }, null, false);
            gate.Set();
            queue.EnqueueTask((task, data) => { order.Add("zadnji"); return true; }, null, true);
            queue.WaitAndFinish();

            Assert.Equal(new[] { "hitno", "prvi", "zadnji" }, order);
        }

        [Fact]
        public void ATaskThatThrowsIsLoggedAndTheWorkerGoesOn()
        {
            WorkQueue queue = new WorkQueue(1);
            bool ran = false;
            // The error log goes to the current directory, so the current directory is pointed at
            // the test folder and restored in finally.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                // The work runs inside Task.Run with a 10 s wait, so a worker that stops after the
                // exception makes the test fail instead of hang.
                Task run = Task.Run(() =>
                {
                    queue.EnqueueTask((task, data) => throw new InvalidOperationException("neuspjeh"), null, true);
                    queue.EnqueueTask((task, data) => ran = true, null);
                    queue.WaitAndFinish();
                });

                Assert.True(run.Wait(10000));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(ran);
            Assert.Equal(1, queue.Counter.ErrorCount);
            Assert.Contains("neuspjeh", File.ReadAllText(Path.Combine(dir, "WorkQueue-errors.txt")));
        }

        [Fact]
        public void TasksRunAfterAWorkerIsRemoved()
        {
            WorkQueue queue = new WorkQueue(2);
            // One of the two workers is removed before any task is queued, and all 20 tasks must
            // still run within the timeout.
            queue.DecreaseMaxThreads(1);
            int ran = 0;

            Task run = Task.Run(() =>
            {
                for (int i = 0; i < 20; i++)
                    queue.EnqueueTask((task, data) => ++ran > 0, null, true);
            });

            Assert.True(run.Wait(10000));
            Assert.Equal(20, ran);
        }

        [Fact]
        public void CountTokensInFileMatchesTheTokenizerOnAMultiBlockFile()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 100000; i++)
                text.Append("Red broj ").Append(i).Append(": čaša, www.fer.hr i 3,14 kn...\n");
            string file = WriteFile("big.txt", text.ToString());
            // The file is over 4 MB, so CountTokensInFile must work across several blocks and
            // still match a count over the whole text.
            Assert.True(new FileInfo(file).Length > 2 * 2 * 1024 * 1024);

            Assert.Equal(new TokenizerFast().CountTokens(text.ToString()), StringTools.CountTokensInFile(file));
            // Opening the file with FileShare.None succeeds only once CountTokensInFile has
            // released its handle.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void LongThreadSafeCountsUnderSeveralThreads()
        {
            // Each loop pass adds a net 2 (+1, +2, -1), so 4 threads × 10000 passes reach 80000
            // only if no update is lost.
            LongThreadSafe value = 0;
            Thread[] threads = Enumerable.Range(0, 4).Select(_ => new Thread(() =>
            {
                for (int i = 0; i < 10000; i++)
                {
                    value++;
                    value.Inc(2);
                    value--;
                }
            })).ToArray();

            foreach (Thread t in threads)
                t.Start();
            foreach (Thread t in threads)
                t.Join();

            Assert.Equal(80000L, (long)value);
        }
    }
}
