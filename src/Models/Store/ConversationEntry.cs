/*
 * Defines the entries of a conversation timeline, split into plain chat text and special messages.
 * Each subclass reports a fixed Kind, "Text" or "Special", so code can tell entries apart. Special
 * entries carry a type tag and an already serialized payload rather than a typed object.
 */
using Microsoft.SemanticKernel.ChatCompletion;

namespace AI.Models.Store;

/// <summary>内存时间线项的基类</summary>
public abstract class ConversationEntry
{
    public abstract string Kind { get; }
}

/// <summary>普通文本消息</summary>
public sealed class TextConversationEntry : ConversationEntry
{
    public override string Kind => "Text";

    public AuthorRole Role { get; set; }
    public string Content { get; set; } = string.Empty;

    public TextConversationEntry() { }

    public TextConversationEntry(AuthorRole role, string content)
    {
        Role = role;
        // Null content becomes an empty string, so Content is never null after this constructor;
        // the same holds for Type and Payload in the special entry.
        Content = content ?? string.Empty;
    }
}

/// <summary>特殊消息（表单、参数集、表格数据、列匹配、工作流状态、知识库）</summary>
public sealed class SpecialConversationEntry : ConversationEntry
{
    public override string Kind => "Special";

    /// <summary>消息类型标识，对应 ConversationEntryDto.Type</summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>序列化后的 YAML 字符串，用于存储。</summary>
    public string Payload { get; set; } = string.Empty;

    public SpecialConversationEntry() { }

    public SpecialConversationEntry(string type, string payload)
    {
        Type = type ?? string.Empty;
        Payload = payload ?? string.Empty;
    }
}
