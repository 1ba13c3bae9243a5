/*
 * Colors a workflow step by its WorkflowStepStatus and creates a new mutable SolidColorBrush on
 * every call; Pending, unknown statuses and non-status values all share one dark gray.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using AI.Models;
using System;
using System.Globalization;

namespace AI.Converters;
public class WorkflowStatusToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is WorkflowStepStatus status)
        {
            // Skipped and Pending get different grays, so the two can be told apart; the default
            // arm repeats the Pending color for any value not listed.
            return status switch
            {
                WorkflowStepStatus.Completed => new SolidColorBrush(Color.Parse("#4CAF50")), // 绿色
                WorkflowStepStatus.Running => new SolidColorBrush(Color.Parse("#2196F3")),   // 蓝色
                WorkflowStepStatus.Failed => new SolidColorBrush(Color.Parse("#F44336")),    // 红色
                WorkflowStepStatus.Skipped => new SolidColorBrush(Color.Parse("#9E9E9E")),   // 灰色
                WorkflowStepStatus.Pending => new SolidColorBrush(Color.Parse("#757575")),    // 暗灰
                _ => new SolidColorBrush(Color.Parse("#757575"))
            };
        }
        return new SolidColorBrush(Color.Parse("#757575"));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
