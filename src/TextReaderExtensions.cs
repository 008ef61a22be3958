/*
 * Reads a TextReader asynchronously, calling perLine for each line until ReadLineAsync returns
 * null.
 */
using System;
using System.Threading.Tasks;
using System.IO;

public static class TextReaderExtensions
{
	public static async Task ReadLinesAsync(this TextReader src, Action<string> perLine)
	{
		for (var line = await src.ReadLineAsync().ConfigureAwait(false); line != null; line = await src.ReadLineAsync().ConfigureAwait(false))
		{
			perLine(line);
		}
	}
}
