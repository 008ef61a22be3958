public static class ByteExtensions
{

	public static byte ReverseBits(this byte value)
	{
		// A 64-bit multiply-and-mask reverses the 8 bits; 0x01 becomes 0x80 and 0x0F becomes 0xF0.
		return (byte)((value * 2149582850ul & 36578664720ul) * 4311810305ul >> 32);
	}

	/// <summary>
	/// The number of bits needed to hold the value: 0 gives 0, 5 gives 3, 255 gives 8.
	/// </summary>
	public static byte BitLength(this byte value)
	{
		if (value == 0)
			return 0;
		if (value < 2)
			return 1;
		if (value < 4)
			return 2;
		return value < 8
			? (byte)3
			: value < 16
				? (byte)4
				: value < 32
					? (byte)5
					: value < 64
						? (byte)6
						: value < 128
							? (byte)7
							: (byte)8;
	}

	public static string ToFormattedString(this byte value)
	{
		return value.ToString(StringTable.Get(103529416));
	}
}
