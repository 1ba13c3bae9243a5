/*
 * Keeps the ordered conversation history as text entries and special entries, and converts it to
 * and from camel-case YAML through DTOs built by ConversationEntryMapper. Of the methods here,
 * only the two Append methods raise StoreChanged. Clearing, removing the last entry and loading
 * all change the list silently, so callers that use those must refresh listeners themselves.
 */
using AI.Models.SpecialMessages;
using Microsoft.SemanticKernel.ChatCompletion;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AI.Models.Store;

/// <summary>
/// 对话历史 Store，提供对话记录访问与 YAML 转储能力。
/// </summary>
public class ConversationStore
{
    private readonly List<ConversationEntry> _entries = new();
    public IReadOnlyList<ConversationEntry> Entries => _entries;

    public event EventHandler StoreChanged;

    /// <summary>添加文本消息并触发 StoreChanged</summary>
    public void AppendText(AuthorRole role, string content)
    {
        // Null content becomes an empty string before the entry is built.
        _entries.Add(new TextConversationEntry(role, content ?? string.Empty));
        StoreChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>添加特殊消息并触发 StoreChanged</summary>
    public void AppendSpecial(string type, string yamlPayload)
    {
        _entries.Add(new SpecialConversationEntry(type ?? string.Empty, yamlPayload ?? string.Empty));
        StoreChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>清空所有记录</summary>
    public void Clear() => _entries.Clear();

    /// <summary>
    /// 删除最后一条对话记录（不触发 StoreChanged）
    /// </summary>
    public bool RemoveLast()
    {
        if (_entries.Count == 0) return false;
        _entries.RemoveAt(_entries.Count - 1);
        return true;
    }

    /// <summary>当前消息数</summary>
    public int Count => _entries.Count;

    /// <summary>
    /// The serializer and deserializer are built once and shared by all instances. Both use camel
    /// case, so exported YAML reads back with the same keys.
    /// </summary>
    private static readonly ISerializer _yamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    private static readonly IDeserializer _yamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>导出对话列表为 YAML</summary>
    public string ToYaml()
    {
        var dto = new ConversationStoreDto
        {
            Entries = ConversationEntryMapper.ToDtoList(_entries)
        };
        return _yamlSerializer.Serialize(dto);
    }

    /// <summary>从 YAML 文本还原对话列表（不触发 StoreChanged）</summary>
    public void LoadFromYaml(string yaml)
    {
        // Blank input clears the history instead of being parsed.
        if (string.IsNullOrWhiteSpace(yaml))
        {
            Clear();
            return;
        }

        var dto = _yamlDeserializer.Deserialize<ConversationStoreDto>(yaml);
        LoadFromEntries(dto?.Entries);
    }

    /// <summary>从 DTO 条目重建运行时模型（不触发 StoreChanged）</summary>
    public void LoadFromEntries(IEnumerable<ConversationEntryDto> entries)
    {
        // Existing entries are dropped before the mapped ones are added, so loading replaces the
        // history rather than merging into it.
        _entries.Clear();
        _entries.AddRange(ConversationEntryMapper.ToEntryList(entries));
    }
}
