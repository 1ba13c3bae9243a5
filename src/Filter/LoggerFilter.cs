/*
 * Semantic Kernel filters wrap plugin calls and prompt rendering, and the function filter reports
 * each tool call to the chat through IMessageNotifier before the call runs.
 */
using AI.Interface;
using Microsoft.SemanticKernel;

namespace AI.Filter;

public sealed class LogFunctionFilter(IMessageNotifier messageNotifier) : IFunctionInvocationFilter
{
    public async Task OnFunctionInvocationAsync(FunctionInvocationContext context, Func<FunctionInvocationContext, Task> next)
    {
        // Each call is shown in the chat as "Plugin-Function", the name the model calls it by.
        messageNotifier.NotifyToolCall($"{context.Function.PluginName}-{context.Function.Name}");
        
        // Awaiting next runs the function and any later filters, and because the notice above is
        // sent first, it appears even if the call throws.
        await next(context);
        
        var result = context.Result?.ToString();
        if (!string.IsNullOrEmpty(result))
        {
            _ = result.Length;
        }
    }
}

public sealed class LogPromptFilter : IPromptRenderFilter
{
    public async Task OnPromptRenderAsync(PromptRenderContext context, Func<PromptRenderContext, Task> next)
    {
        await next(context);
    }
}
