/// <summary>
/// A function over the fraction [0,1) that BinaryFloat splits off: log2(1 + x) for Log2 and 2^x
/// for Exp2. Each subclass computes it in Compute.
/// </summary>
public abstract class GrowthPolicyBase
{
	public BinaryFloat Evaluate(BinaryFloat x)
	{
		return Compute(x.ToDouble());
	}

	protected abstract BinaryFloat Compute(double x);
}
