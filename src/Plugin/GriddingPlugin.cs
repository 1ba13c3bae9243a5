/*
 * Exposes the gridding module to the model as kernel functions, each wrapping one AppAction,
 * sending it through IAppController and turning the result into a short text the model reads. The
 * Description attributes are what the model sees when it chooses and fills a call. No call order
 * is checked here, and each call is forwarded on its own.
 */
using Microsoft.SemanticKernel;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AI.AgentIntegration;
using System.Collections.Generic;
using System.Linq;

namespace AI.Plugin;
public class GriddingPlugin
{
    private readonly IAppController controller;
    public GriddingPlugin(IAppController controller)
    {
        this.controller = controller;
    }

    [KernelFunction]
    [Description("加载散点文件")]
    public async Task<string> LoadXyzFileAsync([Description("由数字组成的csv文件")] string path)
    {
        // Exceptions from the controller are not caught here, unlike in the import, preview and
        // parameter functions.
        var result = await controller.ExecuteAsync(AppAction.CreateLoadXyz(path));
        return result.Success ? "加载成功" : (result.Message ?? "加载失败");
    }

    [KernelFunction]
    [Description("获取当前已加载文件的 '可用列' 和 当前设置的 '必须列'")]
    [return: Description("由 '可用列' 和 '必须列' 组成的 json 字符串")]
    public async Task<string> GetColumnsAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleGetColumns));
        // The controller's message is returned whatever Success says, since it carries the column
        // JSON the model shows the user.
        return result.Message ?? "无法获取列信息";
    }

    [KernelFunction]
    [Description("匹配列头")]
    public async Task<string> MatchColumnsAsync([Description("用户期望的匹配方式，必须列为 key，匹配列为 value")] Dictionary<string, string> expectedColumns)
    {
        // Values are widened to object with the required column as key, so {"X": "lon"} becomes
        // {"X": (object)"lon"}.
        var param = expectedColumns.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleMatchColumns, param));
        return result.Success ? "匹配成功" : (result.Message ?? "匹配失败");
    }

    [KernelFunction]
    [Description("数据导入")]
    public async Task<string> ImportDataAsync()
    {
        try
        {
            var importResult = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleImport));
            return importResult.Success ? "导入成功" : (importResult.Message ?? "导入失败");
        }
        catch (Exception ex)
        {
            return $"导入失败: {ex.Message}";
        }
    }

    [KernelFunction]
    [Description("数据预览")]
    public async Task<string> PreviewDataAsync()
    {
        try
        {
            var previewResult = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModulePreviewData));
            return previewResult.Success ? "预览成功" : (previewResult.Message ?? "预览失败");
        }
        catch (Exception ex)
        {
            return $"预览失败: {ex.Message}";
        }
    }

    [KernelFunction]
    [Description("获取网格化参数")]
    public async Task<string> GetGriddingParametersAsync()
    {
        try
        {
            var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleGetParameters));
            return result.Message ?? "无法获取网格化参数";
        }
        catch (Exception ex)
        {
            return $"获取参数失败: {ex.Message}";
        }
    }

    [KernelFunction]
    [Description("设置网格化参数")]
    public async Task<string> SetGriddingParametersAsync([Description("网格化参数, 一个键值对 Json 对象，包含任务所需的具体参数。键为字符串，值可以是字符串、数字或布尔值。")] string parameters)
    {
        try
        {
            // Parsing only checks that the text is a JSON object, and malformed text or an array
            // throws and is reported through the catch. The raw string, not the parsed object, is
            // what gets sent under the "parameters" key.
            JObject.Parse(parameters); // 验证 JSON 格式
            var parametersDict = new Dictionary<string, object> { ["parameters"] = parameters };
            var action = AppAction.CreateAction(AppActionType.GriddingModuleSetParameters, parametersDict);
            var result = await controller.ExecuteAsync(action);
            // The controller's message wins even on success, and the fixed texts are used only
            // when it is null.
            return result.Message ?? (result.Success ? "设置参数完成" : "设置参数失败");
        }
        catch (Exception ex)
        {
            return $"设置参数失败: {ex.Message}";
        }
    }


    [KernelFunction]
    [Description("网格化")]
    public async Task<string> GridInterpolationAsync()
    {
        var result = await controller.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleRun));
        return result.Success ? $"网格化成图" : (result.Message ?? "网格化失败");
    }
}
