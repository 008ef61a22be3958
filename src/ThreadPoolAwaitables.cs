/*
 * Moves delegates and await continuations onto the .NET thread pool. Each Run* method fills a
 * small runner object with the delegate, its arguments and a TaskCompletionSource. It then queues
 * the runner's method with ThreadPool.QueueUserWorkItem and returns the source's Task at once, so
 * the caller never waits for the delegate to start. The awaiter structs hold at most a token, a
 * priority or a thread id, and their OnCompleted queues the given continuation through a runner
 * class with one field. The static constructor asks for new pool limits before any member of the
 * class is first used.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public static class ThreadPoolAwaitables
{
	/// <summary>
	/// Never assigned, so this holds the struct's default value; the struct has no fields, so every
	/// copy behaves alike. The same holds for YieldAlways.
	/// </summary>
	public static readonly ThreadPoolYieldAwaiter YieldIfPoolThread;

	public static readonly QueueYieldAwaiter YieldAlways;

	/// <summary>
	/// Runs once, before the first access to any member here, so every Run* call and
	/// IsThreadPoolLimited come after the limit request made by ConfigureMaxThreads(false).
	/// </summary>
	static ThreadPoolAwaitables()
	{
		ConfigureMaxThreads(false);
	}

	/// <summary>
	/// True when either pool maximum is below 1000. Example: 32767 worker and 1000 completion port
	/// threads gives false; 500 worker threads gives true without looking at the completion port
	/// value.
	/// </summary>
	public static bool IsThreadPoolLimited()
	{
		ThreadPool.GetMaxThreads(out var workerThreads, out var completionPortThreads);
		if (workerThreads >= 1000)
		{
			return completionPortThreads < 1000;
		}

		return true;
	}

	/// <summary>
	/// With true the limit is the processor count but at least 2 (1 CPU gives 2, 8 CPUs give 8);
	/// with false it is int.MaxValue. The same value goes to worker and completion port threads.
	/// The bool returned by SetMaxThreads is not read, so a rejected value leaves the earlier
	/// limits in place.
	/// </summary>
	private static void ConfigureMaxThreads(bool capAtProcessorCount)
	{
		int maxThreads;

		if (capAtProcessorCount)
		{
			maxThreads = Math.Max(2, Environment.ProcessorCount);
		}
		else
		{
			maxThreads = int.MaxValue;
		}

		ThreadPool.SetMaxThreads(maxThreads, maxThreads);
	}

	/// <summary>
	/// The token is read only when GetResult runs, after the continuation has resumed.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CancellationYieldAwaiter GetCancellationYield(CancellationToken token)
	{
		return new CancellationYieldAwaiter(token);
	}

	/// <summary>
	/// Uses Normal priority; this awaiter has no GetResult, so the token is checked only when
	/// ThrowIfCancellationRequested is called.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CancellableThreadPriorityAwaiter GetPriorityYield(CancellationToken token)
	{
		return new CancellableThreadPriorityAwaiter(token, ThreadPriority.Normal);
	}

	/// <summary>
	/// With CancellationToken.None, ThrowIfCancellationRequested never throws for this awaiter.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static CancellableThreadPriorityAwaiter GetPriorityYieldWith(ThreadPriority threadPriority)
	{
		return new CancellableThreadPriorityAwaiter(CancellationToken.None, threadPriority);
	}

	public static ThreadIdYieldAwaiter GetThreadIdYield(int threadId)
	{
		return new ThreadIdYieldAwaiter(threadId);
	}

	/// <summary>
	/// The returned Task completes when the Task from action completes, not when action returns. A
	/// throw from action, whether immediate or through its Task, faults the returned Task.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task RunAsync(Func<Task> action)
	{
		TaskRunner runner = new TaskRunner();

		runner.taskFactory = action;

		// Created without options, so code awaiting the returned Task may run inline on the pool
		// thread that calls TrySetResult.
		runner.completionSource = new TaskCompletionSource<bool>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.RunOnThreadPool));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// Same path as RunAsync, but the awaited value becomes the returned Task's result.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task<R> RunAsync<R>(Func<Task<R>> action)
	{
		TaskResultRunner<R> runner = new TaskResultRunner<R>();

		runner.taskFactory = action;

		runner.completionSource = new TaskCompletionSource<R>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.RunOnThreadPool));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// The runner keeps the value p1 had at call time. The Task completes as soon as action
	/// returns, because action is synchronous.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task RunWithArgAsync<P1>(Action<P1> action, P1 p1)
	{
		ActionArgRunner<P1> runner = new ActionArgRunner<P1>();

		runner.action = action;

		runner.arg = p1;

		runner.completionSource = new TaskCompletionSource<bool>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.Run));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// Like the generic RunAsync, but the factory receives p and is first called on a pool thread
	/// rather than on the caller's thread.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task<R> RunWithArgResultAsync<P, R>(Func<P, Task<R>> action, P p)
	{
		FuncArgTaskRunner<P, R> runner = new FuncArgTaskRunner<P, R>();

		runner.taskFactory = action;

		runner.arg = p;

		runner.completionSource = new TaskCompletionSource<R>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.RunOnThreadPool));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// func runs synchronously on a pool thread, and its return value becomes the Task's result.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task<R> RunFuncAsync<R>(Func<R> action)
	{
		FuncRunner<R> runner = new FuncRunner<R>();

		runner.func = action;

		runner.completionSource = new TaskCompletionSource<R>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.Run));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// Both arguments are stored before queueing, so the pool thread sees them set when Run starts.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task RunWithTwoArgsAsync<P1, P2>(Action<P1, P2> action, P1 p1, P2 p2)
	{
		Action2Runner<P1, P2> runner = new Action2Runner<P1, P2>();

		runner.action = action;

		runner.arg1 = p1;

		runner.arg2 = p2;

		runner.completionSource = new TaskCompletionSource<bool>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.Run));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// The simplest case: action runs on a pool thread, and its return or throw settles the Task.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Task RunActionAsync(Action action)
	{
		ActionRunner runner = new ActionRunner();

		runner.action = action;

		runner.completionSource = new TaskCompletionSource<bool>();

		ThreadPool.QueueUserWorkItem(new WaitCallback(runner.Run));

		return runner.completionSource.Task;
	}

	/// <summary>
	/// IsCompleted is constantly false, so OnCompleted is reached on every await, even from a pool
	/// thread.
	/// </summary>
	public struct CancellableThreadPriorityAwaiter : INotifyCompletion
	{
		private CancellationToken token;
		private ThreadPriority priority;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CancellableThreadPriorityAwaiter(CancellationToken token, ThreadPriority threadPriority)
		{
			this.token = token;
			priority = threadPriority;
		}

		public bool IsCompleted()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CancellableThreadPriorityAwaiter GetAwaiter9()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ThrowIfCancellationRequested()
		{
			token.ThrowIfCancellationRequested();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation)
		{
			PriorityRunner runner = new PriorityRunner
			{
				Continuation = continuation,

				Priority = priority
			};

			// false is only the state object passed to Run, which ignores it.
			ThreadPool.QueueUserWorkItem(runner.Run, false);
		}

		internal sealed class PriorityRunner
		{
			public ThreadPriority Priority;

			public Action Continuation;

			/// <summary>
			/// The priority is set first so that the continuation's code runs at that priority.
			/// </summary>
			internal void Run(object state)
			{
				Thread.CurrentThread.Priority = Priority;

				Continuation();
			}
		}
	}

	private sealed class TaskResultRunner<T0>
	{
		public TaskCompletionSource<T0> completionSource;

		public Func<Task<T0>> taskFactory;

		/// <summary>
		/// The call and the await both sit inside the try, so any exception from taskFactory lands
		/// in the catch and none escapes this async void method. The code after the await may run
		/// on a different thread from the one that started it.
		/// </summary>
		internal async void RunOnThreadPool(object state)
		{
			try
			{
				T0 result = await taskFactory();

				completionSource.TrySetResult(result);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	private sealed class ActionRunner
	{
		public Action action;

		public TaskCompletionSource<bool> completionSource;

		internal void Run(object state)
		{
			try
			{
				action();

				// The bool is never read; callers get the source's Task as a plain Task.
				completionSource.TrySetResult(false);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	private sealed class Action2Runner<T0, T1>
	{
		public Action<T0, T1> action;

		public T0 arg1;

		public T1 arg2;

		public TaskCompletionSource<bool> completionSource;

		internal void Run(object state)
		{
			try
			{
				action(arg1, arg2);

				completionSource.TrySetResult(false);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	/// <summary>
	/// Has no fields. It queues a continuation only when the awaiting thread is not a pool thread.
	/// </summary>
	public struct ThreadPoolYieldAwaiter : INotifyCompletion
	{
		public bool IsCompleted()
		{
			// Already on a pool thread, the await goes straight on without OnCompleted.
			return Thread.CurrentThread.IsThreadPoolThread;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ThreadPoolYieldAwaiter GetAwaiter10()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GetResult()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation)
		{
			YieldRunner runner = new YieldRunner();

			runner.Continuation = continuation;

			// Same rule as the cancellation awaiter: IsCompleted goes on inline on pool threads,
			// so the continuation is queued here, never run inside this call.
			ThreadPool.QueueUserWorkItem(runner.Run, false);
		}

		internal sealed class YieldRunner
		{
			public Action Continuation;

			internal void Run(object state)
			{
				Continuation();
			}
		}
	}

	private sealed class ActionArgRunner<T0>
	{
		public Action<T0> action;

		public T0 arg;

		public TaskCompletionSource<bool> completionSource;

		internal void Run(object state)
		{
			try
			{
				action(arg);

				completionSource.TrySetResult(false);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	/// <summary>
	/// Unlike ThreadPoolYieldAwaiter, IsCompleted is constantly false, so even on a pool thread the
	/// continuation is queued again.
	/// </summary>
	public struct QueueYieldAwaiter : INotifyCompletion
	{
		public bool IsCompleted()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueueYieldAwaiter GetAwaiter11()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GetResult()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation)
		{
			QueueRunner runner = new QueueRunner();

			runner.Continuation = continuation;

			ThreadPool.QueueUserWorkItem(runner.Run, false);
		}

		internal sealed class QueueRunner
		{
			public Action Continuation;

			internal void Run(object state)
			{
				Continuation();
			}
		}
	}

	private sealed class TaskRunner
	{
		public Func<Task> taskFactory;

		public TaskCompletionSource<bool> completionSource;

		/// <summary>
		/// If the awaited task is canceled, the await throws OperationCanceledException, which is
		/// passed to TrySetException, so the returned Task ends faulted rather than canceled.
		/// </summary>
		internal async void RunOnThreadPool(object state)
		{
			try
			{
				await taskFactory();

				completionSource.TrySetResult(false);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	/// <summary>
	/// Example: on pool thread 7 with threadId 7, IsCompleted is false and the continuation is
	/// queued; on pool thread 9 it is true and the await continues without queueing.
	/// </summary>
	public struct ThreadIdYieldAwaiter : INotifyCompletion
	{
		private int threadId;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ThreadIdYieldAwaiter(int threadId)
		{
			this.threadId = threadId;
		}

		public bool IsCompleted()
		{
			// Goes on inline only on a pool thread whose id differs from the one given.
			return Thread.CurrentThread.IsThreadPoolThread && Thread.CurrentThread.ManagedThreadId != threadId;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ThreadIdYieldAwaiter GetAwaiter12()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GetResult()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation)
		{
			ThreadIdRunner runner = new ThreadIdRunner();

			runner.Continuation = continuation;

			// Where IsCompleted is false (any other thread, including the given one), the
			// continuation is queued, never run inside this call.
			ThreadPool.QueueUserWorkItem(runner.Run, false);
		}

		internal sealed class ThreadIdRunner
		{
			public Action Continuation;

			internal void Run(object state)
			{
				Continuation();
			}
		}
	}

	private sealed class FuncArgTaskRunner<T0, T1>
	{
		public TaskCompletionSource<T1> completionSource;

		public Func<T0, Task<T1>> taskFactory;

		public T0 arg;

		/// <summary>
		/// arg is read when the factory is called on the pool thread, so it must be set before
		/// queueing, as RunWithArgResultAsync does.
		/// </summary>
		internal async void RunOnThreadPool(object state)
		{
			try
			{
				T1 result = await taskFactory(arg);

				completionSource.TrySetResult(result);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	private sealed class FuncRunner<T0>
	{
		public TaskCompletionSource<T0> completionSource;

		public Func<T0> func;

		internal void Run(object state)
		{
			try
			{
				// func() is evaluated inside the try, so a throw from it faults the source;
				// otherwise the value is set in the same statement.
				completionSource.TrySetResult(func());
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		}
	}

	/// <summary>
	/// GetResult throws OperationCanceledException once the token is canceled, whether the
	/// continuation ran inline or through the pool.
	/// </summary>
	public struct CancellationYieldAwaiter : INotifyCompletion
	{
		private CancellationToken token;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CancellationYieldAwaiter(CancellationToken token)
		{
			this.token = token;
		}

		public bool IsCompleted()
		{
			// Already on a pool thread, the await goes on with no extra queueing.
			return Thread.CurrentThread.IsThreadPoolThread;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CancellationYieldAwaiter GetAwaiter13()
		{
			return this;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GetResult()
		{
			token.ThrowIfCancellationRequested();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void OnCompleted(Action continuation)
		{
			CancellationRunner runner = new CancellationRunner();

			runner.Continuation = continuation;

			// A pool thread goes on through IsCompleted, so the continuation is queued here, never
			// run inside this call. Cancellation is checked only later, in GetResult.
			ThreadPool.QueueUserWorkItem(runner.Run, false);
		}

		internal sealed class CancellationRunner
		{
			public Action Continuation;

			internal void Run(object state)
			{
				Continuation();
			}
		}
	}
}
