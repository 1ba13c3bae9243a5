namespace AI.Interface;

/// <summary>
/// 表单请求通知接口 — Agent Tool 通过此接口触发 UI 创建表单消息
/// </summary>
public interface IFormRequestNotifier
{
    /// <summary>
    /// 请求创建指定表单
    /// </summary>
    void RequestForm(string formId);
}
