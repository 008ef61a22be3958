/*
 * Extension methods for exceptions that read and write Source, overwrite the message, copy runtime
 * state between instances through private System.Exception fields via reflection, rethrow while
 * keeping the original stack trace, and render an exception tree as text. Rethrow<E> depends on
 * CopyExceptionState to move that state into a new E before rethrowing it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Diagnostics;
using System.Collections.Generic;

using System.Reflection;
using System;
using System.Text;


public static class ExceptionExtensions {
public static string GetSource(this System.Exception e)
{
return(e.Source);}


public static void SetSource(this System.Exception e, string source)
{
e.Source=source;}
 
/// <summary>
/// Writes the private _message field so that Message returns the new text, and returns the same
/// instance for chaining. If the field is absent, GetField returns null and SetValue throws.
/// </summary>
public static E WithMessage<E>(this E e, string message) where E: System.Exception
{
FieldInfo fi=(typeof(System.Exception)).GetField("_message", BindingFlags.NonPublic|BindingFlags.Instance);
fi.SetValue(e, message);
return(e);}
 
 
//used to copy the inner state of one exception to another exception instance 
public static void CopyExceptionState(this System.Exception e, System.Exception orig)
{
// Copies each listed private field from orig into e. Only the _dynamicMethods lookup tolerates a
// missing field; any other field absent on the running runtime makes the call throw.
FieldInfo fi = ((typeof(System.Exception)).GetField("_stackTrace" , 
BindingFlags.NonPublic | BindingFlags.Instance));
fi.SetValue(e , fi.GetValue(orig));
fi = typeof(System.Exception).GetField("_watsonBuckets" , 
BindingFlags.NonPublic | BindingFlags.Instance);
fi.SetValue(e , fi.GetValue(orig));
fi = typeof(System.Exception).GetField("_ipForWatsonBuckets" , 
BindingFlags.NonPublic | BindingFlags.Instance);
fi.SetValue(e , fi.GetValue(orig));
fi = typeof(System.Exception).GetField("_remoteStackTraceString" , 
BindingFlags.NonPublic | BindingFlags.Instance);
fi.SetValue(e , fi.GetValue(orig));
fi = typeof(System.Exception).GetField("_dynamicMethods" , 
BindingFlags.NonPublic | BindingFlags.Instance);
// .NET 10 has no such field.
fi?.SetValue(e , fi.GetValue(orig));
fi = typeof(System.Exception).GetField("_HResult" , 
BindingFlags.NonPublic | BindingFlags.Instance);
fi.SetValue(e , fi.GetValue(orig));
}
 
public static System.Exception Rethrow(this System.Exception e)
{
// ExceptionDispatchInfo throws e with its original stack trace kept. The return below never runs,
// and the return type lets callers write throw e.Rethrow().
ExceptionDispatchInfo.Capture(e).Throw();
return(null);}
 
 
/// <summary>
/// If e is not already an E, a new E receives e's stack trace and other state and is thrown in its
/// place; otherwise e itself is rethrown.
/// </summary>
public static System.Exception Rethrow<E>(this System.Exception e) where E: System.Exception, new()
{
//change type of Exception preserving the Stack Trace
if(!(e is E)) {
E ex = new E();
ex.CopyExceptionState(e);
e=ex;
}

e.Rethrow();

return(null);
}

/// <summary>
/// Returns the AggregateException's own list; otherwise returns a zero- or one-element array built
/// from InnerException.
/// </summary>
public static IList<Exception> GetInnerExceptions(this System.Exception e)
{
if(e is AggregateException){
return ((AggregateException)e).InnerExceptions;
}else{
var inner = e.InnerException;
if(inner == null){
return new Exception[0];
}else{
return new Exception[]{inner};
}
}
}


/// <summary>
/// Appends the type, message, stack trace and source, each followed by four newlines, then recurses
/// into each inner exception, so nested exceptions appear depth-first after their parent.
/// </summary>
public static StringBuilder ToDetailedString(this System.Exception e)
{
var exceptions=e.GetInnerExceptions();

var sb=new StringBuilder();

sb.Append(e.GetType().ToString());
sb.Append("\n\n");
sb.Append("\n\n");

sb.Append(e.Message);
sb.Append("\n\n");
sb.Append("\n\n");

sb.Append(e.StackTrace);
sb.Append("\n\n");
sb.Append("\n\n");

sb.Append(e.Source);
sb.Append("\n\n");
sb.Append("\n\n");

foreach(var ex in exceptions)
{
	sb.Append(ex.ToDetailedString());
}

return sb ;
}




}
