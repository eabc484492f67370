/*
 * Maps one-letter equipment type codes to display names, both as a WPF value converter and through
 * a static method with the same table. Any other input, including null or a non-string value,
 * yields an empty string.
 */
using System.Globalization;
using System.Windows.Data;

namespace PhotoLabQc.Converters;

public class EquipmentTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The as cast turns non-string values into null, which falls through to default.
        switch (value as string)
        {
            case "P":
                return "Paper Processor";
            case "N":
                return "Film Processor";
            case "W":
                return "Black & White Paper Processor";
            case "V":
                return "Black & White Film Processor";
            case "I":
                return "Printer";
            case "R":
                return "Reversal";
            default:
                return string.Empty;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Conversion is one-way only, so a binding that writes back would throw.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Static twin for code that is not binding-driven, with the same names as the binding path.
    /// </summary>
    public static string Convert(string type)
    {
        // The mapping is duplicated here, so a new code must be added to both switches.
        switch (type)
        {
            case "P":
                return "Paper Processor";
            case "N":
                return "Film Processor";
            case "W":
                return "Black & White Paper Processor";
            case "V":
                return "Black & White Film Processor";
            case "I":
                return "Printer";
            case "R":
                return "Reversal";
            default:
                return string.Empty;
        }
    }
}
