/*
 * Yields true when the bound value is a string containing "Open" (a case-sensitive ordinal match),
 * and false for any other string, for null and for non-strings; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PhotoLabQc.Densitometer;

public class Open2BoolValueConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
       if(value is string str)
        if (str.Contains("Open"))
            return true;
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
