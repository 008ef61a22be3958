public sealed partial class ExceptionWrapStream<TException> : System.IO.Stream where TException : System.Exception, new()
{
    private System.IO.Stream innerStream;
    /// <summary>
    /// Only Read and Write add to this total; Seek, SetLength and Position changes leave it
    /// untouched, and it is public, so outside code can change it too.
    /// </summary>
    public ulong byteCount;

    public ExceptionWrapStream(System.IO.Stream innerStream)
    {
        this.innerStream = innerStream;
    }

    /// <summary>
    /// The Can*, Length, Position and timeout members forward with no try/catch, so their
    /// exceptions reach callers unchanged; only Flush, Read, Seek, SetLength, Write and Dispose
    /// pass failures through Rethrow.
    /// </summary>
    public override bool CanRead
    {
        get { return innerStream.CanRead; }
    }

    public override bool CanSeek
    {
        get { return innerStream.CanSeek; }
    }

    public override bool CanWrite
    {
        get { return innerStream.CanWrite; }
    }

    public override long Length
    {
        get { return innerStream.Length; }
    }

    public override long Position
    {
        get { return innerStream.Position; }
        set { innerStream.Position = value; }
    }

    public override bool CanTimeout
    {
        get { return innerStream.CanTimeout; }
    }

    public override int ReadTimeout
    {
        get { return innerStream.ReadTimeout; }
        set { innerStream.ReadTimeout = value; }
    }

    public override int WriteTimeout
    {
        get { return innerStream.WriteTimeout; }
        set { innerStream.WriteTimeout = value; }
    }

    /// <summary>
    /// Bytes read and written through this stream.
    /// </summary>
    public ulong BytesTransferred
    {
        get { return byteCount; }
    }

    public override void Flush()
    {
        // Any exception from the inner stream is handed to Rethrow<TException>, and whatever
        // exception that returns is the one thrown here.
        try { innerStream.Flush(); }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        try
        {
            int read = innerStream.Read(buffer, offset, count);
            // The actual count returned is added, not count, because a read may return fewer bytes
            // than asked and 0 at end of stream.
            byteCount += (ulong)read;
            return read;
        }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        try { return innerStream.Seek(offset, origin); }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
    }

    public override void SetLength(long value)
    {
        try { innerStream.SetLength(value); }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        try
        {
            innerStream.Write(buffer, offset, count);
            // Added only after the inner Write returns; if it throws, the total is unchanged. The
            // full count is used because Stream.Write either writes every byte or throws.
            byteCount += (ulong)count;
        }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the wrapper closes the inner stream, as FileStreamWrapper and FileBackedStream expect.
        try
        {
            // The inner stream is released only on explicit disposal; when disposing is false it
            // is left alone.
            if (disposing)
                innerStream.Dispose();
        }
        catch (System.Exception e) { throw ExceptionExtensions.Rethrow<TException>(e); }
        // Runs only if the inner Dispose succeeded, since a rethrown exception leaves the method
        // before this line.
        base.Dispose(disposing);
    }
}
