/*
 * Runs one plan step as a bounded think, act and observe loop against the chat backend. Each round
 * sends three prompts through one chat session that the Executor keeps for its lifetime and that
 * starts with the ReAct system prompt. The prompts carry the step description, the context from
 * earlier steps, and this step's earlier thoughts, actions or observations. After each observation
 * a keyword check decides whether the step is done, and the collected rounds become the step's
 * result text. Status, timestamps and result are written onto the PlanStep passed in.
 */
using AI.Interface;
using AI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AI.Workflow;

/// <summary>
/// Outcome of one step attempt, which Agent reads to decide whether to go on, retry or fail.
/// </summary>
public class ExecutionResult
{
    public bool IsSuccess { get; set; }
    public string Content { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Set true only for results built from an exception caught while running the step.
    /// </summary>
    public bool ShouldRetry { get; set; }
    public string? Observation { get; set; }
}

public class Executor
{
    private readonly IChatBackend _chatBackend;
    private readonly ChatSession _executionSession;
    private readonly WorkflowState _state;
    private readonly Action<string, string>? _onThoughtUpdated;
    private readonly List<ReActStep> _reactHistory = [];

    public Executor(IChatBackend chatBackend, WorkflowState state, Action<string, string>? onThoughtUpdated = null)
    {
        _chatBackend = chatBackend;
        _state = state;
        _executionSession = new ChatSession(null, null);
        _onThoughtUpdated = onThoughtUpdated;
        // Added once per Executor, so every step it runs is sent through this session with this
        // instruction.
        _executionSession.History.AddSystemMessage(GetReActPrompt());
    }
    
    /// <summary>
    /// Returns success either when an observation reads as complete or when maxIterations rounds
    /// pass without that; only an exception gives a failure. With maxIterations 0 no prompt is sent
    /// and the result lists no rounds.
    /// </summary>
    public async Task<ExecutionResult> ExecuteStepWithReActAsync(PlanStep step, string? context = null, int maxIterations = 3)
    {
        step.Status = PlanStepStatus.Running;
        step.StartedAt = DateTime.Now;
        step.ErrorMessage = null;

        try
        {
            var reactStep = new ReActStep
            {
                StepId = step.Id,
                StepDescription = step.Description,
                Context = context
            };

            for (int iteration = 0; iteration < maxIterations; iteration++)
            {
                
                // Think, act and observe must run in this order because each prompt uses the
                // previous answer: the act prompt embeds the thought and the observe prompt embeds
                // the action.
                var thought = await ThinkAsync(step, context, reactStep);
                reactStep.Thoughts.Add(thought);
                // Reported right after thinking, before the action is requested, so listeners can
                // show progress in the middle of a round.
                _onThoughtUpdated?.Invoke(step.Id, thought);
                var action = await ActAsync(step, thought, context, reactStep);
                reactStep.Actions.Add(action);
                var observation = await ObserveAsync(action, reactStep);
                reactStep.Observations.Add(observation);

                // Example: an observation containing 未完成 finds 完成 preceded by 未 and keeps
                // iterating, while one containing 已完成 ends the step in that round.
                if (IsTaskComplete(observation, reactStep))
                {
                    step.Status = PlanStepStatus.Completed;
                    step.Result = BuildFinalResult(reactStep);
                    step.CompletedAt = DateTime.Now;
                    _reactHistory.Add(reactStep);

                    return new ExecutionResult
                    {
                        IsSuccess = true,
                        Content = step.Result,
                        Observation = observation
                    };
                }
            }

            // Reaching the iteration limit still marks the step Completed; the observation text
            // records that the limit was hit.
            step.Status = PlanStepStatus.Completed;
            step.Result = BuildFinalResult(reactStep);
            step.CompletedAt = DateTime.Now;
            _reactHistory.Add(reactStep);

            return new ExecutionResult
            {
                IsSuccess = true,
                Content = step.Result,
                Observation = "达到最大迭代次数"
            };
        }
        catch (Exception ex)
        {
            // Any exception from a backend call ends the attempt as Failed; ShouldRetry lets Agent
            // retry, and the retry starts a new ReActStep with empty thought, action and
            // observation lists.
            step.Status = PlanStepStatus.Failed;
            step.ErrorMessage = ex.Message;
            step.CompletedAt = DateTime.Now;

            return new ExecutionResult
            {
                IsSuccess = false,
                ErrorMessage = ex.Message,
                ShouldRetry = true
            };
        }
    }

    /// <summary>
    /// Builds the think prompt; this step's earlier thoughts and observations are numbered from 1
    /// so the model sees the history of its rounds.
    /// </summary>
    private async Task<string> ThinkAsync(PlanStep step, string? context, ReActStep reactStep)
    {
        var thinkPrompt = new StringBuilder();
        thinkPrompt.AppendLine("【推理阶段】");
        thinkPrompt.AppendLine($"当前步骤：{step.Description}");
        
        if (!string.IsNullOrEmpty(context))
        {
            thinkPrompt.AppendLine("\n上下文信息：");
            thinkPrompt.AppendLine(context);
        }

        if (reactStep.Thoughts.Count > 0)
        {
            thinkPrompt.AppendLine("\n之前的推理：");
            for (int i = 0; i < reactStep.Thoughts.Count; i++)
            {
                thinkPrompt.AppendLine($"{i + 1}. {reactStep.Thoughts[i]}");
            }
        }

        if (reactStep.Observations.Count > 0)
        {
            thinkPrompt.AppendLine("\n之前的观察结果：");
            for (int i = 0; i < reactStep.Observations.Count; i++)
            {
                thinkPrompt.AppendLine($"{i + 1}. {reactStep.Observations[i]}");
            }
        }
        
        thinkPrompt.AppendLine("\n请分析当前情况，思考需要采取什么行动来完成这个步骤。");

        return await _chatBackend.AskAsync(thinkPrompt.ToString(), _executionSession);
    }
    
    /// <summary>
    /// The act prompt lists earlier actions of this step, but not earlier observations.
    /// </summary>
    private async Task<string> ActAsync(PlanStep step, string thought, string? context, ReActStep reactStep)
    {
        var actPrompt = new StringBuilder();
        actPrompt.AppendLine("【行动阶段】");
        actPrompt.AppendLine($"步骤描述：{step.Description}");
        actPrompt.AppendLine($"\n推理结果：{thought}");
        
        if (!string.IsNullOrEmpty(context))
        {
            actPrompt.AppendLine("\n上下文信息：");
            actPrompt.AppendLine(context);
        }

        if (reactStep.Actions.Count > 0)
        {
            actPrompt.AppendLine("\n之前的行动：");
            for (int i = 0; i < reactStep.Actions.Count; i++)
            {
                actPrompt.AppendLine($"{i + 1}. {reactStep.Actions[i]}");
            }
        }
        actPrompt.AppendLine("\n请根据推理结果，执行具体的行动来完成这个步骤。");

        return await _chatBackend.AskAsync(actPrompt.ToString(), _executionSession);
    }
    
    /// <summary>
    /// The observe prompt carries just the latest action; the model's wording of its answer is what
    /// IsTaskComplete checks.
    /// </summary>
    private async Task<string> ObserveAsync(string action, ReActStep reactStep)
    {
        var observePrompt = new StringBuilder();
        observePrompt.AppendLine("【观察阶段】");
        observePrompt.AppendLine($"刚才的行动：{action}");
        observePrompt.AppendLine("\n请观察行动的结果，评估是否完成了步骤目标。如果未完成，说明还需要做什么。");

        return await _chatBackend.AskAsync(observePrompt.ToString(), _executionSession);
    }
    
    private bool IsTaskComplete(string observation, ReActStep reactStep)
    {
        // Substring matching, where a keyword right after a negation does not count, so "未完成"
        // is not completion while "已完成" is.
        var completionKeywords = new[] { "完成", "成功", "已达成", "已完成", "done", "completed", "success" };
        var negations = new[] { "未", "没", "不", "not ", "un" };
        // Lowercasing lets the English keywords match in any casing; Chinese text is unaffected.
        var lowerObservation = observation.ToLower();
        
        foreach (var keyword in completionKeywords)
        {
            // Scans every occurrence of a keyword, so one negated hit does not hide a later plain
            // one: in "not done, now done" the first "done" follows "not " but the second is
            // accepted.
            for (var index = lowerObservation.IndexOf(keyword, StringComparison.Ordinal); index >= 0; index = lowerObservation.IndexOf(keyword, index + 1, StringComparison.Ordinal))
            {
                // Only the characters right before the match are compared, so "un" rejects
                // "uncompleted" and "不" rejects 不成功.
                if (!negations.Any(n => lowerObservation[..index].EndsWith(n, StringComparison.Ordinal)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Walks the rounds by the thought count and checks the action and observation indexes before
    /// reading them.
    /// </summary>
    private string BuildFinalResult(ReActStep reactStep)
    {
        var result = new StringBuilder();
        result.AppendLine("执行过程：");
        for (int i = 0; i < reactStep.Thoughts.Count; i++)
        {
            result.AppendLine($"\n迭代 {i + 1}:");
            result.AppendLine($"推理: {reactStep.Thoughts[i]}");
            if (i < reactStep.Actions.Count)
            {
                result.AppendLine($"行动: {reactStep.Actions[i]}");
            }
            if (i < reactStep.Observations.Count)
            {
                result.AppendLine($"观察: {reactStep.Observations[i]}");
            }
        }

        return result.ToString();
    }
    
    /// <summary>
    /// System instruction for the session; among its rules it asks the model to state clearly when
    /// a task is complete, which is the wording IsTaskComplete looks for.
    /// </summary>
    private string GetReActPrompt()
    {
        return """
            你是一个使用 ReAct（推理-行动-观察）模式执行任务的智能助手。

            【ReAct 工作模式】
            ReAct 是一种迭代式的问题解决方法，通过不断循环以下三个步骤来完成任务：

            1. **推理（Think）**：深入分析当前情况
               - 理解当前步骤的目标和要求
               - 分析已有的上下文信息和历史记录
               - 识别需要解决的问题和可能的障碍
               - 制定具体的行动计划
               - 推理过程要逻辑清晰、条理分明

            2. **行动（Act）**：执行具体的操作
               - 根据推理结果，采取明确的行动
               - 行动要具体、可执行、有针对性
               - 如果涉及工具调用，确保参数正确
               - 行动描述要清晰，便于后续观察

            3. **观察（Observe）**：评估行动结果
               - 仔细分析行动产生的结果
               - 判断是否达到了预期目标
               - 识别成功点和失败点
               - 评估是否需要继续迭代
               - 观察要客观、准确、全面

            【执行原则】
            - **迭代优化**：如果任务未完成，基于观察结果进行下一轮推理，不断优化策略
            - **目标导向**：始终牢记当前步骤的最终目标，不要偏离方向
            - **充分利用上下文**：仔细分析之前步骤的结果和观察，避免重复工作
            - **明确完成标准**：当任务完成时，明确说明已完成，并总结关键成果

            【推理质量要求】
            - 推理要深入，不能停留在表面
            - 要分析问题的根本原因，而不仅仅是症状
            - 要考虑多种可能的解决方案，选择最优的
            - 要预测行动可能的结果，提前规避风险

            【行动执行要求】
            - 行动要具体，避免模糊的描述
            - 要充分利用可用的工具和资源
            - 要确保行动的可执行性和有效性
            - 如果遇到障碍，要灵活调整策略

            【观察评估要求】
            - 要全面评估结果，不能只看表面
            - 要识别成功的关键因素和失败的根因
            - 要判断是否真正完成了目标
            - 要为下一轮迭代提供有价值的反馈

            请严格按照 ReAct 模式执行任务，确保推理深入、行动有效、观察准确。
            """;
    }

    /// <summary>
    /// Record of one attempt at a step; each completed round adds one entry to each of the three
    /// lists.
    /// </summary>
    internal class ReActStep
    {
        public string StepId { get; set; } = string.Empty;
        public string StepDescription { get; set; } = string.Empty;
        public List<string> Thoughts { get; } = [];
        public List<string> Actions { get; } = [];
        public List<string> Observations { get; } = [];
        public string? Context { get; set; }
    }
}
