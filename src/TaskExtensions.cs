using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Contains extension methods, specifically for the Task BCL type.</summary>
public static partial class TaskExtensions
{
    /// <summary>A readonly field equal to Task.FromResult<bool>(true).</summary>
    /// <remarks>Caches a Completed Task with true result.</remarks>
    public static readonly Task<bool> TrueTask = Task.FromResult<bool>(true);

    /// <summary>Synchronously waits for this task to complete.</summary>
    /// <remarks>A failure is rethrown as the first inner exception instead of an AggregateException.</remarks>
    public static void WaitUnwrapped(this Task task)
    {
        // Wait wraps any failure in an AggregateException. Only the first inner exception is
        // rethrown, so further inner exceptions of a multi-fault task are dropped.
        try { task.Wait(); return; }
        catch (AggregateException ex) { ExceptionExtensions.Rethrow(ex.InnerException); return; }
    }

    public static Task RunWithRetries<E>(Action action, int millisecondsTimeout, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        // Each Retry*, RunAsync and WhenAnyResult method fills a struct state machine the same
        // way. State -1 means not yet started.
        RetryRunMachine<E> machine = default(RetryRunMachine<E>);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Action = action;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        // Start runs MoveNext synchronously on the calling thread until the first await that is
        // not already complete. Exceptions up to that point land in the returned task, not on the
        // caller.
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    /// <summary>Runs the given method after yielding to the thread pool.</summary>
    /// <returns>The task representing the execution of the method.</returns>
    /// <param name="action">A method to execute within the task.</param>
    public static Task RunAsync(Action action, CancellationToken cancellationToken)
    {
        RunAsyncMachine machine = default(RunAsyncMachine);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Action = action;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    public static Task RetryResultWithSource<E>(this Task task, int millisecondsTimeout, CancellationTokenSource cancellationSource, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        RetryWithSourceMachine<E> machine = default(RetryWithSourceMachine<E>);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationSource = cancellationSource;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    public static Task<R> RetryResultWithSource<R, E>(this Task<R> task, int millisecondsTimeout, CancellationTokenSource cancellationSource, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        RetryResultMachine<R, E> machine = default(RetryResultMachine<R, E>);
        machine.Builder = AsyncTaskMethodBuilder<R>.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationSource = cancellationSource;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    public static Task RetryWithToken<E>(this Task task, int millisecondsTimeout, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        RetryWithTokenMachine<E> machine = default(RetryWithTokenMachine<E>);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    public static Task Retry<E>(this Task task, int millisecondsTimeout) where E : System.Exception, new()
    {
        RetryMachine<E> machine = default(RetryMachine<E>);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    /// <summary>Returns the awaitable configured not to resume on the captured context.</summary>
    /// <returns>The ConfiguredTaskAwaitable object.</returns>
    /// <remarks>Cannot be cancelled.  Should be called with the await keyword.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ConfiguredTaskAwaitable ToConfiguredAwaitable(this Task task)
    {
        return task.ConfigureAwait(false);
    }

    /// <summary>Returns the awaitable for continuing asynchronous execution.</summary>
    /// <returns>Returns the Awaitable object.</returns>
    /// <param name="task">The Task object to ConfigureAwait with.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ConfiguredTaskAwaitable<R> ToConfiguredAwaitable<R>(this Task<R> task)
    {
        return task.ConfigureAwait(false);
    }

    /// <summary>Returns the awaitable for continuing asynchronous execution.</summary>
    /// <returns>Returns the Awaitable object.</returns>
    /// <param name="task">The Task object to await with.</param>
    /// <param name="cancellationToken">The toleration of the cancellation.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static CancellableAwaiter WithCancellation(this Task task, CancellationToken cancellationToken)
    {
        return new CancellableAwaiter(task, cancellationToken);
    }

    /// <summary>Returns the awaitable for continuing asynchronous execution.</summary>
    /// <returns>Returns the Awaitable object.</returns>
    /// <param name="task">The Task object to await with.</param>
    /// <param name="cancellationToken">The toleration of the cancellation.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ConfiguredResultAwaitable<R> WithCancellation<R>(this Task<R> task, CancellationToken cancellationToken)
    {
        return new ConfiguredResultAwaitable<R>(task, cancellationToken);
    }

    /// <summary>Returns the awaitable for continuing asynchronous execution.</summary>
    /// <returns>Returns the Awaitable object.</returns>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TaskAwaitable ToAwaitable(this Task task)
    {
        return new TaskAwaitable(task);
    }

    /// <summary>Returns the new awaiter object for any of the types.</summary>
    /// <returns>Returns the Awaitable object.</returns>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ResultAwaiter<R> ToAwaitable<R>(this Task<R> task)
    {
        return new ResultAwaiter<R>(task);
    }

    /// <summary>Returns an awaiter object capable of cancellation.</summary>
    /// <returns>A new awaiter which can be cancelled.</returns>
    /// <param name="task">The target task to await to.</param>
    /// <param name="cancellationToken">The cancellation toleration.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    public static CancellableTaskAwaitable AwaitResultWithCancellation(this Task task, CancellationToken cancellationToken)
    {
        return new CancellableTaskAwaitable(task, cancellationToken);
    }

    /// <summary>Returns an awaiter object capable of cancellation.</summary>
    /// <returns>A new awaiter which can be cancelled.</returns>
    /// <param name="task">The target task to await to.</param>
    /// <param name="cancellationToken">The cancellation toleration.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    public static ResultTaskAwaitable<R> AwaitResultWithCancellation<R>(this Task<R> task, CancellationToken cancellationToken)
    {
        return new ResultTaskAwaitable<R>(task, cancellationToken);
    }

    /// <summary>Returns an awaiter object capable of cancellation.</summary>
    /// <returns>A new awaiter which can be cancelled.</returns>
    /// <param name="task">The target task to await to.</param>
    /// <param name="cancellationToken">The cancellation toleration.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    public static TaskCancelAwaitable AwaitResultWithToken(this Task task, CancellationToken cancellationToken)
    {
        return new TaskCancelAwaitable(task, cancellationToken);
    }

    /// <summary>Returns an awaiter object capable of cancellation.</summary>
    /// <returns>A new awaiter which can be cancelled.</returns>
    /// <param name="task">The target task to await to.</param>
    /// <param name="cancellationToken">The cancellation toleration.</param>
    /// <remarks>Any method with this modifier provides an awaitable object for continuing asynchronous execution.</remarks>
    public static ResultCancellableAwaiter<R> AwaitResultWithToken<R>(this Task<R> task, CancellationToken cancellationToken)
    {
        return new ResultCancellableAwaiter<R>(task, cancellationToken);
    }

    /// <summary>Synchronously waits for result of R from the given task.</summary>
    /// <returns>The value of type R represented within the task. </returns>
    /// <remarks>May block until the task completes.</remarks>
    public static R GetResultOrThrow<R>(this Task<R> task)
    {
        // GetAwaiter().GetResult() blocks like Wait, but it rethrows the task's original exception
        // rather than an AggregateException.
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Returns a task that completes when the given task completes or the token is cancelled.</summary>
    /// <returns>The given task if the token cannot be cancelled, otherwise a task completing with whichever finishes first.</returns>
    /// <param name="task">The task to await for completion.</param>
    /// <param name="cancellationToken">The cancellation toleration.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task CancelOnToken(this Task task, CancellationToken cancellationToken)
    {
        // A token that can never be cancelled has nothing to race against, so the original task is
        // returned untouched and no registration or extra task is made.
        if (cancellationToken.CanBeCanceled)
        {
            // This source only ever ends in the Canceled state, through the registration below. It
            // is never given a result or an exception.
            var completion = new TaskCompletionSource<bool>();
            // Passing false means the callback does not capture the current execution context. If
            // the token is already cancelled, Register runs the callback at once on this thread.
            CancellationTokenRegistration registration = cancellationToken.Register(new Action(() =>
            {
                // TrySetCanceled is used rather than SetCanceled so that a second call cannot
                // throw.
                completion.TrySetCanceled();
            }), false);
            // WhenAny completes as soon as either task ends and never faults itself, so it is
            // unwrapped: the returned task ends as whichever ended first, with its failure or
            // cancellation.
            Task any = Task.WhenAny(new Task[]
            {
                task,
                completion.Task
            }).Unwrap();
            // The registration is released once either side wins, so a long-lived token does not
            // keep this source alive. Running synchronously avoids a scheduler hop for a trivial
            // dispose.
            any.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            return any;
        }
        else return task;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task<R> WhenAnyResult<R>(Task<R>[] tasks)
    {
        WhenAnyResultMachine<R> machine = default(WhenAnyResultMachine<R>);
        machine.Builder = AsyncTaskMethodBuilder<R>.Create();
        machine.Tasks = tasks;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task<T> RetryResult<T, E>(this Task<T> task, int millisecondsTimeout, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        RetryResultTaskMachine<T, E> machine = default(RetryResultTaskMachine<T, E>);
        machine.Builder = AsyncTaskMethodBuilder<T>.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task RetryResult<E>(this Task task, int millisecondsTimeout, CancellationToken cancellationToken) where E : System.Exception, new()
    {
        RetryTaskMachine<E> machine = default(RetryTaskMachine<E>);
        machine.Builder = AsyncTaskMethodBuilder.Create();
        machine.Task = task;
        machine.MillisecondsTimeout = millisecondsTimeout;
        machine.CancellationToken = cancellationToken;
        machine.State = -1;
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    /// <summary>Synchronously waits for this task to complete.</summary>
    /// <remarks>This action may actually block.</remarks>
    public static void GetResultSync(this Task task)
    {
        task.GetAwaiter().GetResult();
    }

    /// <summary>Synchronously waits for result of R from the given task.</summary>
    /// <returns>The value of type R represented within the task. </returns>
    /// <remarks>May block until the task completes.</remarks>
    public static R GetResultSync<R>(this Task<R> task)
    {
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Awaits every task in the sequence, rethrowing a collected failure at the end.</summary>
    /// <remarks>A failure of the last task is thrown directly.</remarks>
    public static async Task WhenAllEnumerable(this IEnumerable<Task> tasks, CancellationToken cancellationToken)
    {
        using (IEnumerator<Task> enumerator = tasks.GetEnumerator())
        {
            Exception failure = null;
            // An empty sequence completes at once without touching the token.
            if (!enumerator.MoveNext()) return;
            // The previous task is held back one step, so the loop can tell which task is the last
            // one.
            Task pending = enumerator.Current;
            while (enumerator.MoveNext())
            {
                // The cancellation check sits inside the try. A cancellation seen between tasks is
                // stored like a task failure, and the remaining tasks are still awaited.
                try { await pending.ToConfiguredAwaitable(); cancellationToken.ThrowIfCancellationRequested(); }
                catch (Exception ex) { failure = ex; }
                pending = enumerator.Current;
            }
            // The last task is awaited outside the try. Its failure escapes directly, and any
            // stored earlier failure is then lost.
            await pending;
            // The token is checked again so that a cancellation during the last task wins over a
            // stored earlier failure.
            cancellationToken.ThrowIfCancellationRequested();
            if (failure != null) ExceptionExtensions.Rethrow(failure);
        }
    }

    /// <summary>Awaits the first task, checking the token, then the second task.</summary>
    public static async Task WhenBoth(Task first, Task second, CancellationToken cancellationToken)
    {
        // If the first task fails, the second is never awaited, and its own failure goes
        // unobserved here.
        await first.ToConfiguredAwaitable();
        cancellationToken.ThrowIfCancellationRequested();
        // This await has no ConfigureAwait(false), so it resumes on the caller's captured context,
        // if one exists.
        await second;
    }

    /// <summary>Awaits the first two tasks, checking the token after each, then the third task.</summary>
    public static async Task WhenAllThree(Task first, Task second, Task third, CancellationToken cancellationToken)
    {
        // The tasks are awaited in order. A failure or a cancellation at any step skips the tasks
        // that follow.
        await first.ToConfiguredAwaitable();
        cancellationToken.ThrowIfCancellationRequested();
        await second.ToConfiguredAwaitable();
        cancellationToken.ThrowIfCancellationRequested();
        // The last await resumes on the captured context, unlike the two before it.
        await third;
    }

    /// <summary>Starts every task from the given factories and awaits them all.</summary>
    /// <remarks>A failure to start a task is rethrown after all started tasks complete.</remarks>
    public static async Task StartAndAwaitAll(Func<Task>[] factories)
    {
        var tasks = new System.Collections.Generic.List<Task>();
        System.Exception error = null;
        // Every factory is invoked before anything is awaited, so the tasks run concurrently.
        // A throwing factory adds no task, and only the last such
        // exception is kept.
        for (int i = 0; i < factories.Length; ++i) { try { tasks.Add(factories[i]()); } catch (System.Exception ex) { error = ex; } }
        // If awaiting the started tasks throws, that exception propagates, and a stored factory
        // error is never rethrown.
        await ToConfiguredAwaitable(WhenAllEnumerable(tasks, default(CancellationToken)));
        if (error != null) ExceptionExtensions.Rethrow(error);
        return;
    }

    /// <summary>Returns a faulted task holding the given exception.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task<bool> FromException(Exception exception)
    {
        var completion
            = new TaskCompletionSource<bool>();
        // TaskCompletionSource rejects a null exception, so a null argument throws here instead of
        // producing a task.
        completion.SetException(exception);
        return completion.Task;
    }

    /// <summary>Returns a faulted task holding the given exception.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task<T> FromException<T>(Exception exception)
    {
        var completion
            = new TaskCompletionSource<T>();
        completion.SetException(exception);
        return completion.Task;
    }

    /// <summary>Returns the given value as a task.</summary>
    /// <returns>A completed Task object encapsulating the given value.</returns>
    /// <param name="value">The value, of generic type, to encase into a task.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task<T> FromResultValue<T>(T value)
    {
        return Task.FromResult(value);
    }

    /// <summary>Synchronously waits for this task to complete.</summary>
    /// <remarks>This action may actually block.</remarks>
    public static void GetResultBlocking(this Task task)
    {
        task.GetAwaiter().GetResult();
    }

    /// <summary>Synchronously waits for result of R from the given task.</summary>
    /// <returns>The value of type R represented within the task. </returns>
    /// <remarks>May block until the task completes.</remarks>
    public static R GetResultBlocking<R>(this Task<R> task)
    {
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Rethrows how a task that raced its limit ended.</summary>
    /// <remarks>A passed limit and any failure but a cancellation come out as E.</remarks>
    private static void ThrowIfFailed<E>(Task task, bool limitPassed) where E : System.Exception, new()
    {
        if (limitPassed) throw new E();
        try { task.GetResultSync(); }
        catch (Exception ex) when (!(ex is OperationCanceledException)) { throw ex.Rethrow<E>(); }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryMachine<T0> : IAsyncStateMachine where T0 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public int MillisecondsTimeout;
        public Task Task;
        private ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                if (this.State != 0)
                {
                    // The task races its limit in milliseconds.
                    this.awaiter = Task.WhenAny(this.Task, Task.Delay(this.MillisecondsTimeout)).ConfigureAwait(false).GetAwaiter();
                    if (!this.awaiter.IsCompleted)
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                ThrowIfFailed<T0>(this.Task, this.awaiter.GetResult() != this.Task);
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    /// <summary>
    /// This scheduler runs inline only when the caller is already on a pool thread. Otherwise it
    /// queues to the pool.
    /// </summary>
    private sealed class InlineThreadPoolScheduler : TaskScheduler
    {
        public static readonly InlineThreadPoolScheduler Instance;

        static InlineThreadPoolScheduler()
        {
            Instance = new InlineThreadPoolScheduler();
        }

        /// <summary>
        /// An empty array is reported because this scheduler keeps no queue of its own. The
        /// debugger sees no pending tasks.
        /// </summary>
        private readonly Task[] scheduledTasks = new Task[0];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return this.scheduledTasks;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void QueueTask(Task task)
        {
            // The state argument false is ignored by the callback. TryExecuteTask returns false
            // without running a task that another thread has already started or finished.
            ThreadPool.QueueUserWorkItem(state => TryExecuteTask(task), false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining on a non-pool thread such as a UI thread could run the continuation there,
            // so it is refused.
            if (!Thread.CurrentThread.IsThreadPoolThread)
            {
                return false;
            }
            TryExecuteTask(task);
            return true;
        }
    }

    /// <summary>
    /// Queued tasks always go to the pool, and inlining is always refused. A continuation therefore
    /// never runs on the thread that completed or awaited the task.
    /// </summary>
    private sealed class ThreadPoolScheduler : TaskScheduler
    {
        public static readonly ThreadPoolScheduler Instance;

        static ThreadPoolScheduler()
        {
            Instance = new ThreadPoolScheduler();
        }

        private readonly Task[] scheduledTasks = new Task[0];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return this.scheduledTasks;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void QueueTask(Task task)
        {
            ThreadPool.QueueUserWorkItem(state => TryExecuteTask(task), false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Returning false makes the framework queue the task through QueueTask.
            return false;
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryRunMachine<T0> : IAsyncStateMachine where T0 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public Action Action;
        public CancellationToken CancellationToken;
        public int MillisecondsTimeout;
        private Task task;
        private ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                // The limit in milliseconds starts with the first run; the token cuts it short.
                if (this.State != 0) this.task = Task.Delay(this.MillisecondsTimeout, this.CancellationToken);
                for (;;)
                {
                    if (this.State != 0)
                    {
                        // Each run goes to the pool and races what is left of the limit.
                        this.awaiter = Task.WhenAny(Task.Run(this.Action, this.CancellationToken), this.task).ConfigureAwait(false).GetAwaiter();
                        if (!this.awaiter.IsCompleted)
                        {
                            this.State = 0;
                            this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                            return;
                        }
                    }
                    this.State = -1;
                    Task run = this.awaiter.GetResult();
                    this.CancellationToken.ThrowIfCancellationRequested();
                    // Only a run that failed with T0 is run again, until the limit passes.
                    if (run.IsFaulted && run.Exception.InnerException is T0 && !this.task.IsCompleted) continue;
                    ThrowIfFailed<T0>(run, run == this.task);
                    break;
                }
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct WhenAnyResultMachine<T0> : IAsyncStateMachine
    {
        public int State;
        public AsyncTaskMethodBuilder<T0> Builder;
        public Task<T0>[] Tasks;
        private ConfiguredTaskAwaitable<Task<T0>>.ConfiguredTaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            T0 result;
            try
            {
                if (this.State != 0)
                {
                    // The first of the tasks to end gives the result.
                    this.awaiter = Task.WhenAny(this.Tasks).ConfigureAwait(false).GetAwaiter();
                    if (!this.awaiter.IsCompleted)
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                result = this.awaiter.GetResult().GetResultSync();
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult(result);
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    private sealed class RetryOperation<T0, T1> where T1 : System.Exception, new()
    {
        public CancellationToken CancellationToken;

        public CancellationTokenSource CancellationSource;

        /// <summary>
        /// This is async void, so nothing can await it, and an exception from Cancel is raised on
        /// the captured context. It ends only once the token's task completes, or at once for a
        /// token that can never be cancelled. Until then, the token's cancellation is forwarded to
        /// the source.
        /// </summary>
        internal async void Execute()
        {
            // A token that can never be cancelled has nothing to forward, and waiting on it would
            // hold a pool wait for good.
            if (!CancellationToken.CanBeCanceled) return;
            await CancellationTokenExtensions.AsTask(CancellationToken).ToConfiguredAwaitable();
            CancellationSource.Cancel();
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryResultMachine<T0, T1> : IAsyncStateMachine where T1 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder<T0> Builder;
        public CancellationToken CancellationToken;
        public CancellationTokenSource CancellationSource;
        public int MillisecondsTimeout;
        public Task<T0> Task;
        private RetryOperation<T0, T1> operation;
        private ConfiguredResultAwaitable<Task> awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            T0 result;
            try
            {
                if (this.State != 0)
                {
                    // The caller's token is forwarded to the source that the task observes.
                    this.operation = new RetryOperation<T0, T1> { CancellationToken = this.CancellationToken, CancellationSource = this.CancellationSource };
                    this.operation.Execute();
                    // The task races its limit in milliseconds, which the token cuts short.
                    this.awaiter = System.Threading.Tasks.Task.WhenAny(this.Task, System.Threading.Tasks.Task.Delay(this.MillisecondsTimeout, this.CancellationToken)).WithCancellation(this.CancellationToken);
                    if (!this.awaiter.IsDone())
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                Task winner = this.awaiter.GetResult();
                // Past the limit, the source cancels the work that was handed over.
                if (winner != this.Task) this.CancellationSource.Cancel();
                ThrowIfFailed<T1>(this.Task, winner != this.Task);
                result = this.Task.Result;
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult(result);
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryWithSourceMachine<T0> : IAsyncStateMachine where T0 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public CancellationToken CancellationToken;
        public CancellationTokenSource CancellationSource;
        public int MillisecondsTimeout;
        public Task Task;
        private RetryCancelOperation<T0> operation;
        private ConfiguredResultAwaitable<Task> awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                if (this.State != 0)
                {
                    // The caller's token is forwarded to the source that the task observes.
                    this.operation = new RetryCancelOperation<T0> { CancellationToken = this.CancellationToken, CancellationSource = this.CancellationSource };
                    this.operation.Execute();
                    // The task races its limit in milliseconds, which the token cuts short.
                    this.awaiter = Task.WhenAny(this.Task, Task.Delay(this.MillisecondsTimeout, this.CancellationToken)).WithCancellation(this.CancellationToken);
                    if (!this.awaiter.IsDone())
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                Task winner = this.awaiter.GetResult();
                // Past the limit, the source cancels the work that was handed over.
                if (winner != this.Task) this.CancellationSource.Cancel();
                ThrowIfFailed<T0>(this.Task, winner != this.Task);
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    /// <summary>
    /// States are -1 before the first run, 0 while suspended on the pool yield, and -2 once the
    /// task is finished.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct RunAsyncMachine : IAsyncStateMachine
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public CancellationToken CancellationToken;
        public Action Action;
        private ThreadPoolAwaitables.CancellableThreadPriorityAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                ThreadPoolAwaitables.CancellableThreadPriorityAwaiter current;
                if (this.State != 0)
                {
                    // This is the hop to the thread pool. If the awaiter reports completion, the
                    // action runs on the current thread with no hop.
                    current = ThreadPoolAwaitables.GetPriorityYield(this.CancellationToken).GetAwaiter9();
                    if (!current.IsCompleted())
                    {
                        // State and awaiter must be stored before AwaitOnCompleted. The resumed
                        // MoveNext reads them, and it may run on another thread before this call
                        // returns.
                        this.State = 0;
                        this.awaiter = current;
                        // Passing ref this lets the builder box the struct on the first
                        // suspension, so the stored fields survive the resumption.
                        this.Builder.AwaitOnCompleted(ref current, ref this);
                        return;
                    }
                }
                else
                {
                    current = this.awaiter;
                    // The field is cleared so the finished machine does not hold the awaiter and
                    // its token.
                    this.awaiter = default(ThreadPoolAwaitables.CancellableThreadPriorityAwaiter);
                    this.State = -1;
                }
                // Cancellation is checked after the yield, so a token cancelled while queued stops
                // the action from running.
                current.ThrowIfCancellationRequested();
                this.Action();
            }
            catch (Exception exception)
            {
                // -2 marks the machine done before the builder completes the task, so a stray
                // MoveNext has nothing left to run.
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryTaskMachine<T0> : IAsyncStateMachine where T0 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public Task Task;
        public int MillisecondsTimeout;
        public CancellationToken CancellationToken;
        private ConfiguredResultAwaitable<Task> awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                if (this.State != 0)
                {
                    // The task races its limit in milliseconds, which the token cuts short.
                    this.awaiter = Task.WhenAny(this.Task, Task.Delay(this.MillisecondsTimeout, this.CancellationToken)).WithCancellation(this.CancellationToken);
                    if (!this.awaiter.IsDone())
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                ThrowIfFailed<T0>(this.Task, this.awaiter.GetResult() != this.Task);
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    public struct ResultAwaiter<T0> : INotifyCompletion
    {
        private Task<T0> task;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultAwaiter(Task<T0> task)
        {
            this.task = task;
        }

        public bool CheckCompleted()
        {
            return this.task.IsCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            // InlineScheduler runs the continuation synchronously on whichever thread completes
            // the task.
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, InlineScheduler.Instance);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryResultTaskMachine<T0, T1> : IAsyncStateMachine where T1 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder<T0> Builder;
        public Task<T0> Task;
        public int MillisecondsTimeout;
        public CancellationToken CancellationToken;
        private ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            T0 result;
            try
            {
                if (this.State != 0)
                {
                    // The task races its limit in milliseconds, which the token cuts short.
                    this.awaiter = System.Threading.Tasks.Task.WhenAny(this.Task, System.Threading.Tasks.Task.Delay(this.MillisecondsTimeout, this.CancellationToken)).ConfigureAwait(false).GetAwaiter();
                    if (!this.awaiter.IsCompleted)
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                Task winner = this.awaiter.GetResult();
                this.CancellationToken.ThrowIfCancellationRequested();
                ThrowIfFailed<T1>(this.Task, winner != this.Task);
                result = this.Task.Result;
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult(result);
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    public struct ResultCancellableAwaiter<T0> : INotifyCompletion
    {
        private Task<T0> task;

        private CancellationToken cancellationToken;

        public ResultCancellableAwaiter(Task<T0> task, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.task = task;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// This reports completion only for a finished task awaited from a pool thread. Everywhere
        /// else, the awaiter takes the continuation path, which moves execution to the pool.
        /// </summary>
        public bool IsCompletedOnPool()
        {
            if (this.task.IsCompleted)
            {
                return Thread.CurrentThread.IsThreadPoolThread;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultCancellableAwaiter<T0> GetAwaiter2()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            // The continuation runs inline when the task completes on a pool thread, else it is
            // queued to the pool.
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, InlineThreadPoolScheduler.Instance);
        }
    }

    public struct CancellableAwaiter : INotifyCompletion
    {
        private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;

        private CancellationToken cancellationToken;

        public CancellableAwaiter(Task task, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Awaiting does not resume on the caller's synchronization context.
            this.awaiter = ToConfiguredAwaitable(task).GetAwaiter();
            this.cancellationToken = cancellationToken;
        }

        public bool IsDone()
        {
            return this.awaiter.IsCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CancellableAwaiter GetAwaiter3()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetResult()
        {
            // The task's own failure is raised first. The token is checked only after a successful
            // completion, so a completed task can still end in OperationCanceledException.
            this.awaiter.GetResult();
            this.cancellationToken.ThrowIfCancellationRequested();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            this.awaiter.OnCompleted(() => e());
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct RetryWithTokenMachine<T0> : IAsyncStateMachine where T0 : System.Exception, new()
    {
        public int State;
        public AsyncTaskMethodBuilder Builder;
        public CancellationToken CancellationToken;
        public int MillisecondsTimeout;
        public Task Task;
        private ConfiguredResultAwaitable<Task> awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                if (this.State != 0)
                {
                    // The task races its limit in milliseconds, which the token cuts short.
                    this.awaiter = Task.WhenAny(this.Task, Task.Delay(this.MillisecondsTimeout, this.CancellationToken)).WithCancellation(this.CancellationToken);
                    if (!this.awaiter.IsDone())
                    {
                        this.State = 0;
                        this.Builder.AwaitOnCompleted(ref this.awaiter, ref this);
                        return;
                    }
                }
                this.State = -1;
                ThrowIfFailed<T0>(this.Task, this.awaiter.GetResult() != this.Task);
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine e)
        {
            this.Builder.SetStateMachine(e);
        }
    }

    /// <summary>
    /// This scheduler never defers. A queued task runs at once on the queuing thread, and inline
    /// requests are always accepted, which can nest deeply when continuations chain.
    /// </summary>
    private sealed class InlineScheduler : TaskScheduler
    {
        public static readonly InlineScheduler Instance;

        static InlineScheduler()
        {
            Instance = new InlineScheduler();
        }

        private readonly Task[] scheduledTasks = new Task[0];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return this.scheduledTasks;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void QueueTask(Task task)
        {
            // There is no queue, so "queueing" executes the task synchronously right here.
            base.TryExecuteTask(task);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            TryExecuteTask(task);
            return true;
        }
    }

    public struct TaskCancelAwaitable : INotifyCompletion
    {
        private Task task;

        private CancellationToken cancellationToken;

        public TaskCancelAwaitable(Task task, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.task = task;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// This matches IsCompletedOnPool: a finished task awaited off the pool still gets a
        /// continuation, so execution moves to a pool thread.
        /// </summary>
        public bool IsDone()
        {
            if (this.task.IsCompleted)
            {
                return Thread.CurrentThread.IsThreadPoolThread;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TaskCancelAwaitable GetAwaiter4()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetResult()
        {
            // The task's failure takes precedence. Cancellation is reported only after the task
            // has ended without one.
            this.task.GetResultSync();
            this.cancellationToken.ThrowIfCancellationRequested();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, InlineThreadPoolScheduler.Instance);
        }
    }

    public partial struct ConfiguredResultAwaitable<T0> : INotifyCompletion
    {
        private ConfiguredTaskAwaitable<T0>.ConfiguredTaskAwaiter awaiter;

        private CancellationToken cancellationToken;

        public ConfiguredResultAwaitable(Task<T0> task, CancellationToken cancellationToken)
        {
            this.awaiter = ToConfiguredAwaitable(task).GetAwaiter();
            this.cancellationToken = cancellationToken;
        }

        public bool IsDone()
        {
            return this.awaiter.IsCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ConfiguredResultAwaitable<T0> GetAwaiter5()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T0 GetResult()
        {
            T0 result = this.awaiter.GetResult();
            // The token is copied to a local before the check. The copy has the same cancellation
            // state as the field.
            CancellationToken cancellationToken = this.cancellationToken;
            cancellationToken.ThrowIfCancellationRequested();
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            this.awaiter.OnCompleted(() => e());
        }
    }

    public struct CancellableTaskAwaitable : INotifyCompletion
    {
        private Task task;

        private CancellationToken cancellationToken;

        public CancellableTaskAwaitable(Task task, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.task = task;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// This always reports false, so every await suspends and continues on the pool, even for a
        /// finished task.
        /// </summary>
        public bool IsDone()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CancellableTaskAwaitable GetAwaiter6()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetResult()
        {
            this.task.GetResultSync();
            this.cancellationToken.ThrowIfCancellationRequested();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            // The continuation never inlines, so the code after the await always resumes on a pool
            // thread.
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, ThreadPoolScheduler.Instance);
        }
    }

    private sealed class RetryCancelOperation<T0> where T0 : System.Exception, new()
    {
        public CancellationToken CancellationToken;

        public CancellationTokenSource CancellationSource;

        /// <summary>
        /// This mirrors RetryOperation.Execute: it cancels the source once the token's task
        /// completes, and an exception from Cancel surfaces on the captured context.
        /// </summary>
        internal async void Execute()
        {
            // As in RetryOperation.Execute, a token that can never be cancelled is not waited on.
            if (!CancellationToken.CanBeCanceled) return;
            await CancellationTokenExtensions.AsTask(CancellationToken).ToConfiguredAwaitable();
            CancellationSource.Cancel();
        }
    }

    public struct TaskAwaitable : INotifyCompletion
    {
        private Task task;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TaskAwaitable(Task task)
        {
            this.task = task;
        }

        public bool IsDone()
        {
            // The task may have ended in a fault or a cancellation. GetResult rethrows that
            // outcome.
            return this.task.IsCompleted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetResult()
        {
            this.task.GetResultSync();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            // The continuation runs synchronously on the completing thread, or on the awaiting
            // thread if the task already finished.
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, InlineScheduler.Instance);
        }
    }

    public struct ResultTaskAwaitable<T0> : INotifyCompletion
    {
        private Task<T0> task;

        private CancellationToken cancellationToken;

        public ResultTaskAwaitable(Task<T0> task, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.task = task;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// This always reports false, so awaiting always schedules a continuation on the pool.
        /// </summary>
        public bool IsDone()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultTaskAwaitable<T0> GetAwaiter7()
        {
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action e)
        {
            this.task.ContinueWith(new Action<Task>(_ => e()), CancellationToken.None, TaskContinuationOptions.None, ThreadPoolScheduler.Instance);
        }
    }
}
