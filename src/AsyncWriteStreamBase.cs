using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public abstract partial class AsyncWriteStreamBase
{
    /// <summary>
    /// This one-element buffer is reused by WriteByteAsync, so it is overwritten by each call.
    /// </summary>
    private readonly byte[] _oneByteBuffer = new byte[1];

    /// <summary>
    /// This is a held-back buffer. It is emitted on the next write or flush so that the last chunk
    /// is only sent once nothing more follows.
    /// </summary>
    private byte[] _firstWrittenBuffer;
    private long _position;
    /// <summary>
    /// This is set by a non-empty write and cleared by a flush. A flush with nothing written since
    /// the last one does nothing.
    /// </summary>
    private bool _hasWritten;

    #region abstract operations
    protected abstract Task FlushCoreAsync(CancellationToken cancellation);

    protected virtual Task<long> SeekCoreAsync(long offset, SeekOrigin origin)
    {
        // It's fine to implement this in any way, but the simplest
        // is to simply not bother (most things don't support seeking)
        throw new IOException();
    }

    protected virtual async Task<ArraySegment<byte>> GetWriteBufferCoreAsync(int count, CancellationToken cancellation)
    {
        // Any previously handed-out buffer is written out before being replaced by a fresh one of
        // count bytes.
        if (_firstWrittenBuffer != null)
            await TaskExtensions.ToConfiguredAwaitable(WriteSegmentCoreAsync(new ArraySegment<byte>(_firstWrittenBuffer, 0, _firstWrittenBuffer.Length), cancellation));

        _firstWrittenBuffer = new byte[count];
        // The handed-out buffer is emitted by the next flush, so it marks the stream dirty.
        _hasWritten = true;
        return new ArraySegment<byte>(_firstWrittenBuffer, 0, count);
    }

    protected virtual Task WriteSegmentCoreAsync(ArraySegment<byte> buffer, CancellationToken cancellation)
    {
        return TaskExtensions.TrueTask;
    }
    #endregion

    public long GetPosition()
    {
        return _position;
    }

    private void SetPosition(long position)
    {
        _position = position;
    }

    public async Task SeekAsync(long offset, SeekOrigin origin)
    {
        // The position is taken from what SeekCoreAsync returns. By default that throws
        // IOException, leaving the position unchanged.
        SetPosition(await TaskExtensions.ToConfiguredAwaitable(SeekCoreAsync(offset, origin)));
    }

    #region Task-Synchronization
    /// <summary>
    /// Flush pending changes all the way to the underlying destination (e.g. call flush on the transport);
    /// resolving when it is completely flushed
    /// </summary>
    public async Task FlushBufferAsync(CancellationToken cancellation)
    {
        //Only flush if something has been written since the last flush; any held back buffer
        //is emitted first so that it arrives at the destination
        if (_hasWritten)
        {
            // This is cleared before awaiting, so a write that lands during the flush marks the
            // stream dirty again.
            _hasWritten = false;

            if (_firstWrittenBuffer != null)
            {
                await TaskExtensions.ToConfiguredAwaitable(WriteSegmentCoreAsync(new ArraySegment<byte>(_firstWrittenBuffer, 0, _firstWrittenBuffer.Length), cancellation));
                // The buffer is cleared only after its write completes. If the write fails, it
                // stays held and is retried later.
                _firstWrittenBuffer = null;
            }

            //After emitting the last batch to the transport, the destination (e.g. transport)
            //is requested to flush as well
            await TaskExtensions.ToConfiguredAwaitable(FlushCoreAsync(cancellation));
        }
    }

    /// <summary>
    /// Write some bytes and get a task which resolves when we're ready to write more (i.e. the underlying
    /// caller is ready to accept new writes).
    /// </summary>
    public async Task WriteSegmentAsync(ArraySegment<byte> buffer, CancellationToken cancellation)
    {
        // We need to manage a buffer in order to hold back sending the last chunk of
        // data until we're sure there's no more to send.
        if (_firstWrittenBuffer != null)
        {
            await TaskExtensions.ToConfiguredAwaitable(WriteSegmentCoreAsync(new ArraySegment<byte>(_firstWrittenBuffer, 0, _firstWrittenBuffer.Length), cancellation));
            _firstWrittenBuffer = null;
        }

        // Record that we've written at least one buffer (and therefore we should assume Flush
        // might be called)
        var size = buffer.Count;
        // Empty segments are dropped entirely. They neither mark the stream dirty nor reach
        // WriteSegmentCoreAsync.
        if (size > 0)
        {
            _hasWritten = true;
            // The position counts bytes accepted here, and it is advanced before the underlying
            // write completes.
            _position += size;

            await TaskExtensions.ToConfiguredAwaitable(WriteSegmentCoreAsync(buffer, cancellation));
        }
    }

    public Task WriteBufferAsync(byte[] buffer, int offset, int count, CancellationToken cancellation)
    {
        return WriteSegmentAsync(new ArraySegment<byte>(buffer, offset, count), cancellation);
    }

    public Task WriteArrayAsync(byte[] buffer, CancellationToken cancellation)
    {
        return WriteBufferAsync(buffer, 0, buffer.Length, cancellation);
    }

    public Task WriteByteAsync(byte value, CancellationToken cancellation)
    {
        // The shared one-byte buffer means that concurrent WriteByteAsync calls on one instance
        // overwrite each other's byte.
        _oneByteBuffer[0] = value;
        return WriteBufferAsync(_oneByteBuffer, 0, 1, cancellation);
    }
    #endregion

    public virtual Stream AsStream()
    {
        return new WriteStreamAdapter(this);
    }

    public virtual Task FlushAndCloseAsync(CancellationToken cancellation)
    {
        return FlushBufferAsync(cancellation);
    }

    private sealed partial class WriteStreamAdapter
        : Stream
    {
        private readonly AsyncWriteStreamBase _stream;

        #region flushing
        internal sealed partial class WriteAsyncResult
            : IAsyncResult
        {
            private readonly object _state;
            private readonly Task _task;
            private readonly bool _completedSynchronously;
            private bool _isCompleted;

            private System.IO.IOException _died;

            public readonly ManualResetEvent completionEvent;

            public WriteAsyncResult(object state, AsyncCallback callback, Task task)
            {
                _task = task;
                _state = state;
                // A task that is already finished counts as completed synchronously. The wait
                // handle then starts signalled and the callback is run at once.
                _completedSynchronously = _task.IsCompleted;
                completionEvent = new ManualResetEvent(_completedSynchronously);

                if (!_completedSynchronously)
                {
                    // The async lambda is started and not awaited. It completes the result when
                    // the write task finishes.
                    new Func<Task>(async delegate
                        {
                            try
                            {
                                await TaskExtensions.ToConfiguredAwaitable(_task);
                            }
                            catch (IOException e)
                            {
                                // Failures are recorded rather than thrown so that the
                                // callback and the event still fire.
                                _died = e;
                            }
                            catch (Exception e)
                            {
                                // Any other failure is wrapped in an IOException, as reads do.
                                _died = new IOException("Write error.", e);
                            }
                            // The order is IsCompleted, then the event, then the callback, so a waiter
                            // woken by the event sees a completed result and the callback can call EndWrite.
                            SetCompleted(true);
                            completionEvent.Set();
                            if (callback != null)
                                callback(this);
                        }).Invoke();
                }
                else
                {
                    // A write that had already failed records its failure as the lambda does.
                    try { TaskExtensions.GetResultBlocking(_task); }
                    catch (IOException e) { _died = e; }
                    catch (Exception e) { _died = new IOException("Write error.", e); }
                    SetCompleted(true);
                    if (callback != null)
                        callback(this);
                }
            }

            public object AsyncState
            {
                get { return _state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return completionEvent; }
            }

            public bool CompletedSynchronously
            {
                get { return _completedSynchronously; }
            }

            public bool IsCompleted
            {
                get { return _isCompleted; }
            }

            private void SetCompleted(bool completed)
            {
                _isCompleted = completed;
            }

            public void WaitForWrite()
            {
                // Blocks until the write has completed; an IOException it recorded is thrown here.
                completionEvent.WaitOne();
                if (_died != null)
                    throw _died;
            }
        }
        #endregion  // flushing


        public WriteStreamAdapter(AsyncWriteStreamBase stream)
        {
            _stream = stream;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return _stream.FlushBufferAsync(cancellationToken);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellation)
        {
            return _stream.WriteBufferAsync(buffer, offset, count, cancellation);
        }

        public override void Flush()
        {
            // This blocks the caller until the flush completes, cancellation is not possible, and
            // the flush reaches the destination too.
            TaskExtensions.GetResultBlocking(_stream.FlushBufferAsync(default(CancellationToken)));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// This buffer is per thread, so WriteByte calls on different threads do not share the
        /// one-byte buffer.
        /// </summary>
        [ThreadStatic] 
        private static byte[] _threadBuffer;

        public override long Position
        {
            // The position can be read because it comes from the write count. Setting it is not
            // supported.
            get { return _stream.GetPosition(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return new WriteAsyncResult(state, callback, _stream.WriteBufferAsync(buffer, offset, count, new CancellationToken()));
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            var result = (WriteAsyncResult)asyncResult;
            // The wait handle is released once the write has ended, as EndRead does.
            using (result.completionEvent)
                result.WaitForWrite();
        }

        public override void WriteByte(byte value)
        {
            if (_threadBuffer == null)
                _threadBuffer = new byte[1] { value };
            else 
                _threadBuffer[0] = value;

            // This blocks until the write is accepted, so the buffer may be reused on the next
            // call from this thread.
            TaskExtensions.GetResultBlocking(_stream.WriteBufferAsync(_threadBuffer, 0, 1, CancellationToken.None));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            TaskExtensions.GetResultBlocking(_stream.WriteBufferAsync(buffer, offset, count, CancellationToken.None));
        }
    }
}
