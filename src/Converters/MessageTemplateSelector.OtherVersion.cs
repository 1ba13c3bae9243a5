/*
 * Picks how a ChatMessage is drawn: File and WorkflowStatus messages get their own templates, and
 * every other type gets the text template. Match accepts only ChatMessage, and Build returns null
 * for anything else.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using AIdea.Chat.DataProvider;

namespace AI.Converters
{
    /// <summary>
    /// Message Template Selector
    /// Select appropriate DataTemplate based on message type
    /// </summary>
    public class MessageTemplateSelector : IDataTemplate
    {
        public DataTemplate? TextMessageTemplate { get; set; }
        public DataTemplate? FileMessageTemplate { get; set; }
        public DataTemplate? WorkflowStatusTemplate { get; set; }

        public Control? Build(object? param)
        {
            if (param is not ChatMessage message)
                return null;

            // An unset File or WorkflowStatus template yields null, so nothing is built; only the
            // fallback arm substitutes a new DataTemplate when the text template is missing.
            DataTemplate? template = message.Type switch
            {
                MessageType.File => FileMessageTemplate,
                MessageType.WorkflowStatus => WorkflowStatusTemplate,
                _ => TextMessageTemplate ?? new DataTemplate()
            };

            return template?.Build(param);
        }

        public bool Match(object? data)
        {
            return data is ChatMessage;
        }
    }
}
