using System;
using System.Diagnostics;

/// <summary>
/// Bytes of the files found and of the files done (or skipped), and the time left at the pace so
/// far. Each change calls onChanged.
/// </summary>
public sealed class ProgressTracker
{
    private readonly Action onChanged;
    private readonly object sync = new object();
    private readonly Stopwatch clock = new Stopwatch();
    private long total;
    private long done;

    public ProgressTracker(Action onChanged)
    {
        this.onChanged = onChanged;
    }

    public long GetTotalBytes()
    {
        lock (sync)
        {
            return total;
        }
    }

    public long GetDoneBytes()
    {
        lock (sync)
        {
            return done;
        }
    }

    /// <summary>
    /// Zero until some bytes are done.
    /// </summary>
    public TimeSpan GetTimeLeft()
    {
        lock (sync)
        {
            if (done == 0)
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromTicks((long)(clock.Elapsed.Ticks * ((double)(total - done) / done)));
        }
    }

    /// <summary>
    /// The clock starts with the first file found.
    /// </summary>
    public void AddFound(long bytes)
    {
        lock (sync)
        {
            total += bytes;
            clock.Start();
        }
        onChanged();
    }

    public void AddDone(long bytes)
    {
        lock (sync)
        {
            done += bytes;
        }
        onChanged();
    }
}
