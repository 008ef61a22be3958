/*
 * Helpers that run delegates on a SynchronizationContext through Post and report completion as a
 * Task backed by a TaskCompletionSource, so exceptions fault the task instead of surfacing on the
 * context's thread. ContextSwitchAwaiter is used in three steps: check IsOnContext, await a posted
 * continuation if not on the context, then call ThrowIfCancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public static class SyncContextExtensions
{
	public static ContextSwitchAwaiter GetSwitchAwaiter(this SynchronizationContext ctx) =>
		new ContextSwitchAwaiter(ctx, CancellationToken.None);
	public static ContextSwitchAwaiter GetSwitchAwaiter(this SynchronizationContext ctx, CancellationToken token) =>
		new ContextSwitchAwaiter(ctx, token);

	public static Action<Action> AsPostAction(this SynchronizationContext? ctx)
	{
		// With no context, work goes to the thread pool; otherwise each action is posted to the
		// context.
		if (ctx == null)
		{
			return (Action a) => ThreadPool.QueueUserWorkItem(_ => a());
		}
		return (Action a) => ctx.Post(_ => a(), false);
	}

	public static Task<R> RunAsync<R>(this SynchronizationContext ctx, Func<Task<R>> asyncMethod)
	{
		var tcs = new TaskCompletionSource<R>();

		// The async lambda runs as a fire-and-forget callback, so the try block must catch
		// everything; the task completes only after the task from asyncMethod finishes.
		ctx.Post(async _ =>
		{
			try
			{
				tcs.TrySetResult(await asyncMethod());
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		}, null);
		return tcs.Task;
	}

	public static Task<R> RunAsync<R>(this SynchronizationContext ctx, Func<R> syncMethod)
	{
		var tcs = new TaskCompletionSource<R>();

		ctx.Post(_ =>
		{
			try
			{
				tcs.TrySetResult(syncMethod());
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		}, null);
		return tcs.Task;
	}

	public static Task RunAsync(this SynchronizationContext ctx, Func<Task> asyncMethod)
	{
		// The bool result only signals completion; callers see a plain Task.
		var tcs = new TaskCompletionSource<bool>();

		ctx.Post(async _ =>
		{
			try
			{
				await asyncMethod();
				tcs.TrySetResult(true);
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		}, null);
		return tcs.Task;
	}

	public static Task RunActionAsync<I1, I2>(this SynchronizationContext ctx, Action<I1, I2> syncMethod, I1 i1, I2 i2)
	{
		var tcs = new TaskCompletionSource<bool>();

		ctx.Post(_ =>
		{
			try
			{
				syncMethod(i1, i2);
				tcs.TrySetResult(true);
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		}, null);
		return tcs.Task;
	}

	public static Task RunActionAsync(this SynchronizationContext ctx, Action syncMethod)
	{
		var tcs = new TaskCompletionSource<bool>();

		ctx.Post(_ =>
		{
			try
			{
				syncMethod();
				tcs.TrySetResult(true);
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		}, null);
		return tcs.Task;
	}

	public struct ContextSwitchAwaiter : INotifyCompletion
	{
		readonly SynchronizationContext ctx;
		readonly CancellationToken token;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ContextSwitchAwaiter(SynchronizationContext ctx, CancellationToken token)
		{
			this.ctx = ctx;
			this.token = token;
		}

		public bool IsOnContext()
		{
			// Reference comparison with the current thread's context.
			return SynchronizationContext.Current == ctx;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation) =>
			ctx.Post(_ => continuation(), false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ThrowIfCancelled()
		{
			// The token is checked only here, not when posting; the one-argument GetSwitchAwaiter
			// passes CancellationToken.None, which never throws.
			token.ThrowIfCancellationRequested();
		}

		public ContextSwitchAwaiter GetAwaiter8() => 
			this;
	}
}
