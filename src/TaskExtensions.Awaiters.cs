/*
 * Lets `await` work on four awaitable types by giving each a GetAwaiter extension that returns a
 * PatternAwaiter. Each method gets the type's own awaiter, reads its completion state once, and
 * passes on the awaiter for continuation registration plus the member that ends the await: a
 * result call, or a cancellation check. The compiler then calls IsCompleted, OnCompleted when not
 * yet complete, and GetResult on the wrapper.
 */
using System;
using System.Runtime.CompilerServices;

public static partial class TaskExtensions
{
    // `await` needs GetAwaiter(), a bool IsCompleted property and GetResult(). These awaitables
    // name them otherwise, so each is awaited through its own members wrapped in a PatternAwaiter.
    public static PatternAwaiter GetAwaiter(this ThreadPoolAwaitables.CancellableThreadPriorityAwaiter awaitable)
    {
        var awaiter = awaitable.GetAwaiter9();
        // The token is checked when the await resumes.
        return new PatternAwaiter(awaiter, awaiter.IsCompleted(), awaiter.ThrowIfCancellationRequested);
    }

    public static PatternAwaiter GetAwaiter(this ThreadPoolAwaitables.QueueYieldAwaiter awaitable)
    {
        var awaiter = awaitable.GetAwaiter11();
        return new PatternAwaiter(awaiter, awaiter.IsCompleted(), awaiter.GetResult);
    }

    /// <summary>
    /// These two awaiters report completion through IsDone, which stands in here for IsCompleted.
    /// </summary>
    public static PatternAwaiter GetAwaiter(this TaskCancelAwaitable awaitable)
    {
        var awaiter = awaitable.GetAwaiter4();
        return new PatternAwaiter(awaiter, awaiter.IsDone(), awaiter.GetResult);
    }

    public static PatternAwaiter GetAwaiter(this CancellableTaskAwaitable awaitable)
    {
        var awaiter = awaitable.GetAwaiter6();
        return new PatternAwaiter(awaiter, awaiter.IsDone(), awaiter.GetResult);
    }

    /// <summary>
    /// IsCompleted is the value captured when the wrapper was built and is not read again, so a
    /// wrapper made before the inner awaiter finished still goes through OnCompleted, and
    /// resumption then depends on the inner awaiter.
    /// </summary>
    public readonly struct PatternAwaiter : INotifyCompletion
    {
        private readonly INotifyCompletion awaiter;

        private readonly Action getResult;

        public PatternAwaiter(INotifyCompletion awaiter, bool isCompleted, Action getResult)
        {
            this.awaiter = awaiter;
            this.IsCompleted = isCompleted;
            this.getResult = getResult;
        }

        public bool IsCompleted { get; }

        public void GetResult()
        {
            this.getResult();
        }

        public void OnCompleted(Action continuation)
        {
            this.awaiter.OnCompleted(continuation);
        }
    }
}
