namespace AI.Interface;

/// <summary>
/// 消息通知接口 — 模型调用工具时通知界面
/// </summary>
public interface IMessageNotifier
{
    event EventHandler<string>? ToolCallReceived;

    void NotifyToolCall(string message);
}
