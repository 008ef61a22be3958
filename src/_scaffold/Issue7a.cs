// THROWAWAY scaffold for issue 7a: replaced by the real code, then deleted.
using System.Threading;
using System.Threading.Tasks;

public static partial class TaskExtensions
{
	private partial struct RetryMachine<T0> { public void MoveNext() { throw null; } }
	private partial struct RetryRunMachine<T0> { public void MoveNext() { throw null; } }
	private partial struct WhenAllResultsMachine<T0> { public void MoveNext() { throw null; } }
	private partial struct RetryResultMachine<T0, T1> { public void MoveNext() { throw null; } }
	private partial struct RetryWithSourceMachine<T0> { public void MoveNext() { throw null; } }
	private partial struct RetryTaskMachine<T0> { public void MoveNext() { throw null; } }
	private partial struct RetryResultTaskMachine<T0, T1> { public void MoveNext() { throw null; } }
	private partial struct RetryWithTokenMachine<T0> { public void MoveNext() { throw null; } }
	public partial struct ConfiguredResultAwaitable<T0>
	{
		public ConfiguredResultAwaitable(Task<T0> task, CancellationToken cancellationToken) { throw null; }
	}
}

public static class WaitHandleTasks
{
	public static Task FromWaitHandle(WaitHandle handle) { throw null; }
}
