// THROWAWAY scaffold for issue 4: replaced by the real code, then deleted.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using net.obrenor.ParaLine;

public class ProgressTracker
{
	public ProgressTracker(Action onChanged) { throw null; }
	public long cby() { throw null; }
	public long cbz() { throw null; }
	public TimeSpan cca() { throw null; }
	public void ccb(long bytes) { throw null; }
}

public class CoreWorker
{
	public CoreWorker(string label, ExtensionTracker tracker, Dispatcher dispatcher) { throw null; }
	public void aor() { throw null; }
	public Task aos(TokenTemplate job) { throw null; }
}

public class ExtensionTracker
{
	public ExtensionTracker(SortedDictionary<string, bool> outputExtensions, Dispatcher dispatcher, ProgressTracker progress) { throw null; }
	public Task ExportReportAsync() { throw null; }
}

public static class PropertyNotifier
{
	public static void ags(object sender, string propertyName) { throw null; }
	public static void agt(object sender, string propertyName) { throw null; }
}

public class FileDropException : Exception { }

public static class DispatcherHelpers
{
	public static Task cas(Dispatcher dispatcher) { throw null; }
	public static Task cau(Dispatcher dispatcher, Action action) { throw null; }
}

public sealed partial class TokenTemplate
{
	public enum FieldKind { }
	public enum FieldOptions { }
}

public sealed partial class InputQueue
{
	public InputQueue(CoreWorker[] cores, Dispatcher dispatcher, Preset preset, Action<bool> scanActive, Action<bool> busy, ProgressTracker progress, string destination) { throw null; }
	private void RunScanAsync(CancellationTokenSource cts) { throw null; }
	public bool avw => throw null;
	public void awf(string[] paths) { throw null; }
	public void awh() { throw null; }
}
