/*
 * Turns a YAML parameter description into editable ParameterSetItem rows for a chat message.
 * LoadFromJson clears Items and passes the trimmed text to LoadFromYamlInternal. That method
 * deserializes it to a dictionary, unwraps a single wrapper key, and asks ParseYamlEntry for each
 * named entry's value, description, control type and options. The type comes from an explicit type
 * key through ParseTypeString, or else from InferFieldType's name and value rules. Description
 * text and the Input name can still switch a text field to a file path. Any parse error is
 * swallowed, which keeps the items added before it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AI.Models.SpecialMessages;

public class ParameterSetMessage : ISpecialMessage, INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "ParameterSet";
    public bool IsLive => false;

    public ObservableCollection<ParameterSetItem> Items { get; } = new();

    private string _title = "参数";

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value ?? string.Empty);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    
    /// <summary>
    /// 从参数 YAML 文本加载并填充 Items。
    /// 格式：YAML 映射，每个参数可含 value/description/type/options 键；未指定 type 时按参数名与值推断控件类型。
    /// </summary>
    public void LoadFromJson(string text)
    {
        // Items are cleared first, so empty or whitespace text leaves an empty list instead of the
        // previous parameters.
        Items.Clear();
        if (string.IsNullOrWhiteSpace(text)) return;
        LoadFromYamlInternal(text.Trim());
    }

    private void LoadFromYamlInternal(string yaml)
    {
        try
        {
            var deserializer = new DeserializerBuilder()
                .IgnoreUnmatchedProperties()
                .Build();
            // Nested YAML mappings arrive as object-keyed dictionaries, so the helpers below
            // accept both object-keyed and string-keyed shapes.
            var all = deserializer.Deserialize<Dictionary<string, object>>(yaml);
            if (all == null || all.Count == 0) return;

            // 若只有一个键且值为字典，视为 "ParameterTypes: { key: {...}, ... }"，解包内层
            IEnumerable<KeyValuePair<string, object>> entries = all;
            // A single top-level key whose value is a mapping without a "value" key is treated as a
            // wrapper, and its inner keys become the parameter names. Inner keys are converted with
            // ToString, and a null key becomes empty and is skipped below.
            if (all.Count == 1 && !TryGetValueIgnoreCase(all.Values.First(), "value", out _))
            {
                // For example, "ParameterTypes: {Step: {value: 5}}" has one key whose mapping has
                // no value entry, so Step becomes the parameter. A scalar inner value matches no
                // branch, and the outer key is kept as the parameter.
                var inner = all.Values.First();
                if (inner is Dictionary<object, object> innerDictObj)
                {
                    var innerDict = new Dictionary<string, object>();
                    foreach (var kv in innerDictObj)
                        innerDict[kv.Key?.ToString() ?? ""] = kv.Value;
                    entries = innerDict;
                }
                else if (inner is IDictionary<object, object> innerIdict)
                {
                    var innerDict = new Dictionary<string, object>();
                    foreach (var kv in innerIdict)
                        innerDict[kv.Key?.ToString() ?? ""] = kv.Value;
                    entries = innerDict;
                }
                else if (inner is Dictionary<string, object> innerDictStr)
                {
                    entries = innerDictStr;
                }
            }

            foreach (var kv in entries)
            {
                var name = kv.Key ?? "";
                // Blank names are skipped without adding a row, including null keys that were
                // turned into empty strings.
                if (string.IsNullOrWhiteSpace(name)) continue;

                var (valueText, description, fieldType, options) = ParseYamlEntry(kv.Value, name);
                // A Choice with no configured options gets default options by name, which may
                // still be none.
                if (fieldType == ParameterSetFieldType.Choice && options.Count == 0)
                {
                    options.AddRange(GetDefaultOptionsForChoice(name));
                }
                // 输入文件名只能是文件路径
                if (string.Equals(name, "Input", StringComparison.OrdinalIgnoreCase) && fieldType == ParameterSetFieldType.Text)
                {
                    fieldType = ParameterSetFieldType.FilePath;
                }
                Items.Add(new ParameterSetItem
                {
                    Name = name,
                    ValueText = valueText,
                    Description = description,
                    FieldType = fieldType,
                    Options = options
                });
            }
        }
        catch
        {
        }
    }

    private static (string valueText, string description, ParameterSetFieldType fieldType, List<string> options) ParseYamlEntry(object raw, string name)
    {
        string valueText = string.Empty;
        string description = string.Empty;
        ParameterSetFieldType fieldType = ParameterSetFieldType.Text;
        var options = new List<string>();

        // Anything that is not a mapping, such as a bare scalar, yields an empty text field; the
        // scalar is not used as the value.
        if (raw is not Dictionary<object, object> && raw is not Dictionary<string, object>)
        {
            return (valueText, description, fieldType, options);
        }

        // Booleans are written in lowercase, since bool.ToString would give "True". Other values
        // use their own text.
        if (TryGetValueIgnoreCase(raw, "value", out var valueObj) && valueObj != null)
            valueText = valueObj is bool b ? (b ? "true" : "false") : (valueObj.ToString() ?? "");

        if (TryGetValueIgnoreCase(raw, "description", out var descObj) && descObj != null)
            description = descObj.ToString() ?? "";

        // An explicit type wins. Inference runs only when there is none, and it works on the value
        // text extracted above.
        if (TryGetValueIgnoreCase(raw, "type", out var typeObj) && typeObj != null)
            fieldType = ParseTypeString(typeObj.ToString() ?? "");
        else
            fieldType = InferFieldType(name, valueText);

        // Options may be any sequence. Null elements are dropped, and the rest are stored as their
        // text.
        if (TryGetValueIgnoreCase(raw, "options", out var optsObj))
        {
            if (optsObj is IEnumerable<object> list)
            {
                foreach (var o in list)
                {
                    var s = o?.ToString();
                    if (s != null) options.Add(s);
                }
            }
            else if (optsObj is System.Collections.IEnumerable ienum)
            {
                foreach (var o in ienum)
                {
                    var s = o?.ToString();
                    if (s != null) options.Add(s);
                }
            }
        }

        // A text field becomes a FilePath when its description mentions a file path, or contains
        // both the word for file and the word for path anywhere. An explicit "text" type is
        // overridden this way too.
        if (fieldType == ParameterSetFieldType.Text && (description.IndexOf("文件路径", StringComparison.OrdinalIgnoreCase) >= 0 ||
            (description.IndexOf("文件", StringComparison.OrdinalIgnoreCase) >= 0 && description.IndexOf("路径", StringComparison.OrdinalIgnoreCase) >= 0)))
            fieldType = ParameterSetFieldType.FilePath;

        return (valueText, description, fieldType, options);
    }

    /// <summary>
    /// Scans entries in order and returns the first key that matches ignoring case, comparing
    /// object keys by their text. Any other object type, and null, returns false.
    /// </summary>
    private static bool TryGetValueIgnoreCase(object dict, string key, out object value)
    {
        value = null;
        if (dict == null)
        {
            return false;
        }
        var cmp = StringComparer.OrdinalIgnoreCase;
        if (dict is Dictionary<object, object> d)
        {
            foreach (var kv in d)
            {
                if (cmp.Equals(kv.Key?.ToString(), key))
                {
                    value = kv.Value;
                    return true;
                }
            }
            return false;
        }
        if (dict is Dictionary<string, object> dStr)
        {
            foreach (var kv in dStr)
            {
                if (cmp.Equals(kv.Key, key))
                {
                    value = kv.Value;
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    private static ParameterSetFieldType ParseTypeString(string typeStr)
    {
        // Case and surrounding spaces are ignored, so " File " maps to FilePath. Boolean and
        // unknown names fall back to Text.
        switch (typeStr.Trim().ToLowerInvariant())
        {
            case "choice": return ParameterSetFieldType.Choice;
            case "number": return ParameterSetFieldType.Number;
            case "filepath":
            case "file": return ParameterSetFieldType.FilePath;
            case "boolean":
            case "bool": return ParameterSetFieldType.Text;
            default: return ParameterSetFieldType.Text;
        }
    }

    private static ParameterSetFieldType InferFieldType(string name, string valueText)
    {
        // The checks run in order and the first match wins, so a name containing both 算法 and 文件
        // becomes a Choice. Substring tests also match inside longer words: "Admin" contains "min"
        // and becomes a Number.
        if (name.IndexOf("成图算法", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("算法", StringComparison.OrdinalIgnoreCase) >= 0)
            return ParameterSetFieldType.Choice;
        if (name.IndexOf("文件", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("路径", StringComparison.OrdinalIgnoreCase) >= 0 ||
            name.IndexOf("path", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("file", StringComparison.OrdinalIgnoreCase) >= 0)
            return ParameterSetFieldType.FilePath;
        if (name.IndexOf("步长", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("范围", StringComparison.OrdinalIgnoreCase) >= 0 ||
            name.IndexOf("min", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("max", StringComparison.OrdinalIgnoreCase) >= 0 ||
            name.IndexOf("列", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("行", StringComparison.OrdinalIgnoreCase) >= 0)
            return ParameterSetFieldType.Number;
        // When no name rule matches, the value decides: text like "12.5" makes a Number field.
        // This parse uses the current culture, unlike the invariant parse in ParameterSetItem.
        if (double.TryParse(valueText?.Trim(), System.Globalization.NumberStyles.Any, null, out _))
            return ParameterSetFieldType.Number;
        return ParameterSetFieldType.Text;
    }

    /// <summary>当为 Choice 且未配置 options 时，按类型返回默认可选项</summary>
    private static IEnumerable<string> GetDefaultOptionsForChoice(string name)
    {
        // Only algorithm-style names get built-in choices; any other Choice stays without options.
        if (name.IndexOf("成图算法", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("算法", StringComparison.OrdinalIgnoreCase) >= 0)
            return new[] { "IDW", "Kriging", "自然邻点", "反距离加权" };
        return Array.Empty<string>();
    }

}
