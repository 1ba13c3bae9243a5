/*
 * Payloads for Agent's events; step events carry the live PlanStep and its list index plus either
 * the total step count or the new thought.
 */
using System;

namespace AI.Workflow;

public class StepStatusUpdatedEventArgs : EventArgs
{
    public PlanStep Step { get; set; } = null!;
    public int StepIndex { get; set; }
    public int TotalSteps { get; set; }
}

public class PlanCompletedEventArgs : EventArgs
{
    public Plan Plan { get; set; } = null!;
}

public class StepThoughtUpdatedEventArgs : EventArgs
{
    public PlanStep Step { get; set; } = null!;
    public int StepIndex { get; set; }
    public string Thought { get; set; } = string.Empty;
}
