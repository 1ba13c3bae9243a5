/*
 * Picks a brush for a workflow status from the chat data provider. States fall into four groups,
 * complete, started, error and everything else, and every status in a group shares one color.
 * Anything that is not such a status, including null, gets the same gray as the unlisted states.
 * Converting back throws.
 */
using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using System.Globalization;

namespace AI.Converters
{
    // Status to color converter
    public class WorkflowStatusToColorConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus status)
            {
                // Each call parses the hex string and allocates a new immutable brush. Any status
                // not named here, such as one added to the enum, falls to the gray default arm.
                IBrush brush = status switch
                {
                    // Completed/Complete (both green)
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.Complete => new ImmutableSolidColorBrush(Color.Parse("#10B981")), // Green
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.CompleteAllDone => new ImmutableSolidColorBrush(Color.Parse("#10B981")), // Green

                    // Start (blue)
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.Start => new ImmutableSolidColorBrush(Color.Parse("#3B82F6")), // Blue
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.StartToolCall => new ImmutableSolidColorBrush(Color.Parse("#3B82F6")), // Blue

                    // All error types (red)
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.ToolError => new ImmutableSolidColorBrush(Color.Parse("#EF4444")), // Red
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.ToolRejected => new ImmutableSolidColorBrush(Color.Parse("#EF4444")), // Red
                    AIdea.Chat.DataProvider.MessageFunContent.WorkflowStatus.ToolTerminated => new ImmutableSolidColorBrush(Color.Parse("#EF4444")), // Red

                    // Other states (gray)
                    _ => new ImmutableSolidColorBrush(Color.Parse("#D1D5DB"))
                };

                return brush;
            }

            // Same gray as the default arm, so a missing or mistyped binding value looks the same
            // as an unlisted status.
            return new ImmutableSolidColorBrush(Color.Parse("#D1D5DB"));
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
