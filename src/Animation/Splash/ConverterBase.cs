namespace Animation.Splash;
using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Base of the value converters. Only Convert must be written; ConvertBack is not supported unless
/// overridden.
/// </summary>
public abstract class ConverterBase<T> : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

    public virtual object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
