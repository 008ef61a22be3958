using System;

/// <summary>
/// Thrown when a negative value is cast to an unsigned type.
/// </summary>
public class NegativeValueException : OverflowException
{
}
