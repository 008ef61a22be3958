/*
 * Checks the retry and cancellation helpers on tasks, the failure order of WhenAllEnumerable,
 * ThreadTask, and the pool awaitables. Call puts each of the six retry helpers over the same task.
 * One theory can then check each helper for passing results through, turning failures and reached
 * limits into IOException, and letting cancellation through. Never gives a task that never
 * completes, so only a limit or a token can end the wait.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FileMill.Tests
{
    public class TasksTests
    {
        /// <summary>
        /// Each read makes a new source, so each use gets its own never-ending task.
        /// </summary>
        static Task<int> Never => new TaskCompletionSource<int>().Task;

        // Each helper that awaits a given task, with IOException as E; the token is dropped by Retry.
        static Task<int> Call(string helper, Task<int> task, int limit, CancellationToken token, CancellationTokenSource source = null)
        {
            // A fresh source is made when the caller gives none.
            source = source ?? new CancellationTokenSource();
            // The non-generic helpers take a plain Task, so Then reads the value from the original
            // task after the helper ends.
            Task plain = task;
            switch (helper)
            {
                case "Retry": return Then(plain.Retry<IOException>(limit));
                case "RetryWithToken": return Then(plain.RetryWithToken<IOException>(limit, token));
                case "RetryResult": return Then(plain.RetryResult<IOException>(limit, token));
                case "RetryResultT": return task.RetryResult<int, IOException>(limit, token);
                case "WithSource": return Then(plain.RetryResultWithSource<IOException>(limit, source, token));
                default: return task.RetryResultWithSource<int, IOException>(limit, source, token);
            }
            // The helper is awaited first so its failure surfaces, then the original task for its
            // value.
            async Task<int> Then(Task done) { await done; return await task; }
        }

        [Theory]
        [InlineData("Retry"), InlineData("RetryWithToken"), InlineData("RetryResult"), InlineData("RetryResultT"), InlineData("WithSource"), InlineData("WithSourceR")]
        public async Task RetryHelpers_PassResult_FailureAndLimitAsE_TokenCancels(string helper)
        {
            // A limit of 9300 is not reached by a finished task; Never does reach the limit of 30,
            // which ends as IOException.
            Assert.Equal(7, await Call(helper, Task.FromResult(7), 9300, default));
            // A non-IO failure also comes out as IOException.
            await Assert.ThrowsAsync<IOException>(() => Call(helper, Task.FromException<int>(new InvalidOperationException()), 9300, default));
            await Assert.ThrowsAsync<IOException>(() => Call(helper, Never, 30, default));
            // A cancellation of the task itself is not turned into E.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Call(helper, Task.FromCanceled<int>(new CancellationToken(true)), 9300, default));
            // Retry takes no token, so only the other helpers are checked against an
            // already-cancelled token.
            if (helper != "Retry")
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Call(helper, Never, 9300, new CancellationToken(true)));
        }

        [Fact]
        public async Task RetryResultWithSource_CancelsItsSource_OnLimitAndOnCallerToken()
        {
            var source = new CancellationTokenSource();
            // Reaching the limit also cancels the source passed in.
            await Assert.ThrowsAsync<IOException>(() => Never.RetryResultWithSource<IOException>(30, source, default));
            Assert.True(source.IsCancellationRequested);

            var caller = new CancellationTokenSource();
            source = new CancellationTokenSource();
            // work ends only when source is cancelled.
            var work = Task.Delay(Timeout.Infinite, source.Token);
            // Cancelling the caller's token must cancel source too, which ends work.
            var retry = work.RetryResultWithSource<IOException>(9300, source, caller.Token);
            Assert.False(retry.IsCompleted);
            caller.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => retry);
            // The forwarding runs through CancellationTokenExtensions.AsTask on the wait handle.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => work.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task RunWithRetries_RunsAgainUntilSuccess_LimitGivesE_TokenCancels()
        {
            int runs = 0;
            // Each IOException runs the action again, and the third run succeeds.
            await TaskExtensions.RunWithRetries<IOException>(() => { if (++runs < 3) throw new IOException(); }, 9300, default);
            Assert.Equal(3, runs);
            // Every run throws, so the limit of 50 ends the retries with IOException.
            await Assert.ThrowsAsync<IOException>(() => TaskExtensions.RunWithRetries<IOException>(() => throw new IOException(), 50, default));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => TaskExtensions.RunWithRetries<IOException>(() => { }, 9300, new CancellationToken(true)));
        }

        [Fact]
        public async Task RunWithRetries_OtherFailure_IsNotRunAgain_ComesOutAsE()
        {
            int runs = 0;
            // Only IOException causes another run; the InvalidOperationException stops after one
            // run and comes out as IOException.
            await Assert.ThrowsAsync<IOException>(() => TaskExtensions.RunWithRetries<IOException>(() => { runs++; throw new InvalidOperationException(); }, 9300, default));
            Assert.Equal(1, runs);
        }

        [Fact]
        public async Task WhenAnyResult_GivesTheFirstResult()
        {
            // The completed task wins even though it is second in the array.
            Assert.Equal(5, await TaskExtensions.WhenAnyResult(new[] { Never, Task.FromResult(5) }));
        }

        [Fact]
        public async Task CancelOnToken_EndsAsWhicheverEndedFirst()
        {
            using var source = new CancellationTokenSource();
            await Assert.ThrowsAsync<IOException>(() => Task.FromException(new IOException()).CancelOnToken(source.Token));
            Task waiting = Never.CancelOnToken(source.Token);
            // Cancelling after the call ends the waiting task as cancelled.
            source.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => waiting);
        }

        [Fact]
        public async Task WhenAllEnumerable_FailureOrder()
        {
            Task Fail(string m) => Task.FromException(new IOException(m));
            // The latest earlier failure is kept; a failure of the last task wins over it.
            Assert.Equal("b", (await Assert.ThrowsAsync<IOException>(() => new[] { Fail("a"), Fail("b"), Task.CompletedTask }.WhenAllEnumerable(default))).Message);
            // The last task's failure 'c' is reported over the earlier 'a'.
            Assert.Equal("c", (await Assert.ThrowsAsync<IOException>(() => new[] { Fail("a"), Fail("c") }.WhenAllEnumerable(default))).Message);
            // A cancelled token wins over a stored failure.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new[] { Fail("a"), Task.CompletedTask }.WhenAllEnumerable(new CancellationToken(true)));
        }

        [Fact]
        public void ThreadTask_CallbacksRunOnCompletion_WaitRethrows()
        {
            var task = new ThreadTask();
            Exception seen = null;
            task.OnCompleted(e => seen = e);
            Assert.False(task.IsDone());
            var failure = new IOException();
            // SetCompleted runs the callback registered before it with the same exception object.
            task.SetCompleted(failure);
            Assert.Same(failure, seen);
            // Wait(-1) waits with no time limit and rethrows that same object.
            Assert.Same(failure, Assert.Throws<IOException>(() => task.Wait(-1)));
            // A callback on a task that has already failed still runs, and WhenAll carries the failure.
            Exception late = null;
            task.OnCompleted(e => late = e);
            Assert.Same(failure, late);
            Assert.Same(failure, Assert.Throws<IOException>(() => ThreadTask.WhenAll(new[] { task, ThreadTask.CompletedTask }).Wait(-1)));
            bool ran = false;
            // A task that finished without failure passes null to the callback, which runs at
            // once.
            ThreadTask.CompletedTask.OnCompleted(e => ran = e == null);
            Assert.True(ran);
        }

        [Fact]
        public void ThreadTask_ParallelInvoke_RunsAll_RethrowsPoolFailure()
        {
            int n = 0;
            Action count = () => Interlocked.Increment(ref n);
            ThreadTask.ParallelInvoke(new[] { count, count, count });
            Assert.Equal(3, n);
            // The failing action sleeps 20 ms before throwing, so it ends after the counting
            // action, and its failure is still rethrown.
            Assert.Throws<IOException>(() => ThreadTask.ParallelInvoke(new[] { count, () => { Thread.Sleep(20); throw new IOException(); } }));
        }

        /// <summary>
        /// The flag is set only while OnCompleted runs, so a continuation that reads true ran
        /// inside OnCompleted on the same thread.
        /// </summary>
        static readonly ThreadLocal<bool> InsideOnCompleted = new ThreadLocal<bool>();

        // On a pool thread: whether the awaiter goes on at once, and whether OnCompleted ran the continuation inside itself.
        static Task<(bool, bool)> OnPoolThread(Func<bool> isCompleted, INotifyCompletion awaiter) => Task.Run(async () =>
        {
            var ran = new TaskCompletionSource<bool>();
            InsideOnCompleted.Value = true;
            awaiter.OnCompleted(() => ran.TrySetResult(InsideOnCompleted.Value));
            InsideOnCompleted.Value = false;
            // isCompleted is read after OnCompleted has returned and the flag has been cleared.
            return (isCompleted(), await ran.Task);
        });

        [Fact]
        public async Task PoolAwaiters_GoOnAtOnceOnAPoolThread_NeverRunTheContinuationInsideOnCompleted()
        {
            // On a pool thread, each awaitable must report IsCompleted as true and must not call
            // the continuation inside OnCompleted.
            var yield = ThreadPoolAwaitables.YieldIfPoolThread;
            var cancellation = ThreadPoolAwaitables.GetCancellationYield(default);
            var otherThread = ThreadPoolAwaitables.GetThreadIdYield(-1);
            Assert.Equal((true, false), await OnPoolThread(yield.IsCompleted, yield));
            Assert.Equal((true, false), await OnPoolThread(cancellation.IsCompleted, cancellation));
            Assert.Equal((true, false), await OnPoolThread(otherThread.IsCompleted, otherThread));
        }
    }
}
