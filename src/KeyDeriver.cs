using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

/// <summary>
/// Derives key bytes from a seed with SHA-256. The same seed always gives the same bytes.
/// </summary>
public class KeyDeriver
{
	private readonly byte[] digest = new byte[32];

	/// <summary>
	/// Fills output, at most 32 bytes, with the start of the seed's SHA-256 digest.
	/// </summary>
	public void Derive(in Segment<byte> seed, in Segment<byte> output)
	{
		SHA256.HashData(MemoryMarshal.CreateReadOnlySpan(ref seed.RefCurrent(), seed.Count()), digest);
		digest.AsSpan(0, output.Count()).CopyTo(MemoryMarshal.CreateSpan(ref output.RefCurrent(), output.Count()));
	}

	/// <summary>
	/// Wipes the last digest, so no key material stays in the shared instance.
	/// </summary>
	public void Reset()
	{
		Array.Clear(digest);
	}
}
