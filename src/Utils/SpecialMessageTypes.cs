namespace AI.Utils;

/// <summary>
/// 特殊消息类型常量 — 供 Service 层通过字符串类型名请求加载特殊消息
/// </summary>
public static class SpecialMessageTypes
{
    /// <summary>
    /// 表单消息类型
    /// </summary>
    public const string Form = nameof(Form);

    /// <summary>
    /// 参数集消息类型
    /// </summary>
    public const string ParameterSet = nameof(ParameterSet);

    /// <summary>
    /// 表格数据消息类型
    /// </summary>
    public const string Table = nameof(Table);

    /// <summary>
    /// 列匹配消息类型
    /// </summary>
    public const string ColumnMatch = nameof(ColumnMatch);

    /// <summary>
    /// 工作流状态消息类型
    /// </summary>
    public const string WorkflowStatus = nameof(WorkflowStatus);

    /// <summary>
    /// 知识库卡片消息类型
    /// </summary>
    public const string KnowledgeBase = nameof(KnowledgeBase);
    
    /// <summary>
    /// XYZ数据卡片消息类型
    /// </summary>
    public const string XyzLoadCard = nameof(XyzLoadCard);

    /// <summary>
    /// 格网建立参数卡片消息类型
    /// </summary>
    public const string GriddingParamCard = nameof(GriddingParamCard);
    
    /// <summary>
    /// 井点数据卡片消息类型
    /// </summary>
    public const string WellPointLoadCard = nameof(WellPointLoadCard);
}
