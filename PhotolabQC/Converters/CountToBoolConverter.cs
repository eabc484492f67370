/*
 * Turns an int count into true only when it is above one, so 0, 1 and null give false; values that
 * are not ints fail the unboxing cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PhotoLabQc.Converters;

internal class CountToBoolConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
       if(value != null && (int) value>1)
           return true;
       return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
