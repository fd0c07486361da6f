/*
 * Runs queued tasks on a pool of background worker threads. Enqueuing adds a task to a shared
 * linked list under a lock on that list and releases one semaphore permit. Each worker waits for a
 * permit, takes the first item, calls its delegate with the worker's own data, signals an optional
 * completion event and records the outcome in the shared speed counter. The wait methods poll the
 * list and the running-task count. A worker stops once its flag is set and a permit wakes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using LantaRix.String;
using LantaRix.Common.Counters;

namespace LantaRix.Threading
{
    public class WorkQueue
    {
        private LinkedList<WorkQueueTask> queueItems;
        private List<WorkQueueWorker> listWorkers;
        /// <summary>
        /// One permit per enqueued task, plus the extra permits released to wake stopping workers;
        /// the count can go up to int.MaxValue.
        /// </summary>
        private Semaphore semQueueItems;
        private LongThreadSafe threadsActive;
        private LongThreadSafe threadsRunning;
        private GetThreadDataDelegate getThreadDataDelegate;        
        
        public int MaxThreads { get; private set; }
        public int ThreadsRunning { get { return (int)threadsRunning.Value; } }
        public int TasksInQueue { get { return queueItems.Count; } }
        public CounterSpeed Counter { get; private set; }

        public WorkQueue() : this(Environment.ProcessorCount)
        {
        }

        public WorkQueue(int maxThreads) : this(maxThreads, null)
        {
        }

        public WorkQueue(GetThreadDataDelegate getThreadDataDelegate) : this(Environment.ProcessorCount, getThreadDataDelegate)
        {
        }

        /// <summary>
        /// Creates and starts maxThreads workers at once; each gets the shared list, semaphore and
        /// counter, and its own data from getThreadDataDelegate called with 1 to maxThreads. With
        /// maxThreads 0 or less, tasks wait until workers are added.
        /// </summary>
        public WorkQueue(int maxThreads, GetThreadDataDelegate getThreadDataDelegate)
        {
            this.MaxThreads = maxThreads;
            
            this.threadsActive = 0;
            this.threadsRunning = 0;

            this.Counter = new CounterSpeed();

            this.queueItems = new LinkedList<WorkQueueTask>();
            this.listWorkers = new List<WorkQueueWorker>();
            this.semQueueItems = new Semaphore(0, int.MaxValue);
            this.getThreadDataDelegate = getThreadDataDelegate;

            for (int i = 0; i < this.MaxThreads; i++)
            {
                WorkQueueWorkerData wqwd = new WorkQueueWorkerData();

                wqwd.QueueItems = this.queueItems;
                wqwd.SemaphoreQueueItems = this.semQueueItems;
                wqwd.Counter = this.Counter;
                wqwd.ChangeThreadsActive = new ChangeThreadsRunningDelegate(this.ChangeThreadsActive);
                wqwd.ChangeThreadsRunning = new ChangeThreadsRunningDelegate(this.ChangeThreadsRunning);

                if (getThreadDataDelegate != null)
                    wqwd.ThreadData = getThreadDataDelegate(i + 1);

                this.listWorkers.Add(new WorkQueueWorker(wqwd, i + 1));
            }
        }

        /// <summary>
        /// Flags each worker to stop and releases one permit per worker, so workers blocked on the
        /// semaphore wake, see the flag and exit.
        /// </summary>
        ~WorkQueue()
        {
            listWorkers.ForEach(x => x.Stop());
            this.semQueueItems.Release(this.listWorkers.Count);
        }

        public void EnqueueTask(WorkQueueTaskDelegate taskDelegate, object taskParameters)
        {
            this.EnqueueTask(taskDelegate, taskParameters, false);
        }

        /// <summary>
        /// Appends the task at the end. With waitForTaskToComplete the caller blocks until the
        /// worker sets TaskDone, which happens even if the task threw.
        /// </summary>
        public void EnqueueTask(WorkQueueTaskDelegate taskDelegate, object taskParameters, bool waitForTaskToComplete)
        {
            // Reset and restarted whenever the counter is not running, for example after
            // WaitAndFinish stopped it.
            if (!this.Counter.IsRunning)
            {
                this.Counter.Reset();
                this.Counter.Start();
            }

            WorkQueueTask workQueueTask = new WorkQueueTask() { TaskDelegate = taskDelegate, TaskParameters = taskParameters };

            lock (this.queueItems)
            {
                // With 2147483646 items already queued, the task is dropped without error and the
                // method returns at once, even when asked to wait.
                if (this.queueItems.Count >= 2147483646)
                    return;

                if (waitForTaskToComplete)
                    workQueueTask.TaskDone = new ManualResetEvent(false);

                this.queueItems.AddLast(workQueueTask);
            }

            // Released only after the item is in the list, so no worker is woken for a task it
            // cannot yet see.
            this.semQueueItems.Release();

            if (waitForTaskToComplete)
                workQueueTask.TaskDone.WaitOne();
        }

        /// <summary>
        /// Inserts at the front, so the next worker to get a permit runs it before older tasks;
        /// several priority tasks run newest first.
        /// </summary>
        public void EnqueuePriorityTask(WorkQueueTaskDelegate taskDelegate, object taskParameters, bool waitForTaskToComplete)
        {
            if (!this.Counter.IsRunning)
            {
                this.Counter.Reset();
                this.Counter.Start();
            }

            WorkQueueTask workQueueTask = new WorkQueueTask() { TaskDelegate = taskDelegate, TaskParameters = taskParameters };

            lock (this.queueItems)
            {
                if (this.queueItems.Count >= 2147483646)
                    return;

                if (waitForTaskToComplete)
                    workQueueTask.TaskDone = new ManualResetEvent(false);

                this.queueItems.AddFirst(workQueueTask);
            }

            this.semQueueItems.Release();

            if (waitForTaskToComplete)
                workQueueTask.TaskDone.WaitOne();
        }

        public void IncreaseMaxThreads()
        {
            this.IncreaseMaxThreads(1);
        }

        /// <summary>
        /// Adds num started workers, raising MaxThreads by one each. Worker numbers, used for
        /// thread names and getThreadDataDelegate, restart at 1 in each call: a pool of 4 grown by
        /// 2 gets workers numbered 1 and 2.
        /// </summary>
        public void IncreaseMaxThreads(int num)
        {
            for (int i = 0; i < num; i++)
            {
                WorkQueueWorkerData wqwd = new WorkQueueWorkerData();

                wqwd.QueueItems = this.queueItems;
                wqwd.SemaphoreQueueItems = this.semQueueItems;
                wqwd.Counter = this.Counter;
                wqwd.ChangeThreadsActive = new ChangeThreadsRunningDelegate(this.ChangeThreadsActive);
                wqwd.ChangeThreadsRunning = new ChangeThreadsRunningDelegate(this.ChangeThreadsRunning);

                if (getThreadDataDelegate != null)
                    wqwd.ThreadData = getThreadDataDelegate(i + 1);

                this.listWorkers.Add(new WorkQueueWorker(wqwd, i + 1));
                this.MaxThreads++;
            }
        }

        public void DecreaseMaxThreads()
        {
            this.DecreaseMaxThreads(1);
        }

        /// <summary>
        /// Removes up to num workers from the end; asking for more than exist removes all. A
        /// removed worker is only flagged: it finishes any current task, and it exits after its
        /// next permit, which it passes on.
        /// </summary>
        public void DecreaseMaxThreads(int num)
        {
            for (int i = 0, j = this.listWorkers.Count - 1; i < num && j >= 0; i++, j--)
            {
                this.listWorkers[j].Stop();
                this.listWorkers.RemoveAt(j);
                this.MaxThreads--;
            }
        }

        public void WaitTasks()
        {
            this.Wait(true);
        }

        /// <summary>
        /// Waits until the list is empty and no task runs, stops the counter, then stops every
        /// worker and releases one permit each so they exit.
        /// </summary>
        public void WaitAndFinish()
        {
            this.Wait(true);

            this.Counter.Stop();

            listWorkers.ForEach(x => x.Stop());
            this.semQueueItems.Release(this.listWorkers.Count);
        }

        /// <summary>
        /// Polls every 5 ms. With waitTasks true it returns once the list is empty and
        /// ThreadsRunning is 0; with false it first flags all workers and only waits for running
        /// tasks.
        /// </summary>
        private void Wait(bool waitTasks)
        {
            if (!waitTasks)
                listWorkers.ForEach(x => x.Stop());

            while (true)
            {
                lock (this.queueItems)
                {
                    // Fim das tarefas
                    if (!waitTasks || this.queueItems.Count == 0)
                    {
                        // Aguarda que todas tarefas todas as threads acabem
                        if (this.ThreadsRunning == 0)
                        {
                            break;
                        }
                    }
                }

                Thread.Sleep(5);
            }
        }

        private void ChangeThreadsActive(bool inc)
        {
            if (inc) this.threadsActive++;
            else this.threadsActive--;
        }

        private void ChangeThreadsRunning(bool inc)
        {
            if (inc) this.threadsRunning++;
            else this.threadsRunning--;
        }

        private class WorkQueueTask
        {
            public WorkQueueTaskDelegate TaskDelegate { get; set; }

            public object TaskParameters { get; set; }

            public ManualResetEvent TaskDone { get; set; }
        }

        /// <summary>
        /// The list, semaphore, counter and callbacks are the queue's shared objects; ThreadData
        /// belongs to this worker alone.
        /// </summary>
        private class WorkQueueWorkerData
        {
            public LinkedList<WorkQueue.WorkQueueTask> QueueItems { get; set; }

            public Semaphore SemaphoreQueueItems { get; set; }

            public CounterSpeed Counter { get; set; }

            public ChangeThreadsRunningDelegate ChangeThreadsActive { get; set; }

            public ChangeThreadsRunningDelegate ChangeThreadsRunning { get; set; }

            public object ThreadData { get; set; }
        }

        private class WorkQueueWorker
        {
            private WorkQueueWorkerData workQuqueData;
            private Thread th;
            private bool stop;

            /// <summary>
            /// Starts the thread at once; as a background thread it does not keep the process
            /// alive.
            /// </summary>
            public WorkQueueWorker(WorkQueueWorkerData workQuqueData, int workerNum)
            {
                this.workQuqueData = workQuqueData;
                this.th = new Thread(this.RunWorkerThread);
                this.th.IsBackground = true;
                this.th.Name = "WorkQueue #" + workerNum;
                this.th.Start();
            }

            /// <summary>
            /// Only sets the flag; a worker blocked on the semaphore sees it after its next permit,
            /// so the caller must also release the semaphore.
            /// </summary>
            public void Stop()
            {
                this.stop = true;
            }

            private void RunWorkerThread()
            {
                WorkQueueTask workQueueTask;
                bool result;
                string msg;

                this.workQuqueData.ChangeThreadsActive(true);

                while (!this.stop)
                {
                    this.workQuqueData.SemaphoreQueueItems.WaitOne();

                    // Re-checked after waking, because stopping is signalled by setting the flag
                    // and then releasing the semaphore. A stopped worker hands the permit back, so
                    // that a task's permit reaches a worker that still runs.
                    if (this.stop)
                    {
                        this.workQuqueData.SemaphoreQueueItems.Release();
                        break;
                    }

                    // Reset each round; if the list is empty when the permit is used, nothing runs
                    // and the worker waits again.
                    workQueueTask = null;
                    lock (this.workQuqueData.QueueItems)
                    {
                        if (this.workQuqueData.QueueItems.Count > 0)
                        {
                            workQueueTask = this.workQuqueData.QueueItems.First.Value;
                            this.workQuqueData.QueueItems.RemoveFirst();
                            // Counted as running under the same lock, so Wait never sees the task
                            // neither queued nor running.
                            this.workQuqueData.ChangeThreadsRunning(true);
                        }
                    }

                    if (workQueueTask != null)
                    {
                        // An exception from the task is logged and counts as an error; the worker
                        // goes on with the next task.
                        try
                        {
                            result = workQueueTask.TaskDelegate(workQueueTask.TaskParameters, this.workQuqueData.ThreadData);
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            // Locking the shared counter keeps error messages from several workers
                            // from interleaving on the console and in the file.
                            lock (this.workQuqueData.Counter)
                            {
                                msg = StringTools.FormatErrorMessage(string.Format("Error in worker thread {0}\r\nTime: {1}", Thread.CurrentThread.Name, DateTime.Now), ex, true);
                                msg += new string('-', 20);
                                Console.Error.WriteLine(msg);

                                try
                                {
                                    // Relative path, so the file lands in the process's current
                                    // directory; a failed write is ignored.
                                    System.IO.File.AppendAllText("WorkQueue-errors.txt", msg);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Set whether the task returned or threw, so a caller waiting in
                        // EnqueueTask is released either way.
                        if (workQueueTask.TaskDone != null)
                            workQueueTask.TaskDone.Set();

                        // Passes true when the task returned false or threw.
                        this.workQuqueData.Counter.IncCounter(!result);

                        // Done last, so Wait returns only after the counter has recorded this
                        // task.
                        this.workQuqueData.ChangeThreadsRunning(false);
                    }
                }

                this.workQuqueData.ChangeThreadsActive(false);
            }
        }
    }
}
