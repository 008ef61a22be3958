/*
 * Extensions for WPF WriteableBitmap: JPEG saving, whole-image dirty marking, and format
 * conversion and loading that do the heavy work on a pool thread before returning to the caller's
 * SynchronizationContext. WhenPosted wraps an awaiter's OnCompleted in a Task so each thread hop
 * can be awaited.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class WriteableBitmapExtensions
{
	public static Task SaveAsJpegAsync(this WriteableBitmap src, AsyncWriteStreamBase file, byte quality)
	{
		var encoder = new JpegBitmapEncoder
		{
			QualityLevel = quality,
		};
		encoder.Frames.Add(BitmapFrame.Create(src));

		// Encoding runs synchronously on the calling thread before the task is returned.
		encoder.Save(file.AsStream());
		return TaskExtensions.TrueTask;
	}

	public static void MarkFullyDirty(this WriteableBitmap img) =>
		img.AddDirtyRect(new Int32Rect(0, 0, img.PixelWidth, img.PixelHeight));

	public static async Task<WriteableBitmap> ConvertFormatAsync(this WriteableBitmap src, PixelFormat fmt)
	{
		// Same format returns the source instance itself, not a copy.
		if (src.Format == fmt)
		{
			return src;
		}

		// The pool thread reads a frozen copy of the source, and the result is handed back on the
		// caller's context, as in LoadBitmapAsync.
		var ctx = SynchronizationContext.Current;
		// Frozen WPF objects can be read from other threads, so the pool thread works on this
		// copy.
		var frozen = (WriteableBitmap)src.GetAsFrozen();

		var yielder = ThreadPoolAwaitables.YieldAlways.GetAwaiter11();
		if (!yielder.IsCompleted())
		{
			// ConfigureAwait(false) keeps execution on the thread that runs the posted
			// continuation.
			await WhenPosted(yielder).ConfigureAwait(false);
		}
		yielder.GetResult();

		var conv = new FormatConvertedBitmap(frozen, fmt, null, 0);
		var converted = new FrozenBitmap(new WriteableBitmap(conv));

		var switcher = ctx.GetSwitchAwaiter();
		if (!switcher.IsOnContext())
		{
			await WhenPosted(switcher).ConfigureAwait(false);
		}
		switcher.ThrowIfCancelled();

		return converted.CreateWriteableCopy();
	}

	public static async Task<WriteableBitmap> LoadBitmapAsync(Uri uri)
	{
		var ctx = SynchronizationContext.Current;

		var yielder = ThreadPoolAwaitables.YieldAlways.GetAwaiter11();
		if (!yielder.IsCompleted())
		{
			await WhenPosted(yielder).ConfigureAwait(false);
		}
		yielder.GetResult();

		try
		{
			var img = new FrozenBitmap(new WriteableBitmap(new BitmapImage(uri)));

			var switcher = ctx.GetSwitchAwaiter();
			if (!switcher.IsOnContext())
			{
				await WhenPosted(switcher).ConfigureAwait(false);
			}
			switcher.ThrowIfCancelled();

			return img.CreateWriteableCopy();
		}
		catch (IOException)
		{
			throw;
		}
		catch (Exception ex)
		{
			// Any other failure, decoding errors included, is wrapped so callers only need to
			// catch IOException.
			throw new IOException(string.Empty, ex);
		}
	}

	public static Task<WriteableBitmap> LoadBitmapAsync(string path) =>
		LoadBitmapAsync(new Uri(path, UriKind.RelativeOrAbsolute));

	static Task WhenPosted(INotifyCompletion awaiter)
	{
		var resumed = new TaskCompletionSource<bool>();
		// The task completes when the awaiter invokes the continuation, that is, when its posted
		// work runs.
		awaiter.OnCompleted(() => resumed.TrySetResult(true));
		return resumed.Task;
	}
}
