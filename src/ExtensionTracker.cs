using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

/// <summary>
/// The outgoing side: the workers report each file done or skipped. The skipped list changes only
/// on the dispatcher's thread, where the report is also made.
/// </summary>
public sealed class ExtensionTracker
{
    private readonly Dispatcher dispatcher;
    private readonly ProgressTracker progress;
    private readonly List<string> skipped = new List<string>();

    public ExtensionTracker(SortedDictionary<string, bool> outputExtensions, Dispatcher dispatcher, ProgressTracker progress)
    {
        this.dispatcher = dispatcher;
        this.progress = progress;
    }

    public void ReportDone(TokenTemplate target)
    {
        progress.AddDone(target.SourceLength);
    }

    public void ReportSkipped(TokenTemplate target, string why)
    {
        progress.AddDone(target.SourceLength);
        dispatcher.BeginInvoke(new Action(() => skipped.Add(target.SourcePath + " : " + why)));
    }

    /// <summary>
    /// Writes the skipped files, with why, to a text file in the temp folder and opens it.
    /// </summary>
    public async Task ExportReportAsync()
    {
        string path = Path.Combine(Path.GetTempPath(), "FileMill-ignores.txt");
        await File.WriteAllLinesAsync(path, skipped.ToArray());
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
