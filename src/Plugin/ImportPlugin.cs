/*
 * Exposes well point and well curve import to the language model. Each function wraps the path in
 * an app action and runs it through the controller.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using AI.AgentIntegration;
using Microsoft.SemanticKernel;

namespace AI.Plugin;

/// <summary>
/// SK 插件包装器，将数据导入功能暴露给 LLM
/// </summary>
public class ImportPlugin
{
    private readonly IAppController controller;

    public ImportPlugin(IAppController controller)
        => this.controller = controller;

    [KernelFunction]
    [Description("从指定路径导入井点数据")]
    public async Task<string> ImportWellPointsAsync(
        [Description("井点数据文件路径")] string path)
    {
        var result = await controller.ExecuteAsync(AppAction.CreateImportWellPoints(path));
        // On success the controller's message is dropped. On failure its message is returned, or a
        // fixed fallback text when the message is null.
        return result.Success ? "井点导入成功" : result.Message ?? "井点导入失败";
    }

    [KernelFunction]
    [Description("从指定路径导入井曲线数据")]
    public async Task<string> ImportWellCurvesAsync(
        [Description("井曲线数据文件路径")] string path)
    {
        var result = await controller.ExecuteAsync(AppAction.CreateImportWellCurves(path));
        return result.Success ? "曲线导入成功" : result.Message ?? "曲线导入失败";
    }
}
