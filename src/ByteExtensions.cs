public static class ByteExtensions
{

	public static byte ReverseBits(this byte thizz)
	{
		// A 64-bit multiply-and-mask reverses the 8 bits; 0x01 becomes 0x80 and 0x0F becomes 0xF0.
		return (byte)((thizz * 2149582850ul & 36578664720ul) * 4311810305ul >> 32);
	}

	/// <summary>
	/// The number of bits needed to hold the value: 0 gives 0, 5 gives 3, 255 gives 8.
	/// </summary>
	public static byte BitLength(this byte thizz)
	{
		if (thizz == 0)
			return 0;
		if (thizz < 2)
			return 1;
		if (thizz < 4)
			return 2;
		return thizz < 8
			? (byte)3
			: thizz < 16
				? (byte)4
				: thizz < 32
					? (byte)5
					: thizz < 64
						? (byte)6
						: thizz < 128
							? (byte)7
							: (byte)8;
	}

	public static string ToFormattedString(this byte thizz)
	{
		return thizz.ToString(StringTable.Get(103529416));
	}
}
