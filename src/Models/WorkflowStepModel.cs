/*
 * Holds one workflow step. The toolkit generates the Status, CanReset and Thought properties with
 * change notices from the marked fields, while the other properties are plain and never notify.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AI.Models;
public partial class WorkflowStepModel : ObservableObject
{
    public string Id { get; set; } = string.Empty;
    public int Order { get; set; }
    public string DisplayName { get; set; } = string.Empty;

    [ObservableProperty]
    private WorkflowStepStatus _status;

    public Dictionary<string, object>? InputParameters { get; set; }
    public object? OutputResult { get; set; }

    /// <summary>
    /// 是否允许重做/重置到该步骤
    /// </summary>
    [ObservableProperty]
    private bool _canReset;

    /// <summary>
    /// LLM 的思考内容
    /// </summary>
    [ObservableProperty]
    private string? _thought;
}
