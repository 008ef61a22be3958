/*
 * Turns a boxed float fraction into a signed whole percent in invariant culture. For example,
 * 0.125 becomes "+12 %" because Math.Round rounds halves to even, and -0.001 becomes "-0 %".
 */
namespace Animation.Splash;
using System;
using System.Globalization;

public sealed class PercentChangeConverter : ConverterBase<PercentChangeConverter>
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo cultureInfo)
    {
        var fraction = (float) value!;
        var sign = fraction >= 0 ? "+" : "-";
        var number = Math.Round(Math.Abs(fraction) * 100).ToString(NumberFormatInfo.InvariantInfo);
        return sign + number + " %";
    }

    public override object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo cultureInfo) => throw new NotSupportedException();
}
