using System.Threading;
using System.Threading.Tasks;

public static class WaitHandleTasks
{
    /// <summary>Returns a task that completes once the handle is signalled.</summary>
    public static Task FromWaitHandle(WaitHandle handle)
    {
        var completion = new TaskCompletionSource<bool>();
        // The wait runs once on the pool's wait thread, with no timeout.
        ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => completion.TrySetResult(true), null, Timeout.Infinite, true);
        return completion.Task;
    }
}
