/*
 * Turns a goal into a Plan with one chat request, made on a session seeded with a planning system
 * prompt. The reply is parsed in three tiers: first a JSON object with a "steps" array of
 * descriptions, then numbered or bulleted lines, and otherwise the whole trimmed reply as a single
 * step. Steps are numbered 1, 2, 3 in the order they are found.
 */
using AI.Interface;
using AI.Models;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AI.Workflow;

public class Planner
{
    private readonly IChatBackend _chatBackend;
    private readonly ChatSession _planningSession;

    public Planner(IChatBackend chatBackend)
    {
        _chatBackend = chatBackend;
        _planningSession = new ChatSession(null, null);
        // The session lives as long as the Planner, so repeated PlanAsync calls on one instance
        // share it; Agent creates a new Planner for each run.
        _planningSession.History.AddSystemMessage(GetPlanningPrompt());
    }

    public async Task<Plan> PlanAsync(string goal)
    {
        var plan = new Plan 
        { 
            Goal = goal 
        };

        try
        {
            var prompt = $"请为以下任务制定详细的执行计划：\n\n任务：{goal}\n\n请将任务分解为具体的步骤，每个步骤应该是可执行的、明确的。";

            // Exceptions from the backend reach the caller unchanged.
            var response = await _chatBackend.AskAsync(prompt, _planningSession);
            ParsePlanFromResponse(response, plan);
        }
        catch (Exception)
        {
            throw;
        }

        return plan;
    }
    
    /// <summary>
    /// JSON is tried before the list format; an empty steps array still counts as a JSON success
    /// and gives a plan with no steps.
    /// </summary>
    private void ParsePlanFromResponse(string response, Plan plan)
    {
        if (TryParseJsonPlan(response, plan))
        {
            return;
        }

        if (TryParseListPlan(response, plan))
        {
            return;
        }

        plan.Steps.Add(new PlanStep
        {
            Order = 1,
            Description = response.Trim()
        });
    }
    
    private bool TryParseJsonPlan(string response, Plan plan)
    {
        try
        {
            // Greedy match from the first { to the last }, so prose around a single JSON object is
            // ignored, while two separate objects are captured as one span that fails to parse and
            // falls through to list parsing.
            var jsonMatch = Regex.Match(response, @"\{[\s\S]*\}");
            if (!jsonMatch.Success) return false;
            using var json = System.Text.Json.JsonDocument.Parse(jsonMatch.Value);
            var root = json.RootElement;
            
            // A parsed object without a "steps" array returns false with nothing added.
            if (root.TryGetProperty("steps", out var steps) && steps.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                var order = 1;
                foreach (var stepElement in steps.EnumerateArray())
                {
                    var step = new PlanStep
                    {
                        Order = order++
                    };

                    // A step element without "description" throws, and the catch turns that into a
                    // JSON parse failure. Steps added before that point are removed there, so the
                    // list parser starts from an empty plan.
                    var desc = stepElement.GetProperty("description");
                    step.Description = desc.GetString() ?? string.Empty;
                    plan.Steps.Add(step);
                }
                return true;
            }
        }
        catch
        {
            plan.Steps.Clear();
        }

        return false;
    }
    
    private bool TryParseListPlan(string response, Plan plan)
    {
        var patterns = new[]
        {
            @"^\s*(\d+)\.\s+(.+)$",
            @"^\s*[-*]\s+(.+)$",
            @"^\s*(\d+)\)\s+(.+)$"
        };

        // Splitting on \n leaves any \r at the end of a line, which Trim removes before matching.
        var lines = response.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var order = 1;

        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();
            if (string.IsNullOrWhiteSpace(trimmedLine)) continue;

            foreach (var pattern in patterns)
            {
                var match = Regex.Match(trimmedLine, pattern);
                if (match.Success)
                {
                    // The numbered patterns have three groups, so group 2 holds the text; the
                    // bullet pattern has two, so group 1 does.
                    var description = match.Groups.Count > 2 ? match.Groups[2].Value : match.Groups[1].Value;
                    // Numbers written in the reply are ignored: "3. a" and "7. b" become steps 1
                    // and 2, and lines matching no pattern, such as headings, are skipped.
                    plan.Steps.Add(new PlanStep
                    {
                        Order = order++,
                        Description = description.Trim()
                    });
                    break;
                }
            }
        }

        return plan.Steps.Count > 0;
    }
    
    /// <summary>
    /// The prompt asks for the same JSON shape that TryParseJsonPlan reads, with a numbered list as
    /// the second choice.
    /// </summary>
    private string GetPlanningPrompt()
    {
        return """
            你是一个专业的任务规划专家，擅长将复杂任务分解为清晰、可执行的步骤序列。
            
            【核心职责】
            将用户提出的任务目标分解为一系列有序、可执行的步骤，确保每个步骤都有明确的目标和可衡量的结果。
            
            【规划原则】
            1. **原子性**：每个步骤应该是独立的、可单独执行的最小任务单元
            2. **顺序性**：步骤之间必须有清晰的逻辑顺序和依赖关系
            3. **可执行性**：每个步骤的描述应该具体、明确，能够直接指导执行
            4. **完整性**：确保所有必要的步骤都被包含，不遗漏关键环节
            5. **可验证性**：每个步骤完成后应该有明确的验证标准
            
            【步骤描述要求】
            - 使用动词开头，明确表达要执行的动作（如："加载文件"、"验证数据"、"生成报告"）
            - 包含必要的上下文信息（如："从指定路径加载 XYZ 文件"）
            - 避免模糊表述，使用具体、可操作的语言
            - 每个步骤描述控制在 20-50 字之间
            
            【输出格式】
            优先使用 JSON 格式，结构如下：
            {
              "steps": [
                {"description": "步骤1的详细描述"},
                {"description": "步骤2的详细描述"},
                ...
              ]
            }
            
            如果无法返回 JSON，请使用编号列表格式：
            1. 步骤1的详细描述
            2. 步骤2的详细描述
            ...
            
            【注意事项】
            - 不要创建过于细碎的步骤，也不要创建过于宏大的步骤
            - 考虑步骤之间的依赖关系，确保顺序合理
            - 如果任务涉及多个阶段，可以按阶段组织步骤
            - 对于需要用户输入或确认的步骤，明确标注
            """;
    }
}
