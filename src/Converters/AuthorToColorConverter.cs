/*
 * Maps a chat message's AuthorType to the background brush of its bubble; it works one way only,
 * since ConvertBack throws.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;
using AI.Models;

namespace AI.Converters;
public class AuthorToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not an AuthorType, null included, falls through to a transparent
        // brush, while the named authors get a freshly parsed brush on each call.
        if (value is AuthorType authorType)
        {
            return authorType switch
            {
                AuthorType.User => new SolidColorBrush(Color.Parse("#EAEEF6")),
                AuthorType.AI => new SolidColorBrush(Color.Parse("transparent")),
                AuthorType.Tool => new SolidColorBrush(Color.Parse("#FFF9E6")),
                _ => Brushes.Transparent
            };
        }
        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
