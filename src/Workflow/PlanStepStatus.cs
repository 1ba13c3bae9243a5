namespace AI.Workflow;

/// <summary>
/// Starts at Pending, the zero value.
/// </summary>
public enum PlanStepStatus
{
    Pending,
    Running,
    Completed,
    Failed
}
