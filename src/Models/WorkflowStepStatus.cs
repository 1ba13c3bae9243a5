namespace AI.Models;

/// <summary>
/// Status of a step shown in the workflow status card.
/// </summary>
public enum WorkflowStepStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Skipped
}
