using System;

/// <summary>
/// Marker for a generic parameter; it carries no data.
/// </summary>
[AttributeUsage(AttributeTargets.GenericParameter)]
public sealed class bgAttribute : Attribute
{
}
