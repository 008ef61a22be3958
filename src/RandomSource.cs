public sealed partial class RandomSource : IBinaryOperator<ulong>, IBinaryOperator<uint>, IBinaryOperator<int>, IBinaryOperator<BinaryFloat>, IBinaryOperator<double>, IBinaryOperator<float>, IBinaryOperator<bool>, IBinaryOperator<RandomSource>
{
    /// <summary>
    /// Four words of xorshift state; NextUInt moves them down one place per call. If all four are
    /// zero, every output stays zero.
    /// </summary>
    private uint x;
    private uint y;
    private uint z;
    private uint w;

    /// <summary>
    /// State comes straight from the seed bytes with no key derivation. The first three words are
    /// read through ref buffer, which moves it forward; the fourth is read at buffer.Start without
    /// moving it.
    /// </summary>
    public RandomSource(NativeBuffer<byte> seed)
    {
        LoadState(seed);
    }

    /// <summary>
    /// Seeds from the current UTC tick count and leaves the seed bytes in place, so two generators
    /// created within the same tick start from the same seed.
    /// </summary>
    public unsafe RandomSource()
    {
        Segment<byte> seed = new Segment<byte>(8);
        fixed (byte* pointer = &seed.GetPinnableReference())
        {
            UInt64Codec.WriteUInt64((ulong)System.DateTime.UtcNow.Ticks, pointer);
            Reseed(seed, false);
        }
    }

    /// <summary>
    /// With wipe true, both the derived 16-byte state inside Reseed and these 8 seed bytes are
    /// overwritten with random data once used.
    /// </summary>
    public unsafe RandomSource(ulong seedValue, bool wipe = true)
    {
        Segment<byte> seed = new Segment<byte>(8);
        fixed (byte* pointer = &seed.GetPinnableReference())
        {
            UInt64Codec.WriteUInt64(seedValue, pointer);
            Reseed(seed, wipe);
            if (wipe)
            {
                new NativeBuffer<byte>(pointer, 8).FillRandom();
            }
        }
    }

    private unsafe void LoadState(NativeBuffer<byte> buffer)
    {
        x = RadixCodec.ReadUInt32<System.IO.IOException>(ref buffer);
        y = RadixCodec.ReadUInt32<System.IO.IOException>(ref buffer);
        z = RadixCodec.ReadUInt32<System.IO.IOException>(ref buffer);
        w = RadixCodec.ReadUInt32(buffer.Start);
    }

    public unsafe void Reseed(Segment<byte> seed, bool wipe)
    {
        Segment<byte> state = new Segment<byte>(16);
        KeyDeriver deriver = SingletonHolder<KeyDeriver>.GetOrCreate();
        // The 8-byte seed is stretched into 16 bytes of state by the shared KeyDeriver instance,
        // and Reset is called on it after every Derive.
        deriver.Derive(in seed, in state);
        deriver.Reset();
        fixed (byte* pointer = &state.GetPinnableReference())
        {
            NativeBuffer<byte> buffer = new NativeBuffer<byte>(pointer, 16);
            LoadState(buffer);
            if (wipe)
            {
                buffer.FillRandom();
            }
        }
    }

    public double Aggregate(double min, double max)
    {
        // Scales one output into [min, max]: 0 gives min and uint.MaxValue gives max. With min 10,
        // max 20 and output 2147483648 the result is about 15.0.
        return min + (max - min) * NextUInt() / uint.MaxValue;
    }

    public BinaryFloat Aggregate(BinaryFloat min, BinaryFloat max)
    {
        return min + (max - min) * new BinaryFloat(NextUInt()) / BinaryFloat.MaxUInt32;
    }

    public float Aggregate(float min, float max)
    {
        return min + (max - min) * NextUInt() / uint.MaxValue;
    }

    /// <summary>
    /// min and max are ignored. The result is a new generator seeded from the next 64 bits.
    /// </summary>
    public RandomSource Aggregate(RandomSource min, RandomSource max)
    {
        // The first output becomes the high 32 bits and the second the low; the new generator's
        // seed bytes are wiped, as wipe defaults to true.
        return new RandomSource((ulong)NextUInt() << 32 | NextUInt());
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public uint NextUInt()
    {
        // Shifts bind tighter than ^, so this is x ^ (x << 11); the new w combines the old w with
        // t.
        uint t = x ^ x << 11;
        x = y;
        y = z;
        z = w;
        return w = w ^ w >> 19 ^ (t ^ t >> 8);
    }

    /// <summary>
    /// Each step uses the word just updated: x=1, y=2, z=3, w=4 becomes w=5, z=8, y=10, x=11.
    /// </summary>
    public void Mix()
    {
        w += x;
        z += w;
        y += z;
        x += y;
    }

    public bool Aggregate(bool min, bool max)
    {
        // Only the lowest bit of one output is used; min and max are ignored.
        return (NextUInt() & 1u) != 0u;
    }

    public int Aggregate(int min, int max)
    {
        // A value outside [min, max] is moved by whole range widths, the count rounded up, so it
        // lands inside. With min 0 and max 9, 25 is 16 above max; 16/10 gives quotient 1,
        // remainder 6, so 2 widths, and 25 - 20 = 5. Long arithmetic lets a range spanning all of
        // int fit.
        int value = (int)NextUInt();
        if (value > max)
        {
            long range = 1L + max - min;
            long remainder;
            long quotient = VarintExtensions.DivideWithRemainder((long)value - max, range, out remainder);
            return (int)(value - range * (remainder == 0L ? quotient : quotient + 1L));
        }
        if (value < min)
        {
            long range = 1L - min + max;
            long remainder;
            long quotient = VarintExtensions.DivideWithRemainder((long)min - value, range, out remainder);
            return (int)(value + range * (remainder == 0L ? quotient : quotient + 1L));
        }
        return value;
    }

    public uint Aggregate(uint min, uint max)
    {
        // Same mapping in unsigned arithmetic. With min 100 and max 199, value 30 is 70 below;
        // range is 100, 70/100 rounds up to 1 width, giving 130.
        uint value = NextUInt();
        if (value > max)
        {
            uint range = 1u + max - min;
            uint remainder;
            uint quotient = RadixCodec.DivideWithRemainder(value - max, range, out remainder);
            return value - range * (remainder == 0u ? quotient : quotient + 1u);
        }
        if (value < min)
        {
            uint range = max - (min - 1u);
            uint remainder;
            uint quotient = RadixCodec.DivideWithRemainder(min - value, range, out remainder);
            return value + range * (remainder == 0u ? quotient : quotient + 1u);
        }
        return value;
    }

    public ulong Aggregate(ulong min, ulong max)
    {
        // Two 32-bit outputs make one 64-bit value, so every ulong can be drawn.
        ulong value = (ulong)NextUInt() << 32 | NextUInt();
        if (value > max)
        {
            // The same width-and-round-up mapping as the uint overload, on the 64-bit value.
            ulong range = 1ul + max - min;
            ulong remainder;
            ulong quotient = UInt64Codec.DivideWithRemainder(value - max, range, out remainder);
            return value - range * (remainder == 0ul ? quotient : quotient + 1ul);
        }
        if (value < min)
        {
            ulong range = max - (min - 1ul);
            ulong remainder;
            ulong quotient = UInt64Codec.DivideWithRemainder(min - value, range, out remainder);
            return value + range * (remainder == 0ul ? quotient : quotient + 1ul);
        }
        return value;
    }
}
