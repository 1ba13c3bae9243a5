/*
 * Wraps a Semantic Kernel set up for an OpenAI-compatible chat endpoint that is read from
 * AISettings. The constructor only configures the builder and its filters. Initialize must then
 * run exactly once with an app controller: it registers the plugins and builds the Kernel. After
 * that, AskAsync and AskStreamAsync append the user's input to a ChatSession's history. They then
 * let the model call the registered plugin functions and append the reply to the same history.
 */
using System.Text;
using AI.AgentIntegration;
using AI.Filter;
using AI.Interface;
using AI.KnowledgeBase;
using AI.Plugin;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using AIChatSession = AI.Models.ChatSession;

namespace AI.Service;

/// <summary>
/// Semantic Kernel 服务封装，支持通过 Initialize 注册 Controller 延迟构建
/// </summary>
public class KernelService : AI.Interface.IChatBackend
{
    private readonly IKernelBuilder builder;
    private readonly IServiceProvider services;
    /// <summary>
    /// Set only after Initialize succeeds, so that a second Initialize is rejected instead of
    /// registering the plugins twice.
    /// </summary>
    private bool _isBuilt = false;
    /// <summary>
    /// Stays null until Build runs inside Initialize, even though it is declared non-nullable.
    /// </summary>
    public Kernel Kernel { get; private set; }
    public IChatCompletionService ChatCompletionService { get; private set; }

    /// <summary>
    /// 构造服务（仅初始化配置，不构建 Kernel）
    /// </summary>
    public KernelService(IMessageNotifier messageNotifier, IServiceProvider services)
    {
        this.services = services;
        // The settings are read once, at construction; new Uri throws if the configured endpoint
        // is not a valid absolute URI, so a bad endpoint fails here rather than at the first
        // request.
        var settings = AISettings.Load();
        builder = Kernel.CreateBuilder()
                        .AddOpenAIChatCompletion(
                             modelId: settings.ModelId,
                            endpoint: new Uri(settings.Endpoint),
                              apiKey: settings.ApiKey);

        // 注入过滤器
        builder.Services.AddSingleton(messageNotifier);
        // Two IFunctionInvocationFilter implementations are registered, and both wrap each
        // function invocation.
        builder.Services.AddSingleton<IFunctionInvocationFilter, LogFunctionFilter>();
        builder.Services.AddSingleton<IFunctionInvocationFilter, KnowledgeBaseStoreFilter>();
        builder.Services.AddSingleton<IPromptRenderFilter, LogPromptFilter>();
    }

    /// <summary>调用插件方法</summary>
    public async Task<string> InvokeAsync(string plugin, string function, KernelArguments? args = null)
    {
        // Depends on Kernel, which only Initialize sets; a missing args object becomes an empty
        // KernelArguments.
        var result = await Kernel.InvokeAsync(plugin, function, args ?? new KernelArguments());
        // Falls back to an empty string when the function result has no string form.
        return result.ToString() ?? string.Empty;
    }

    /// <summary>进行对话</summary>
    public async Task<string> AskAsync(string input, AIChatSession? session = null)
    {
        // Calling this before Initialize throws instead of failing on a null reference.
        if (Kernel == null || ChatCompletionService == null)
        {
            throw new InvalidOperationException("KernelService 尚未初始化，请先调用 Build() 方法。");
        }

        // 如果没有提供会话，创建默认会话（无超时）
        session ??= new AIChatSession();

        // 添加用户消息到会话历史
        session.AddUserMessage(input);

        // 使用会话历史获取响应
        var settings = new OpenAIPromptExecutionSettings
        {
            ToolCallBehavior = ToolCallBehavior.AutoInvokeKernelFunctions,
            Temperature = 0.3f,
            TopP = 0.9f
        };

        // AutoInvokeKernelFunctions lets the model call the registered plugin functions during
        // this single request; Semantic Kernel runs them and returns their results to the model
        // before the final reply comes back.
        var response = await ChatCompletionService.GetChatMessageContentAsync(
            session.History,
            settings,
            Kernel
        );

        // A null Content is replaced by fixed text, and that text is also stored in the history as
        // the assistant's turn.
        var assistantMessage = response.Content ?? "没有回复";

        // 添加助手消息到会话历史
        session.AddAssistantMessage(assistantMessage);

        return assistantMessage;
    }

    /// <summary>流式对话</summary>
    public async IAsyncEnumerable<string> AskStreamAsync(string input, AIChatSession? session = null)
    {
        if (Kernel == null || ChatCompletionService == null)
        {
            // In an async iterator this check runs only when enumeration starts, not when
            // AskStreamAsync is called.
            throw new InvalidOperationException("KernelService 尚未初始化，请先调用 Build() 方法。");
        }

        // 如果没有提供会话，创建默认会话（无超时）
        session ??= new AIChatSession();

        // 添加用户消息到会话历史
        session.AddUserMessage(input);

        var settings = new OpenAIPromptExecutionSettings
        {
            ToolCallBehavior = ToolCallBehavior.AutoInvokeKernelFunctions,
            Temperature = 0.3f,
            TopP = 0.9f
        };

        var fullResponse = new StringBuilder();
        await foreach (var content in ChatCompletionService.GetStreamingChatMessageContentsAsync(
            session.History,
            settings,
            Kernel))
        {
            // Every non-empty chunk is yielded and kept, newlines included, so markdown paragraphs
            // stay apart.
            if (!string.IsNullOrEmpty(content.Content))
            {
                fullResponse.Append(content.Content);
                yield return content.Content;
            }
        }

        // 流式响应结束后，将完整的助手响应添加到会话历史
        if (fullResponse.Length > 0)
        {
            session.AddAssistantMessage(fullResponse.ToString());
        }
    }

    /// <summary>初始化 AI 服务</summary>
    public void Initialize(IAppController appController)
    {
        ArgumentNullException.ThrowIfNull(appController);

        // Guards against a second call; the check comes after the null check, so a null controller
        // throws ArgumentNullException first.
        if (_isBuilt)
            throw new InvalidOperationException("Kernel 已经构建，无法重新初始化。");
        // Plugins have to be added to the builder before Build, because the Kernel is built from
        // the builder's plugin collection at that point.
        RegisterController(appController);
        Build();
        _isBuilt = true;
    }

    /// <summary>注册 Controller 及插件</summary>
    private void RegisterController(IAppController appController)
    {
        var appPlugin = new AppStatePlugin(appController);
        var githubPlugin = new GriddingPlugin(appController);
        // The knowledge base is created here and reached only through KnowledgeBasePlugin.
        var knowledgeBase = new SimpleKnowledgeBase();
        var knowledgePlugin = new KnowledgeBasePlugin(knowledgeBase);
        var importPlugin = new ImportPlugin(appController);
        // The notifier is resolved here rather than injected, because it reaches the main view
        // model, which itself needs this service.
        var formPlugin = new FormRequestPlugin(services.GetRequiredService<IFormRequestNotifier>());

        // These names are the plugin names the model sees and the ones InvokeAsync expects as its
        // plugin argument.
        builder.Plugins.AddFromObject(appPlugin, "AppState");
        builder.Plugins.AddFromObject(githubPlugin, "Gridding");
        builder.Plugins.AddFromObject(knowledgePlugin, "KnowledgeBase");
        builder.Plugins.AddFromObject(importPlugin, "Import");
        builder.Plugins.AddFromObject(formPlugin, "FormRequest");
    }

    /// <summary>私有 Build 方法，构建 Kernel 并获取 ChatCompletionService</summary>
    private void Build()
    {
        Kernel = builder.Build();
        // Resolves the chat service added by AddOpenAIChatCompletion in the constructor; AskAsync
        // and AskStreamAsync both use it.
        ChatCompletionService = Kernel.GetRequiredService<IChatCompletionService>();
    }
}
