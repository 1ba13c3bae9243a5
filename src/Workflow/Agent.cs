/*
 * Runs a goal end to end. A Planner asks the chat backend for a step list, then an Executor runs
 * each step in list order through think, act and observe prompts, with retries per step. Results
 * of finished steps are joined into a growing text context that is fed to later steps and to the
 * final report. Agent keeps the run status, timestamps, current step index and per-step state
 * snapshots, and raises events when the plan is ready, when a step starts or ends, and when a step
 * produces a new thought. Planner and Executor are rebuilt on each ExecuteAsync call.
 */
using AI.Interface;
using AI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AI.Workflow;

public class AgentConfig
{
    /// <summary>
    /// Counts retries beyond the first try, so the default of 2 allows up to three attempts per
    /// step.
    /// </summary>
    public int MaxRetries { get; set; } = 2;
    public int MaxReActIterations { get; set; } = 3;
    /// <summary>
    /// When true, a step that runs out of attempts is marked failed and the run moves on; when
    /// false, the run stops with an exception.
    /// </summary>
    public bool ContinueOnError { get; set; } = false;
    /// <summary>
    /// Fixed wait between attempts, the same for every retry.
    /// </summary>
    public int RetryDelayMs { get; set; } = 1000;
}

public class Agent
{
    private Planner? _planner;
    private Executor? _executor;
    private readonly IChatBackend _chatBackend;

    public event EventHandler<StepStatusUpdatedEventArgs>? StepStatusUpdated;
    public event EventHandler<PlanCompletedEventArgs>? PlanCompleted;
    public event EventHandler<StepThoughtUpdatedEventArgs>? StepThoughtUpdated;

    public AgentConfig Config { get; }
    public string Id { get; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public WorkflowStatus Status { get; private set; }
    public DateTime CreatedAt { get; }
    public DateTime UpdatedAt { get; private set; }
    public DateTime? StartedAt { get; private set; }
    public DateTime? CompletedAt { get; private set; }
    public string? ErrorMessage { get; private set; }

    public Plan? Plan { get; private set; }
    public WorkflowState? State { get; private set; }
    public List<WorkflowState> StateSnapshots { get; } = [];
    /// <summary>
    /// -1 means no step is running, and GetCurrentStep returns null for it.
    /// </summary>
    public int CurrentStepIndex { get; private set; } = -1;

    public Agent(IChatBackend chatBackend, AgentConfig? config = null)
    {
        _chatBackend = chatBackend ?? throw new ArgumentNullException(nameof(chatBackend));
        Config = config ?? new AgentConfig();
        Id = Guid.NewGuid().ToString();
        CreatedAt = DateTime.Now;
        UpdatedAt = DateTime.Now;
    }
    
    /// <summary>
    /// Clears all run data so the next ExecuteAsync starts fresh; event subscribers and Config are
    /// kept.
    /// </summary>
    public void Reset()
    {
        Status = WorkflowStatus.NotStarted;
        StartedAt = null;
        CompletedAt = null;
        UpdatedAt = DateTime.Now;
        ErrorMessage = null;
        CurrentStepIndex = -1;
        StateSnapshots.Clear();
        Plan = null;
        State = null;
        _planner = null;
        _executor = null;
    }

    public PlanStep? GetCurrentStep()
    {
        if (Plan == null || CurrentStepIndex < 0 || CurrentStepIndex >= Plan.Steps.Count)
        {
            return null;
        }
        return Plan.Steps[CurrentStepIndex];
    }
    
    /// <summary>
    /// Returns the final report text; on any failure it records the status and message, then
    /// rethrows so the caller also sees the exception.
    /// </summary>
    public async Task<string> ExecuteAsync(string goal)
    {
        try
        {
            Status = WorkflowStatus.Running;
        StartedAt = DateTime.Now;
        UpdatedAt = DateTime.Now;
        ErrorMessage = null;
        CurrentStepIndex = -1;

        // State has to exist before InitializeComponents, because the Executor is handed this
        // instance.
        State = new WorkflowState
        {
            WorkflowId = Id
        };
            InitializeComponents();
            Plan = await _planner!.PlanAsync(goal);
            
            PlanCompleted?.Invoke(this, new PlanCompletedEventArgs { Plan = Plan });

            var result = await ExecuteRuntimeLoop();

            Status = WorkflowStatus.Completed;
            CompletedAt = DateTime.Now;
            // Reset to -1 only on success; after a failure it keeps the index of the step that
            // failed.
            CurrentStepIndex = -1;

            return result;
        }
        catch (Exception ex)
        {
            Status = WorkflowStatus.Failed;
            CompletedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
            ErrorMessage = ex.Message;
            throw;
        }
    }

    
    /// <summary>
    /// Maps a plan step to the model used for display; unknown status values fall back to Pending,
    /// and OutputResult is set only when the step has a non-empty result.
    /// </summary>
    public static WorkflowStepModel ConvertToWorkflowStepModel(PlanStep planStep)
    {
        var stepModel = new WorkflowStepModel
        {
            Id = planStep.Id,
            DisplayName = planStep.Description,
            Order = planStep.Order
        };

        stepModel.Status = planStep.Status switch
        {
            PlanStepStatus.Pending => WorkflowStepStatus.Pending,
            PlanStepStatus.Running => WorkflowStepStatus.Running,
            PlanStepStatus.Completed => WorkflowStepStatus.Completed,
            PlanStepStatus.Failed => WorkflowStepStatus.Failed,
            _ => WorkflowStepStatus.Pending
        };

        if (!string.IsNullOrEmpty(planStep.Result))
        {
            stepModel.OutputResult = planStep.Result;
        }

        return stepModel;
    }

    public static System.Collections.ObjectModel.ObservableCollection<WorkflowStepModel> ConvertPlanToStepModels(Plan plan)
    {
        var collection = new System.Collections.ObjectModel.ObservableCollection<WorkflowStepModel>();
        
        // Sorted by Order for display, while the runtime loop walks list order; plans from Planner
        // number steps 1, 2, 3 in list order, so both agree.
        foreach (var planStep in plan.Steps.OrderBy(s => s.Order))
        {
            collection.Add(ConvertToWorkflowStepModel(planStep));
        }

        return collection;
    }

    private void InitializeComponents()
    {
        _planner = new Planner(_chatBackend);
        // The callback receives a step id and a thought, finds that step and its list index in the
        // current plan, and raises StepThoughtUpdated; ids not in the plan are ignored.
        _executor = new Executor(_chatBackend, State!, (stepId, thought) =>
        {
            
            if (Plan != null)
            {
                var step = Plan.Steps.FirstOrDefault(s => s.Id == stepId);
                if (step != null)
                {
                    int stepIndex = Plan.Steps.IndexOf(step);
                    OnStepThoughtUpdated(step, stepIndex, thought);
                }
            }
        });
    }
    
    /// <summary>
    /// Runs the steps one at a time. Each successful step appends its order, description, result
    /// and any observation to the shared context, and a step that fails under ContinueOnError
    /// appends a failure entry instead.
    /// </summary>
    private async Task<string> ExecuteRuntimeLoop()
    {
        if (Plan == null || _executor == null)
        {
            throw new InvalidOperationException("Plan 或 Executor 未初始化");
        }

        var contextBuilder = new StringBuilder();
        var executionResults = new List<ExecutionResult>();

        for (int i = 0; i < Plan.Steps.Count; i++)
        {
            var step = Plan.Steps[i];
            CurrentStepIndex = i;

            State!.CurrentNodeId = step.Id;
            // Raised once before the step runs and again after it succeeds or fails under
            // ContinueOnError, so listeners see each step start and end.
            OnStepStatusUpdated(step, i, Plan.Steps.Count);

            // The first step gets a null context; each later step gets the text of all earlier
            // steps.
            string? context = contextBuilder.Length > 0 ? contextBuilder.ToString() : null;

            ExecutionResult? result = null;
            int retryCount = 0;
            bool stepSuccess = false;
            
            // Example with MaxRetries 2: attempts run with retryCount 0, 1 and 2; a third failure
            // finds retryCount equal to MaxRetries and breaks, so there is no fourth attempt.
            while (retryCount <= Config.MaxRetries && !stepSuccess)
            {
                try
                {
                    result = await _executor.ExecuteStepWithReActAsync(
                        step, 
                        context, 
                        Config.MaxReActIterations);

                    if (result.IsSuccess)
                    {
                        stepSuccess = true;
                        executionResults.Add(result);

                        contextBuilder.AppendLine($"步骤 {step.Order}: {step.Description}");
                        contextBuilder.AppendLine($"结果: {result.Content}");

                        if (!string.IsNullOrEmpty(result.Observation))
                        {
                            contextBuilder.AppendLine($"观察: {result.Observation}");
                        }

                        contextBuilder.AppendLine();

                        OnStepStatusUpdated(step, i, Plan.Steps.Count);
                        break;
                    }
                    else
                    {
                        // A failed result with ShouldRetry false ends the step at once, even if
                        // attempts remain.
                        if (result.ShouldRetry && retryCount < Config.MaxRetries)
                        {
                            retryCount++;
                            await Task.Delay(Config.RetryDelayMs);
                        }
                        else
                        {
                            stepSuccess = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by the executor call use the same retry budget; on the
                    // last attempt the exception message becomes a failed result.
                    if (retryCount < Config.MaxRetries)
                    {
                        retryCount++;
                        await Task.Delay(Config.RetryDelayMs);
                    }
                    else
                    {
                        result = new ExecutionResult
                        {
                            IsSuccess = false,
                            ErrorMessage = ex.Message,
                            ShouldRetry = false
                        };
                        stepSuccess = false;
                        break;
                    }
                }
            }

            // Result is null here if no attempt ran, as with a negative MaxRetries (0 <= -1 is
            // false), hence the fallback messages.
            if (!stepSuccess)
            {
                if (Config.ContinueOnError)
                {
                    step.Status = PlanStepStatus.Failed;
                    step.ErrorMessage = result?.ErrorMessage ?? "执行失败";
                    executionResults.Add(result ?? new ExecutionResult { IsSuccess = false, ErrorMessage = step.ErrorMessage });

                    contextBuilder.AppendLine($"步骤 {step.Order}: {step.Description} [失败]");
                    contextBuilder.AppendLine($"错误: {result?.ErrorMessage ?? "未知错误"}");
                    contextBuilder.AppendLine();

                    OnStepStatusUpdated(step, i, Plan.Steps.Count);
                }
                else
                {
                    // The thrown message is caught in ExecuteAsync, which sets Failed again and
                    // rethrows it.
                    Status = WorkflowStatus.Failed;
                    ErrorMessage = $"步骤 {step.Order} 执行失败: {result?.ErrorMessage ?? "未知错误"}";
                    throw new Exception(ErrorMessage);
                }
            }

            // Adds one snapshot per processed step, including steps that failed under
            // ContinueOnError; each is a Clone of State taken after CurrentNodeId was set to that
            // step.
            var stateSnapshot = (WorkflowState)State.Clone();
            StateSnapshots.Add(stateSnapshot);
            UpdatedAt = DateTime.Now;
        }

        return BuildFinalResult(contextBuilder, executionResults);
    }

    /// <summary>
    /// Builds the report from the step total of the plan, the success and failure counts of the
    /// collected results, and then the accumulated step context as is.
    /// </summary>
    private string BuildFinalResult(StringBuilder contextBuilder, List<ExecutionResult> executionResults)
    {
        var finalResult = new StringBuilder();
        finalResult.AppendLine("=== 工作流执行结果 ===");
        finalResult.AppendLine();

        finalResult.AppendLine("执行摘要：");
        finalResult.AppendLine($"总步骤数: {Plan?.Steps.Count ?? 0}");
        // Failed steps are counted only when ContinueOnError let the run go on past them.
        finalResult.AppendLine($"成功步骤: {executionResults.Count(r => r.IsSuccess)}");
        finalResult.AppendLine($"失败步骤: {executionResults.Count(r => !r.IsSuccess)}");
        finalResult.AppendLine();

        finalResult.AppendLine("详细执行过程：");
        finalResult.Append(contextBuilder.ToString());

        return finalResult.ToString();
    }

    /// <summary>
    /// Virtual so subclasses can add behaviour around the event; an override that skips the base
    /// call suppresses the event.
    /// </summary>
    protected virtual void OnStepStatusUpdated(PlanStep step, int stepIndex, int totalSteps)
    {
        StepStatusUpdated?.Invoke(this, new StepStatusUpdatedEventArgs
        {
            Step = step,
            StepIndex = stepIndex,
            TotalSteps = totalSteps
        });
        
    }

    protected virtual void OnStepThoughtUpdated(PlanStep step, int stepIndex, string thought)
    {
        StepThoughtUpdated?.Invoke(this, new StepThoughtUpdatedEventArgs
        {
            Step = step,
            StepIndex = stepIndex,
            Thought = thought
        });
    }
}
