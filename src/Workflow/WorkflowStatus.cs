namespace AI.Workflow;

public enum WorkflowStatus
{
    NotStarted,
    Running,
    Completed,
    Failed
}
