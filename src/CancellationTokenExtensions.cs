/*
 * Turns a cancellation token into a task, returning TaskExtensions.TrueTask at once when
 * cancellation is already requested.
 */
using System.Threading;
using System.Threading.Tasks;

public static class CancellationTokenExtensions
{
    public static Task AsTask(this CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return TaskExtensions.TrueTask;
        }
        return WaitHandleTasks.FromWaitHandle(token.WaitHandle);
    }
}
