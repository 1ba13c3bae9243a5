/*
 * Relays each tool-call message synchronously to ToolCallReceived subscribers; with none attached,
 * the message is dropped.
 */
using AI.Interface;

namespace AI.Service;

/// <summary>
/// 消息通知服务实现
/// </summary>
public class MessageNotifier : IMessageNotifier
{
    public event EventHandler<string>? ToolCallReceived;

    /// <summary>
    /// 通知工具调用
    /// </summary>
    public void NotifyToolCall(string message)
    {
        ToolCallReceived?.Invoke(this, message);
    }
}
