/*
 * Implements a software binary floating-point number whose value is mantissa × 2^exponent, with a
 * separate sign. Nonzero values keep bit 63 of the mantissa set. Constructors and Create bring
 * integers, 2^-16 fixed-point ScaledInteger values and doubles into that form, and the arithmetic
 * operators keep it. The comparisons and the magnitude helpers depend on it. Log2 and Exp2 split a
 * value into an integer part and a fraction in [0,1), hand the fraction to the shared LogTable or
 * ExpTable, and recombine through the exponent; Pow, Exp, Exp10 and the logarithm variants are
 * built on them. Parsing, the casts and SerializeTo/Deserialize move values to and from text,
 * integers, double and a 1- or 12-byte binary form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

public struct BinaryFloat
{
	/// <summary>
	/// The values -1, 0 and 1 let the sign of a product or quotient be computed by multiplying the
	/// two signs as sbyte, and let SerializeTo store Sign + 1 in two bits.
	/// </summary>
	public enum SignKind : sbyte
	{
		Negative = -1,
		Zero = 0,
		Positive = 1
	}

	/// <summary>
	/// Overlays a long and a double at offset 0, so the IEEE 754 bit pattern of a double can be
	/// read or written as an integer.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct DoubleBits
	{
		[FieldOffset(0)]
		public long RawBits;

		[FieldOffset(0)]
		public double AsDouble;

		public DoubleBits(long bits)
		{
			// Both overlapping fields are assigned because a struct constructor must assign every
			// field; the later assignment is the one that holds.
			AsDouble = 0d;
			RawBits = bits;
		}

		public DoubleBits(double value)
		{
			RawBits = 0L;
			AsDouble = value;
		}
	}

	/// <summary>
	/// Every nonzero value keeps bit 63 set, so 1 is mantissa 2^63 with exponent -63. Comparisons,
	/// MagnitudeAtLeast and the alignment shifts in AddMagnitude and SubtractMagnitude rely on
	/// this.
	/// </summary>
	private ulong mantissa;

	/// <summary>
	/// The operators do exponent arithmetic in checked mode, so a result outside the short range
	/// throws OverflowException instead of wrapping.
	/// </summary>
	private short exponent;

	/// <summary>
	/// Sign Zero marks zero whatever mantissa and exponent hold, and default(BinaryFloat) is zero.
	/// The casts, comparisons, addition and serialization test Sign before reading the other
	/// fields.
	/// </summary>
	public SignKind Sign;

	/// <summary>
	/// Log2 adds this table's result for the fractional part of a value to the integer part of its
	/// base-2 logarithm; the field is public and can be reassigned.
	/// </summary>
	public static PowerOfTwoGrowth LogTable = new PowerOfTwoGrowth();

	/// <summary>
	/// Exp2Positive shifts this table's result for the fractional part of a power by its integer
	/// part.
	/// </summary>
	public static PowerOfTwoCalculator ExpTable = new PowerOfTwoCalculator();

	public static readonly BinaryFloat Pi;

	public static readonly BinaryFloat Tau;

	public static readonly BinaryFloat DegreesToRadians;

	public static readonly BinaryFloat FullCircleDegrees;

	public static readonly BinaryFloat E;

	private static readonly BinaryFloat Log2E;

	public static readonly BinaryFloat MaxUInt32;

	public static readonly BinaryFloat MaxInt32;

	public static readonly BinaryFloat One;

	public static readonly BinaryFloat Two;

	public static readonly BinaryFloat Three;

	public static readonly BinaryFloat Four;

	public static readonly BinaryFloat Five;

	public static readonly BinaryFloat Six;

	public static readonly BinaryFloat Seven;

	public static readonly BinaryFloat Eight;

	public static readonly BinaryFloat Nine;

	public static readonly BinaryFloat MinusOne;

	public static readonly BinaryFloat MinusTwo;

	public static readonly BinaryFloat Ten;

	public static readonly BinaryFloat Twenty;

	private static readonly BinaryFloat Log2Ten;

	public static readonly BinaryFloat Hundred;

	/// <summary>
	/// Raw is read as a count of 2^-16 units: its magnitude goes into the low mantissa bits at
	/// exponent -16, and Normalize shifts it up. Raw 98304 becomes top bits 11 at exponent -63,
	/// which is 1.5. A zero Raw leaves mantissa 0, which Normalize turns into Sign Zero.
	/// </summary>
	public BinaryFloat(ScaledInteger value)
	{
		if (value.Raw > 0)
		{
			Sign = SignKind.Positive;
		}
		else if (value.Raw < 0)
		{
			Sign = SignKind.Negative;
			value.Raw = -value.Raw;
		}
		else
		{
			Sign = SignKind.Zero;
		}
		mantissa = (uint)value.Raw;
		exponent = -16;
		Normalize();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BinaryFloat(uint value)
	{
		// Only Sign Zero matters for a zero; the mantissa and exponent stored here are not read by
		// code that tests Sign first.
		if (value == 0)
		{
			Sign = SignKind.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		Sign = SignKind.Positive;
		// The value occupies the low 32 bits of the 64-bit mantissa, hence 32 plus its 32-bit
		// leading-zero count. For 6 that count is 29, so the shift is 61, giving top bits 110 at
		// exponent -61.
		int shift = 32 + LeadingZeroCount(value);
		mantissa = (ulong)value << shift;
		exponent = (short)(-shift);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BinaryFloat(ulong value)
	{
		if (value == 0L)
		{
			Sign = SignKind.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		Sign = SignKind.Positive;
		// The full 64 bits are used here, so no offset of 32 is added.
		int shift = LeadingZeroCount(value);
		mantissa = value << shift;
		exponent = (short)(-shift);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BinaryFloat(SignKind sign, ulong mantissaBits, short exponentValue)
	{
		Sign = sign;
		mantissa = mantissaBits;
		exponent = exponentValue;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BinaryFloat(BinaryFloat other)
	{
		Sign = other.Sign;
		mantissa = other.mantissa;
		exponent = other.exponent;
	}

	private BinaryFloat(double value)
	{
		if (value == 0.0)
		{
			Sign = SignKind.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		if (value < 0.0)
		{
			Sign = SignKind.Negative;
			value = 0.0 - value;
		}
		else
		{
			Sign = SignKind.Positive;
		}
		// The 52 fraction bits plus the implicit bit 2^52 are shifted left 11 so that bit 63 is
		// set. The exponent is the biased exponent minus 1023 and minus a further 63 for the
		// mantissa's scale, so 1.0 (biased exponent 1023) becomes 2^63 × 2^-63.
		ulong bits = (ulong)new DoubleBits(value).RawBits;
		ulong fraction = bits & 0xFFFFFFFFFFFFFuL;
		short biasedExponent = (short)(0x7FFu & (bits >> 52));
		mantissa = fraction + 4503599627370496uL << 11;
		exponent = (short)(biasedExponent - 1086);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BinaryFloat(int value)
	{
		if (value == 0)
		{
			Sign = SignKind.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		uint magnitude;
		if (value < 0)
		{
			Sign = SignKind.Negative;
			// In an unchecked context, negating int.MinValue wraps to itself, and the uint cast
			// then yields its magnitude 2^31.
			magnitude = (uint)(-value);
		}
		else
		{
			Sign = SignKind.Positive;
			magnitude = (uint)value;
		}
		int shift = 32 + LeadingZeroCount(magnitude);
		mantissa = (ulong)magnitude << shift;
		exponent = (short)(-shift);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BinaryFloat(long value)
	{
		if (value == 0L)
		{
			Sign = SignKind.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		ulong magnitude;
		if (value < 0)
		{
			Sign = SignKind.Negative;
			// In the same way, long.MinValue yields the magnitude 2^63 after the ulong cast.
			magnitude = (ulong)(-value);
		}
		else
		{
			Sign = SignKind.Positive;
			magnitude = (ulong)value;
		}
		int shift = LeadingZeroCount(magnitude);
		mantissa = magnitude << shift;
		exponent = (short)(-shift);
	}

	/// <summary>
	/// Raw constants mean mantissa × 2^exponent, so Tau reuses Pi's mantissa one exponent higher,
	/// doubling it. Pi must be assigned before DegreesToRadians divides it by 180.
	/// </summary>
	static BinaryFloat()
	{
		Pi = new BinaryFloat(SignKind.Positive, 14488038916154245685uL, -62);
		Tau = new BinaryFloat(SignKind.Positive, 14488038916154245685uL, -61);
		DegreesToRadians = Pi / new BinaryFloat(180u);
		FullCircleDegrees = new BinaryFloat(360u);
		E = new BinaryFloat(SignKind.Positive, 12535862302449814171uL, -62);
		Log2E = new BinaryFloat(SignKind.Positive, 13306513097844322304uL, -63);
		MaxUInt32 = new BinaryFloat(uint.MaxValue);
		MaxInt32 = new BinaryFloat((uint)int.MaxValue);
		One = new BinaryFloat(1u);
		Two = new BinaryFloat(2u);
		Three = new BinaryFloat(3u);
		Four = new BinaryFloat(4u);
		Five = new BinaryFloat(5u);
		Six = new BinaryFloat(6u);
		Seven = new BinaryFloat(7u);
		Eight = new BinaryFloat(8u);
		Nine = new BinaryFloat(9u);
		MinusOne = new BinaryFloat(-1);
		MinusTwo = new BinaryFloat(-2);
		Ten = new BinaryFloat(10u);
		Twenty = new BinaryFloat(20u);
		Log2Ten = new BinaryFloat(SignKind.Positive, 15319689349413179392uL, -62);
		Hundred = new BinaryFloat(100u);
	}

	/// <summary>
	/// A zero is one byte holding sign code 1. Otherwise a 4-byte header packs the exponent into
	/// bits 16-31, the top 14 mantissa bits into bits 2-15 and Sign + 1 into bits 0-1. Eight bytes
	/// follow with the other 50 mantissa bits left-aligned and byte-reversed. The pointer ends past
	/// what was written, 1 or 12 bytes.
	/// </summary>
	public unsafe void SerializeTo(ref byte* target)
	{
		if (Sign == SignKind.Zero)
		{
			*target = 1;
			target++;
			return;
		}
		uint header = ((uint)(ushort)exponent << 16) + ((uint)(mantissa >> 50) << 2) + (byte)((sbyte)Sign + 1);
		RadixCodec.WriteUInt32(header, target);
		target += 4;
		UInt64Codec.WriteUInt64(UInt64Codec.ReverseByteOrder(mantissa << 14), ref target);
	}

	public unsafe void Serialize(SegmentBuffer<byte> buffer)
	{
		// 12 bytes is the larger form; the buffer then advances only by what SerializeTo actually
		// wrote.
		Segment<byte> segment = buffer.Claim(12);
		fixed (byte* start = &segment.RefCurrent())
		{
			byte* cursor = start;
			SerializeTo(ref cursor);
			buffer.Advance((int)(cursor - start));
		}
	}

	public static unsafe BinaryFloat Deserialize(ref NativeBuffer<byte> buffer)
	{
		if (buffer.Start >= buffer.End)
		{
			throw new FileDropException();
		}
		// The sign code is taken from the low two bits of the first byte, the place SerializeTo's
		// header gives it; code 1 is the one-byte zero form.
		SignKind sign = (SignKind)(sbyte)((*buffer.Start & 3) - 1);
		if (sign == SignKind.Zero)
		{
			buffer.Start++;
			return default(BinaryFloat);
		}
		uint header = RadixCodec.ReadUInt32<IOException>(ref buffer);
		ulong value = UInt64Codec.ReverseByteOrder(UInt64Codec.ReadUInt64<IOException>(ref buffer));
		// The tail was written as the mantissa shifted left 14, so its low 14 bits must be zero.
		if ((value & 0x3FFF) > 0)
		{
			throw new FileDropException();
		}
		value >>= 14;
		value += (ulong)((header >> 2) & 0x3FFF) << 50;
		// A rebuilt mantissa without bit 63 is not normalized and is rejected.
		if ((value & 9223372036854775808uL) == 0L)
		{
			throw new FileDropException();
		}
		return new BinaryFloat(sign, value, (short)(ushort)(header >> 16));
	}

	/// <summary>
	/// Computes 2^(log2(x) × power). A zero base returns zero for any power, and a negative base
	/// throws.
	/// </summary>
	public BinaryFloat Pow(BinaryFloat power)
	{
		BinaryFloat result;
		if (Sign == SignKind.Positive)
		{
			result = Exp2(Log2() * power);
		}
		else
		{
			if (Sign == SignKind.Negative)
			{
				throw new Exception();
			}
			result = this;
		}
		return result;
	}

	public static BinaryFloat Exp10(BinaryFloat power)
	{
		// 10^p is computed as 2^(p × log2 10).
		return Exp2(Log2Ten * power);
	}

	public static BinaryFloat Exp(BinaryFloat power)
	{
		// e^p is computed as 2^(p × log2 e).
		return Exp2(Log2E * power);
	}

	public static BinaryFloat LogBase(BinaryFloat logBase, BinaryFloat value)
	{
		// Change of base: both logarithms go through Log2, so a non-positive base or value throws
		// OverflowException.
		return value.Log2() / logBase.Log2();
	}

	public static BinaryFloat Log10(BinaryFloat value)
	{
		return value.Log2() / Log2Ten;
	}

	/// <summary>
	/// Writes x as (1 + f) × 2^(63 + exponent) and returns the table result for f plus 63 +
	/// exponent. For 6, with top bits 110 at exponent -61, that is f = 0.5 and integer part 2,
	/// since 6 = 1.5 × 4.
	/// </summary>
	public BinaryFloat Log2()
	{
		if (Sign != SignKind.Positive)
		{
			throw new OverflowException();
		}
		KeyValuePair<BinaryFloat, int> split = SplitForLog();
		return LogTable.Evaluate(split.Key) + new BinaryFloat(split.Value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private KeyValuePair<BinaryFloat, int> SplitForLog()
	{
		// Shifting out bit 63 leaves f scaled by 2^64, so Create at exponent -64 yields f in
		// [0,1). For a power of two f is 0 and Create returns Sign Zero.
		return new KeyValuePair<BinaryFloat, int>(Create(SignKind.Positive, mantissa << 1, -64), 63 + exponent);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static BinaryFloat Exp2(BinaryFloat power)
	{
		// A negative power with magnitude 2^31 or more (exponent above -33) returns zero.
		// Otherwise 2^-p is computed as 1 / 2^p; power is a copy, so FlipSign leaves the caller's
		// value alone.
		if (power.Sign == SignKind.Negative)
		{
			if (power.exponent > -33)
			{
				return default(BinaryFloat);
			}
			power.FlipSign();
			return One / Exp2Positive(power);
		}
		return Exp2Positive(power);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static BinaryFloat Exp2Positive(BinaryFloat power)
	{
		// Computes 2^(i + f) by shifting the table result for f by i, which adds i to its exponent
		// and throws if that overflows.
		KeyValuePair<int, BinaryFloat> split = power.SplitForExp();
		return ExpTable.Evaluate(split.Value) << split.Key;
	}

	/// <summary>
	/// Returns the integer part and the fraction in [0,1). For 2.5 (top bits 101, exponent -62) the
	/// integer is 2, and the mantissa shifted left 2 gives fraction 0.5. Values of 2^31 or more
	/// throw. Below 1 the integer part is 0 and the mantissa is shifted right to sit at exponent
	/// -64. Below 2^-64 (exponent under -127) the result is zero, because C# would reduce a shift
	/// count of 64 to 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private KeyValuePair<int, BinaryFloat> SplitForExp()
	{
		if (Sign == SignKind.Zero)
		{
			return default(KeyValuePair<int, BinaryFloat>);
		}
		if (exponent >= -63)
		{
			if (exponent > -33)
			{
				throw new OverflowException();
			}
			return new KeyValuePair<int, BinaryFloat>((int)(mantissa >> -exponent), Create(SignKind.Positive, mantissa << 64 + exponent, -64));
		}
		if (exponent < -127)
		{
			return default(KeyValuePair<int, BinaryFloat>);
		}
		return new KeyValuePair<int, BinaryFloat>(0, Create(SignKind.Positive, mantissa >> -(64 + exponent), -64));
	}

	/// <summary>
	/// A zero stays zero.
	/// </summary>
	public void FlipSign()
	{
		if (Sign == SignKind.Positive)
		{
			Sign = SignKind.Negative;
		}
		else if (Sign == SignKind.Negative)
		{
			Sign = SignKind.Positive;
		}
	}

	public BinaryFloat Negated()
	{
		BinaryFloat result = new BinaryFloat(this);
		if (Sign == SignKind.Positive)
		{
			result.Sign = SignKind.Negative;
		}
		else if (Sign == SignKind.Negative)
		{
			result.Sign = SignKind.Positive;
		}
		return result;
	}

	/// <summary>
	/// Truncates toward zero. Exponent -63 or more means the value is at least 1, and shifting
	/// right by -exponent drops the fraction. An exponent above 0 needs more than 64 bits and
	/// throws; values below 1 give 0.
	/// </summary>
	public static explicit operator ulong(BinaryFloat value)
	{
		if (value.Sign == SignKind.Zero)
		{
			return 0uL;
		}
		if (value.Sign == SignKind.Negative)
		{
			throw new OverflowException();
		}
		if (value.exponent >= -63)
		{
			if (value.exponent > 0)
			{
				throw new OverflowException();
			}
			return value.mantissa >> -value.exponent;
		}
		return 0uL;
	}

	public static explicit operator uint(BinaryFloat value)
	{
		if (value.Sign == SignKind.Zero)
		{
			return 0u;
		}
		if (value.Sign == SignKind.Negative)
		{
			throw new NegativeValueException();
		}
		// Exponent -32 is the largest that fits: shifting right by 32 leaves at most 32 bits.
		if (value.exponent >= -63)
		{
			if (value.exponent > -32)
			{
				throw new UnsignedOverflowException();
			}
			return (uint)(value.mantissa >> -value.exponent);
		}
		return 0u;
	}

	/// <summary>
	/// Truncates to a count of 2^-16 units: 1.5 (top bits 11, exponent -63) shifts right by 47 to
	/// give 49152. Exponent -49 is the largest whose shift leaves under 31 bits. Below exponent -79
	/// the value is under 2^-16, and the shift would reach 64, so zero is returned.
	/// </summary>
	public static explicit operator ScaledInteger(BinaryFloat value)
	{
		if (value.Sign == SignKind.Zero)
		{
			return default(ScaledInteger);
		}
		if (value.exponent < -79)
		{
			return default(ScaledInteger);
		}
		if (value.exponent > -49)
		{
			throw new OverflowException();
		}
		int raw = (int)(value.mantissa >> -value.exponent - 16);
		if (value.Sign > SignKind.Zero)
		{
			return ScaledInteger.FromRaw(raw);
		}
		return ScaledInteger.FromRaw(-raw);
	}

	public static explicit operator int(BinaryFloat value)
	{
		if (value.Sign == SignKind.Zero)
		{
			return 0;
		}
		// Exponent below -63 means the magnitude is under 1, which truncates to 0; exponent -33
		// still leaves at most 31 bits.
		if (value.exponent < -63)
		{
			return 0;
		}
		if (value.exponent > -33)
		{
			throw new OverflowException();
		}
		int magnitude = (int)(value.mantissa >> -value.exponent);
		if (value.Sign > SignKind.Zero)
		{
			return magnitude;
		}
		return -magnitude;
	}

	/// <summary>
	/// Rounds half away from zero by keeping one extra bit below the integer part. For 2.5 (top
	/// bits 101, exponent -62) shifted is 101, giving 2 plus 1 = 3, and -2.5 gives -3. Exponent -64
	/// means the magnitude is in [0.5,1) and rounds to ±1. A carry past int.MaxValue throws through
	/// checked.
	/// </summary>
	public int ToIntegerRounded()
	{
		if (Sign == SignKind.Zero)
		{
			return 0;
		}
		if (exponent > -33)
		{
			throw new OverflowException();
		}
		if (exponent < -63)
		{
			if (exponent < -64)
			{
				return 0;
			}
			return (sbyte)Sign;
		}
		uint shifted = (uint)(mantissa >> -exponent - 1);
		int rounded = (int)(shifted >> 1);
		if ((shifted & 1u) > 0u)
		{
			rounded = checked(rounded + 1);
		}
		if (Sign > SignKind.Zero)
		{
			return rounded;
		}
		return -rounded;
	}

	/// <summary>
	/// Orders by sign first. For equal signs, the larger exponent means the larger magnitude
	/// because mantissas are normalized; equal exponents fall back to the mantissas, and the order
	/// is reversed for negatives. A zero left is at least any non-positive right.
	/// </summary>
	public static bool operator >=(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return left.mantissa >= right.mantissa;
			}
			return true;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign < SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return right.mantissa >= left.mantissa;
			}
			return false;
		}
		if (right.Sign > SignKind.Zero)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A zero left is greater only than a negative right.
	/// </summary>
	public static bool operator >(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return left.mantissa > right.mantissa;
			}
			return true;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign < SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return right.mantissa > left.mantissa;
			}
			return false;
		}
		if (right.Sign > SignKind.Zero)
		{
			return false;
		}
		if (right.Sign < SignKind.Zero)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A zero left is at most any non-negative right.
	/// </summary>
	public static bool operator <=(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return left.mantissa <= right.mantissa;
			}
			return false;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign < SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return right.mantissa <= left.mantissa;
			}
			return true;
		}
		if (right.Sign > SignKind.Zero)
		{
			return true;
		}
		if (right.Sign < SignKind.Zero)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A zero left is less only than a positive right.
	/// </summary>
	public static bool operator <(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return left.mantissa < right.mantissa;
			}
			return false;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign < SignKind.Zero)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return right.mantissa < left.mantissa;
			}
			return true;
		}
		if (right.Sign > SignKind.Zero)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Multiplies by 2^shift by adding to the exponent.
	/// </summary>
	public static BinaryFloat operator <<(BinaryFloat value, int shift)
	{
		// Only an overflow of the resulting exponent throws, and the mantissa is unchanged.
		checked
		{
			value.exponent = (short)(value.exponent + shift);
			return value;
		}
	}

	/// <summary>
	/// Divides by 2^shift by subtracting from the exponent, with the same overflow check as
	/// &lt;&lt;.
	/// </summary>
	public static BinaryFloat operator >>(BinaryFloat value, int shift)
	{
		checked
		{
			value.exponent = (short)(value.exponent - shift);
			return value;
		}
	}

	/// <summary>
	/// Divides the 64-bit mantissa by the divisor's top 32 bits, so the quotient, in (2^31, 2^33),
	/// carries about 32 significant bits. The extra 32 in the exponent accounts for that shifted
	/// divisor. Normalization shifts by 31 or 32. Example 1/2: exponent -63 - (-62 + 32) = -33 and
	/// quotient 2^32; the shift of 31 gives 2^63 at exponent -64, which is 0.5.
	/// </summary>
	public void DivideInPlace(BinaryFloat divisor)
	{
		if (divisor.Sign == SignKind.Zero)
		{
			throw new OverflowException();
		}
		exponent = checked((short)(exponent - (short)(divisor.exponent + 32)));
		mantissa /= divisor.mantissa >> 32;
		Sign = (SignKind)((sbyte)Sign * (sbyte)divisor.Sign);
		int shift = LeadingZeroCount((uint)(mantissa >> 32));
		mantissa <<= shift;
		exponent = checked((short)(exponent - (short)shift));
	}

	public static BinaryFloat operator /(BinaryFloat dividend, BinaryFloat divisor)
	{
		// The dividend is a by-value copy, so the caller's operand is not changed.
		dividend.DivideInPlace(divisor);
		return dividend;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void Normalize()
	{
		// LeadingZeroCount returns 64 only for a zero mantissa. That case becomes Sign Zero rather than a
		// shift by 64.
		int shift = LeadingZeroCount(mantissa);
		if (shift >= 64)
		{
			Sign = SignKind.Zero;
			return;
		}
		mantissa <<= shift;
		checked
		{
			exponent = (short)(exponent - (short)shift);
		}
	}

	public static BinaryFloat operator *(BinaryFloat left, BinaryFloat right)
	{
		// Multiplies the 32-bit halves and keeps an approximation of the high 64 bits of the
		// 128-bit product, dropping the low×low term and the low bits of the cross terms. The
		// maximum sum, (2^32-1)^2 + 2(2^32-1), equals 2^64-1, so it cannot overflow. Example 1.5 ×
		// 1.5: high halves give 0x9 in the top bits at exponent -62, which is 2.25.
		left.exponent = checked((short)(left.exponent + (short)(right.exponent + 64)));
		ulong leftHigh = left.mantissa >> 32;
		ulong leftLow = left.mantissa - (leftHigh << 32);
		ulong rightHigh = right.mantissa >> 32;
		ulong rightLow = right.mantissa - (rightHigh << 32);
		left.mantissa = (leftHigh * rightHigh) + ((leftHigh * rightLow) >> 32) + ((leftLow * rightHigh) >> 32);
		left.Sign = (SignKind)((sbyte)left.Sign * (sbyte)right.Sign);
		// A product of two normalized mantissas has its high half in [2^62, 2^64), so one left
		// shift is always enough.
		if ((left.mantissa & 9223372036854775808uL) == 0L)
		{
			left.mantissa <<= 1;
			left.exponent--;
		}
		return left;
	}

	/// <summary>
	/// Like signs subtract the smaller magnitude from the larger; unlike signs add them, and the
	/// sign comes from which operand was larger. For 2 - 5, right.SubtractMagnitude(left) gives 3,
	/// marked Negative. A zero right returns left, and a zero left returns right negated. Equal
	/// magnitudes cancel to Sign Zero through Normalize.
	/// </summary>
	public static BinaryFloat operator -(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				right.Sign = SignKind.Negative;
				return right;
			}
			if (right.Sign < SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				right.Sign = SignKind.Positive;
				return right;
			}
			return left;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (right.MagnitudeAtLeast(left))
				{
					right.AddMagnitude(left);
					right.Sign = SignKind.Negative;
					return right;
				}
				left.AddMagnitude(right);
				return left;
			}
			if (right.Sign < SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				right.Sign = SignKind.Positive;
				return right;
			}
			return left;
		}
		right.FlipSign();
		return right;
	}

	/// <summary>
	/// The result keeps the sign of the operand with the larger magnitude, and a zero operand
	/// returns the other one unchanged.
	/// </summary>
	public static BinaryFloat operator +(BinaryFloat left, BinaryFloat right)
	{
		if (left.Sign > SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				return right;
			}
			if (right.Sign < SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				return right;
			}
			return left;
		}
		if (left.Sign < SignKind.Zero)
		{
			if (right.Sign > SignKind.Zero)
			{
				if (right.MagnitudeAtLeast(left))
				{
					right.SubtractMagnitude(left);
					return right;
				}
				left.SubtractMagnitude(right);
				return left;
			}
			if (right.Sign < SignKind.Zero)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				return right;
			}
			return left;
		}
		return right;
	}

	/// <summary>
	/// Compares magnitudes by exponent, then mantissa; this holds only for nonzero normalized
	/// values, which is how + and - call it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool MagnitudeAtLeast(BinaryFloat other)
	{
		if (exponent > other.exponent)
		{
			return true;
		}
		if (other.exponent > exponent)
		{
			return false;
		}
		return mantissa >= other.mantissa;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void CopyFrom(BinaryFloat other)
	{
		mantissa = other.mantissa;
		exponent = other.exponent;
		Sign = other.Sign;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void AddMagnitude(BinaryFloat other)
	{
		// Precondition: this magnitude is at least other's, so the shift is not negative. Raising
		// the exponent by one and halving both aligned mantissas keeps their sum below 2^64. 1 + 1
		// gives 2^62 + 2^62 = 2^63 at exponent -62, which is 2.
		exponent = checked((short)(exponent + 1));
		int shift = exponent - other.exponent;
		// C# reduces a 64-bit shift count modulo 64, so alignment shifts of 64 or more are
		// replaced with 0.
		mantissa = ((shift < 64) ? (other.mantissa >> shift) : 0uL) + (mantissa >> 1);
		if ((mantissa & 9223372036854775808uL) == 0L)
		{
			mantissa <<= 1;
			exponent--;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void SubtractMagnitude(BinaryFloat other)
	{
		// Precondition: this magnitude is at least other's; Normalize restores bit 63, or sets
		// Sign Zero when the difference is 0.
		int shift = exponent - other.exponent;
		mantissa -= (shift < 64) ? (other.mantissa >> shift) : 0uL;
		Normalize();
	}

	/// <summary>
	/// Converts the nonzero 32-bit half to an exact double by adding it to the bit pattern of 2^52
	/// and then subtracting 2^52. The biased exponent is then 1023 plus the index of the highest
	/// set bit. 1054 = 1023 + 31 counts within the high word; 1086 = 1023 + 63 adds 32 for the low
	/// word. Value 1 gives 1086 - 1023 = 63.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int LeadingZeroCount(ulong value)
	{
		if (value == 0L)
		{
			return 64;
		}
		uint high = (uint)(value >> 32);
		uint word = ((high != 0) ? high : ((uint)value));
		int bias = ((high != 0) ? 1054 : 1086);
		DoubleBits bits = new DoubleBits(4841369599423283200L + word);
		bits.AsDouble -= 4503599627370496.0;
		return bias - (int)(bits.RawBits >> 52);
	}

	/// <summary>
	/// The same conversion for one word: 6 has its highest bit at index 2, giving biased exponent
	/// 1025 and 1054 - 1025 = 29.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int LeadingZeroCount(uint value)
	{
		if (value == 0)
		{
			return 32;
		}
		DoubleBits bits = new DoubleBits(4841369599423283200L + value);
		bits.AsDouble -= 4503599627370496.0;
		return 1054 - (int)(bits.RawBits >> 52);
	}

	/// <summary>
	/// Adds the integer quotient to the fractional part of the remainder; 7 over 2 gives 3 + 0.5. A
	/// zero divisor throws DivideByZeroException from the ulong division.
	/// </summary>
	public static BinaryFloat DivideUnsigned(ulong dividend, ulong divisor)
	{
		ulong quotient = dividend / divisor;
		return new BinaryFloat(quotient) + DivideFractional(dividend - quotient * divisor, divisor);
	}

	/// <summary>
	/// Binary long division of remainder by divisor, which expects remainder &lt; divisor, so the
	/// result is below 1. Each step doubles the remainder and emits one quotient bit, and the
	/// exponent counts the steps. The loop runs until bit 63 is set: 1 over 4 ends with 2^63 at
	/// exponent -65, which is 0.25.
	/// </summary>
	public static BinaryFloat DivideFractional(ulong remainder, ulong divisor)
	{
		if (remainder == 0L)
		{
			return default(BinaryFloat);
		}
		short resultExponent = 0;
		ulong bits = 0uL;
		do
		{
			bits <<= 1;
			resultExponent--;
			// The remainder's top bit is saved before doubling, because a remainder of 2^63 or
			// more would otherwise lose it and compare wrongly.
			bool carry = (long)remainder < 0L;
			remainder <<= 1;
			if (carry || remainder >= divisor)
			{
				bits++;
				remainder -= divisor;
			}
		}
		while ((bits & 9223372036854775808uL) == 0L);
		return new BinaryFloat(SignKind.Positive, bits, resultExponent);
	}

	public unsafe static BinaryFloat Parse<E>(Segment<ushort> text) where E : Exception, new()
	{
		// The pin lasts only for the call, which wraps the range as a NativeBuffer for the pointer
		// overload.
		fixed (ushort* start = &text.RefCurrent())
		{
			return Parse<E>(new NativeBuffer<ushort>(start, text.Count()));
		}
	}

	/// <summary>
	/// Accepts an optional leading '-' (45), ASCII digits and at most one '.' (46). Any other
	/// character or empty input throws E. Integer digits accumulate as result × 10 + digit; each
	/// fractional digit adds digit / divisor and then multiplies divisor by 10. "12.5" gives 12 and
	/// then 12 + 5/10. A lone "-" returns zero.
	/// </summary>
	public unsafe static BinaryFloat Parse<E>(NativeBuffer<ushort> text) where E : Exception, new()
	{
		if (text.Start >= text.End)
		{
			throw new E();
		}
		ushort* cursor = text.Start;
		bool negative = false;
		ushort symbol;
		if (*cursor == 45)
		{
			negative = true;
			cursor++;
		}
		BinaryFloat result = default(BinaryFloat);
		bool inFraction = false;
		BinaryFloat divisor = Ten;
		while (cursor < text.End)
		{
			symbol = *cursor++;
			if (symbol == 46)
			{
				if (inFraction)
				{
					throw new E();
				}
				inFraction = true;
				continue;
			}
			if (symbol >= 48 && symbol <= 57)
			{
				BinaryFloat digit = new BinaryFloat((uint)(symbol - 48));
				if (inFraction)
				{
					result += digit / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + digit;
				}
				continue;
			}
			throw new E();
		}
		if (negative)
		{
			return result.Negated();
		}
		return result;
	}

	public unsafe static BinaryFloat ParseCustom<E>(Segment<ushort> text, ushort zero, ushort one, ushort two, ushort three, ushort four, ushort five, ushort six, ushort seven, ushort eight, ushort nine, ushort decimalSeparator, ushort minusSign) where E : Exception, new()
	{
		fixed (ushort* start = &text.RefCurrent())
		{
			return ParseCustom<E>(new NativeBuffer<ushort>(start, text.Count()), zero, one, two, three, four, five, six, seven, eight, nine, decimalSeparator, minusSign);
		}
	}

	/// <summary>
	/// Works like Parse but with caller-supplied code units for digits, separator and minus sign.
	/// They are tested in order: separator first, then zero through nine, so a code unit given
	/// twice takes the first role it matches. The minus sign is recognized only in the first
	/// position.
	/// </summary>
	public unsafe static BinaryFloat ParseCustom<E>(NativeBuffer<ushort> text, ushort zero, ushort one, ushort two, ushort three, ushort four, ushort five, ushort six, ushort seven, ushort eight, ushort nine, ushort decimalSeparator, ushort minusSign) where E : Exception, new()
	{
		if (text.Start >= text.End)
		{
			throw new E();
		}
		ushort* cursor = text.Start;
		bool negative = false;
		if (*cursor == minusSign)
		{
			negative = true;
			cursor++;
		}
		BinaryFloat result = default(BinaryFloat);
		bool inFraction = false;
		BinaryFloat divisor = Ten;
		while (cursor < text.End)
		{
			ushort symbol = *cursor;
			cursor++;
			if (symbol == decimalSeparator)
			{
				if (inFraction)
				{
					throw new E();
				}
				inFraction = true;
				continue;
			}
			// A zero digit adds nothing, so only the scale changes.
			if (symbol == zero)
			{
				if (inFraction)
				{
					divisor *= Ten;
				}
				else
				{
					result *= Ten;
				}
				continue;
			}
			if (symbol == one)
			{
				if (inFraction)
				{
					result += One / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + One;
				}
				continue;
			}
			if (symbol == two)
			{
				if (inFraction)
				{
					result += Two / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Two;
				}
				continue;
			}
			if (symbol == three)
			{
				if (inFraction)
				{
					result += Three / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Three;
				}
				continue;
			}
			if (symbol == four)
			{
				if (inFraction)
				{
					result += Four / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Four;
				}
				continue;
			}
			if (symbol == five)
			{
				if (inFraction)
				{
					result += Five / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Five;
				}
				continue;
			}
			if (symbol == six)
			{
				if (inFraction)
				{
					result += Six / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Six;
				}
				continue;
			}
			if (symbol == seven)
			{
				if (inFraction)
				{
					result += Seven / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Seven;
				}
				continue;
			}
			if (symbol == eight)
			{
				if (inFraction)
				{
					result += Eight / divisor;
					divisor *= Ten;
				}
				else
				{
					result = result * Ten + Eight;
				}
				continue;
			}
			if (symbol != nine)
			{
				throw new E();
			}
			if (inFraction)
			{
				result += Nine / divisor;
				divisor *= Ten;
			}
			else
			{
				result = result * Ten + Nine;
			}
		}
		if (negative)
		{
			return result.Negated();
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BinaryFloat Abs()
	{
		// A zero keeps Sign Zero; any other value becomes positive with the same mantissa and
		// exponent.
		return new BinaryFloat((Sign == SignKind.Zero) ? SignKind.Zero : SignKind.Positive, mantissa, exponent);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(int value)
	{
		return new BinaryFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(long value)
	{
		return new BinaryFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(uint value)
	{
		return new BinaryFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(ulong value)
	{
		return new BinaryFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(byte value)
	{
		return new BinaryFloat((uint)value);
	}

	public static explicit operator double(BinaryFloat value)
	{
		if (value.Sign == SignKind.Zero)
		{
			return 0.0;
		}
		// A biased exponent below zero fails the checked ushort conversion and throws, and one
		// above 11 bits fails the mask test. 1 has exponent -63 and gets 1023. The mantissa's top
		// bit becomes the implicit bit, and its low 11 bits are truncated.
		ushort biasedExponent = checked((ushort)(value.exponent + 1086));
		if ((biasedExponent & 0x7FF) != biasedExponent)
		{
			throw new OverflowException();
		}
		DoubleBits bits = new DoubleBits((long)((value.mantissa >> 11) & 0xFFFFFFFFFFFFFuL) | ((long)biasedExponent << 52));
		if (value.Sign > SignKind.Zero)
		{
			return bits.AsDouble;
		}
		return 0.0 - bits.AsDouble;
	}

	public double ToDouble()
	{
		return (double)this;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static BinaryFloat Create(SignKind sign, ulong mantissaBits, short exponentValue)
	{
		// Normalize makes the result canonical, and a zero mantissa yields Sign Zero whatever sign
		// was passed.
		BinaryFloat result = new BinaryFloat(sign, mantissaBits, exponentValue);
		result.Normalize();
		return result;
	}

	public static BinaryFloat FromDouble(double value)
	{
		return new BinaryFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BinaryFloat(short value)
	{
		// The short converts implicitly to int, so overload resolution picks the int constructor.
		return new BinaryFloat(value);
	}

	/// <summary>
	/// Prints the top 16 mantissa bits in binary followed by "...*2^" and the raw exponent, which
	/// applies to the full 64-bit mantissa; 1 prints as 1000000000000000...*2^-63.
	/// </summary>
	public string ToDebugString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (Sign < SignKind.Zero)
		{
			stringBuilder.Append('-');
		}
		stringBuilder.Append(Convert.ToString((ushort)(mantissa >> 48), 2));
		stringBuilder.Append('.');
		stringBuilder.Append('.');
		stringBuilder.Append('.');
		stringBuilder.Append('*');
		stringBuilder.Append('2');
		stringBuilder.Append('^');
		stringBuilder.Append(exponent);
		return stringBuilder.ToString();
	}
}
