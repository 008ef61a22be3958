using System;
using System.Threading.Tasks;
using System.Windows.Threading;

public static class DispatcherHelpers
{
    /// <summary>
    /// Runs the action on the dispatcher's thread; the task completes when it has run.
    /// </summary>
    public static Task InvokeAsync(Dispatcher dispatcher, Action action)
    {
        return dispatcher.InvokeAsync(action).Task;
    }
}
