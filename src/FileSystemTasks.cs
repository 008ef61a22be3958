/*
 * Runs blocking System.IO calls as tasks. Each core method first awaits
 * ThreadPoolAwaitables.GetPriorityYield with its token and then makes the synchronous call. An
 * exception from that call is turned into one via ExceptionExtensions.Rethrow<E>, unless the token
 * is cancelled, in which case cancellation is thrown instead. The set, create and move methods
 * start their core task on the token of a fresh CancellationTokenSource, then hand that task, the
 * value 9300, the source and the caller's token to TaskExtensions.RetryResultWithSource<E>. The
 * query methods return their tasks directly.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

public static class FileSystemTasks {
   public static Task SetAttributesAsync<E>(string path, FileAttributes attributes, CancellationToken token)
   where E : Exception, new() {
      // The core method below sees only this source's token, not the caller's, which is passed
      // separately to RetryResultWithSource alongside the source.
      CancellationTokenSource source = new CancellationTokenSource();

      // The core task is created, and so already started, before the helper receives it.
      return TaskExtensions.RetryResultWithSource<E>(
         SetAttributesCoreAsync<E>(path, attributes, source.Token),
         9300,
         source,
         token);
   }

   private static async Task SetAttributesCoreAsync<E>(string path, FileAttributes attributes, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         File.SetAttributes(path, attributes);
         // Checked after a successful call too, so a cancel that arrives during the call still
         // makes the task cancelled.
         token.ThrowIfCancellationRequested();
      } catch (Exception ex) {
         // Checked first so that a failure during cancellation surfaces as cancellation rather
         // than as E.
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   public static Task CreateDirectoryAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      CancellationTokenSource source = new CancellationTokenSource();
      return TaskExtensions.RetryResultWithSource<E>(
         CreateDirectoryCoreAsync<E>(path, source.Token),
         9300,
         source,
         token);
   }

   private static async Task CreateDirectoryCoreAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         // Directory.CreateDirectory succeeds without change when the directory already exists, so
         // repeated runs do not fail here.
         Directory.CreateDirectory(path);
         token.ThrowIfCancellationRequested();
      } catch (Exception ex) {
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   internal static async Task<bool> DirectoryExistsAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         // Here the token only governs the yield; neither the result nor a failure is checked
         // against it.
         return Directory.Exists(path);
      } catch (Exception ex) {
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   internal static async Task<string[]> GetSubdirectoriesAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         string[] directories = Directory.GetDirectories(path);
         token.ThrowIfCancellationRequested();
         return directories;
      } catch (Exception ex) {
         // As in the core methods, a cancelled listing never reports E.
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   private static async Task<string[]> GetFilePathsAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         string[] files = Directory.GetFiles(path);
         token.ThrowIfCancellationRequested();
         return files;
      } catch (Exception ex) {
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   internal static async Task<FileInfo[]> GetFileInfosAsync<E>(string path, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         FileInfo[] files = new DirectoryInfo(path).GetFiles();
         token.ThrowIfCancellationRequested();
         return files;
      } catch (Exception ex) {
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }

   public static Task MoveDirectoryAsync<E>(string sourceDirName, string destDirName, CancellationToken token)
   where E : Exception, new() {
      CancellationTokenSource source = new CancellationTokenSource();

      return TaskExtensions.RetryResultWithSource<E>(
         MoveDirectoryCoreAsync<E>(sourceDirName, destDirName, source.Token),
         9300,
         source,
         token);
   }

   private static async Task MoveDirectoryCoreAsync<E>(string sourceDirName, string destDirName, CancellationToken token)
   where E : Exception, new() {
      await ThreadPoolAwaitables.GetPriorityYield(token);
      try {
         // Directory.Move throws if destDirName already exists, and that failure is reported as E.
         Directory.Move(sourceDirName, destDirName);
         token.ThrowIfCancellationRequested();
      } catch (Exception ex) {
         // As in the other core methods, a cancelled run never reports E.
         token.ThrowIfCancellationRequested();
         throw ExceptionExtensions.Rethrow<E>(ex);
      }
   }
}
