/*
 * Exercises the file tasks, the file stream wrappers, and the Begin/End Stream adapters over
 * AsyncWriteStreamBase and AsyncStreamBase. Each test gets a fresh temporary folder that Dispose
 * deletes with its contents. The file helpers are generic in the exception they raise, and
 * TaskFailure marks the failures that pass through them. Small stub streams fail at once or later,
 * or count callbacks, to check completion reporting, the wrapping of non-IO failures in
 * IOException, and the flushing of writes made on a thread whose context never runs posted work.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FileMill.Tests;

public sealed class StreamsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("filemill-7b-").FullName;
    private readonly CancellationToken none = CancellationToken.None;

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// A dedicated type, so the asserts catch only failures raised as the helpers' E.
    /// </summary>
    public sealed class TaskFailure : Exception { }

    // File tasks (await on GetPriorityYield and AwaitResultWithToken inside them).
    [Fact]
    public async Task FileTasks_CreateFolder_WriteFile_SetAttributes_Delete_MoveFolder()
    {
        string folder = Path.Combine(root, "a", "b"), moved = Path.Combine(root, "c"), file = Path.Combine(folder, "f.txt");
        // Neither 'a' nor 'b' exists yet, so both levels are created together.
        await FileSystemTasks.CreateDirectoryAsync<TaskFailure>(folder, none);
        Assert.True(Directory.Exists(folder));

        await FileOperations.WriteAllTextWithTimeout<TaskFailure>(file, "texte", none);
        Assert.Equal("texte", File.ReadAllText(file));

        await FileOperations.ApplyFileAttributesAsync<TaskFailure>(file, FileAttributes.ReadOnly, none);
        Assert.True(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));

        // The delete resets the attributes first, so a read-only file goes too.
        await FileOperations.DeleteFileWithTimeout<TaskFailure>(file, none);
        Assert.False(File.Exists(file));

        await FileSystemTasks.MoveDirectoryAsync<TaskFailure>(folder, moved, none);
        Assert.True(Directory.Exists(moved));
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public async Task FileTasks_FailureOnMissingPath_ComesOutAsE()
    {
        string missing = Path.Combine(root, "missing");
        // Each failure on a missing path comes out as TaskFailure: deleting a missing file, moving
        // a missing folder, and writing into a missing parent.
        await Assert.ThrowsAsync<TaskFailure>(() => FileOperations.DeleteFileWithTimeout<TaskFailure>(missing, none));
        await Assert.ThrowsAsync<TaskFailure>(() => FileSystemTasks.MoveDirectoryAsync<TaskFailure>(missing, Path.Combine(root, "x"), none));
        await Assert.ThrowsAsync<TaskFailure>(() => FileOperations.WriteAllTextWithTimeout<TaskFailure>(Path.Combine(missing, "f.txt"), "", none));
    }

    // FileStreamWrapper writes (its open and seek await YieldAlways, its flush AwaitResultWithCancellation),
    // FileBackedStream reads back.
    [Fact]
    public async Task Streams_WriteSeekFlush_ThenReadBack_AndReadPastEnd()
    {
        string path = Path.Combine(root, "sub", "data.bin");
        // The 'sub' folder does not exist beforehand, so creating the file also creates it.
        FileStreamWrapper writer = await FileStreamWrapper.CreateAsync(path, false, none);
        await writer.WriteArrayAsync(new byte[] { 1, 2, 3, 4, 5 }, none);
        // Seeking back to 1 and writing one byte replaces the 2, leaving the position at 2.
        await writer.SeekAsync(1, SeekOrigin.Begin);
        await writer.WriteByteAsync(9, none);
        Assert.Equal(2, writer.GetPosition());
        await writer.FlushAndCloseAsync(none);
        Assert.False(writer.AsStream().CanWrite); // the flush also closed the file
        Assert.Equal(new byte[] { 1, 9, 3, 4, 5 }, File.ReadAllBytes(path));

        FileBackedStream reader = await FileBackedStream.OpenAsync(path, none);
        Assert.Equal(5, reader.GetLength());
        Assert.Equal(new byte[] { 1, 9, 3, 4 }, (await reader.ReadBytesAsync(4, none)).ToArray());
        Assert.Equal(5, await reader.ReadByteAsync(none));
        Assert.Equal(5, reader.GetPosition());
        // The byte count includes the 4-byte read and the single byte read after it, 5 in all.
        Assert.Equal(5UL, reader.GetBytesRead());
        // At the end a single read returns nothing, while a read of an exact count throws.
        Assert.Empty(await reader.ReadCountAsync(8, none));
        await Assert.ThrowsAsync<EndOfStreamException>(() => reader.ReadByteAsync(none));
        await reader.FlushCoreAsync(none);

        await Assert.ThrowsAnyAsync<IOException>(() => FileBackedStream.OpenAsync(Path.Combine(root, "none.bin"), none));
        // CreateNewAsync fails on a path that already exists.
        await Assert.ThrowsAnyAsync<IOException>(() => FileStreamWrapper.CreateNewAsync(path, none));
    }

    sealed class FailingWriter : AsyncWriteStreamBase
    {
        protected override Task FlushCoreAsync(CancellationToken cancellation) => Task.CompletedTask;
        protected override Task WriteSegmentCoreAsync(ArraySegment<byte> buffer, CancellationToken cancellation) => Task.FromException(new IOException("disk"));
    }

    sealed class FailingReader : AsyncStreamBase
    {
        public override Task<int> ReadSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken) => Task.FromException<int>(new InvalidOperationException());
    }

    // Both writes and reads here fail before Begin* returns.
    [Fact]
    public void WriteAdapter_EndWrite_ThrowsAnIOExceptionThatCameBeforeBeginWrite()
    {
        Stream stream = new FailingWriter().AsStream();
        IAsyncResult result = stream.BeginWrite(new byte[1], 0, 1, null, null);
        // The write task has already failed when BeginWrite returns, so the result reports
        // synchronous completion.
        Assert.True(result.CompletedSynchronously);
        // An IOException is rethrown as it is, without wrapping.
        Assert.Equal("disk", Assert.Throws<IOException>(() => stream.EndWrite(result)).Message);
    }

    [Fact]
    public void ReadAdapter_EndRead_WrapsANonIOFailureThatCameBeforeBeginRead()
    {
        Stream stream = new FailingReader().AsStream();
        IAsyncResult result = stream.BeginRead(new byte[1], 0, 1, null, null);
        Assert.True(result.CompletedSynchronously);
        // A non-IO failure is wrapped in IOException, with the original kept as InnerException.
        Assert.IsType<InvalidOperationException>(Assert.Throws<IOException>(() => stream.EndRead(result)).InnerException);
    }

    sealed class Writer(Func<Task> write) : AsyncWriteStreamBase
    {
        protected override Task FlushCoreAsync(CancellationToken cancellation) => Task.CompletedTask;
        protected override Task WriteSegmentCoreAsync(ArraySegment<byte> buffer, CancellationToken cancellation) => write();
    }

    sealed class Reader : AsyncStreamBase
    {
        public override Task<int> ReadSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken) => Task.FromResult(segment.Count);
    }

    [Fact]
    public void Adapters_DisposeAtTheEndOfAUsingBlock_DoesNotThrow()
    {
        using (new Reader().AsStream()) { }
        using (new Writer(() => Task.CompletedTask).AsStream()) { }
    }

    [Fact]
    public void Adapters_BeginOnAnOperationThatHasEnded_CallsBackOnce()
    {
        var seen = new System.Collections.Generic.List<IAsyncResult>();
        Stream reader = new Reader().AsStream(), writer = new Writer(() => Task.CompletedTask).AsStream();
        // Each operation ends before Begin returns, so each callback runs once, in call order.
        IAsyncResult read = reader.BeginRead(new byte[2], 0, 2, seen.Add, null);
        IAsyncResult write = writer.BeginWrite(new byte[2], 0, 2, seen.Add, null);
        Assert.Equal(new[] { read, write }, seen);
        // This Reader reports the full segment count, 2.
        Assert.Equal(2, reader.EndRead(read));
        writer.EndWrite(write);
    }

    // The callback calls EndWrite, as callback-driven callers do; a non-IO failure comes out wrapped.
    [Fact]
    public async Task WriteAdapter_NonIOFailure_CallsBack_AndEndWriteThrowsIt()
    {
        // RunContinuationsAsynchronously keeps the Begin callback off the thread that calls
        // SetException.
        var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var ended = new TaskCompletionSource<Exception>();
        Stream stream = new Writer(() => gate.Task).AsStream();
        // The callback calls EndWrite itself and records whatever it throws.
        stream.BeginWrite(new byte[1], 0, 1, r => ended.SetResult(Record.Exception(() => stream.EndWrite(r))), null);
        gate.SetException(new InvalidOperationException());
        // The bounded wait makes a callback that never runs fail the test instead of hanging it.
        Exception late = await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.IsType<InvalidOperationException>(Assert.IsType<IOException>(late).InnerException);

        // This writer fails before BeginWrite returns, and the failure is wrapped the same way.
        Stream failed = new Writer(() => Task.FromException(new InvalidOperationException())).AsStream();
        IAsyncResult early = failed.BeginWrite(new byte[1], 0, 1, null, null);
        Assert.IsType<InvalidOperationException>(Assert.Throws<IOException>(() => failed.EndWrite(early)).InnerException);
    }

    sealed class SinkWriter(Func<Task> write) : AsyncWriteStreamBase
    {
        public readonly MemoryStream Sink = new MemoryStream();
        /// <summary>
        /// Exposes the protected buffer call so that a test can fill a handed-out segment directly.
        /// </summary>
        public Task<ArraySegment<byte>> GetBufferAsync(int count) => GetWriteBufferCoreAsync(count, default);
        protected override Task FlushCoreAsync(CancellationToken cancellation) => Task.CompletedTask;
        /// <summary>
        /// Each write awaits first, so no write completes synchronously.
        /// </summary>
        protected override async Task WriteSegmentCoreAsync(ArraySegment<byte> buffer, CancellationToken cancellation) { await write().ConfigureAwait(false); Sink.Write(buffer); }
    }

    // A context that only queues what is posted to it, as a busy UI thread does.
    sealed class QueueingContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object state) { }
    }

    [Fact]
    public async Task Writes_BlockingWriteOnAContextThread_AndAHandedOutBuffer_ReachTheSink()
    {
        var writer = new SinkWriter(() => Task.Delay(10));
        // A blocking Write must finish on this thread even though continuations posted to its
        // context never run there.
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new QueueingContext());
            writer.AsStream().Write(new byte[] { 7, 8 }, 0, 2);
        }) { IsBackground = true };
        thread.Start();
        // Join returns false if Write never finished, and the assert then fails.
        Assert.True(thread.Join(TimeSpan.FromSeconds(10)));

        // The segment is filled after the await, and FlushAndCloseAsync must still send it to the
        // sink.
        ArraySegment<byte> held = await writer.GetBufferAsync(1);
        held[0] = 9;
        await writer.FlushAndCloseAsync(none);
        // The sink holds the thread's 7 and 8 first, then the 9 written into the held buffer.
        Assert.Equal(new byte[] { 7, 8, 9 }, writer.Sink.ToArray());
    }

    [Fact]
    public void ExceptionWrapStream_CountsBytes_AndTurnsFailuresIntoTException()
    {
        // The MemoryStream is built with writable set to false, so writes to it fail.
        var stream = new ExceptionWrapStream<InvalidDataException>(new MemoryStream(new byte[] { 1, 2, 3 }, false));
        Assert.Equal(2, stream.Read(new byte[4], 0, 2));
        // Only the 2 bytes actually read are counted.
        Assert.Equal(2UL, stream.BytesTransferred);
        // The read-only MemoryStream's NotSupportedException comes out as InvalidDataException.
        Assert.Throws<InvalidDataException>(() => stream.Write(new byte[1], 0, 1));
    }
}
