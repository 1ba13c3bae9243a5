using AI.AgentIntegration;
using AI.Models;

namespace AI.Interface;

/// <summary>
/// 聊天后端接口 — 规划器、执行器和主视图模型通过此接口与模型对话
/// </summary>
public interface IChatBackend
{
    /// <summary>
    /// 注册应用控制器并构建 Kernel，只能调用一次
    /// </summary>
    void Initialize(IAppController appController);

    /// <summary>
    /// 进行对话，返回完整回复
    /// </summary>
    Task<string> AskAsync(string input, ChatSession? session = null);

    /// <summary>
    /// 流式对话，逐段返回回复
    /// </summary>
    IAsyncEnumerable<string> AskStreamAsync(string input, ChatSession? session = null);
}
