/*
 * Exposes a read-only file through AsyncStreamBase, wrapped in an
 * ExceptionWrapStream<IOException>. Opening, seeking and disposal each first move to the thread
 * pool through YieldToThreadPoolAsync, then call the underlying stream synchronously, so the
 * blocking file calls run there. OpenAsync and FlushCoreAsync pack their arguments into FileOpener
 * and DisposeContext, whose async methods do the work. FlushCoreAsync disposes the wrapped stream
 * and passes that task to RetryResult<IOException> with 9300 and the token.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public sealed class FileBackedStream : AsyncStreamBase
{
    private readonly ExceptionWrapStream<System.IO.IOException> stream;

    private FileBackedStream(System.IO.Stream source)
    {
        this.stream = new ExceptionWrapStream<System.IO.IOException>(source);
    }

    /// <summary>
    /// Opens the file for reading on the thread pool; failures come out as IOException.
    /// </summary>
    public static Task<FileBackedStream> OpenAsync(string path, CancellationToken cancellation) =>
        new FileOpener { FilePath = path, Token = cancellation }.OpenAsync();

    public override System.IO.Stream AsStream()
    {
        return this.stream;
    }

    public long GetLength()
    {
        return this.stream.Length;
    }

    protected override async Task<long> SeekCoreAsync(long offset, SeekOrigin origin)
    {
        // Seek runs synchronously after the hop, and the result is the wrapped stream's Position
        // afterwards.
        await YieldToThreadPoolAsync().ConfigureAwait(false);
        this.stream.Seek(offset, origin);
        return this.stream.Position;
    }

    public override Task FlushCoreAsync(CancellationToken token = default)
    {
        DisposeContext context = new DisposeContext();
        context.Token = token;
        context.Owner = this;
        return TaskExtensions.RetryResult<System.IO.IOException>(context.DisposeAsync(), 9300, context.Token);
    }

    public ulong GetBytesRead()
    {
        return this.stream.BytesTransferred;
    }

    /// <summary>
    /// Turns the thread-pool yield awaiter into a Task. An awaiter that is already complete gives a
    /// completed task at once. Otherwise a TaskCompletionSource is finished from the awaiter's
    /// continuation and carries any exception from GetResult.
    /// </summary>
    private static Task YieldToThreadPoolAsync()
    {
        ThreadPoolAwaitables.QueueYieldAwaiter awaiter = ThreadPoolAwaitables.YieldAlways.GetAwaiter11();
        if (awaiter.IsCompleted())
        {
            awaiter.GetResult();
            return Task.CompletedTask;
        }
        TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
        ((INotifyCompletion)awaiter).OnCompleted(delegate
        {
            try
            {
                awaiter.GetResult();
                completion.SetResult(true);
            }
            catch (Exception exception)
            {
                completion.SetException(exception);
            }
        });
        return completion.Task;
    }

    private sealed class FileOpener
    {
        public CancellationToken Token;

        public string FilePath;

        internal async Task<FileBackedStream> OpenAsync()
        {
            await YieldToThreadPoolAsync().ConfigureAwait(false);
            // Checked before the try, so a cancellation surfaces as OperationCanceledException
            // rather than being wrapped in IOException.
            this.Token.ThrowIfCancellationRequested();
            try
            {
                // FileShare.ReadWrite lets other handles keep reading and writing the file while
                // it is open here.
                return new FileBackedStream(new FileStream(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 95232, FileOptions.Asynchronous));
            }
            catch (System.IO.IOException)
            {
                // IOException passes through unchanged; only other exception types are wrapped
                // below.
                throw;
            }
            catch (Exception innerException)
            {
                throw new System.IO.IOException(StringTable.wa(103529409), innerException);
            }
        }
    }

    private sealed class DisposeContext
    {
        public CancellationToken Token;

        public FileBackedStream Owner;

        internal async Task DisposeAsync()
        {
            await YieldToThreadPoolAsync().ConfigureAwait(false);
            // With a cancelled token the stream is left undisposed.
            this.Token.ThrowIfCancellationRequested();
            this.Owner.stream.Dispose();
        }
    }
}
