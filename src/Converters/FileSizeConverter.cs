/*
 * Shows a long byte count through FileUnit.FormatFileSize; any other value, including null or a
 * boxed int, shows as "0 B", and converting back throws.
 */
using Avalonia.Data.Converters;
using AI.Utils;
using System;
using System.Globalization;

namespace AI.Converters;
public class FileSizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is long size)
        {
            return FileUnit.FormatFileSize(size);
        }
        return "0 B";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
