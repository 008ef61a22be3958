public sealed partial class ExceptionWrapStream<T0> : System.IO.Stream where T0 : System.Exception, new()
{
    private System.IO.Stream innerStream;
    public ulong byteCount;

    public ExceptionWrapStream(System.IO.Stream innerStream)
    {
        this.innerStream = innerStream;
    }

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
}
