using System.Runtime.CompilerServices;

using System.Threading;

public sealed class BackgroundResult<T0> : ThreadTask
{
	T0 value;
	public T0 GetValue()
	{
	// Blocks with no timeout; either branch returns the value, which stays default when
	// the work failed.
	return Wait(Timeout.Infinite)?value:value;
	}
	
	public void SetValue(T0 value)
	{
	this.value=value;
	SetCompleted(null);
	}
	
	public readonly static BackgroundResult<T0> Instance=new BackgroundResult<T0>();
	
	/// <summary>
	/// The shared Instance starts out completed so it can be used as a finished result.
	/// </summary>
	static BackgroundResult(){Instance.SetCompleted(null);}
	
	public BackgroundResult<T0> ContinueWith(System.Action<System.Exception,T0> callback)
	{
	var state=new ContinuationState{
		Callback=callback,
		Owner=this
	};
	return (BackgroundResult<T0>)(OnCompleted(new System.Action<System.Exception>(state.OnCompleted)));
	}
	
	
	
	public static BackgroundResult<T0> StartOnThread(ThreadPriority priority, System.Func<T0> producer)
	{
	var workItem=new WorkItemState{
		Priority=priority,
		Producer=producer,
		Holder=new BackgroundResult<T0>()
	};
	ThreadPool.QueueUserWorkItem(workItem.Run);
	return (workItem.Holder);
	}
	
sealed class ContinuationState
{
	public System.Action<System.Exception,T0> Callback;
	public BackgroundResult<T0> Owner;
	internal void OnCompleted(System.Exception e)
	{
	Callback(e,Owner.value);
	}
}

sealed class WorkItemState
{
	public ThreadPriority Priority;
	public BackgroundResult<T0> Holder;
	public System.Func<T0> Producer;
	/// <summary>
	/// Runs the producer at the requested priority on a pool thread and records either the value or
	/// the thrown exception.
	/// </summary>
	internal void Run(object state)
	{
	var curpriority=Thread.CurrentThread.Priority;
	Thread.CurrentThread.Priority=Priority;
	try {
	Holder.SetValue(Producer());
	}catch(System.Exception err){
	Holder.SetCompleted(err);
	}
	// Restores the pool thread's priority so later work items do not inherit it; this runs after
	// both success and failure.
	Thread.CurrentThread.Priority=curpriority;
	}
}
}
