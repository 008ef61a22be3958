using System;

/// <summary>
/// Thrown when a value is too large for the unsigned type it is cast to.
/// </summary>
public class UnsignedOverflowException : OverflowException
{
}
