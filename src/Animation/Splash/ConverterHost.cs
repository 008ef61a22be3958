namespace Animation.Splash;
using System.Windows.Data;

/// <summary>
/// The same converter base, with one shared instance of T for callers in code.
/// </summary>
public abstract class ConverterHost<T> : ConverterBase<T> where T : ConverterHost<T>, new()
{
    public static IValueConverter ValueConverter { get; } = new T();
}
