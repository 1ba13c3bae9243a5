/*
 * Reports whether a string has visible content: for example " x " gives true, while "" and "  "
 * give false; null and non-strings also give false.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace AI.Converters;
public class StringToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string str)
        {
            return !string.IsNullOrWhiteSpace(str);
        }
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
