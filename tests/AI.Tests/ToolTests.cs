/*
 * Exercises the tool plugins behind the chat backend. Some tests send a chat message that names a
 * plugin function with JSON arguments, then check the bubbles, history and stored entries that
 * result. Others call KernelService.InvokeAsync directly through Invoke, checking the returned
 * strings and the state the host reports through AppControllerHolder.Instance. The Gridding test
 * follows load, column match, import, preview, parameters and interpolation in the order each step
 * depends on the one before. The last test uses a bare HostAppController to check that an action
 * it has no handler for is refused without raising StateChanged.
 */
using AI.AgentIntegration;
using AI.Interface;
using AI.Models;
using AI.Models.Store;
using AI.Service;
using AI.Utils;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Xunit;
using static AI.Tests.TestData;

namespace AI.Tests;

public class ToolTests
{
    /// <summary>
    /// The cast to KernelService only holds while Chat uses its default backend; a Chat built with
    /// a FakeBackend would throw InvalidCastException here.
    /// </summary>
    private static Task<string> Invoke(Chat chat, string plugin, string function, KernelArguments? arguments = null)
        => ((KernelService)chat.Services.GetRequiredService<IChatBackend>()).InvokeAsync(plugin, function, arguments);

    [AvaloniaFact]
    public async Task AToolCallShowsAsAToolBubbleAndItsResultIsQuoted()
    {
        var chat = new Chat();
        // The doubled braces in the interpolated string emit literal braces, so the message reads
        // like Gridding-LoadXyzFileAsync {"path":"…"}.
        await chat.SendAsync($"Gridding-LoadXyzFileAsync {{\"path\":\"{Points}\"}}");
        // Runs the UI-thread jobs still queued after the send, so bubbles posted to the dispatcher
        // are in place before the assertions.
        Dispatcher.UIThread.RunJobs();

        var messages = chat.ViewModel.ChatMessages;
        // The AI bubble quotes the tool's return value, and the Tool bubble after it names the
        // function without its Async suffix.
        Assert.Equal("工具返回：加载成功", messages[1].Message);
        Assert.Equal((AuthorType.Tool, "Gridding-LoadXyzFile"), (messages[2].Author, messages[2].Message));
        Assert.Equal((AuthorRole.System, AppPrompt.InteractiveGuidePrompt), (chat.Current.History[0].Role, chat.Current.History[0].Content));
        // The history begins with the system prompt, yet the store holds only two entries, so the
        // history is more than the stored entries.
        Assert.Equal(2, chat.Current.Store.Count);

        await chat.SendAsync("AppState-DescribeStateAsync");
        Assert.StartsWith("工具返回：当前视图: ", chat.ViewModel.ChatMessages[^2].Message);
        // The host records the last command under its action name, so the earlier load is still
        // visible after this describe call.
        Assert.Equal("GriddingModuleLoadXyz", AppControllerHolder.Instance!.GetCurrentState().Agent.LastCommand);
    }

    [AvaloniaFact]
    public async Task AKnowledgeBaseAnswerIsStoredForLaterRequests()
    {
        var chat = new Chat();
        await chat.SendAsync("KnowledgeBase-QueryKnowledgeBaseAsync {\"query\":\"成图\"}");

        // The knowledge-base result is stored as a Special entry right after the user's text, with
        // the query in its YAML payload.
        var entry = Assert.IsType<SpecialConversationEntry>(chat.Current.Store.Entries[1]);
        Assert.Equal(SpecialMessageTypes.KnowledgeBase, entry.Type);
        Assert.Contains("query: 成图", entry.Payload);
        // A Chat over the same folder shows two bubbles and rebuilds the entry in the history as a
        // reference line that carries the retrieved text.
        var reloaded = new Chat(chat.Directory);
        Assert.Equal(2, reloaded.ViewModel.ChatMessages.Count);
        Assert.Contains(reloaded.Current.History, m => m.Content!.StartsWith("[来自知识库的参考]") && m.Content.Contains("LoadXyzFileAsync"));
    }

    [AvaloniaFact]
    public async Task GriddingRunsFromLoadToGrid()
    {
        var chat = new Chat();
        // Appending a suffix gives a path that does not exist.
        Assert.Contains("文件不存在", await Invoke(chat, "Gridding", "LoadXyzFile", new() { ["path"] = Points + ".missing" }));
        Assert.Equal("加载成功", await Invoke(chat, "Gridding", "LoadXyzFile", new() { ["path"] = Points }));
        Assert.Equal("{\"可用列\":[\"east\",\"north\",\"depth\",\"name\"],\"必须列\":[\"X\",\"Y\",\"Z\"]}", await Invoke(chat, "Gridding", "GetColumns"));
        // Import is refused until columns are matched, because each step needs the one before it.
        Assert.Equal("尚未匹配列头", await Invoke(chat, "Gridding", "ImportData"));
        // One target column missing from the file rejects the whole mapping; the valid mapping
        // after it is accepted.
        Assert.Equal("可用列中没有 depth2", await Invoke(chat, "Gridding", "MatchColumns", new() { ["expectedColumns"] = "{\"X\":\"east\",\"Y\":\"north\",\"Z\":\"depth2\"}" }));
        Assert.Equal("匹配成功", await Invoke(chat, "Gridding", "MatchColumns", new() { ["expectedColumns"] = "{\"X\":\"east\",\"Y\":\"north\",\"Z\":\"depth\"}" }));
        Assert.Equal("导入成功", await Invoke(chat, "Gridding", "ImportData"));
        // The points file yields 4 points, and one row is skipped.
        Assert.Equal("已导入 4 个点（跳过 1 行）", AppControllerHolder.Instance!.GetCurrentState().Agent.LastResult);
        Assert.Equal("预览成功", await Invoke(chat, "Gridding", "PreviewData"));
        Assert.Contains("\"成图算法\"", await Invoke(chat, "Gridding", "GetGriddingParameters"));
        // A count parameter given a non-numeric value fails validation, and nothing is reported as
        // updated.
        Assert.Equal("参数 网格列数 必须是正数", await Invoke(chat, "Gridding", "SetGriddingParameters", new() { ["parameters"] = "{\"网格列数\": \"many\"}" }));
        // A bare number and an object with a value field are both accepted, and the reply names
        // the updated parameters in the order given.
        Assert.Equal("已更新参数：网格列数、网格行数", await Invoke(chat, "Gridding", "SetGriddingParameters", new() { ["parameters"] = "{\"网格列数\": 5, \"网格行数\": {\"value\": 4}}" }));
        Assert.Equal("网格化成图", await Invoke(chat, "Gridding", "GridInterpolation"));
        // The 5×4 grid shows the interpolation used the parameters set above.
        Assert.Equal("网格化完成：5×4 网格，Z 范围 10 ~ 40", AppControllerHolder.Instance.GetCurrentState().Agent.LastResult);
    }

    [AvaloniaFact]
    public async Task AppStateFollowsTheActions()
    {
        var chat = new Chat();
        // AppControllerHolder.Instance is one static host, so closing every file first clears what
        // earlier tests left open.
        await Invoke(chat, "AppState", "CloseAllFiles");
        Assert.Equal("当前视图: Home, 活动标签: 无, 未保存: False", await Invoke(chat, "AppState", "DescribeState"));
        // A missing path comes back as a serialized result with Success false instead of an
        // exception.
        Assert.Contains("\"Success\": false", await Invoke(chat, "AppState", "OpenFile", new() { ["path"] = "/no/such/file.csv" }));
        await Invoke(chat, "AppState", "OpenFile", new() { ["path"] = Points });
        await Invoke(chat, "AppState", "OpenFile", new() { ["path"] = Wells });
        // Tabs are named by file name, so this makes points.csv active even though wells.csv was
        // opened last.
        await Invoke(chat, "AppState", "SwitchTab", new() { ["tab"] = "points.csv" });
        await Invoke(chat, "AppState", "AddLegend");
        await Invoke(chat, "AppState", "Navigate", new() { ["view"] = "Map" });

        var snapshot = Newtonsoft.Json.Linq.JObject.Parse(await Invoke(chat, "AppState", "GetSnapshot"));
        Assert.Equal("points.csv", (string?)snapshot["UI"]!["ActiveTab"]);
        Assert.Equal(["points.csv", "wells.csv"], snapshot["UI"]!["OpenTabs"]!.Values<string>());
        Assert.Equal("csv", (string?)snapshot["File"]!["FileType"]);
        Assert.Equal("当前视图: Map, 活动标签: points.csv, 未保存: True", await Invoke(chat, "AppState", "DescribeState"));
        // Back, save and close then give Home, no unsaved changes, and wells.csv as the remaining
        // active tab.
        await Invoke(chat, "AppState", "NavigateBack");
        await Invoke(chat, "AppState", "SaveAll");
        await Invoke(chat, "AppState", "CloseFile");
        Assert.Equal("当前视图: Home, 活动标签: wells.csv, 未保存: False", await Invoke(chat, "AppState", "DescribeState"));
    }

    [AvaloniaFact]
    public async Task WellsImportFromAFile()
    {
        var chat = new Chat();
        Assert.Equal("井点导入成功", await Invoke(chat, "Import", "ImportWellPoints", new() { ["path"] = Wells }));
        Assert.Equal("已导入 2 条井点记录（wells.csv，列：well, x, y）", AppControllerHolder.Instance!.GetCurrentState().Agent.LastResult);
        Assert.StartsWith("文件不存在", await Invoke(chat, "Import", "ImportWellCurves", new() { ["path"] = "/no/curves.las" }));
    }

    [Fact]
    public async Task AnActionWithoutAHandlerIsRefused()
    {
        // A new controller rather than the shared one, and a plain Fact, since it needs no UI or
        // shared state.
        var host = new HostAppController();
        AppState? changed = null;
        host.StateChanged += (_, state) => changed = state;

        var result = await host.ExecuteAsync(AppAction.CreateAction(AppActionType.Exit));

        Assert.False(result.Success);
        Assert.Equal("宿主程序不支持该操作：Exit", result.Message);
        // The refused action raises no StateChanged; the handled Refresh raises it with its
        // command name.
        Assert.Null(changed);
        Assert.True((await host.ExecuteAsync(AppAction.CreateAction(AppActionType.Refresh))).Success);
        Assert.Equal("Refresh", changed!.Agent.LastCommand);
    }
}
