/*
 * Gives a glyph for a WorkflowStepStatus: a cross for Failed, a slashed circle for Skipped, and a
 * plain circle for everything else, including non-status values.
 */
using Avalonia.Data.Converters;
using AI.Models;
using System;
using System.Globalization;

namespace AI.Converters;
public class WorkflowStatusToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is WorkflowStepStatus status)
        {
            // Completed, Running and Pending map to the same circle, so this converter alone
            // cannot tell them apart; StatusToCompletedConverter separately returns true for
            // Completed.
            return status switch
            {
                WorkflowStepStatus.Completed => "○", // 圆形
                WorkflowStepStatus.Running => "○",   // 圆形（蓝色）
                WorkflowStepStatus.Failed => "✗",     // 叉号
                WorkflowStepStatus.Skipped => "⊘",    // 跳过符号
                WorkflowStepStatus.Pending => "○",    // 圆形
                _ => "○"
            };
        }
        return "○";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
