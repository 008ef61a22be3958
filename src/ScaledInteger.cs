/// <summary>
/// A 16.16 fixed-point value: Raw is the value times 2^16. default(ScaledInteger) is zero.
/// </summary>
public struct ScaledInteger
{
	public int Raw;

	public static ScaledInteger FromRaw(int raw)
	{
		return new ScaledInteger { Raw = raw };
	}
}
