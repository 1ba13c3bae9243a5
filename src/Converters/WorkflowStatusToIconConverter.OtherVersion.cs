/*
 * Gives the glyph for a workflow status: a check mark for the two complete states and a hollow
 * circle for every other status and for non-status values. It reads the same status enum as the
 * color converter; converting back throws.
 */
using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using System.Globalization;

namespace AI.Converters
{
    // Status to icon converter
    public class WorkflowStatusToIconConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus status)
            {
                return status switch
                {
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.Complete => "✓",
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.CompleteAllDone => "✓",
                    _ => "○"  // Hollow circle, displayed when in progress
                };
            }
            return "○";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
