/*
 * Holds one chat bubble: who wrote it, its text, an optional attached file or special content, and
 * whether it is the newest message. The text is kept twice, as a plain string and as an
 * ObservableStringBuilder that the Markdown view renders, and the Message setter keeps the two in
 * step.
 */
using System.ComponentModel;
using LiveMarkdown.Avalonia;

namespace AI.Models;
public class ChatMessageModel : INotifyPropertyChanged
{
    private ObservableStringBuilder _markdownBuilder;
    private string _message;
    private bool _lastMessage;

    public ChatMessageModel(AuthorType authorType, string message, bool lastMessage = false)
    {
        Author = authorType;
        _markdownBuilder = InitializeMarkdownBuilder(message);
        _message = message;
        FileName = string.Empty;
        FilePath = string.Empty;
        _lastMessage = lastMessage;
    }

    /// <summary>
    /// Author, Type and the file fields raise no PropertyChanged, so a view bound to them does not
    /// see later changes.
    /// </summary>
    public AuthorType Author { get; set; }
    public MessageType Type { get; set; } = MessageType.Text;

    public ObservableStringBuilder MarkdownBuilder
    {
        get => _markdownBuilder;
        set
        {
            if (_markdownBuilder != value)
            {
                _markdownBuilder = value;
                OnPropertyChanged(nameof(MarkdownBuilder));
            }
        }
    }
    public string Message
    {
        get => _message;
        set
        {
            if (_message != value)
            {
                _message = value;
                // Clearing and refilling the builder redraws the rendered Markdown, but replacing
                // MarkdownBuilder itself does not update Message, so the two can drift if that
                // setter is used.
                if (_markdownBuilder != null)
                {
                    _markdownBuilder.Clear();
                    _markdownBuilder.Append(value);
                }
                OnPropertyChanged(nameof(Message));
            }
        }
    }
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public long FileSize { get; set; }
    public AI.Models.SpecialMessages.ISpecialMessage? SpecialContent { get; set; }
    public bool LastMessage
    {
        get => _lastMessage;
        set
        {
            if (_lastMessage != value)
            {
                _lastMessage = value;
                OnPropertyChanged(nameof(LastMessage));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

    private static ObservableStringBuilder InitializeMarkdownBuilder(string message)
    {
        var builder = new ObservableStringBuilder();
        // A null or empty message leaves the builder empty rather than appending.
        if (!string.IsNullOrEmpty(message))
        {
            builder.Append(message);
        }
        return builder;
    }
}
