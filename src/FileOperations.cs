/*
 * Wraps deleting a file, setting its attributes and writing its text as tasks that take a
 * cancellation token and turn failures into exceptions of the caller's type T through
 * ExceptionExtensions.Rethrow. The public ...WithTimeout methods make their own
 * CancellationTokenSource and start the inner operation on its token. They then pass that task,
 * the constant 9300, the source and the caller's token to TaskExtensions.RetryResultWithSource.
 * The inner operations check their token after the work and again in the catch. A fired token
 * therefore surfaces as OperationCanceledException, not as T. Deletion first sets attributes to
 * Normal and awaits that before File.Delete.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public static partial class FileOperations
{
	public static System.Threading.Tasks.Task ApplyFileAttributesAsync<T>(string path, FileAttributes attributes, CancellationToken ct) where T: Exception, new()
	{
		return FileSystemTasks.SetAttributesAsync<T>(path, attributes, ct);
	}

	public static Task DeleteFileWithTimeout<T>(string path, CancellationToken ct) where T: Exception, new()
	{
		// The inner delete sees only cts.Token; ct reaches this operation only through
		// RetryResultWithSource, which is given both.
		var cts = new CancellationTokenSource();
		return TaskExtensions.RetryResultWithSource<T>(DeleteFileAsync<T>(path, cts.Token), 9300, cts, ct);
	}

	static async Task DeleteFileAsync<T>(string path, CancellationToken ct) where T: Exception, new()
	{
		// File.Delete fails on read-only files, so attributes are reset to Normal first and
		// awaited before deleting.
		await TaskExtensions.AwaitResultWithToken(ApplyFileAttributesAsync<T>(path, FileAttributes.Normal, ct), ct);
		try
		{
			File.Delete(path);
			// Checked after a successful delete too, so a file already removed is still reported
			// as cancelled if the token fired meanwhile.
			ct.ThrowIfCancellationRequested();
		}
		catch (Exception e)
		{
			// Cancellation wins over wrapping: a failure that happens after the token fired is
			// reported as OperationCanceledException, not T.
			ct.ThrowIfCancellationRequested();
			throw ExceptionExtensions.Rethrow<T>(e);
		}
	}

	static async Task<FileInfo> GetFileInfoAsync<T>(string path, CancellationToken ct) where T: Exception, new()
	{
		await ThreadPoolAwaitables.GetPriorityYield(ct);
		try
		{
			// The FileInfo constructor throws on a null or malformed path, and that exception is
			// rethrown as T below.
			var info = new FileInfo(path);
			ct.ThrowIfCancellationRequested();
			return info;
		}
		catch (Exception e)
		{
			ct.ThrowIfCancellationRequested();
			throw ExceptionExtensions.Rethrow<T>(e);
		}
	}

	static async Task WriteAllTextAsync<T>(string path, string content, CancellationToken ct) where T: Exception, new()
	{
		// The text is written after yielding to the thread pool, not on the caller's thread.
		await ThreadPoolAwaitables.GetPriorityYield(ct);
		try
		{
			File.WriteAllText(path, content);
			ct.ThrowIfCancellationRequested();
		}
		catch (Exception e)
		{
			ct.ThrowIfCancellationRequested();
			throw ExceptionExtensions.Rethrow<T>(e);
		}
	}

	public static Task WriteAllTextWithTimeout<T>(string path, string content, CancellationToken ct) where T: Exception, new()
	{
		var cts = new CancellationTokenSource();
		return TaskExtensions.RetryResultWithSource<T>(WriteAllTextAsync<T>(path, content, cts.Token), 9300, cts, ct);
	}
}
