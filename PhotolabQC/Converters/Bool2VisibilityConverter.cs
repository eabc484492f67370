/*
 * Maps a bound bool to Visibility: true gives Visible, while null or false gives Hidden, which
 * keeps the element's layout space; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PhotoLabQc.Converters;

public class Bool2VisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if(value!=null && (bool)value)
            return Visibility.Visible;  
        return Visibility.Hidden;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
