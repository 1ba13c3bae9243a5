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
        /// only for the two complete states.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is MessageFunContent.WorkflowStatus status)
            {
                // True only for the complete states (Complete, Complete(All Done))
                return status == MessageFunContent.WorkflowStatus.Complete ||
                       status == MessageFunContent.WorkflowStatus.CompleteAllDone;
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
