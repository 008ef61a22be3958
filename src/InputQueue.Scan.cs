using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using net.obrenor.ParaLine;

public sealed partial class InputQueue
{
    /// <summary>
    /// destination null means each output goes beside its input.
    /// </summary>
    public InputQueue(CoreWorker[] cores, Dispatcher dispatcher, Preset preset, Action<bool> scanActive, Action<bool> busy, ProgressTracker progress, string destination)
    {
        scanActiveCallback = scanActive;
        busyCallback = busy;
        this.progress = progress;
        this.destination = destination;
        this.dispatcher = dispatcher;
        Patterns = preset._ActionParExtensionEntrante_a;
        excludedExtensions = preset.cExtensionsExclues_sd;
        sync = new object();
        pending = new Queue<FileInfo>();
        pendingPaths = new Queue<string>();
        debouncer = new Debouncer(dispatcher, UpdateState);
        workers = new Worker[cores.Length];
        for (int index = 0; index < cores.Length; index++)
        {
            workers[index] = new Worker(this, cores[index]);
        }
    }

    /// <summary>
    /// Busy while a scan runs, files wait or a worker works: no closing, no preset change.
    /// </summary>
    public bool IsBusy
    {
        get
        {
            return ComputeBusy();
        }
    }

    public void AddPaths(string[] paths)
    {
        Scan(paths);
    }

    public void Purge()
    {
        Stop();
    }

    /// <summary>
    /// Takes the paths until none is left; Stop ends it through the token. A newer scan may own
    /// cancellation by then, so only this scan's own source is cleared.
    /// </summary>
    private async void RunScanAsync(CancellationTokenSource cts)
    {
        ScanJob job = new ScanJob { cancellation = cts, owner = this };
        try
        {
            while (true)
            {
                string path;
                lock (sync)
                {
                    if (pendingPaths.Count == 0)
                    {
                        break;
                    }
                    path = pendingPaths.Dequeue();
                }
                await ScanPathAsync(job, path, cts.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        job.Finish();
        lock (sync)
        {
            if (cancellation == cts)
            {
                cancellation = null;
            }
        }
        debouncer.RequestRun();
    }

    /// <summary>
    /// A folder is walked with its subfolders, anything else is taken as a file. A folder or file
    /// that cannot be read is left out.
    /// </summary>
    private async Task ScanPathAsync(ScanJob job, string path, CancellationToken token)
    {
        try
        {
            if (!await FileSystemTasks.DirectoryExistsAsync<IOException>(path, token))
            {
                job.Handle(new FileInfo(path));
                return;
            }
            foreach (FileInfo file in await FileSystemTasks.GetFileInfosAsync<IOException>(path, token))
            {
                job.Handle(file);
            }
            foreach (string folder in await FileSystemTasks.GetSubdirectoriesAsync<IOException>(path, token))
            {
                await ScanPathAsync(job, folder, token);
            }
        }
        catch (IOException)
        {
        }
    }
}
