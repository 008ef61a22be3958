/*
 * Opens files for writing and wraps each in an `ExceptionWrapStream<IOException>` for an
 * asynchronous write-stream base. The three static factories differ only in `FileMode` and all go
 * through `FileOpenRequest`, which opens the file on a thread-pool thread. Writes and flushes are
 * passed to `TaskExtensions.RetryResult<IOException>` along with the value 9300.
 * `FlushAndCloseAsync` first runs the base flush-and-close, then disposes the wrapped stream.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

public sealed partial class FileStreamWrapper : AsyncWriteStreamBase
{
    private readonly ExceptionWrapStream<IOException> fileStream;


    private FileStreamWrapper(Stream stream) => fileStream = new ExceptionWrapStream<IOException>(stream);


    public override Stream AsStream() => fileStream;

    protected override async Task<long> SeekCoreAsync(long offset, SeekOrigin
         origin)
    {
        // Moves to the thread pool so the synchronous `Seek` does not run on the caller's thread.
        await ThreadPoolAwaitables.YieldAlways;
        fileStream.Seek(offset, origin);
        // Returns the position after the seek, not the offset that was passed in.
        return fileStream.Position;
    }

    public static
        Task<FileStreamWrapper> CreateAsync
        (string
            path, bool
            deleteOnClose, CancellationToken cancellationToken)
    {
        return
            NewFileStreamExAsync(
                path,
                FileMode.Create,
                deleteOnClose,
                cancellationToken
            );
    }


    public static Task<FileStreamWrapper> OpenAsync(string
     path, CancellationToken cancellation) => NewFileStreamExAsync(path,
        FileMode.Open, false, cancellation);


    public static Task<FileStreamWrapper>
        CreateNewAsync(string path, CancellationToken cancellation) =>
        NewFileStreamExAsync(path, FileMode.CreateNew, false,
            cancellation);

    private static Task<FileStreamWrapper> NewFileStreamExAsync(string path, FileMode mode, bool deleteOnClose, CancellationToken cancellationToken) =>
        new FileOpenRequest { Path = path, Mode = mode, DeleteOnClose = deleteOnClose, Token = cancellationToken }.CreateStreamAsync();

    protected override Task WriteSegmentCoreAsync(ArraySegment<byte> buffer, CancellationToken token)
    {
        return
    TaskExtensions.RetryResult<IOException>(
        fileStream.WriteAsync(buffer.Array, buffer.Offset, buffer.Count, token),
                             9300, token);

    }

    protected override Task FlushCoreAsync(CancellationToken cancellation) =>
     TaskExtensions.RetryResult<IOException>(
         fileStream.FlushAsync(cancellation),
                             9300, cancellation);

    public override async Task FlushAndCloseAsync(CancellationToken cancellation = default)
    {
        // The base flush-and-close runs first, so buffered data reaches the file before the stream
        // is disposed.
        await TaskExtensions.AwaitResultWithCancellation(base.FlushAndCloseAsync(cancellation), cancellation);
        await TaskExtensions.RunWithRetries<IOException>(DisposeStream, 9300, cancellation);
    }


    private void DisposeStream() => fileStream.Dispose();


    private sealed class FileOpenRequest
    {
        public CancellationToken Token;
        public bool DeleteOnClose;
        public string Path;
        public FileMode Mode;

        internal async Task<FileStreamWrapper> CreateStreamAsync()
        {
            // Opening the file and creating its directory are synchronous calls, so they run after
            // this yield rather than on the caller's thread.
            await ThreadPoolAwaitables.YieldAlways;
            // The token is checked only here; once the open has started, it is not consulted
            // again.
            Token.ThrowIfCancellationRequested();
            FileOptions options = FileOptions.None;
            options |= FileOptions.Asynchronous;
            if (DeleteOnClose)
                options |= FileOptions.DeleteOnClose;
            try
            {
                // Creates any missing parent folders so the open does not fail on a new path;
                // existing folders are left as they are.
                Directory.CreateDirectory(PathUtils.GetParentDirectory(Path));
                // The file is opened write-only while other handles may still read it, with a
                // 95232-byte buffer.
                FileStream stream = new FileStream(Path, Mode, FileAccess.Write, FileShare.Read, 95232, options);
                if (DeleteOnClose)
                    File.SetAttributes(Path, File.GetAttributes(Path) | FileAttributes.Temporary);
                return new FileStreamWrapper(stream);
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Errors that are not I/O errors, such as an access denial, are rethrown as an
                // `IOException` with an empty message, so callers can catch a single exception
                // type.
                throw new IOException(string.Empty, exception);
            }
        }
    }
}
