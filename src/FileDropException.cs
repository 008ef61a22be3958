using System;

/// <summary>
/// Invalid input: a drop that cannot be taken, or malformed serialized data.
/// </summary>
public sealed class FileDropException : Exception
{
}
