namespace AI.Models.SpecialMessages;

/// <summary>
/// YAML "bool" and "boolean" types also map to Text.
/// </summary>
public enum ParameterSetFieldType
{
    /// <summary>文本输入框</summary>
    Text,
    /// <summary>下拉选择（选项来自 YAML Options，或成图算法类型推断默认）</summary>
    Choice,
    /// <summary>数字输入</summary>
    Number,
    /// <summary>文件路径，带浏览按钮</summary>
    FilePath
}
