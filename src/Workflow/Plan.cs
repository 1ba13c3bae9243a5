/*
 * Plan and step data shared by Planner, Agent and Executor; steps are changed in place as they
 * run, so the same objects carry status, result and timing.
 */
using System;
using System.Collections.Generic;

namespace AI.Workflow;

public class Plan
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Goal { get; set; } = string.Empty;
    /// <summary>
    /// Getter-only list, so parsers add to it and the list itself is never replaced.
    /// </summary>
    public List<PlanStep> Steps { get; } = [];
    
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}

public class PlanStep
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public int Order { get; set; }
    public string Description { get; set; } = string.Empty;
    public PlanStepStatus Status { get; set; }
    public string? Result { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
}
