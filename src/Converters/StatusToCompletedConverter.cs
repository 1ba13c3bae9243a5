/*
 * Turns a WorkflowStepStatus into a bool that is true only for Completed; Running, Failed, every
 * other state and any non-status value give false. Converting back throws.
 */
using Avalonia.Data.Converters;
using AI.Models;
using System;
using System.Globalization;

namespace AI.Converters;
public class StatusToCompletedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is WorkflowStepStatus status)
        {
            return status == WorkflowStepStatus.Completed;
        }
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
