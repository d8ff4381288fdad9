/*
 * Runs work on a background thread and passes actions back to the main thread through two locked
 * queues. The thread runs an optional initial task once, then loops until termination is
 * requested: it drains queued worker tasks, runs the optional continuous task with a tick count,
 * and sleeps. Each task receives a termination check and a way to queue actions, which run only
 * when Update is called. Nothing runs until Start is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class WorkerThread
{
    // Every instantiated thread will check this value periodically and terminate permanently if it is true
    private static bool terminateAll;

    // Threads that implement Terminate functionality will terminate perpetually if this value becomes true
    private bool terminate;
    private readonly Thread thread;

    private readonly Queue<Action> mainThreadTaskQueue = new();
    /// <summary>
    /// Each worker task receives the termination check and the function that queues an action for
    /// Update.
    /// </summary>
    private readonly Queue<Action<Func<bool>, Action<Action>>> workerThreadTaskQueue = new();

    /// <summary>
    /// updateFrequency sets the sleep between loop passes: 60 Hz gives (int)(1000 / 60) = 16 ms,
    /// while zero, negative values or values above 1000 skip sleeping.
    /// </summary>
    public WorkerThread(Action<Func<bool>, Action<Action>> initialTask = null, Action<int, Func<bool>, Action<Action>> continuousTask = null, double updateFrequency = 60 /* Hz */)
    {
        thread = new Thread(() =>
        {
            if (initialTask != null)
            {
                // The initial task has no try block, so an exception from it leaves the lambda and
                // the loop never runs.
                initialTask(TerminationRequested, QueueTaskForMainThread);
            }

            var tickCount = 0;
            while (!TerminationRequested())
            {
                while (true)
                {
                    var tasks = new Queue<Action<Func<bool>, Action<Action>>>();
                    // Copies and clears the shared queue under the lock, so tasks run without
                    // holding it; tasks queued meanwhile wait for the next pass.
                    lock (workerThreadTaskQueue)
                    {
                        tasks = new Queue<Action<Func<bool>, Action<Action>>>(workerThreadTaskQueue);
                        workerThreadTaskQueue.Clear();
                    }
                    while (tasks.Count > 0)
                    {
                        try
                        {
                            tasks.Dequeue().Invoke(TerminationRequested, QueueTaskForMainThread);
                        }
                        catch (Exception e)
                        {
                            // A failing task is logged and the rest of the batch still runs.
                            Debug.LogError(e + " " + e.Message + "\n" + e.StackTrace);
                        }
                        if (TerminationRequested())
                        {
                            // Stopping between tasks leaves the thread at once, dropping the rest
                            // of the copied batch.
                            return;
                        }
                    }
                    // The inner loop body runs once per pass; this break ends it after one batch.
                    break;
                }
                try
                {
                    if (continuousTask != null)
                    {
                        // tickCount counts calls to the continuous task, starting at 0.
                        continuousTask(tickCount++, TerminationRequested, QueueTaskForMainThread);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e + " " + e.Message + "\n" + e.StackTrace);
                }

                if (updateFrequency > 0 && updateFrequency <= 1000)
                {
                    Thread.Sleep((int)(1000 / updateFrequency));
                }
            }
        });
    }

    public WorkerThread Start()
    {
        thread.Start();
        // Returns the instance so construction and Start can be chained.
        return this;
    }

    public void QueueTask(Action<Func<bool>, Action<Action>> task)
    {
        lock (workerThreadTaskQueue)
        {
            workerThreadTaskQueue.Enqueue(task);
        }
    }

    private void QueueTaskForMainThread(Action task)
    {
        lock (mainThreadTaskQueue)
        {
            mainThreadTaskQueue.Enqueue(task);
        }
    }

    public void Update()
    {
        lock (mainThreadTaskQueue)
        {
            while (mainThreadTaskQueue.Count > 0)
            {
                // Actions run while the queue is locked; a termination request stops the drain and
                // leaves the remaining actions queued.
                mainThreadTaskQueue.Dequeue()();
                if (TerminationRequested())
                {
                    return;
                }
            }
        }
    }

    private bool TerminationRequested()
    {
        // Checked between tasks and once per loop pass, so a running task stops early only if it
        // polls this itself.
        return terminate || terminateAll;
    }

    public void RequestTermination(bool abort = false)
    {
        // Without abort, the thread stops at its next check, after the current task finishes.
        terminate = true;
        if (abort && thread != null)
        {
            thread.Abort();
        }
    }

    public static void RequestTerminationAllInstances()
    {
        // This flag is never cleared, so every instance, including ones created later, stops at
        // its next check.
        terminateAll = true;
    }
}
