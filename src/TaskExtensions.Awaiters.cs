using System;
using System.Runtime.CompilerServices;

public static partial class TaskExtensions
{
    // `await` needs GetAwaiter(), a bool IsCompleted property and GetResult(). These awaitables
    // name them otherwise, so each is awaited through its own members wrapped in a PatternAwaiter.
    public static PatternAwaiter GetAwaiter(this ThreadPoolAwaitables.CancellableThreadPriorityAwaiter e)
    {
        var awaiter = e.GetAwaiter9();
        // The token is checked when the await resumes.
        return new PatternAwaiter(awaiter, awaiter.IsCompleted(), awaiter.ThrowIfCancellationRequested);
    }

    public static PatternAwaiter GetAwaiter(this ThreadPoolAwaitables.QueueYieldAwaiter e)
    {
        var awaiter = e.GetAwaiter11();
        return new PatternAwaiter(awaiter, awaiter.IsCompleted(), awaiter.GetResult);
    }

    public static PatternAwaiter GetAwaiter(this TaskCancelAwaitable e)
    {
        var awaiter = e.GetAwaiter4();
        return new PatternAwaiter(awaiter, awaiter.IsDone(), awaiter.GetResult);
    }

    public static PatternAwaiter GetAwaiter(this CancellableTaskAwaitable e)
    {
        var awaiter = e.GetAwaiter6();
        return new PatternAwaiter(awaiter, awaiter.IsDone(), awaiter.GetResult);
    }

    public readonly struct PatternAwaiter : INotifyCompletion
    {
        private readonly INotifyCompletion awaiter;

        private readonly Action getResult;

        public PatternAwaiter(INotifyCompletion e, bool @as, Action by)
        {
            this.awaiter = e;
            this.IsCompleted = @as;
            this.getResult = by;
        }

        public bool IsCompleted { get; }

        public void GetResult()
        {
            this.getResult();
        }

        public void OnCompleted(Action e)
        {
            this.awaiter.OnCompleted(e);
        }
    }
}
