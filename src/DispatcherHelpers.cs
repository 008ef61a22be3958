using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

public static class DispatcherHelpers
{
    /// <summary>
    /// Awaiting the result continues on the dispatcher's thread, at once if already there.
    /// </summary>
    public static DispatcherAwaiter cas(Dispatcher dispatcher)
    {
        return new DispatcherAwaiter(dispatcher);
    }

    /// <summary>
    /// Runs the action on the dispatcher's thread; the task completes when it has run.
    /// </summary>
    public static Task cau(Dispatcher dispatcher, Action action)
    {
        return dispatcher.InvokeAsync(action).Task;
    }

    public readonly struct DispatcherAwaiter : INotifyCompletion
    {
        private readonly Dispatcher dispatcher;

        public DispatcherAwaiter(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public DispatcherAwaiter GetAwaiter()
        {
            return this;
        }

        public bool IsCompleted => dispatcher.CheckAccess();

        public void OnCompleted(Action continuation)
        {
            dispatcher.BeginInvoke(continuation);
        }

        public void GetResult()
        {
        }
    }
}
