/*
 * Computes two to the exponent as a BinaryFloat; exponent 3 gives 8.
 */
using System;

public sealed class PowerOfTwoCalculator : GrowthPolicyBase
{
	protected override BinaryFloat Compute(double exponent)
	{
	    return BinaryFloat.FromDouble(Math.Pow(2.0, exponent));
	}
}
