// THROWAWAY scaffold for issue 6b: replaced by the real code, then deleted.
using System;

public static class UInt64Codec
{
	public static unsafe void WriteUInt64(ulong value, ref byte* destination) { throw null; }
	public static unsafe void WriteUInt64(ulong value, byte* destination) { throw null; }
	public static void WriteUInt64(ulong value, SegmentBuffer<byte> buffer) { throw null; }
	public static ulong Reorder(ulong value) { throw null; }
	public static ulong ReadUInt64<E>(ref NativeBuffer<byte> buffer) where E : Exception, new() { throw null; }
	public static ulong ReadUInt64<E>(SegmentBuffer<byte> buffer) where E : Exception, new() { throw null; }
	public static unsafe ulong ReadUInt64(byte* source) { throw null; }
	public static unsafe void WriteVarint(ulong value, ref byte* destination) { throw null; }
	public static void WriteVarint(ulong value, SegmentBuffer<byte> buffer) { throw null; }
	public static ulong ReadVarint<E>(ref NativeBuffer<byte> buffer) where E : Exception, new() { throw null; }
	public static ulong ReadVarint<E>(SegmentBuffer<byte> buffer) where E : Exception, new() { throw null; }
	public static ulong DivideWithRemainder(ulong dividend, ulong divisor, out ulong remainder) { throw null; }
}

public struct ScaledInteger
{
	public int Raw;
	public static ScaledInteger FromRaw(int raw) { throw null; }
}

public class NegativeValueException : Exception { }
public class UnsignedOverflowException : Exception { }

public abstract class GrowthPolicyBase
{
	public BinaryFloat Evaluate(BinaryFloat x) { throw null; }
	protected virtual BinaryFloat Evaluate(double x) { throw null; }
	protected virtual BinaryFloat Compute(double x) { throw null; }
}

public sealed partial class RandomSource
{
	public RandomSource Aggregate(RandomSource left, RandomSource right) { throw null; }
}

public class KeyDeriver
{
	public void Derive(in Segment<byte> seed, in Segment<byte> output) { throw null; }
	public void Reset() { throw null; }
}
