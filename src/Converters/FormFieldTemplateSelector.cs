/*
 * Picks a data template for each form field by its type. Boolean fields get BooleanTemplate,
 * Choice fields get ChoiceTemplate, and every other type gets DefaultTemplate.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using AI.Models.Form;

namespace AI.Converters;

/// <summary>
/// 根据字段类型选择对应的 DataTemplate
/// </summary>
public class FormFieldTemplateSelector : IDataTemplate
{
    public DataTemplate? BooleanTemplate { get; set; }
    public DataTemplate? ChoiceTemplate { get; set; }
    public DataTemplate? DefaultTemplate { get; set; }

    public Control? Build(object? param)
    {
        // Any object that is not a FormFieldEntry builds no control.
        if (param is not FormFieldEntry field)
            return null;

        DataTemplate? template = field.Type switch
        {
            FormFieldType.Boolean => BooleanTemplate,
            FormFieldType.Choice => ChoiceTemplate,
            _ => DefaultTemplate
        };

        // An unset template gives null and does not fall back to DefaultTemplate. For example, a
        // Choice field with ChoiceTemplate unset builds nothing.
        return template?.Build(param);
    }

    public bool Match(object? data) => data is FormFieldEntry;
}
