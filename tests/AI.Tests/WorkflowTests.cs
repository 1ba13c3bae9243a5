/*
 * Tests the workflow layer: planning a goal into ordered steps, running each step through a ReAct
 * loop, retrying or aborting on failure, and how a Workflow-mode chat records a run. The chat
 * tests go through Chat with mode index 1. The unit tests drive Planner, Executor and Agent over
 * FakeBackend, whose answer function chooses a reply from the prompt text and records every prompt
 * so calls can be counted. Backend builds such a fake that plans steps a and b and throws on step
 * a a chosen number of times.
 */
using AI.Models;
using AI.Models.SpecialMessages;
using AI.Models.Store;
using AI.Workflow;
using Avalonia.Headless.XUnit;
using Xunit;

namespace AI.Tests;

public class WorkflowTests
{
    [AvaloniaFact]
    public async Task WorkflowModePlansRunsAndReportsTheSteps()
    {
        var chat = new Chat();
        // Index 1 sets the current session to WorkflowMode.Workflow.
        chat.ViewModel.CurrentWorkflowModeIndex = 1;
        Assert.Equal(WorkflowMode.Workflow, chat.Current.WorkflowMode);

        await chat.SendAsync("1. 加载文件\n2. 预览数据");

        var messages = chat.ViewModel.ChatMessages;
        // Three bubbles: the user's goal, the workflow card, and an AI summary.
        Assert.Equal(3, messages.Count);
        Assert.Equal(MessageType.WorkflowStatus, messages[1].Type);
        var card = Assert.IsType<WorkflowStatusMessage>(messages[1].SpecialContent);
        Assert.Equal(["加载文件", "预览数据"], card.Steps.Select(s => s.DisplayName));
        Assert.All(card.Steps, s => Assert.Equal(WorkflowStepStatus.Completed, s.Status));
        Assert.All(card.Steps, s => Assert.Contains("【推理阶段】", s.Thought));
        Assert.Equal(AuthorType.AI, messages[2].Author);
        Assert.Contains("成功步骤: 2", messages[2].Message);

        var entries = chat.Current.Store.Entries;
        // The store keeps the card as one Special entry between the two text entries, and its
        // payload holds the final step statuses.
        Assert.Equal(["Text", "Special", "Text"], entries.Select(e => e.Kind));
        Assert.Contains("status: Completed", ((SpecialConversationEntry)entries[1]).Payload);
        Assert.Equal(messages[2].Message, ((TextConversationEntry)entries[2]).Content);
    }

    [AvaloniaFact]
    public async Task AFailedWorkflowEndsInAnAiBubbleNamingTheError()
    {
        // Every backend call throws, so the run fails and the last bubble carries the exception
        // message after a fixed prefix.
        var chat = new Chat(backend: new FakeBackend(_ => throw new HttpRequestException("连接被拒绝")));
        chat.ViewModel.CurrentWorkflowModeIndex = 1;
        await chat.SendAsync("做点什么");
        Assert.Equal("工作流执行失败：连接被拒绝", chat.ViewModel.ChatMessages[^1].Message);
    }

    private static async Task<List<string>> PlanSteps(string response)
    {
        var plan = await new Planner(new FakeBackend(_ => response)).PlanAsync("goal");
        // Step orders always come out as 1..n, whichever format the plan was read from.
        Assert.Equal(Enumerable.Range(1, plan.Steps.Count), plan.Steps.Select(s => s.Order));
        return plan.Steps.Select(s => s.Description).ToList();
    }

    [Fact]
    public async Task PlannerReadsJsonThenAListThenTheWholeText()
    {
        // JSON is found even when text surrounds it.
        Assert.Equal(["加载", "预览"], await PlanSteps("计划如下 {\"steps\":[{\"description\":\"加载\"},{\"description\":\"预览\"}]} 完"));
        // Numbered, dashed and "3)" list markers can be mixed in one reply.
        Assert.Equal(["a", "b", "c"], await PlanSteps("计划：\n1. a\n- b\n3) c"));
        // With no JSON or list, the trimmed reply becomes the single step.
        Assert.Equal(["直接做"], await PlanSteps("  直接做  "));
        // The JSON's second step has "name" instead of "description", and the result is x and y,
        // so here the list lines are used instead of the JSON.
        Assert.Equal(["x", "y"], await PlanSteps("{\"steps\":[{\"description\":\"a\"},{\"name\":\"b\"}]}\n1. x\n2. y"));
    }

    [Fact]
    public async Task ExecutorStopsOnCompletionButNotOnANegatedKeyword()
    {
        // Only the observation prompt gets the completion reply, so the loop stops after its first
        // iteration.
        var done = new FakeBackend(p => p.Contains("【观察阶段】") ? "步骤已完成" : "ok");
        var step = new PlanStep { Description = "加载" };
        var result = await new Executor(done, new WorkflowState()).ExecuteStepWithReActAsync(step);
        Assert.True(result.IsSuccess);
        Assert.Equal("步骤已完成", result.Observation);
        // One iteration takes three prompts, the last being the observation prompt.
        Assert.Equal(3, done.Prompts.Count);
        Assert.Equal(PlanStepStatus.Completed, step.Status);

        // The observation reply puts a negation in front of the completion word, so the loop must
        // not stop. It runs both iterations, giving 6 prompts and a success with a fixed
        // observation.
        var notDone = new FakeBackend(p => p.Contains("【观察阶段】") ? "任务未完成" : "ok");
        result = await new Executor(notDone, new WorkflowState()).ExecuteStepWithReActAsync(new PlanStep(), maxIterations: 2);
        Assert.True(result.IsSuccess);
        Assert.Equal("达到最大迭代次数", result.Observation);
        Assert.Equal(6, notDone.Prompts.Count);
    }

    [Fact]
    public async Task ExecutorTurnsABackendErrorIntoARetryableFailure()
    {
        var step = new PlanStep();
        // The thrown exception becomes a failed, retryable result, and its message is stored on
        // the step.
        var result = await new Executor(new FakeBackend(_ => throw new TimeoutException("超时")), new WorkflowState())
            .ExecuteStepWithReActAsync(step);
        Assert.False(result.IsSuccess);
        Assert.True(result.ShouldRetry);
        Assert.Equal(("超时", PlanStepStatus.Failed), (step.ErrorMessage, step.Status));
    }

    /// <summary>
    /// Plans the steps a and b; the first `failures` attempts at step a fail.
    /// </summary>
    private static FakeBackend Backend(int failures)
    {
        return new FakeBackend(p =>
        {
            // The planning prompt is recognised by its opening text and answered with two numbered
            // steps.
            if (p.StartsWith("请为以下任务")) return "1. a\n2. b";
            // The lambda captures `failures` and counts it down on each throw, so after that many
            // throws step a succeeds; int.MaxValue means it never does.
            if (p.Contains("当前步骤：a") && failures-- > 0) throw new IOException("断开");
            return p.Contains("【观察阶段】") ? "已完成" : "ok";
        });
    }

    [Fact]
    public async Task AgentRetriesAFailedStep()
    {
        var backend = Backend(2);
        // RetryDelayMs 0 keeps retries from waiting.
        var agent = new Agent(backend, new AgentConfig { RetryDelayMs = 0 });
        var result = await agent.ExecuteAsync("goal");
        Assert.Contains("成功步骤: 2", result);
        Assert.Equal(WorkflowStatus.Completed, agent.Status);
        // The count of three includes the two step-a prompts that threw.
        Assert.Equal(3, backend.Prompts.Count(p => p.Contains("当前步骤：a")));
    }

    [Fact]
    public async Task AgentContinuesPastAFailureOrAbortsOnIt()
    {
        var statuses = new List<PlanStepStatus>();
        var agent = new Agent(Backend(int.MaxValue), new AgentConfig { RetryDelayMs = 0, ContinueOnError = true });
        // Each step reports Pending and then its outcome. With ContinueOnError, step b still runs
        // after a fails.
        agent.StepStatusUpdated += (_, e) => statuses.Add(e.Step.Status);
        var result = await agent.ExecuteAsync("goal");
        Assert.Contains("成功步骤: 1", result);
        Assert.Contains("失败步骤: 1", result);
        Assert.Equal([PlanStepStatus.Pending, PlanStepStatus.Failed, PlanStepStatus.Pending, PlanStepStatus.Completed], statuses);

        var backend = Backend(int.MaxValue);
        agent = new Agent(backend, new AgentConfig { RetryDelayMs = 0 });
        // Without ContinueOnError the first failed step throws with its number and message, sets
        // the status to Failed, and step b is never prompted.
        var error = await Assert.ThrowsAsync<Exception>(() => agent.ExecuteAsync("goal"));
        Assert.Equal("步骤 1 执行失败: 断开", error.Message);
        Assert.Equal(WorkflowStatus.Failed, agent.Status);
        Assert.DoesNotContain(backend.Prompts, p => p.Contains("当前步骤：b"));
    }

    [Fact]
    public void AClonedStateKeepsItsValuesTypedAndApart()
    {
        var state = new WorkflowState { WorkflowId = "w" };
        state.Set("steps", new List<string> { "a" });
        var clone = (WorkflowState)state.Clone();
        state.Get<List<string>>("steps").Add("b");
        // Adding to the original's list after Clone leaves the clone unchanged, so the list is
        // copied, and Get<T> returns it typed.
        Assert.Equal(["a"], clone.Get<List<string>>("steps"));
    }
}
