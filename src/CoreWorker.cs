using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Animation.Splash;
using net.obrenor.Sys;

/// <summary>
/// One worker: runs the rule's command on one file at a time, off the dispatcher's thread. It is
/// the DataContext of a SourceInfoControl, so its changes are raised on the dispatcher.
/// </summary>
public sealed class CoreWorker : NotifyPropertyChanged, SourceInfoControl.ISourceInfo
{
    private readonly string title;
    private readonly ExtensionTracker tracker;
    private readonly Dispatcher dispatcher;
    private string line = string.Empty;
    private string file = string.Empty;
    private Process process;

    static CoreWorker()
    {
        // The OEM code pages that 8-bit consoles write are not available without this provider.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public CoreWorker(string label, ExtensionTracker tracker, Dispatcher dispatcher)
    {
        title = label;
        this.tracker = tracker;
        this.dispatcher = dispatcher;
    }

    public string cTitre_s => title;

    public string cLigne_s => line;

    public string cFichier_s => file;

    /// <summary>
    /// Kills the running command; it then ends with a non-zero exit and is reported skipped.
    /// </summary>
    public void Kill()
    {
        Process running = process;
        try
        {
            running?.Kill();
        }
        catch (InvalidOperationException)
        {
            // The command ended in between.
        }
    }

    public Task RunAsync(TokenTemplate target)
    {
        return Task.Run(() => Run(target));
    }

    /// <summary>
    /// The command is the rule's command with the folders filled in: its first word is the
    /// executable, the rest its arguments, followed by the quoted input and output paths.
    /// </summary>
    private void Run(TokenTemplate target)
    {
        file = target.SourcePath;
        line = string.Empty;
        Notify(nameof(cFichier_s));
        Notify(nameof(cLigne_s));
        if (!target.Overwrite && File.Exists(target.TargetPath))
        {
            tracker.ReportSkipped(target, "existe déjà");
            return;
        }
        string command = target.Render(Path.GetDirectoryName(target.SourcePath), Path.GetDirectoryName(target.TargetPath));
        string executable = command.Split(' ')[0];
        ProcessStartInfo start = new ProcessStartInfo(executable, command.Substring(executable.Length) + " \"" + target.SourcePath + "\" \"" + target.TargetPath + "\"")
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            StandardOutputEncoding = target.Kind == TokenTemplate.ConsoleEncoding.Oem8Bits
                ? Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage)
                : Encoding.UTF8
        };
        using (Process running = new Process { StartInfo = start })
        {
            try
            {
                running.Start();
            }
            catch (Win32Exception exception)
            {
                throw new InvalidOperationException(exception.Message, exception);
            }
            process = running;
            string text;
            while ((text = running.StandardOutput.ReadLine()) != null)
            {
                line = text;
                Notify(nameof(cLigne_s));
            }
            running.WaitForExit();
            process = null;
            if (running.ExitCode == 0)
            {
                tracker.ReportDone(target);
            }
            else
            {
                tracker.ReportSkipped(target, "code de sortie " + running.ExitCode.ToString(CultureInfo.InvariantCulture));
            }
        }
    }

    private void Notify(string propertyName)
    {
        dispatcher.BeginInvoke(new Action(() => PropertyNotifier.Raise(this, propertyName)));
    }
}
