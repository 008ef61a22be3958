using System;
using System.Threading;

/// <summary>
/// A one-shot completion signal: a manual-reset event plus the first recorded exception; callbacks
/// registered before completion run once when it completes.
/// </summary>
public class ThreadTask
{
    private readonly ManualResetEventSlim Semaphore = new ManualResetEventSlim(false);
    private CallbackList<Action<Exception>> OnAnyWaiters = new CallbackList<Action<Exception>>();
    private Exception Exception;

    /// <summary>
    /// Already completed with no exception, so waiting on it returns at once.
    /// </summary>
    public static readonly ThreadTask CompletedTask;

    static ThreadTask()
    {
        var ev = new ThreadTask();
        ev.SetCompleted(null);
        CompletedTask = ev;
    }

    /// <summary>
    /// A zero timeout polls the event without blocking; rethrows the stored exception if the task
    /// failed.
    /// </summary>
    public bool IsDone()
    {
        const int timeoutInMs = 0;
        return Wait(timeoutInMs);
    }
 
    /// <summary>
    /// The first action runs on the calling thread, the others on thread-pool threads. 
    /// </summary>
    public static void ParallelInvoke(Action[] on)
    {
        ParallelInvoke(new Segment<Action>(on));
    }
        
    /// <summary>
    /// With one action it is run inline; an empty segment runs nothing.
    /// </summary>
    public static void ParallelInvoke(Segment<Action> on)
    {
        var n = on.Count();
        if (n <= 1)
        {
            if (n == 1) on.ItemAt(0)();
            return;
        }
        // Every action after the first goes to the pool at the caller's priority, so the caller
        // does useful work instead of just blocking.
        var i = n - 1;
        var es = new ThreadTask[i];
        for (var j = 0; j < i; j++)
        {
            es[j] = Start(Thread.CurrentThread.Priority, on.ItemAt(j + 1));
        }
        on.ItemAt(0)();
        // Blocks without timeout until all pool actions finish and rethrows the first failure
        // among them.
        WhenAll(es).Wait(-1);
    }

    public static ThreadTask StartAll<T>(ThreadPriority priority, Segment<T> ts, Func<T, Action> to)
    {
        var es = new ThreadTask[ts.Count()];
        for (var i = 0; i < ts.Count(); i++)
        {
            es[i] = Start(priority, to(ts.ItemAt(i)));
        }
        return WhenAll(es);
    }

    public static ThreadTask StartAll(ThreadPriority priority, Action[] ac)
    {
        var es = new ThreadTask[ac.Length];
        for (var i = 0; i < ac.Length; i++)
        {
            es[i] = Start(priority, ac[i]);
        }
        return WhenAll(es);
    }

    public static ThreadTask Start(ThreadPriority priority, Action ac)
    {
        // The anonymous object bundles priority, action and result task so the lambda captures one
        // reference.
        var res = new { priority, ac, e = new ThreadTask() };
        ThreadPool.QueueUserWorkItem(_ =>
        {
            Exception e = null;
            // Pool threads are shared, so the original priority is saved and restored after the
            // action.
            var tp = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = res.priority;
            try
            {
                res.ac();                       
                res.e.SetCompleted(null);
            }
            catch (Exception ex)
            {
                e = ex;
                res.e.SetCompleted(e);
            }
            Thread.CurrentThread.Priority = tp;
        });
        return res.e;
    }
 
    /// <summary>
    /// Callbacks run under the lock after Exception is stored and before the event is set; after
    /// this OnAnyWaiters is null, so OnCompleted must see the event set from then on.
    /// </summary>
    public void SetCompleted(Exception e)
    {
        lock (Semaphore)
        {
            Exception = e;
            if (OnAnyWaiters != null)
            {
                var n = OnAnyWaiters.Count();
                for (var i = 0; i < n; i++)
                {
                    OnAnyWaiters.ItemAt(i)(e);
                }
                // Nulling the list makes a second SetCompleted skip the callbacks while still
                // overwriting Exception.
                OnAnyWaiters = null;
            }
            Semaphore.Set();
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
 
    /// <summary>
    /// Completes when every child completes, carrying the exception of the first child observed to
    /// fail.
    /// </summary>
    private sealed class WhenAllTask : ThreadTask
    {
        private ChildWatcher[] watchers;
        private int i;                   // number of unresolved 
        private Exception exception;     // exception of the first to fail

        static WhenAllTask()
        {
            // Pre-reserves pool capacity for watcher arrays so renting does not allocate per call.
            ArrayPool<ChildWatcher>.Reserve(1024ul);
        }

        public WhenAllTask(Segment<ThreadTask> tasks)
        {
            var n = tasks.Count();
            i = n;
            // No children means the result completes immediately with no error.
            if (i <= 0)
            {
                SetCompleted(null);
                return;
            }
            watchers = ArrayPool<ChildWatcher>.Rent(i);
            for (var j = 0; j < n; j++)
            {
                var task = tasks.ItemAt(j);
                var wr = new ChildWatcher(this, task);
                watchers[j] = wr;
                // If the child is already done, OnCompleted invokes the watcher synchronously, so
                // the counter may drop during construction.
                task.OnCompleted(wr.OnChildCompleted);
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
                // The rented watchers array doubles as the lock object guarding the counter and
                // first exception.
                lock (result.watchers)
                {
                    if (result.exception == null)
                    {
                        lock (task.Semaphore)
                        {
                            result.exception = task.Exception;
                        }
                    }
                    // The last child to finish completes the result and returns the array;
                    // example: 3 children, counter 3, 2, 1, 0 completes on the third.
                    if (--result.i == 0)
                    {
                        result.SetCompleted(result.exception);
                        ArrayPool<ChildWatcher>.Return(result.watchers, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers a callback for completion; if already done it runs immediately on the caller's
    /// thread, outside the lock.
    /// </summary>
    public ThreadTask OnCompleted(Action<Exception> on)
    {
        Exception ex;
        lock (Semaphore)
        {
            // The event itself, not IsDone, which would rethrow a stored failure here.
            if (!Semaphore.Wait(0))
            {
                OnAnyWaiters.Append(on);
                return this;
            }
            ex = Exception;
        }
        on(ex);
        return this;
    }
 
    /// <summary>
    /// A negative value waits forever; returns false on timeout, otherwise rethrows a stored
    /// exception or returns true.
    /// </summary>
    public bool Wait(int msOrNegativeOne)
    {
        if (!Semaphore.Wait(msOrNegativeOne))
        {
            return false;
        }
        lock (Semaphore)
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
