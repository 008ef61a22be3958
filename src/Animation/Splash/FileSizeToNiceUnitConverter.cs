/*
 * Formats a signed byte count as text with a binary unit, stepping up by 1024 each time. The
 * static constructor may replace the first format strings with values read by reflection. Convert
 * then picks a format by how many times the value can be shifted right by 10 bits.
 */
namespace Animation.Splash;
using System;
using System.Globalization;
using System.Reflection;

public sealed class FileSizeToNiceUnitConverter : ConverterBase<FileSizeToNiceUnitConverter>
{
    private static readonly string[] fileSizeNotations = [
        "{1:n0} bytes",
        "{1:n1} KB",
        "{1:n1} MB",
        "{1:n1} GB",
        "{1:n1} TB",
        "{1:n1} PB",
        "{1:n1} EB",
        ];

    static FileSizeToNiceUnitConverter()
    {
        // When that type can be loaded, its public static properties overwrite the bytes through
        // TB formats, while the PB and EB entries keep their defaults.
        if (Type.GetType("FileMill.FileSizeToNiceUnitConverter") is { } someType)
        {
            fileSizeNotations[0] = someType.GetProperty("__s_0", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!.ToString();
            fileSizeNotations[1] = someType.GetProperty("__s_1", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!.ToString();
            fileSizeNotations[2] = someType.GetProperty("__s_2", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!.ToString();
            fileSizeNotations[3] = someType.GetProperty("__s_3", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!.ToString();
            fileSizeNotations[4] = someType.GetProperty("__s_4", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!.ToString();
        }
    }

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The unboxing cast needs a boxed long. The sign is removed here and added back as a
        // prefix at the end.
        var longValue = (long) value!;
        bool negative;

        if (longValue < 0)
        {
            negative = true;
            longValue = -longValue;
        }
        else
        {
            negative = false;
        }

        // Example with 1536: the loop ends with counter 0 and previousValue 1536, so the output is
        // "1.5 KB". With 500, counter stays -1 and the output is "500 bytes". Zero gives "0
        // bytes".
        var counter = -2;
        long currentLongValue = -46;

        long previousValue;
        do
        {
            counter++;
            previousValue = currentLongValue;
            currentLongValue = longValue;
            longValue = currentLongValue >> 10;
        }
        while (longValue > 0);

        string sizeString;
        if (counter >= 0)
        {
            sizeString = fileSizeNotations[counter + 1].Replace("{1:n1}", Math.Round(previousValue / 1024f, 1).ToString("n1"));
        }
        else
        {
            sizeString = fileSizeNotations[0].Replace("{1:n0}", currentLongValue.ToString());
        }

        // Negative values get "- ". Other values get "± " only when a converter parameter is
        // supplied.
        return negative ? "- " + sizeString : parameter is null ? sizeString : "± " + sizeString;
    }

    public override object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
