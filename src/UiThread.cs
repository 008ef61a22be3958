/// <summary>
/// Tells whether code runs on the WPF application's dispatcher thread and swaps the current
/// SynchronizationContext. The dispatcher thread's id is read once, when the type is first
/// initialized, so System.Windows.Application.Current must already exist by then; IsOnUiThread
/// compares against that stored id.
/// </summary>
public static class UiThread
{
    private static readonly int uiThreadId = System.Windows.Application.Current.Dispatcher.Thread.ManagedThreadId;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static System.Threading.SynchronizationContext CurrentContext()
    {
        return System.Threading.SynchronizationContext.Current;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void ApplyContext(System.Threading.SynchronizationContext context)
    {
        // Sets only on change; passing null clears the current thread's context.
        if (context != System.Threading.SynchronizationContext.Current)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    public static bool IsOnUiThread()
    {
        return System.Environment.CurrentManagedThreadId == uiThreadId;
    }

    public static void VerifyUiThread()
    {
        if (!IsOnUiThread())
        {
            throw new System.Exception();
        }
    }
}
