using System.Runtime.CompilerServices;

using Ev=System.Exception;

using Ta=System.Threading.Thread;
using Td=System.Threading.ThreadPriority;
using Te=System.Threading.ThreadPool;

public sealed class BackgroundResult<T0> : ThreadTask
{
	T0 value;
	public T0 GetValue()
	{
	// Wait(-1) blocks with no timeout; either branch returns the value, which stays default when
	// the work failed.
	return Wait(-1)?value:value;
	}
	
	public void SetValue(T0 uuu)
	{
	value=uuu;
	SetCompleted(null);
	}
	
	public readonly static BackgroundResult<T0> Instance=new BackgroundResult<T0>();
	
	/// <summary>
	/// The shared Instance starts out completed so it can be used as a finished result.
	/// </summary>
	static BackgroundResult(){Instance.SetCompleted(null);}
	
	public BackgroundResult<T0> ContinueWith(System.Action<System.Exception,T0> di)
	{
	var state=new ContinuationState{
		Callback=di,
		Owner=this
	};
	return (BackgroundResult<T0>)(OnCompleted(new System.Action<System.Exception>(state.OnCompleted)));
	}
	
	
	
	public static BackgroundResult<T0> StartOnThread(Td ts, System.Func<T0> p)
	{
	var st0=new WorkItemState{
		Priority=ts,
		Producer=p,
		Holder=new BackgroundResult<T0>()
	};
	Te.QueueUserWorkItem(st0.Run);
	return (st0.Holder);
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
	public Td Priority;
	public BackgroundResult<T0> Holder;
	public System.Func<T0> Producer;
	/// <summary>
	/// Runs the producer at the requested priority on a pool thread and records either the value or
	/// the thrown exception.
	/// </summary>
	internal void Run(object state)
	{
	var curpriority=Ta.CurrentThread.Priority;
	Ta.CurrentThread.Priority=Priority;
	try {
	Holder.SetValue(Producer());
	}catch(Ev err){
	Holder.SetCompleted(err);
	}
	// Restores the pool thread's priority so later work items do not inherit it; this runs after
	// both success and failure.
	Ta.CurrentThread.Priority=curpriority;
	}
}
}
