using Avalonia.Data.Converters;
using System;
using System.Globalization;
using AIdea.Chat.Utils;

namespace AI.Converters
{
    /// <summary>
    /// File size converter
    /// Convert byte size to readable format (KB, MB, GB)
    /// Delegates to FileSizeHelper in Chat.Core.
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only a boxed long matches; int or null falls through to "Unknown size". The binding
            // is OneTime, so later FileSize changes are not shown.
            if (value is long bytes)
            {
                return FileSizeHelper.FormatBytes(bytes);
            }

            return "Unknown size";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
