using AI.Models.Store;
using AI.Utils;
using Microsoft.SemanticKernel.ChatCompletion;

namespace AI.Models;
public class ChatSession
{
    /// <summary>
    /// Counts only user messages, so the title rule fires on the first user message even after
    /// system or assistant messages.
    /// </summary>
    private int _userMessageCount = 0;

    public string Id { get; }
    public string Title { get; set; }
    public DateTime CreatedAt { get; }
    public DateTime UpdatedAt { get; private set; }
    public ChatHistory History { get; }

    /// <summary>
    /// What is saved with the session: the user and assistant messages and the special entries,
    /// in the order they came.
    /// </summary>
    public ConversationStore Store { get; }

    // 添加 MessageCount 属性，返回历史记录中的消息数
    public int MessageCount => History.Count;

    /// <summary>
    /// 此会话绑定的工作模式。
    /// 一个会话只能使用一种工作模式。
    /// </summary>
    public WorkflowMode WorkflowMode { get; set; } = WorkflowMode.Ask;

    public ChatSession(string? id = null, string? title = null)
    {
        // A new Guid string is used when no id is given.
        Id = id ?? Guid.NewGuid().ToString();
        Title = title ?? "新会话";
        CreatedAt = DateTime.Now;
        UpdatedAt = DateTime.Now;
        History = [];
        Store = new ConversationStore();
    }

    /// <summary>
    /// Rebuilds a saved session. History is rebuilt from the store: text entries under their role,
    /// special entries as their short description.
    /// </summary>
    public ChatSession(string? id, string? title, DateTime createdAt, DateTime updatedAt, WorkflowMode workflowMode, ConversationStore store)
        : this(id, title)
    {
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
        WorkflowMode = workflowMode;
        Store = store;
        foreach (var entry in store.Entries)
        {
            if (entry is TextConversationEntry text)
            {
                History.AddMessage(text.Role, text.Content);
                if (text.Role == AuthorRole.User) _userMessageCount++;
            }
            else if (entry is SpecialConversationEntry special)
            {
                History.AddAssistantMessage(SpecialMessageDeserializer.GetShortDescriptionForLlm(special.Type, special.Payload));
            }
        }
    }

    public void UpdateTimestamp() => UpdatedAt = DateTime.Now;

    public void AddUserMessage(string message)
    {
        History.AddUserMessage(message);
        _userMessageCount++;
        UpdateTimestamp();
        // 使用第一条用户消息作为此会话的标题
        if (_userMessageCount == 1 && Title == "新会话")
        {
            // Only a still-default title is replaced. Long text keeps 30 characters plus "...", so
            // a 45-character message gives a 33-character title.
            Title = message.Length > 30 ? message[..30] + "..." : message;
        }
        // The store comes last, so a save on StoreChanged sees the new title and timestamp.
        Store.AppendText(AuthorRole.User, message);
    }

    public void AddAssistantMessage(string message)
    {
        History.AddAssistantMessage(message);
        UpdateTimestamp();
        Store.AppendText(AuthorRole.Assistant, message);
    }

    /// <summary>
    /// Adds a special entry to the store only; the model sees it once the history is rebuilt.
    /// </summary>
    public void AppendSpecialEntry(string type, string payload)
    {
        UpdateTimestamp();
        Store.AppendSpecial(type, payload);
    }

    public void AddSystemMessage(string message)
    {
        History.AddSystemMessage(message);
        UpdateTimestamp();
    }
}
