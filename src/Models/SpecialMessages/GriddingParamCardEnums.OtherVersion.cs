namespace AI.Models.SpecialMessages;

/// <summary>
/// 格网建立参数卡片阶段枚举
/// </summary>
public enum GriddingParamCardPhase
{
    /// <summary>
    /// 正在加载参数集
    /// </summary>
    Loading,

    /// <summary>
    /// 可以编辑
    /// </summary>
    Ready,

    /// <summary>
    /// 正在生成
    /// </summary>
    Generating,

    /// <summary>
    /// 生成完成
    /// </summary>
    Done,

    /// <summary>
    /// 发生错误
    /// </summary>
    Error
}

/// <summary>
/// 参数集字段类型枚举
/// </summary>
public enum ParameterSetFieldType
{
    /// <summary>
    /// This has fewer members than FormFieldType: there is no MultiLine, Boolean, MultiSelect or
    /// Json.
    /// </summary>
    Text,
    Number,
    Choice,
    FilePath
}
