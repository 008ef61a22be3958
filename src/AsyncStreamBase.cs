using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public abstract partial class AsyncStreamBase
{
	/// <summary>
	/// Each thread gets its own one-byte buffer, so concurrent ReadByteAsync calls on different
	/// threads never share it. The initializer runs once, so other threads see a default segment
	/// until it is created lazily.
	/// </summary>
	[ThreadStatic]
	private static ArraySegment<byte> S_oneByte = new ArraySegment<byte>(new byte[1]);
	private long m_position;

	#region Read
	/// <summary>
	/// Reads bytes from the stream into the <see cref="byte"/>[].
	/// </summary>
	/// <param name="buffer"><see cref="byte"/>[] containing the data.</param>
	/// <param name="offset">Position in the <paramref name="buffer"/> to begin copying into it.</param>
	/// <param name="count">The amount of bytes to copy.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>Returns a <see cref="Task"/> containing the number of bytes read.</returns>
	public Task<int> ReadBufferAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
	{
		return this.ReadSegmentAsync(new ArraySegment<byte>(buffer, offset, count), cancellationToken);
	}

	/// <summary>
	/// Reads exactly a number of bytes from the stream into the segment.
	/// </summary>
	/// <param name="count">The amount of bytes to read.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>Returns a <see cref="Task"/> containing an <see cref="ArraySegment{Byte}"/> that represents the read data.</returns>
	public virtual Task<ArraySegment<byte>> ReadBytesAsync(int count, CancellationToken cancellationToken)
	{
		return this.ReadBlockAsync(count, cancellationToken);
	}

	public Task<ArraySegment<byte>> ReadArrayAsync(byte[] buffer, CancellationToken cancellationToken)
	{
		// Reads into the whole array, from offset zero to its full length.
		return this.ReadOnceAsync(new ArraySegment<byte>(buffer, 0, buffer.Length), cancellationToken);
	}

	public Task<ArraySegment<byte>> ReadCountAsync(int count, CancellationToken cancellationToken)
	{
		// A fresh array is allocated on every call, so the returned segment is never shared with
		// another call.
		return this.ReadArrayAsync(new byte[count], cancellationToken);
	}

	public async Task<ArraySegment<byte>> ReadBlockAsync(int count, CancellationToken cancellationToken)
	{
		// The rented array may be longer than count, so the segment limits it to exactly count
		// bytes. The caller receives the pooled array.
		ArraySegment<byte> buffer = new ArraySegment<byte>(ArrayPool<byte>.Rent(count), 0, count);

		await TaskExtensions.ToConfiguredAwaitable(this.FillSegmentAsync(buffer, cancellationToken));

		return buffer;
	}

	public async Task<byte> ReadByteAsync(CancellationToken cancellationToken)
	{
		// A default ArraySegment has a null Array, which marks a thread whose buffer has not been
		// created yet or is taken by a read.
		ArraySegment<byte> oneByte = S_oneByte.Array != null ? S_oneByte : new ArraySegment<byte>(new byte[1]);
		// The buffer is taken from the thread while the read runs, so a read started meanwhile gets its own.
		S_oneByte = default;

		await TaskExtensions.ToConfiguredAwaitable(this.FillSegmentAsync(oneByte, cancellationToken));

		// The byte is taken before the buffer goes back to the thread the read resumed on.
		byte value = oneByte.Array[0];
		S_oneByte = oneByte;
		return value;
	}

	/// <summary>
	/// Reads once into the segment through <see cref="AsStream"/>; the position counts the bytes read.
	/// </summary>
	/// <returns>Returns a <see cref="Task"/> containing the number of bytes read, zero at the end of the stream.</returns>
	public virtual async Task<int> ReadSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken)
	{
		int count = await TaskExtensions.ToConfiguredAwaitable(this.AsStream().ReadAsync(segment.Array, segment.Offset, segment.Count, cancellationToken));
		this.SetPosition(this.GetPosition() + count);
		return count;
	}

	public async Task<ArraySegment<byte>> ReadOnceAsync(ArraySegment<byte> segment, CancellationToken cancellationToken)
	{
		// A single read may fill only the start of the segment, and nothing at the end of the stream.
		return new ArraySegment<byte>(segment.Array, segment.Offset, await TaskExtensions.ToConfiguredAwaitable(this.ReadSegmentAsync(segment, cancellationToken)));
	}

	/// <summary>
	/// Fills the whole segment from the stream: ReadBlockAsync and ReadByteAsync read through it.
	/// </summary>
	/// <exception cref="EndOfStreamException">The stream ends before the segment is full.</exception>
	public async Task FillSegmentAsync(ArraySegment<byte> segment, CancellationToken cancellationToken)
	{
		for (int filled = 0, count; filled < segment.Count; filled += count)
		{
			count = await TaskExtensions.ToConfiguredAwaitable(this.ReadSegmentAsync(new ArraySegment<byte>(segment.Array, segment.Offset + filled, segment.Count - filled), cancellationToken));
			if (count == 0)
			{
				throw new EndOfStreamException();
			}
		}
	}
	#endregion

	public virtual Stream AsStream()
	{
		return new StreamAdapter(this);
	}

	/// <summary>
	/// Writes any buffered data to the stream.
	/// </summary>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>Returns a <see cref="Task"/> that represents the data being written.</returns>
	public virtual Task FlushCoreAsync(CancellationToken cancellationToken)
	{
		// Nothing is buffered here, so flushing completes at once unless a subclass overrides it.
		return TaskExtensions.TrueTask;
	}

	public long GetPosition() => this.m_position;
	private void SetPosition(long position) => this.m_position = position;

	/// <summary>
	/// Asynchronously set the position within the current stream.
	/// </summary>
	/// <param name="offset">The new position in the stream.</param>
	/// <param name="origin">Any constraints on seeking within the underlying stream.</param>
	/// <returns>Returns a <see cref="Task"/> that represents the task.</returns>
	protected virtual Task<long> SeekCoreAsync(long offset, SeekOrigin origin)
	{
		// The base type cannot seek, so subclasses must override this to support seeking.
		throw new IOException();
	}
}
