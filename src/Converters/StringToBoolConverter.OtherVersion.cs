/*
 * True only for the exact, case-sensitive strings "Completed" or "Failed"; other strings, null and
 * non-strings give false.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace AI.Converters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is string str && (str == "Completed" || str == "Failed");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // False becomes "Running"; true, null or anything else becomes "Completed".
            return value is false ? "Running" : "Completed";
        }
    }
}
