/*
 * Collects files from scans of the requested paths, keeps only those whose lowercased name passes
 * the excluded-extension check and ends with a pattern key, and passes each to the first idle
 * worker or queues it. Each worker, once it finishes, takes the next queued file itself, so the
 * queue drains without a central loop. The pending queues, counters and active cancellation source
 * are shared, and all changes to them happen under the sync lock. Scan starts one scan run only
 * when none is active, and Stop cancels it and clears everything. The busy state is worked out
 * again after changes and passed to busyCallback only when it changes, while worker errors are
 * shown through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using net.obrenor.ParaLine;
using net.obrenor.Sys;

public sealed partial class InputQueue : NotifyPropertyChanged, IDisposable
{
    private readonly Action<bool> scanActiveCallback;
    private readonly Action<bool> busyCallback;
    private readonly ProgressTracker progress;
    private readonly string destination;
    /// <summary>
    /// The order matters: ProcessAsync uses the first key that matches a file name.
    /// </summary>
    public KeyValuePair<string, FileNamingRule>[] Patterns;
    /// <summary>
    /// queuedCount and queuedBytes cover only files waiting in pending, not files a worker already
    /// holds; they change under sync and Stop sets them to zero.
    /// </summary>
    private int queuedCount;
    private long queuedBytes;
    /// <summary>
    /// Holds the last value passed to busyCallback, so the callback fires only when the state
    /// changes.
    /// </summary>
    public bool ReportedBusy;
    private readonly Dispatcher dispatcher;
    private readonly Worker[] workers;
    private readonly Debouncer debouncer;
    /// <summary>
    /// It is not null while a scan run is active; Scan creates it, Stop cancels it and sets it to
    /// null, and ComputeBusy treats it as busy.
    /// </summary>
    private CancellationTokenSource cancellation;
    private readonly SortedDictionary<string, bool> excludedExtensions;
    private readonly object sync;
    private readonly Queue<FileInfo> pending;
    private readonly Queue<string> pendingPaths;

    /// <summary>
    /// Returns the pattern keys in Patterns order, copying from the last index back to index 0
    /// while holding a lock on the Patterns array.
    /// </summary>
    public string[] cExtensions_a
    {
        get
        {
            lock (Patterns)
            {
                int index = Patterns.Length;
                string[] extensions = new string[index];
                while (--index >= 0)
                {
                    extensions[index] = Patterns[index].Key;
                }
                return extensions;
            }
        }
    }

    public int cCount_s32
    {
        get
        {
            lock (sync)
            {
                return queuedCount;
            }
        }
    }

    public long cBytes_s64
    {
        get
        {
            lock (sync)
            {
                return queuedBytes;
            }
        }
    }

    /// <summary>
    /// The queue is busy while a scan is active, while files are waiting, or while any worker is
    /// busy; the lock is re-entrant, so callers already holding sync can call this.
    /// </summary>
    private bool ComputeBusy()
    {
        lock (sync)
        {
            if (cancellation != null)
            {
                return true;
            }
            if (pending.Count > 0)
            {
                return true;
            }
            foreach (Worker worker in workers)
            {
                if (worker.IsBusy())
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void Dispose()
    {
        Stop();
    }

    /// <summary>
    /// Paths are always appended, but only the call that finds no active source starts
    /// RunScanAsync, so paths added during a run join that run's queue.
    /// </summary>
    public void Scan(string[] paths)
    {
        scanActiveCallback.Invoke(true);
        lock (sync)
        {
            QueueExtensions.EnqueueRange<string>(pendingPaths, paths);
            if (cancellation == null)
            {
                cancellation = new CancellationTokenSource();
                RunScanAsync(cancellation);
            }
        }
    }

    /// <summary>
    /// Workers already running finish their current file; since pending is cleared, they take no
    /// next one and go idle.
    /// </summary>
    public void Stop()
    {
        lock (sync)
        {
            CancellationTokenSource current = cancellation;
            if (current != null)
            {
                current.Cancel();
            }
            cancellation = null;
            pending.Clear();
            pendingPaths.Clear();
            queuedCount = 0;
            queuedBytes = 0L;
        }
        // These run after the lock is released; Stop reports the end of the scan itself, which is
        // why ScanJob.Finish stays silent for a cancelled run.
        debouncer.InvokeAction();
        scanActiveCallback.Invoke(false);
    }

    private void OnFileFound(FileInfo file, object state)
    {
        lock (sync)
        {
            string name = file.Name.ToLowerInvariant();
            if (excludedExtensions.ContainsKey(PathUtils.GetExtension(name)))
            {
                return;
            }
            // The file is kept only if its lowercased name ends with some pattern key; for example
            // "a.txt" with the key ".txt" matches.
            bool matched = false;
            foreach (KeyValuePair<string, FileNamingRule> pattern in Patterns)
            {
                if (name.EndsWith(pattern.Key))
                {
                    matched = true;
                    break;
                }
            }
            if (!matched)
            {
                return;
            }
            // state is the scan's own cancellation source, so files found after Stop are dropped
            // even though they passed the filters.
            if (!((CancellationTokenSource)state).IsCancellationRequested)
            {
                progress.AddFound(file.Length);
                // An idle worker takes the file at once, skipping pending and the counters.
                foreach (Worker worker in workers)
                {
                    if (!worker.IsBusy())
                    {
                        worker.ProcessAsync(file);
                        return;
                    }
                }
                pending.Enqueue(file);
                queuedCount++;
                queuedBytes += file.Length;
                debouncer.RequestRun();
            }
        }
    }

    private void UpdateState()
    {
        lock (sync)
        {
            // Raises two property-change notifications, then reports busy only on a real change.
            PropertyNotifier.Raise(this, StringTable.wa(103530080));
            PropertyNotifier.Raise(this, StringTable.wa(103530097));
            bool busy = ComputeBusy();
            if (busy != ReportedBusy)
            {
                ReportedBusy = busy;
                busyCallback.Invoke(busy);
            }
        }
    }

    /// <summary>
    /// Ties one scan run to its cancellation source, so a later Stop or Scan cannot mix its files
    /// into another run.
    /// </summary>
    private sealed class ScanJob
    {
        public CancellationTokenSource cancellation;
        public InputQueue owner;

        internal void Finish()
        {
            if (!cancellation.IsCancellationRequested)
            {
                owner.scanActiveCallback.Invoke(false);
            }
        }

        internal void Handle(FileInfo file)
        {
            owner.OnFileFound(file, cancellation);
        }
    }

    /// <summary>
    /// The busy flag is read by OnFileFound and ComputeBusy to choose and count workers.
    /// </summary>
    private sealed class Worker
    {
        private readonly InputQueue owner;
        private readonly CoreWorker core;
        private bool busy;

        public Worker(InputQueue owner, CoreWorker core)
        {
            this.owner = owner;
            this.core = core;
        }

        public bool IsBusy()
        {
            return busy;
        }

        /// <summary>
        /// The debouncer is asked to run only when the flag actually changes.
        /// </summary>
        public void SetBusy(bool value)
        {
            if (value != busy)
            {
                busy = value;
                owner.debouncer.RequestRun();
            }
        }

        public async void ProcessAsync(FileInfo file)
        {
            SetBusy(true);
            string name = file.Name.ToLowerInvariant();
            int suffixLength = 0;
            TokenTemplate target;
            lock (owner.sync)
            {
                FileNamingRule rule = null;
                // A key equal to the string compared here takes its rule with suffixLength left at
                // 0; otherwise the first key the name ends with wins, and its length goes to
                // CreateTarget.
                foreach (KeyValuePair<string, FileNamingRule> pattern in owner.Patterns)
                {
                    if (pattern.Key == StringTable.wa(103530091))
                    {
                        rule = pattern.Value;
                        break;
                    }
                    if (name.EndsWith(pattern.Key))
                    {
                        rule = pattern.Value;
                        suffixLength = pattern.Key.Length;
                        break;
                    }
                }
                target = rule.CreateTarget(file, suffixLength, owner.destination);
            }
            try
            {
                // UI work after this await is queued through owner.dispatcher with BeginInvoke
                // rather than done here.
                await TaskExtensions.ToConfiguredAwaitable(core.RunAsync(target));
            }
            catch (InvalidOperationException exception)
            {
                ErrorReporter reporter = new ErrorReporter();
                reporter.error = exception;
                owner.dispatcher.BeginInvoke(new Action(reporter.ShowError));
            }
            lock (owner.sync)
            {
                // Also after a failed file, the worker stays busy only if more files are waiting,
                // and takes the next one itself.
                // The counters drop by the dequeued file. SetBusy(true) inside the recursive call
                // changes nothing, because the worker is already busy.
                SetBusy(owner.pending.Count > 0);
                if (IsBusy())
                {
                    file = owner.pending.Dequeue();
                    owner.queuedCount--;
                    owner.queuedBytes -= file.Length;
                    owner.debouncer.RequestRun();
                    // The recursive call takes owner.sync again on the same thread, which Monitor
                    // locks allow because they are re-entrant.
                    ProcessAsync(file);
                }
            }
        }

        /// <summary>
        /// Carries the caught exception into the callback queued on the dispatcher.
        /// </summary>
        internal sealed class ErrorReporter
        {
            public InvalidOperationException error;

            internal void ShowError()
            {
                MainWindow window = (MainWindow)Application.Current.MainWindow;
                // The flag is set before the modal MessageBox, so while it is set, further errors
                // show nothing here.
                if (!window.cEnErreur_b)
                {
                    window.cEnErreur_b = true;
                    MessageBox.Show(StringTable.wa(103528808) + error.Message);
                    window._EditXml_Click(null, null);
                }
            }
        }
    }
}
