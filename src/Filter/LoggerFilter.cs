using Microsoft.SemanticKernel;

namespace AI.Filter;

public sealed class LogFunctionFilter : IFunctionInvocationFilter
{
    public async Task OnFunctionInvocationAsync(FunctionInvocationContext context, Func<FunctionInvocationContext, Task> next)
    {
        _ = context.Function.Name;
        _ = context.Function.PluginName;
        
        // next must be awaited for the function to run, and Result is only available after it
        // returns.
        await next(context);
        
        // Result may be null, which is why the length is only read for non-empty text.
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
