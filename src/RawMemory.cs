// ReSharper disable InvocationIsSkipped

using System;
using CompilerServices = System.Runtime.CompilerServices;

public unsafe partial struct NativeBuffer<T>: IIndexedCollection<T>
	where T: unmanaged
{
/// <summary>
/// The buffer is the byte range from Start up to but not including End; every length is derived
/// from the pointer difference.
/// </summary>
public T* Start;
public T* End;

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public NativeBuffer(T* start, T* end)
{
	this.Start = start;
	this.End = end;
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public NativeBuffer(T* start, int count): this(start, start + count)
{
}


public int CopyFrom(in NativeBuffer<T> source)
{
	// Copies the whole source and returns its count; this buffer's own length is not consulted,
	// unlike CopyTo(NativeBuffer), which takes the minimum.
	var numElements = source.Count;
	MemoryUtil.Copy(source.Start, Start, numElements * sizeof(T));
	return numElements;
}

public int CopyFrom(in Segment<T> source)
{
	// fixed pins the segment's first element so its address stays valid for the copy.
	fixed (T* ptr = &source.RefCurrent())
		return CopyFrom(new NativeBuffer<T>(ptr, source.Count()));
}


public NativeBufferEnumerator GetEnumerator()
{
	return new NativeBufferEnumerator(in this);
}


public Span<T> AsSpan()
{
	return new Span<T>(Start, Count);
}

public Segment<T> ToManagedBuffer()
{
	int count = Count;
	Segment<T> buffer = new Segment<T>(count);
	fixed(T* ptr = &buffer.RefCurrent())
		System.Buffer.MemoryCopy(Start, ptr, long.MaxValue, count * sizeof(T));
	return buffer;
}

public void Fill(byte value)
{
	
	var wordData = (ulong*)Start;
	// The buffer is filled in 8-byte words, then byte by byte. For 13 bytes, one word covers bytes
	// 0–7 and the tail loop covers bytes 8–12.
	long wordCount = ByteLength()>>3;
	
	if (wordCount > 0)
	{
		ulong mask;
		
		// Writing value into each byte of mask makes the word pattern independent of byte order.
		var bytePtr = (byte*)&mask;
		
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr ++ = value;
		*bytePtr   = value;
	
		var  wordEnd   = (ulong*)((byte*)Start+wordCount*8);
		do
			*wordData++ = mask;
		while (wordData<wordEnd);
	}

	// Starts one byte back because the loop increments before writing; with no whole words this
	// covers the entire buffer.
	var bytePtr2 = (byte*)wordData-1;
	while (++bytePtr2 < (byte*)End)
		*bytePtr2  = value;
}

public void FillRandom()
{
	var        random = SingletonHolder<RandomSource>.GetOrCreate();
	uint* uintPtr;
	// Byte length is rounded down to whole uints. For 10 bytes, two uints are written, then bytes
	// 8–9 take the low-address bytes of one more random value.
	var        uintEnd = (uint*)((byte*)Start+(ByteLength()>>2)*4);
	uintPtr = (uint*)Start;
	while (uintPtr < uintEnd) *uintPtr++ = random.NextUInt();
	var bytePtr = (byte *)uintPtr;
	if (bytePtr < (byte*)End)
	{
		var value = random.NextUInt();
		var rawBits = (byte *)&value;
		do
			*bytePtr++ = *rawBits++;
		while (bytePtr < (byte*)End);
	}
}

public bool ContentEquals <S>(in NativeBuffer<S> other) where S: unmanaged
{
	ulong* words;
	ulong* otherWords;
	long numBytes = ByteLength();
	// Comparison is by bytes, not elements, so buffers of different T are equal when their byte
	// lengths and contents match; two empty buffers are equal.
	if (numBytes!= other.ByteLength()) return false;
	if (numBytes<=0) return true;
	words = (ulong*)Start;
	otherWords = (ulong*)other.Start;
	// Words are compared while at least 8 bytes remain. For 12 bytes, offset 0 is compared as a
	// word and offsets 8–11 as bytes.
	var lastWord = (ulong*)((byte*)End - 8);
	while (words <= lastWord)
		if ((*words++)!=(*otherWords++)) return false;
	var bytes = (byte*)words;
	var otherBytes = (byte*)otherWords;
	while (bytes < (byte*)End)
		if ((*bytes++)!=(*otherBytes++)) return false;
	return true;
}

public readonly int Count
{
	// Truncates LongCount to int.
	get => (int)LongCount();
}

int IIndexedCollection<T>.Count() => Count;

/// <summary>
/// A trailing partial element does not count: 10 bytes of int give 2.
/// </summary>
public readonly long LongCount() => ByteLength() / sizeof(T);

public T ItemAt(int index) => Start[index];

public void SetItemAt(int index, T item) => Start[index] = item;

public ref T RefItemAt(int index) => ref Start[index];

public ref T RefCurrent() => ref *Start;

public readonly long ByteLength()
{
	return (long)((ulong)End - (ulong)Start);
}

public void SetByteLength(long length)
{
	End = (T*)((long)Start+length);
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public NativeBuffer<S> Cast<S> () where S: unmanaged
{
	// The element count is rounded down: 3 ints (12 bytes) cast to ulong give 1.
	int num = Count * sizeof(T) / sizeof(S);
	return new NativeBuffer<S>((S*)Start, num);
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public NativeBuffer<byte> AsBytes ()
{
	return new NativeBuffer<byte>((byte*)Start, (byte*)End);
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public NativeBuffer<ushort> AsUInt16Span ()
{
	var start = (ushort*)Start;
	// Byte length is rounded down to an even number.
	return new NativeBuffer<ushort>(start, (ushort*)((byte*)start + (ByteLength() >> 1)*2));
}

public NativeBuffer<char> AsCharSpan ()
{
	var start = (char*)Start;
	return new NativeBuffer<char>(start, (char*)((byte*)start + (ByteLength() >> 1)*2));
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public readonly void CopyTo(T* target)
{
	long bytes = ByteLength();
	// Copies ByteLength bytes and gives that as the destination size, so target must hold at least
	// that many bytes.
	System.Buffer.MemoryCopy(Start,target,bytes,bytes);
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public readonly void CopyTo(Segment<T> target)
{
	fixed(T* ptr = &target.RefCurrent())
		CopyTo(new NativeBuffer<T>(ptr, target.Count()));
}

[CompilerServices.MethodImpl(CompilerServices.MethodImplOptions.AggressiveInlining)]
public readonly int CopyTo(NativeBuffer<T> target)
{
	int num = MathExtensions.Min(Count, target.Count);
	MemoryUtil.Copy(Start,target.Start,num*sizeof(T));
	return num;
}

public void CopyWithStride(NativeBuffer<T> source, int stride)
{
	// Copies whole blocks of stride elements in reverse block order, walking the target forward
	// and the source backward. For a stride of 2, 6 source elements and sizeof(T) 4, target
	// offsets 0, 8 and 16 get source offsets 16, 8 and 0. A partial last block is ignored, and
	// fewer than stride elements copy nothing.
	int element = sizeof(T)*stride;
	long toDataBlock = element;
	
	long remains = element * (source.Count / stride - 1);

	long targetAddress = (long)Start;
	long last          = targetAddress + remains;
	long sourceAddress = (long)source.Start + remains;
	while(targetAddress<=last)
	{
		System.Buffer.MemoryCopy((void*)sourceAddress,(void*)targetAddress,toDataBlock,toDataBlock);
		targetAddress +=toDataBlock;
		sourceAddress -= toDataBlock;
	}
}

public void ReverseBlocks(int blockLength)
{
	// Swaps whole blocks from both ends inward in place, going through a one-block temporary. For
	// Count 5 and block 2, blocks 0 and 1 swap and element 4 stays. A middle block stays put when
	// front meets back.
	int remains = Count / blockLength - 1;
	blockLength *= sizeof(T);
	remains *= blockLength;
	
	long front = (long)Start;
	long back = (long)Start + remains;
	long toDataBlock = blockLength;
	
	Segment<byte> temp = new Segment<byte>(blockLength);
	fixed (byte* freeMem = &temp.RefCurrent())
	{
		while(front<back)
		{
			System.Buffer.MemoryCopy((void*)front,freeMem, toDataBlock,toDataBlock);
			System.Buffer.MemoryCopy((void*)back,(void*)front,toDataBlock,toDataBlock);
			System.Buffer.MemoryCopy(freeMem,    (void*)back,   toDataBlock,  toDataBlock);
			
			front +=toDataBlock;
			back  -= toDataBlock;
		}
	}
}

public void Release()
{
}

public struct NativeBufferEnumerator: IDisposableCursor, IDisposable
{
	public T* Position;
	public readonly T* Limit;
	
	
	public NativeBufferEnumerator(in NativeBuffer<T> buffer)
	{
	    // The pointers are copied at creation, so later changes to the buffer's End do not reach
	    // the enumerator.
	    this.Position = buffer.Start;
	    this.Limit = buffer.End;
	}
	
	
	/// <summary>
	/// Moves Position one item on while it is before Limit; returns false, without moving, once it
	/// has reached Limit.
	/// </summary>
	public bool TryAdvance()
	{
		var position = this.Position;
		if (position >= Limit) return false;
		this.Position = position + 1;
		return true;
	}
	
	public void Dispose()
	{
	}
	
	public void Close()
	{
	}
}
}
