/*
 * Records knowledge-base lookups in the active chat session. The filter wraps every kernel
 * function call and lets the call run first. When the plugin or function is recognised as the
 * knowledge base and the result text is non-empty, it reads the ID and version from the result's
 * first line. It then packs them, the "query" argument and the full result into a
 * KnowledgeBaseMessage with a fresh GUID. That message is serialized and appended to the current
 * session; the function's result itself is left unchanged.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using AI.Models;
using AI.Models.SpecialMessages;
using AI.Service;
using AI.Utils;
using Microsoft.SemanticKernel;

namespace AI.Filter;

/// <summary>
/// 知识库插件函数调用过滤器：在 QueryKnowledgeBaseAsync 执行完成后，
/// 将其返回内容（[KB-ID/Version] 头 + 参考文件列表或匹配结果）序列化为
/// 协议化的 KnowledgeBaseMessage 特殊消息，追加到当前会话，使其可
/// 参与后续 requestContext。
/// </summary>
public sealed class KnowledgeBaseStoreFilter : IFunctionInvocationFilter
{
    /// <summary>
    /// Anchored to the start of the line: "[KB-ID: abc; Version: 2]" captures "abc" and "2". The ID
    /// stops at the first ';' and the version at the first ']'.
    /// </summary>
    private static readonly Regex KbIdVersionRegex = new(
        @"^\[KB-ID:\s*([^;]+);\s*Version:\s*([^\]]+)\]",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public async Task OnFunctionInvocationAsync(
        FunctionInvocationContext context,
        Func<FunctionInvocationContext, Task> next)
    {
        // The function runs first so the filter can read its result. If it throws, the exception
        // propagates and nothing is appended.
        await next(context);

        string pluginName = context.Function.PluginName ?? string.Empty;
        string functionName = context.Function.Name ?? string.Empty;
        if (!IsKnowledgeBasePlugin(pluginName, functionName))
        {
            return;
        }

        string? result = context.Result?.ToString();
        if (string.IsNullOrEmpty(result))
        {
            return;
        }

        // If no session is current, the lookup is silently left unrecorded.
        ChatSession? session = CurrentSessionContext.Current;
        if (session == null)
        {
            return;
        }

        string? query = GetQueryFromArguments(context.Arguments);
        var (id, version) = ParseKbIdAndVersion(result);
        var kbMsg = new KnowledgeBaseMessage
        {
            Id = Guid.NewGuid().ToString(),
            KnowledgeId = id,
            Version = version,
            TopicKey = string.Empty,
            Query = query ?? string.Empty,
            RawContent = result
        };

        string yaml = SpecialMessageSerializer.Serialize(kbMsg);
        session.AppendSpecialEntry("KnowledgeBase", yaml);
    }

    private static bool IsKnowledgeBasePlugin(string pluginName, string functionName)
    {
        // Either match is enough, ignoring case, so any function in a plugin named "KnowledgeBase"
        // qualifies.
        return string.Equals(pluginName, "KnowledgeBase", StringComparison.OrdinalIgnoreCase)
            || string.Equals(functionName, "QueryKnowledgeBaseAsync", StringComparison.OrdinalIgnoreCase);
    }

    private static string? GetQueryFromArguments(KernelArguments? arguments)
    {
        if (arguments == null)
        {
            return null;
        }

        // Only the exact "query" key is read. If it is missing, the message stores an empty query.
        if (arguments.TryGetValue("query", out object? queryObj))
        {
            return queryObj?.ToString();
        }

        return null;
    }

    private static (string Id, string Version) ParseKbIdAndVersion(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return ("unknown", "1");
        // Only the text before the first newline is checked. A header on a later line falls back
        // to ("unknown", "1").
        string firstLine = content.IndexOf('\n') >= 0
            ? content.AsSpan(0, content.IndexOf('\n')).ToString()
            : content;
        var match = KbIdVersionRegex.Match(firstLine);
        if (!match.Success)
        {
            return ("unknown", "1");
        }

        // Both captures are trimmed, removing any spaces before ';' or ']'.
        return (match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim());
    }
}
