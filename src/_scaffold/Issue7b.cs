// THROWAWAY scaffold for issue 7b: replaced by the real code, then deleted.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

public struct ScaffoldAwaiter7b : INotifyCompletion
{
	public bool IsCompleted => throw null;
	public void GetResult() { throw null; }
	public void OnCompleted(Action continuation) { throw null; }
}

public static partial class TaskExtensions
{
	public static ScaffoldAwaiter7b GetAwaiter(this ThreadPoolAwaitables.CancellableThreadPriorityAwaiter a) { throw null; }
	public static ScaffoldAwaiter7b GetAwaiter(this ThreadPoolAwaitables.QueueYieldAwaiter a) { throw null; }
	public static ScaffoldAwaiter7b GetAwaiter(this TaskCancelAwaitable a) { throw null; }
	public static ScaffoldAwaiter7b GetAwaiter(this CancellableTaskAwaitable a) { throw null; }
}

public abstract partial class AsyncStreamBase
{
	public Task<int> ReadSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken) { throw null; }
	public Task<ArraySegment<byte>> ReadOnceAsync(ArraySegment<byte> segment, CancellationToken cancellationToken) { throw null; }
	public Task WriteSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken) { throw null; }
	private sealed partial class StreamAdapter
	{
		public override int Read(byte[] buffer, int offset, int count) { throw null; }
		internal sealed partial class AsyncReadResult
		{
			public int GetResult() { throw null; }
		}
	}
}

public abstract partial class AsyncStreamBase2
{
	private sealed partial class WriteStreamAdapter
	{
		internal sealed partial class WriteAsyncResult
		{
			public void WaitForFlush() { throw null; }
		}
	}
}

public sealed partial class ExceptionWrapStream<T0>
{
	public override void Flush() { throw null; }
	public override int Read(byte[] buffer, int offset, int count) { throw null; }
	public override long Seek(long offset, SeekOrigin origin) { throw null; }
	public override void SetLength(long value) { throw null; }
	public override void Write(byte[] buffer, int offset, int count) { throw null; }
	public ulong od => throw null;
}

public sealed partial class FileStreamWrapper
{
	public static Task<FileStreamWrapper> NewFileStreamExAsync(string path, FileMode mode, bool deleteOnClose, CancellationToken cancellationToken) { throw null; }
}

public static partial class FileOperations
{
	public static Task ProcessFileAsync<T>(string path, string content, CancellationToken ct) where T : Exception, new() { throw null; }
}

public sealed class ev
{
	public ev(WriteableBitmap bitmap) { throw null; }
	public WriteableBitmap aoi() { throw null; }
}
