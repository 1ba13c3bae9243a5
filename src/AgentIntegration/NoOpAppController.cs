namespace AI.AgentIntegration;

/// <summary>
/// 空操作实现 — 当 AppController 未初始化时的占位符
/// </summary>
public sealed class NoOpAppController : IAppController
{
    /// <inheritdoc/>
    public event EventHandler<AppState>? StateChanged;

    /// <inheritdoc/>
    public AppState GetCurrentState() => new();

    /// <inheritdoc/>
    public Task<AppActionResult> ExecuteAsync(AppAction action)
        => Task.FromResult(AppActionResult.Fail("未连接应用控制器"));
}
