/*
 * Callback types for the work queue: task bodies, per-worker data factories and counter-change
 * notifications.
 */
using System;

namespace LantaRix.Threading
{
    public delegate bool WorkQueueTaskDelegate(object taskData, Object threadData);

    public delegate bool WorkQueueStopDelegate();

    public delegate object GetThreadDataDelegate(int threadNum);

    public delegate void ChangeThreadsRunningDelegate(bool inc);
}
