/*
 * A completion handle for work run on the thread pool. Start queues an action, and its ThreadTask
 * stores either null or the thrown exception before signalling its event. OnCompleted either
 * queues callbacks for SetCompleted to run under the event's lock or, if the event is already set,
 * runs them at once. WhenAll builds a derived task that counts its children down and completes
 * with the first failure it reads. Wait blocks on the event and rethrows a stored exception.
 */
using System;
using System.Threading;

public class ThreadTask
{
    /// <summary>
    /// Serves both as the completion signal and as the lock guarding Exception and OnAnyWaiters.
    /// </summary>
    private readonly ManualResetEventSlim CompletedEvent = new ManualResetEventSlim(false);
    private CallbackList<Action<Exception>> OnAnyWaiters = new CallbackList<Action<Exception>>();
    private Exception Exception;

    public static readonly ThreadTask CompletedTask;

    static ThreadTask()
    {
        // Built already completed with no exception, so waiting on CompletedTask returns true at
        // once.
        var completed = new ThreadTask();
        completed.SetCompleted(null);
        CompletedTask = completed;
    }

    public bool IsDone()
    {
        // A zero timeout polls through Wait, so a failed task rethrows its exception here instead
        // of returning true.
        const int timeoutInMs = 0;
        return Wait(timeoutInMs);
    }
 
    /// <summary>
    /// The first action runs on the calling thread, the others on thread-pool threads. 
    /// </summary>
    public static void ParallelInvoke(Action[] actions)
    {
        ParallelInvoke(new Segment<Action>(actions));
    }
        
    /// <summary>
    /// With one action it is run inline; an empty segment runs nothing.
    /// </summary>
    public static void ParallelInvoke(Segment<Action> actions)
    {
        var n = actions.Count();
        if (n <= 1)
        {
            if (n == 1) actions.ItemAt(0)();
            return;
        }
        // Elements 1 to n-1 go to the pool at the caller's thread priority while element 0 runs
        // here; the final wait blocks until every pool task finishes and rethrows a stored
        // failure.
        var poolCount = n - 1;
        var tasks = new ThreadTask[poolCount];
        for (var j = 0; j < poolCount; j++)
        {
            tasks[j] = Start(Thread.CurrentThread.Priority, actions.ItemAt(j + 1));
        }
        actions.ItemAt(0)();
        WhenAll(tasks).Wait(Timeout.Infinite);
    }

    public static ThreadTask StartAll<T>(ThreadPriority priority, Segment<T> items, Func<T, Action> actionFor)
    {
        var tasks = new ThreadTask[items.Count()];
        for (var i = 0; i < items.Count(); i++)
        {
            tasks[i] = Start(priority, actionFor(items.ItemAt(i)));
        }
        return WhenAll(tasks);
    }

    public static ThreadTask StartAll(ThreadPriority priority, Action[] actions)
    {
        var tasks = new ThreadTask[actions.Length];
        for (var i = 0; i < actions.Length; i++)
        {
            tasks[i] = Start(priority, actions[i]);
        }
        return WhenAll(tasks);
    }

    public static ThreadTask Start(ThreadPriority priority, Action action)
    {
        // Bundles the arguments and the new task into one object captured by the pool callback.
        var res = new { priority, action, task = new ThreadTask() };
        ThreadPool.QueueUserWorkItem(_ =>
        {
            var previousPriority = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = res.priority;
            try
            {
                res.action();                       
                res.task.SetCompleted(null);
            }
            catch (Exception ex)
            {
                res.task.SetCompleted(ex);
            }
            // Reached after success or failure because the catch absorbs the action's exception,
            // so the pool thread gets its priority back.
            Thread.CurrentThread.Priority = previousPriority;
        });
        return res.task;
    }
 
    /// <summary>
    /// Callbacks run under the lock after Exception is stored and before the event is set; after
    /// this OnAnyWaiters is null, so OnCompleted must see the event set from then on.
    /// </summary>
    public void SetCompleted(Exception e)
    {
        lock (CompletedEvent)
        {
            Exception = e;
            if (OnAnyWaiters != null)
            {
                var n = OnAnyWaiters.Count();
                for (var i = 0; i < n; i++)
                {
                    OnAnyWaiters.ItemAt(i)(e);
                }
                OnAnyWaiters = null;
            }
            CompletedEvent.Set();
        }
    }

    public static ThreadTask WhenAll(ThreadTask[] tasks)
    {
        return WhenAll(new Segment<ThreadTask>(tasks));
    }

    public static ThreadTask WhenAll(Segment<ThreadTask> tasks)
    {
        return new WhenAllTask(tasks);
    }
 
    private sealed class WhenAllTask : ThreadTask
    {
        private ChildWatcher[] watchers;
        private int remaining;           // number of unresolved 
        private Exception exception;     // exception of the first to fail

        static WhenAllTask()
        {
            ArrayPool<ChildWatcher>.Reserve(1024ul);
        }

        public WhenAllTask(Segment<ThreadTask> tasks)
        {
            var n = tasks.Count();
            // remaining is set before any registration, because a child that has already finished
            // runs its callback synchronously inside OnCompleted and decrements it.
            remaining = n;
            // With no children the task completes at once with no exception.
            if (remaining <= 0)
            {
                SetCompleted(null);
                return;
            }
            // The rented array also serves as the lock shared by all watchers of this WhenAllTask.
            watchers = ArrayPool<ChildWatcher>.Rent(remaining);
            for (var j = 0; j < n; j++)
            {
                var task = tasks.ItemAt(j);
                var watcher = new ChildWatcher(this, task);
                watchers[j] = watcher;
                task.OnCompleted(watcher.OnChildCompleted);
            }
        }

        internal readonly struct ChildWatcher        // Wouldn't need this if C# had value-type closures. 
        {
            private readonly ThreadTask task;
            private readonly WhenAllTask result;

            public ChildWatcher(WhenAllTask result, ThreadTask task)
            {
                this.result = result;
                this.task = task;
            }
        
            public void OnChildCompleted(Exception ex)
            {
                // Serialises the countdown and the choice of exception across children finishing
                // on different threads.
                lock (result.watchers)
                {
                    if (result.exception == null)
                    {
                        // Reads the child's stored exception under the child's own lock; once a
                        // non-null one is kept, later ones are ignored.
                        lock (task.CompletedEvent)
                        {
                            result.exception = task.Exception;
                        }
                    }
                    if (--result.remaining == 0)
                    {
                        // The last child to finish completes the combined task with the kept
                        // exception, then hands the watcher array back to the pool.
                        result.SetCompleted(result.exception);
                        ArrayPool<ChildWatcher>.Return(result.watchers, true);
                    }
                }
            }
        }
    }

    public ThreadTask OnCompleted(Action<Exception> callback)
    {
        Exception ex;
        lock (CompletedEvent)
        {
            // The event itself, not IsDone, which would rethrow a stored failure here.
            if (!CompletedEvent.Wait(0))
            {
                // Appended under the same lock SetCompleted takes, so a callback is either in the
                // list when completion runs it or sees the event already set.
                OnAnyWaiters.Append(callback);
                return this;
            }
            ex = Exception;
        }
        // Runs outside the lock on the caller's thread, with the stored exception.
        callback(ex);
        return this;
    }
 
    public bool Wait(int msOrNegativeOne)
    {
        // A timeout of -1 waits indefinitely; false means it passed without completion.
        if (!CompletedEvent.Wait(msOrNegativeOne))
        {
            return false;
        }
        lock (CompletedEvent)
        {
            var e = Exception;
            if (e != null)
            {
                ExceptionExtensions.Rethrow(e);
            }
        }
        return true;
    }
}
