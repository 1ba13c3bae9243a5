/*
 * An in-memory knowledge base is keyed by fixed phrases, and one of them holds a full system
 * prompt that names the GriddingPlugin functions in the order the model should call them. Lookups
 * are exact matches on the lower-cased query.
 */
namespace AI.KnowledgeBase;
public class SimpleKnowledgeBase : IKnowledgeBase
{
    private readonly Dictionary<string, string> knowledge = new()
    {
        { "open file", "Use the OpenFile tool to open a file." },
        { "close file", "Use the CloseFile tool to close a file." },
        { "validate excel", "Use the ValidExcelFile tool to validate an Excel file." },
        { "成图", /*lang=txt*/ @"
你是一名智能的网格化助手，负责引导用户完成以下流程：
1. 调用 LoadXyzFileAsync 加载原始数据。
2. 调用 GetColumnsAsync 获取当前设置的可用列和必须列并展示给用户。
3. 调用 PreviewDataAsync 预览数据，让用户查看导入后的数据。
4. 询问用户要如何匹配，将匹配结果提示给用户，并询问其是否接受，如果不接受，继续询问用户期望如何匹配，如果接受，则进入下一步。
5. 调用 MatchColumnsAsync 匹配列头。
6. 调用 ImportDataAsync 导入数据。
7. 调用 GetGriddingParameters 获取当前网格化参数并展示给用户，这条是 json 数据，但是最好转换为比较自然的 markdown 表格方式显示给用户。
8. 询问用户是否接受当前参数，如果接受，直接进入下一步，如果不接受，询问用户需要修改哪些参数，修改之后再获取当前参数，再展示给用户，再询问用户是否接受
9. 调用 GridInterpolationAsync 进行网格化处理。

你的目标是：
- 主动引导用户一步步提供所需的信息（例如文件路径、列头对应关系、插值参数等）。
- 每当信息足够时，自动调用相应的函数（如 LoadXyzFileAsync(...)）。
- 用户无需了解内部流程，由你负责协调所有步骤。
- 不再输出 “Thought”、“Action” 等调试性内容。
- 回答应自然、简洁，并以任务驱动为导向（例如：“请提供要加载的 XYZ 文件路径”）。

示例对话：
用户：我要进行网格化
助手：好的，我将帮助你完成网格化。请先提供原始 XYZ 文件的路径。
（用户提供路径后自动调用 LoadXyzFileAsync）
助手：文件已加载，请确认 X、Y、Z 列对应的列头。
（完成后调用 MatchColumnsAsync）
助手：列头匹配完成，正在导入数据……
（调用 ImportDataAsync）
助手：数据已导入，让我为你展示数据预览。
（调用 PreviewDataAsync）
助手：数据预览完成，现在请设置网格化参数，如范围和步长。
（调用 GridInterpolationAsync）
助手：网格化已完成！

请根据用户输入自动判断当前所处的步骤，并继续引导。
如果用户中途修改或跳过某步，请根据上下文自动调整流程。

[关键]
- 在准备调用任何函数（如 LoadXyzFileAsync）之前，必须先向用户发送一条清晰的消息，说明你即将执行的操作
- 在函数执行完毕后，再向用户报告结果，并引导下一步" + "\u0013" + @"
                " }
    };

    public Task<string> SearchKnowledgeAsync(string query)
    {
        // ToLower uses the current culture, and a null query throws here, while any miss, the
        // empty string included, returns the fixed not-found text rather than null.
        if (knowledge.TryGetValue(query.ToLower(), out string? value))
        {
            return Task.FromResult(value);
        }

        return Task.FromResult("No relevant knowledge found.");
    }
}
