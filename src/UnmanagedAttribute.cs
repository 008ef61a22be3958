using System;

/// <summary>
/// Marker for a generic parameter with the unmanaged constraint; it carries no data.
/// </summary>
[AttributeUsage(AttributeTargets.GenericParameter)]
public sealed class UnmanagedAttribute : Attribute
{
}
