/*
 * WPF one-way value converter. It maps a one-letter process code, compared case-insensitively, to
 * a Visibility. The converter parameter picks which group of codes shows.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PhotoLabQc.UserControls;

public class ProcessToVisibilityConvertor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var str = value as string;
        if (string.IsNullOrWhiteSpace(str))
            return Visibility.Collapsed;

        var task = parameter as string;
        // Worked cases: "W" or "v" with parameter "v" gives Visible, and with any other parameter
        // falls through to Collapsed. "P", "n" or "r" give the reverse. Any other non-blank code
        // is Visible whatever the parameter.
        switch (str.ToLower())
        {
            case "w":
            case "v":
                if (task == "v")
                    return Visibility.Visible;
                break;
            case "p":
            case "n":
            case "r":
                return task == "v"
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            default:
                return Visibility.Visible;
        }

        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only source-to-target conversion exists; a two-way binding would throw here.
        throw new NotImplementedException();
    }
}
