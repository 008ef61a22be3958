/*
 * Assertion calls compile only when DEBUG, ASSERTS_DURS or UNITY_ASSERTIONS is defined.
 */
using System.Diagnostics;

public static class Assertions
{
	[Conditional("DEBUG")]
	[Conditional("ASSERTS_DURS")]
	[Conditional("UNITY_ASSERTIONS")]
	public static void Assert(bool condition)
	{
	}
}
