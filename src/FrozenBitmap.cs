using System.Windows.Media.Imaging;

/// <summary>
/// Carries a bitmap made on one thread to another: it is frozen here, so any thread may read it,
/// and copied on the thread that takes it back.
/// </summary>
public sealed class FrozenBitmap
{
	private readonly WriteableBitmap bitmap;

	public FrozenBitmap(WriteableBitmap bitmap)
	{
		bitmap.Freeze();
		this.bitmap = bitmap;
	}

	/// <summary>
	/// A writeable copy owned by the calling thread.
	/// </summary>
	public WriteableBitmap CreateWriteableCopy()
	{
		return new WriteableBitmap(this.bitmap);
	}
}
