/*
 * Maps a cell's BrushStatus, or an equipment's status byte cast to one, onto a background brush,
 * with several statuses sharing each colour.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DataValues.Observables;

namespace PhotoLabQc.Converters;

/// <summary>
/// Colours a grid cell by its BrushStatus.
/// </summary>
public class BrushStatusConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // An equipment's stored status byte has BrushStatus's numbering (1 Ok, 2 Action, 3 Control).
        if (value is byte status) value = (BrushStatus)status;
        // Anything not listed, Blank included, and any value that is neither a BrushStatus nor a
        // byte falls through to White.
        return value switch
        {
            BrushStatus.Ok or BrushStatus.Normal or BrushStatus.Average => Brushes.LightGreen,
            BrushStatus.Action or BrushStatus.CautionaryLimit => Brushes.Yellow,
            BrushStatus.Control or BrushStatus.CriticalLimit or BrushStatus.Alert => Brushes.LightCoral,
            BrushStatus.Disabled or BrushStatus.Ignore or BrushStatus.Remove => Brushes.LightGray,
            BrushStatus.NotRead => Brushes.LightBlue,
            _ => Brushes.White
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A binding that tries to write back throws.
        throw new NotSupportedException();
    }
}
