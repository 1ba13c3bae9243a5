/*
 * Turns a bound file path into its extension for display, giving an empty string when there is
 * none.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.IO;

namespace AI.Converters;
public class FileExtensionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string filePath)
        {
            // Path.GetExtension keeps the dot, so "data.csv" yields ".csv", while "README" or a
            // non-string value yields the empty string below.
            var extension = Path.GetExtension(filePath);
            if (!string.IsNullOrEmpty(extension))
            {
                return extension;
            }
        }
        return "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
