/*
 * Runs an action on a dispatcher at most once per cycle and folds requests that arrive during a
 * cycle into one follow-up run. RequestRun starts a cycle when idle and otherwise only sets
 * runPending. A cycle invokes the action through the dispatcher and waits Interval. Then, under
 * syncRoot, it either starts another cycle if a request came in or goes back to idle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

public sealed class Debouncer
{
    private readonly System.Windows.Threading.Dispatcher dispatcher;

    private readonly System.Action action;

    private bool runPending;

    public TimeSpan Interval = System.TimeSpan.FromSeconds(0.093);

    private readonly object syncRoot = new object();

    /// <summary>
    /// True only while no cycle is running; read and written under syncRoot.
    /// </summary>
    private bool idle = true;

    public Debouncer(System.Windows.Threading.Dispatcher dispatcher, System.Action action)
    {
        this.dispatcher = dispatcher;
        this.action = action;
    }

    /// <summary>
    /// Calls the action directly on the caller's thread, bypassing the dispatcher and leaving idle
    /// and runPending untouched.
    /// </summary>
    public void InvokeAction()
    {
        this.action();
    }

    private async void RunAsync()
    {
        await DispatcherHelpers.InvokeAsync(this.dispatcher, this.action);
        await TaskExtensions.ToConfiguredAwaitable(Task.Delay(this.Interval));
        lock (this.syncRoot)
        {
            if (this.runPending)
            {
                this.runPending = false;
                this.RunAsync();
            }
            else
            {
                this.idle = true;
            }
        }
    }

    public void RequestRun()
    {
        object obj = this.syncRoot;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(obj, ref lockTaken);
            if (this.idle)
            {
                this.idle = false;
                this.RunAsync();
            }
            else
            {
                this.runPending = true;
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(obj);
            }
        }
    }
}
