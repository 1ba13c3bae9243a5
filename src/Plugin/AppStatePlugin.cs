/*
 * Exposes application state and commands to the chat model as Semantic Kernel functions. Every
 * call goes through the injected IAppController. The three query methods read the current state
 * synchronously and wrap the text in a completed task. Every other method builds an AppAction,
 * awaits the controller's ExecuteAsync and returns the result as indented JSON. Results and errors
 * therefore reach the model in whatever shape the controller reports them.
 */
using System.ComponentModel;
using AI.AgentIntegration;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;

namespace AI.Plugin;

public class AppStatePlugin
{
    /// <summary>
    /// The only dependency; the plugin itself holds no state between calls.
    /// </summary>
    private readonly IAppController controller;

    /// <summary>
    /// The controller is stored without a null check, so a null one fails only on the first
    /// function call.
    /// </summary>
    public AppStatePlugin(IAppController controller)
    {
        this.controller = controller;
    }

    /// <summary>
    /// KernelFunction makes the method callable as a tool, and the Description text is the metadata
    /// the model sees when choosing tools, so editing it changes how the model picks this function.
    /// </summary>
    [KernelFunction]
    [Description("获取当前应用状态的 JSON 快照")]
    public Task<string> GetSnapshotAsync()
    {
        // Returns the whole state as JSON, whereas GetOpenTabsAsync serializes only one part of
        // it.
        return Task.FromResult(controller.GetCurrentState().ToJson(true));
    }

    [KernelFunction]
    [Description("获取所有打开的标签页列表")]
    public Task<string> GetOpenTabsAsync()
    {
        var state = controller.GetCurrentState();
        // Only state.UI.OpenTabs is serialized, with Newtonsoft's indented formatting, so the
        // model sees the tab list without the rest of the state.
        return Task.FromResult(JsonConvert.SerializeObject(state.UI.OpenTabs, Formatting.Indented));
    }

    [KernelFunction]
    [Description("输出当前状态摘要")]
    public Task<string> DescribeStateAsync()
    {
        var state = controller.GetCurrentState();
        // Returns plain text instead of JSON; with no active tab (an empty name) it reports a fixed
        // placeholder in place of the tab name.
        return Task.FromResult(
            $"当前视图: {state.Navigation.CurrentView}, " +
            $"活动标签: {(string.IsNullOrEmpty(state.UI.ActiveTab) ? "无" : state.UI.ActiveTab)}, " +
            $"未保存: {state.File.HasUnsavedChanges}");
    }

    [KernelFunction]
    [Description("打开新文件")]
    public async Task<string> OpenFileAsync(string path)
    {
        // The path is handed to AppAction.CreateOpenFile as given, with no checks here; whether
        // the file exists is left to the controller, and its answer comes back in the serialized
        // result.
        var result = await controller.ExecuteAsync(AppAction.CreateOpenFile(path));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("关闭当前活动文件")]
    public async Task<string> CloseFileAsync()
    {
        // Parameterless commands such as this one use CreateAction with only an action type; the
        // plugin never inspects the result before returning it.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.CloseFile));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("关闭所有文件")]
    public async Task<string> CloseAllFilesAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.CloseAllFiles));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("保存当前文件")]
    public async Task<string> SaveFileAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.SaveFile));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("保存所有文件")]
    public async Task<string> SaveAllAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.SaveAll));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("重新加载文件")]
    public async Task<string> ReloadFileAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.ReloadFile));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("切换标签页")]
    public async Task<string> SwitchTabAsync(string tab)
    {
        // Parameters travel in a dictionary under a string key, here "tab", so renaming the key
        // changes what the action carries even though the method signature stays the same.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.SwitchTab, new Dictionary<string, object?> { ["tab"] = tab }));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("导航到指定视图")]
    public async Task<string> NavigateAsync(string view)
    {
        // The target view arrives from the model as free text under the key "view" and is not
        // checked against known views here.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.Navigate, new Dictionary<string, object?> { ["view"] = view }));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("后退导航")]
    public async Task<string> NavigateBackAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.NavigateBack));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("前进导航")]
    public async Task<string> NavigateForwardAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.NavigateForward));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("设置应用忙碌状态")]
    public async Task<string> SetBusyAsync(bool isBusy)
    {
        // The bool is boxed into the object-valued dictionary under "isBusy"; the same pattern
        // covers every parameterized action.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.SetBusy, new Dictionary<string, object?> { ["isBusy"] = isBusy }));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("刷新当前视图")]
    public async Task<string> RefreshAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.Refresh));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("退出程序")]
    public async Task<string> ExitAsync()
    {
        // The result is serialized after the awaited exit action returns, so a reply is produced
        // only if ExecuteAsync completes.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.Exit));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("撤销操作")]
    public async Task<string> UndoAsync()
    {
        // Undo and Redo differ only in the action type they send.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.Undo));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("重做操作")]
    public async Task<string> RedoAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.Redo));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("添加比例尺")]
    public async Task<string> AddScaleBarAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.AddScaleBar));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }

    [KernelFunction]
    [Description("添加图例")]
    public async Task<string> AddLegendAsync()
    {
        // Like AddScaleBarAsync, this takes no placement parameters, so anything it needs must
        // come from the controller's own state.
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.AddLegend));
        return JsonConvert.SerializeObject(result, Formatting.Indented);
    }
}
