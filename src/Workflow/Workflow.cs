/*
 * Turns a user goal into a plan and runs its steps one after another against a chat backend.
 * ExecuteAsync first asks a Planner for the steps, then passes each step to an Executor together
 * with the text gathered from earlier steps. Retries are bounded by maxRetries, and a failed step
 * either stops the run or is recorded before the next one starts. StepStatusUpdated,
 * StepThoughtUpdated and PlanCompleted let a listener follow progress, and a cloned WorkflowState
 * snapshot is stored after each step that does not abort the run. The static helpers map plan
 * steps to WorkflowStepModel items for the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AI.Interface;
using AI.Models;

namespace AI.Workflow;

/// <summary>
/// 工作流 - 整个工作流的管理类
/// </summary>
public class Workflow
{
    /// <summary>
    /// 工作流ID
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// 工作流名称
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 工作流描述
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// 工作流版本
    /// </summary>
    public string Version { get; set; } = "1.0.0";

    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 更新时间
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 工作流状态
    /// </summary>
    public WorkflowStatus Status { get; set; } = WorkflowStatus.NotStarted;

    /// <summary>
    /// 状态快照列表
    /// </summary>
    public List<WorkflowState> StateSnapshots { get; private set; } = new List<WorkflowState>();

    /// <summary>
    /// 当前步骤索引
    /// </summary>
    public int CurrentStepIndex { get; private set; } = -1;

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime? StartedAt { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// 工作流计划
    /// </summary>
    public Plan? Plan { get; private set; }

    /// <summary>
    /// 工作流状态
    /// </summary>
    public WorkflowState? State { get; private set; }

    /// <summary>
    /// 步骤状态更新事件
    /// </summary>
    public event EventHandler<StepStatusUpdatedEventArgs>? StepStatusUpdated;

    /// <summary>
    /// 计划完成事件
    /// </summary>
    public event EventHandler<PlanCompletedEventArgs>? PlanCompleted;

    /// <summary>
    /// 步骤思考更新事件
    /// </summary>
    public event EventHandler<StepThoughtUpdatedEventArgs>? StepThoughtUpdated;

    /// <summary>
    /// 重置工作流状态
    /// </summary>
    public void Reset()
    {
        Status = WorkflowStatus.NotStarted;
        StartedAt = null;
        CompletedAt = null;
        UpdatedAt = DateTime.Now;
        ErrorMessage = null;
        CurrentStepIndex = -1;
        // ExecuteAsync never clears StateSnapshots, so without a Reset between runs the snapshots
        // of several runs pile up in one list.
        StateSnapshots.Clear();
        Plan = null;
        State = null;
    }

    /// <summary>
    /// 获取当前步骤
    /// </summary>
    /// <returns>当前步骤，如果没有则返回 null</returns>
    public PlanStep? GetCurrentStep()
    {
        // The index is -1 before the first step and after a successful run, so this returns null
        // in both cases.
        if (Plan == null || CurrentStepIndex < 0 || CurrentStepIndex >= Plan.Steps.Count)
        {
            return null;
        }
        return Plan.Steps[CurrentStepIndex];
    }

    /// <summary>
    /// 执行工作流（计划 + 执行）
    /// </summary>
    /// <param name="chatBackend">聊天后端</param>
    /// <param name="goal">用户目标</param>
    /// <param name="maxRetries">最大重试次数</param>
    /// <param name="continueOnError">遇到错误是否继续执行</param>
    /// <returns>最终的工作流执行结果（包含所有步骤的汇总信息）</returns>
    public async Task<string> ExecuteAsync(
        IChatBackend chatBackend,
        string goal,
        int maxRetries = 2,
        bool continueOnError = false)
    {
        try
        {
            // 初始化工作流状态
            Status = WorkflowStatus.Running;
            StartedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
            ErrorMessage = null;
            // Plan is replaced a few lines below, but CurrentStepIndex must start at -1 so that
            // GetCurrentStep reports no step while planning is still under way.
            CurrentStepIndex = -1;

            // 创建工作流状态
            State = new WorkflowState
            {
                WorkflowId = Id
            };

            // 执行计划
            var planner = new Planner(chatBackend);
            // Plan is assigned before PlanCompleted fires, so handlers can read it from this
            // instance as well as from the event args.
            Plan = await planner.PlanAsync(goal);

            // 触发计划完成事件
            PlanCompleted?.Invoke(this, new PlanCompletedEventArgs { Plan = Plan });

            // 创建执行器
            var executionAgent = new Executor(
                chatBackend,
                State,
                (stepId, thought) =>
                {
                    // 通知思考更新
                    if (Plan != null)
                    {
                        // Thoughts arrive keyed by step Id, so the step is looked up by Id. If two
                        // steps share an Id, the first one gets the thought, and an unknown Id is
                        // dropped without error.
                        var step = Plan.Steps.FirstOrDefault(s => s.Id == stepId);
                        if (step != null)
                        {
                            int stepIndex = Plan.Steps.IndexOf(step);
                            OnStepThoughtUpdated(step, stepIndex, thought);
                        }
                    }
                }
            );

            // 使用StringBuilder构建完整的执行过程
            var contextBuilder = new System.Text.StringBuilder();
            // Holds exactly one entry per finished step, whether it succeeded or failed under
            // continueOnError, so BuildFinalResult can count successes and failures from this list
            // alone.
            var executionResults = new List<ExecutionResult>();

            // 串行执行计划中的所有步骤（使用 ReAct 模式）
            for (var i = 0; i < Plan.Steps.Count; i++)
            {
                var step = Plan.Steps[i];
                // Steps run in list order, not sorted by Order.
                CurrentStepIndex = i;

                // 更新 CurrentNodeId
                State.CurrentNodeId = step.Id;
                // Fired before the step runs, then again after it succeeds or is marked failed.
                // Listeners read the current state from step itself.
                OnStepStatusUpdated(step, i, Plan.Steps.Count);

                // 构建上下文（包含前面步骤的结果）
                var context = contextBuilder.Length > 0
                    ? contextBuilder.ToString()
                    : null;

                // The first step gets a null context instead of an empty string, and each later
                // step sees all earlier results.
                ExecutionResult? result = null;
                var retryCount = 0;
                var stepSuccess = false;

                // 重试机制
                while (retryCount <= maxRetries && !stepSuccess)
                {
                    try
                    {
                        // Every attempt, including retries, receives the same context string,
                        // since contextBuilder changes only on success or on a recorded failure.
                        result = await executionAgent.ExecuteStepWithReActAsync(step, context, 3);

                        if (result.IsSuccess)
                        {
                            stepSuccess = true;
                            executionResults.Add(result);
                            // 将步骤结果和思考过程添加到上下文中，供后续步骤参考
                            contextBuilder.AppendLine($"步骤 {step.Order}: {step.Description}");
                            contextBuilder.AppendLine($"结果: {result.Content}");
                            if (!string.IsNullOrEmpty(result.Observation))
                            {
                                contextBuilder.AppendLine($"观察: {result.Observation}");
                            }
                            contextBuilder.AppendLine();

                            OnStepStatusUpdated(step, i, Plan.Steps.Count);
                        }
                        else
                        {
                            // With maxRetries = 2, retryCount goes 0→1→2, giving at most three
                            // attempts and two one-second waits. A result with ShouldRetry false
                            // ends the step after its first failed attempt.
                            if (result.ShouldRetry && retryCount < maxRetries)
                            {
                                retryCount++;
                                await Task.Delay(1000); // 等待1秒后重试
                                continue;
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
                        // Exceptions are retried whether or not the last result asked for a retry.
                        // Both paths share one retryCount, so mixed failures still stop after
                        // maxRetries + 1 attempts.
                        if (retryCount < maxRetries)
                        {
                            retryCount++;
                            await Task.Delay(1000);
                            continue;
                        }
                        else
                        {
                            // The exception is turned into a failed result, so it is handled below
                            // like any other failed step.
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

                // 处理步骤执行失败
                if (!stepSuccess)
                {
                    // If maxRetries is negative the loop body never runs and result stays null,
                    // which is why the lines below fall back to default messages.
                    if (continueOnError)
                    {
                        // 标记步骤为失败并继续
                        step.Status = PlanStepStatus.Failed;
                        step.ErrorMessage = result?.ErrorMessage ?? "执行失败";
                        // Adding the failure here keeps the one-entry-per-step count that the
                        // summary relies on.
                        executionResults.Add(result ?? new ExecutionResult { IsSuccess = false, ErrorMessage = step.ErrorMessage });
                        contextBuilder.AppendLine($"步骤 {step.Order}: {step.Description} [失败]");
                        contextBuilder.AppendLine($"错误: {result?.ErrorMessage ?? "未知错误"}");
                        contextBuilder.AppendLine();
                        OnStepStatusUpdated(step, i, Plan.Steps.Count);
                    }
                    else
                    {
                        // 不继续执行，直接抛出异常
                        Status = WorkflowStatus.Failed;
                        ErrorMessage = $"步骤 {step.Order} 执行失败: {result?.ErrorMessage ?? "未知错误"}";
                        // The outer catch catches this throw, stamps CompletedAt, overwrites
                        // ErrorMessage with the same text and rethrows it. No snapshot is saved
                        // for the failed step.
                        throw new Exception(ErrorMessage);
                    }
                }

                // 保存状态快照（每步完成后都保存）
                StateSnapshots.Add((WorkflowState)State.Clone());
                // The snapshot is taken after both success and continued failure, so
                // StateSnapshots has one entry per step that did not abort the run.
                UpdatedAt = DateTime.Now;
            }

            // 所有步骤都执行完成
            Status = WorkflowStatus.Completed;
            CompletedAt = DateTime.Now;
            // The index returns to -1 only on success. After a failure it keeps the index of the
            // failing step, so GetCurrentStep still returns that step.
            CurrentStepIndex = -1;

            // 返回最终的执行结果（包含所有步骤的汇总信息）
            return BuildFinalResult(contextBuilder, executionResults);
        }
        catch (Exception ex)
        {
            // Any exception from planning, an event handler or a failing step ends up here. The
            // workflow is marked failed and the same exception is passed on to the caller.
            Status = WorkflowStatus.Failed;
            CompletedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
            ErrorMessage = ex.Message;
            throw;
        }
    }

    /// <summary>
    /// 构建最终的工作流执行结果
    /// </summary>
    /// <param name="contextBuilder">执行过程字符串构建器</param>
    /// <param name="executionResults">所有步骤的执行结果列表</param>
    /// <returns>最终的工作流执行结果</returns>
    private string BuildFinalResult(System.Text.StringBuilder contextBuilder, List<ExecutionResult> executionResults)
    {
        var result = new System.Text.StringBuilder();

        result.AppendLine("=== 工作流执行结果 ===");
        result.AppendLine();

        // 添加执行摘要
        result.AppendLine("执行摘要：");
        result.AppendLine($"总步骤数: {Plan?.Steps.Count ?? 0}");
        result.AppendLine($"成功步骤: {executionResults.Count(r => r.IsSuccess)}");
        // This count can be nonzero only when continueOnError was set, because otherwise any
        // failure throws before this method runs.
        result.AppendLine($"失败步骤: {executionResults.Count(r => !r.IsSuccess)}");
        result.AppendLine();

        // 添加详细执行过程
        result.AppendLine("详细执行过程：");
        // The detail section is the same text that was passed to later steps as context, including
        // failure lines.
        result.Append(contextBuilder.ToString());

        return result.ToString();
    }

    /// <summary>
    /// 触发步骤状态更新事件
    /// </summary>
    protected virtual void OnStepStatusUpdated(PlanStep step, int stepIndex, int totalSteps)
    {
        // Raised on the calling thread, and an exception from a handler leaves ExecuteAsync
        // through its outer catch.
        StepStatusUpdated?.Invoke(this, new StepStatusUpdatedEventArgs
        {
            Step = step,
            StepIndex = stepIndex,
            TotalSteps = totalSteps
        });
    }

    /// <summary>
    /// 触发思考更新事件
    /// </summary>
    protected virtual void OnStepThoughtUpdated(PlanStep step, int stepIndex, string thought)
    {
        // Called from the Executor's callback, so handlers run at whatever point the Executor
        // reports a thought.
        StepThoughtUpdated?.Invoke(this, new StepThoughtUpdatedEventArgs
        {
            Step = step,
            StepIndex = stepIndex,
            Thought = thought
        });
    }

    /// <summary>
    /// 将 PlanStep 转换为 WorkflowStepModel（用于 UI 显示）
    /// </summary>
    public static WorkflowStepModel ConvertToWorkflowStepModel(PlanStep planStep)
    {
        // The model takes the step's Id, so a UI can match later StepStatusUpdated events to the
        // right item.
        var stepModel = new WorkflowStepModel
        {
            // 使用 PlanStep 的 ID
            Id = planStep.Id,
            // 使用 PlanStep 的描述作为显示名称
            DisplayName = planStep.Description,
            Order = planStep.Order
        };

        // 转换状态
        stepModel.Status = planStep.Status switch
        {
            PlanStepStatus.Pending => WorkflowStepStatus.Pending,
            PlanStepStatus.Running => WorkflowStepStatus.Running,
            PlanStepStatus.Completed => WorkflowStepStatus.Completed,
            PlanStepStatus.Failed => WorkflowStepStatus.Failed,
            _ => WorkflowStepStatus.Pending
        };

        // 设置输出结果（如果已完成）
        if (!string.IsNullOrEmpty(planStep.Result))
        {
            // For an empty or null Result, OutputResult keeps the model's default value instead of
            // getting an empty string.
            stepModel.OutputResult = planStep.Result;
        }

        return stepModel;
    }

    /// <summary>
    /// 批量转换为 WorkflowStepModel（用于 UI 显示）
    /// </summary>
    public static ObservableCollection<WorkflowStepModel> ConvertPlanToStepModels(Plan plan)
    {
        var stepModels = new ObservableCollection<WorkflowStepModel>();
        // OrderBy is stable, so steps with equal Order stay in plan order. The display order can
        // differ from the list order that ExecuteAsync uses.
        foreach (var planStep in plan.Steps.OrderBy(s => s.Order))
        {
            stepModels.Add(ConvertToWorkflowStepModel(planStep));
        }
        return stepModels;
    }
}
