/// <summary>
/// Returns log2(value + 1), so a value of 7 yields 3.
/// </summary>
public sealed class PowerOfTwoGrowth: GrowthPolicyBase
{
	protected override BinaryFloat Compute(double value)
	{
		return BinaryFloat.FromDouble(MathExtensions.LogBase(2d, value + 1d));
	}
}
