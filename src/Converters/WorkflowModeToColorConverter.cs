/*
 * Two converters style a two-way mode toggle. Each compares the bound WorkflowMode with the mode
 * name given as ConverterParameter; the background converter paints the matching button, and the
 * text converter picks its foreground. Both fall back to the unselected look and cannot convert
 * back.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using AI.Models;
using System;
using System.Globalization;

namespace AI.Converters;
/// <summary>
/// 工作模式到背景颜色的转换器
/// 解析参数：通过 ConverterParameter 指定当前按钮对应的模式 (如 "Ask" 或 "Workflow")
/// </summary>
public class WorkflowModeToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is WorkflowMode currentMode && parameter is string buttonMode)
        {
            // Only the exact, case-sensitive names "Ask" and "Workflow" count, so with mode
            // Workflow and parameter "Ask" the result is false, as it is for any other mode value.
            var isSelected = (currentMode == WorkflowMode.Ask && buttonMode == "Ask") ||
                           (currentMode == WorkflowMode.Workflow && buttonMode == "Workflow");
            
            return isSelected
                ? new SolidColorBrush(Color.Parse("#007AFF"))  // 选中背景：蓝色
                : new SolidColorBrush(Colors.Transparent);   // 未选中背景：透明
        }
        return new SolidColorBrush(Colors.Transparent);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// 工作模式到文本颜色的转换器
/// 解析参数：通过 ConverterParameter 指定当前文本对应的模式 (如 "Ask" 或 "Workflow")
/// </summary>
public class WorkflowModeToTextColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // This is the same test as in the background converter, so the two stay in step when bound
        // to one button, and a missing parameter leaves the text in the unselected colour.
        if (value is WorkflowMode currentMode && parameter is string buttonMode)
        {
            var isSelected = (currentMode == WorkflowMode.Ask && buttonMode == "Ask") ||
                           (currentMode == WorkflowMode.Workflow && buttonMode == "Workflow");
            
            return isSelected
                ? new SolidColorBrush(Colors.White)        // 选中文本：白色
                : new SolidColorBrush(Color.Parse("#666666"));  // 未选中文本：深灰色
        }
        return new SolidColorBrush(Color.Parse("#666666"));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
