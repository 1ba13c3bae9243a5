namespace AI.Models;

/// <summary>
/// 会话的工作模式：Ask 直接对话，Workflow 先规划再逐步执行。
/// </summary>
public enum WorkflowMode
{
    Ask,
    Workflow
}
