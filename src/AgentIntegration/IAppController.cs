using System;

namespace AI.AgentIntegration
{
    /// <summary>
    /// 应用层（View/ViewModel -> Service）入口。
    /// Service 层不得引用 Avalonia UI 类型或 ViewModel，需要 UI 能力请通过此接口间接调用。
    /// </summary>
    public interface IAppController
    {
        /// <summary>
        /// Service code reaches these members only through AppControllerHolder.Instance, never
        /// through UI or ViewModel types.
        /// </summary>
        event EventHandler<AppState>? StateChanged;

        AppState GetCurrentState();

        Task<AppActionResult> ExecuteAsync(AppAction action);
    }
}
