/*
 * Defines the message an agent uses to drive the app: an AppActionType plus a name-to-value
 * parameter map. AppActionResult is the reply it gets back. The static helpers build actions for
 * common cases, each putting its one argument under a fixed key.
 */
using Microsoft.Extensions.DependencyInjection;

namespace AI.AgentIntegration
{
    /// <summary>
    /// 一个完整的“动作协议” — AI Agent 用来操纵系统
    /// </summary>
    public class AppAction
    {
        /// <summary>
        /// 动作类型
        /// </summary>
        public AppActionType Action { get; set; }

        /// <summary>
        /// 可选参数：
        /// - OpenFile: "path"
        /// </summary>
        public Dictionary<string, object?> Parameters { get; set; } = [];

        /// <summary>
        /// A null parameters argument becomes an empty dictionary, so actions built here never have
        /// a null Parameters.
        /// </summary>
        public static AppAction CreateAction(AppActionType type, Dictionary<string, object?>? parameters = null)
            => new() { Action = type, Parameters = parameters ?? [] };

        /// <summary>
        /// Builds a one-entry map. For example, CreateLoadXyz("a.xyz") yields GriddingModuleLoadXyz
        /// with Parameters {"path": "a.xyz"}.
        /// </summary>
        public static AppAction CreateAction(AppActionType type, string name, object? value)
            => new() { Action = type, Parameters = new() { [name] = value } };

        public static AppAction CreateLoadXyz(string path)
            => CreateAction(AppActionType.GriddingModuleLoadXyz, "path", path);

        public static AppAction CreateImportWellPoints(string path)
            => CreateAction(AppActionType.ImportWellPoints, "path", path);

        public static AppAction CreateImportWellCurves(string path)
            => CreateAction(AppActionType.ImportWellCurves, "path", path);

        public static AppAction CreateOpenFile(string path)
            => CreateAction(AppActionType.OpenFile, "path", path);

        /// <summary>
        /// The whole parameter set travels as one string under the key "parameters".
        /// </summary>
        public static AppAction CreateSetParameters(string parameters)
            => CreateAction(AppActionType.GriddingModuleSetParameters, "parameters", parameters);
    }

    /// <summary>
    /// Action 执行结果（便于 AI 得知操作是否成功）
    /// </summary>
    public class AppActionResult
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public object? Data { get; set; }

        /// <summary>
        /// Data defaults to null when only a message is given.
        /// </summary>
        public static AppActionResult Sucess(string message, object? data = null)
            => new() { Success = true, Message = message, Data = data };

        /// <summary>
        /// A failure carries a message only, and Data stays null.
        /// </summary>
        public static AppActionResult Fail(string message)
            => new() { Success = false, Message = message };
    }
}
