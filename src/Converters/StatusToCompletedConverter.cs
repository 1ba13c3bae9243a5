using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using System.Globalization;
using AIdea.Chat.DataProvider;

namespace AI.Converters
{
    // Status to visibility converter
    public class StatusToCompletedConverter : IValueConverter
    {
        /// <summary>
        /// Feeds IsVisible of the step check mark in WorkflowStatusTemplate, so the mark appears
        /// only for the three listed states.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is MessageFunContent.WorkflowStatus status)
            {
                // True only during active states (Start, Start(Tool Call), QA Session Start)
                return status == MessageFunContent.WorkflowStatus.Start ||
                       status == MessageFunContent.WorkflowStatus.StartToolCall ||
                       status == MessageFunContent.WorkflowStatus.QASessionStart;
            }
            // Null or non-status values give false and hide the mark.
            return false;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
