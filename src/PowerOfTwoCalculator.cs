using System;

public sealed class PowerOfTwoCalculator : GrowthPolicyBase
{
	/// <summary>
	/// For example, an exponent of 10 gives 1024; negative exponents give fractions.
	/// </summary>
	protected override BinaryFloat Compute(double exponent)
	{
	    double @base = 2.0;
	    return BinaryFloat.FromDouble(Math.Pow(@base, exponent));
	}
}
