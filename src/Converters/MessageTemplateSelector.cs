/*
 * Picks a data template for each chat message by its MessageType, with a dedicated template for
 * files, workflow status, each card kind and forms. All seven templates are required properties,
 * so wherever the selector is constructed it must set every one. Match accepts only
 * ChatMessageModel.
 */
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using AI.Models;
using System;

namespace AI.Converters;
public class MessageTemplateSelector : IDataTemplate
{
    public required DataTemplate TextMessageTemplate { get; set; }
    public required DataTemplate FileMessageTemplate { get; set; }
    public required DataTemplate WorkflowStatusTemplate { get; set; }
    public required DataTemplate XyzLoadCardTemplate { get; set; }
    public required DataTemplate GriddingParamCardTemplate { get; set; }
    public required DataTemplate WellPointLoadCardTemplate { get; set; }
    public required DataTemplate FormTemplate { get; set; }

    public Avalonia.Controls.Control Build(object param)
    {
        if (param is ChatMessageModel message)
        {
            // Type selects the template, and any type without one of its own falls back to the text
            // template.
            return message.Type switch
            {
                MessageType.File => FileMessageTemplate.Build(param),
                MessageType.WorkflowStatus => WorkflowStatusTemplate.Build(param),
                MessageType.XyzLoadCard => XyzLoadCardTemplate.Build(param),
                MessageType.GriddingParamCard => GriddingParamCardTemplate.Build(param),
                MessageType.WellPointLoadCard => WellPointLoadCardTemplate.Build(param),
                MessageType.Form => FormTemplate.Build(param),
                _ => TextMessageTemplate?.Build(param)!
            };
        }
        // Reached only for an object that is not a ChatMessageModel, which Match already rejects,
        // so the text template serves as the last resort.
        return TextMessageTemplate?.Build(param)!;
    }

    public bool Match(object data) => data is ChatMessageModel;
}
