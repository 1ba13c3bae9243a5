/*
 * Tags one method with the single AppActionType it handles. AllowMultiple is false, so a method
 * carries at most one tag, and Inherited is false, so overrides do not inherit it.
 */
using Avalonia.Controls;
using AI.ViewModels;

namespace AI.AgentIntegration
{
    /// <summary>
    /// AI 操作协议的路由 Attribute 标记
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ActionHandlerAttribute(AppActionType actionType) : Attribute
    {
        public AppActionType ActionType { get; } = actionType;
    }
}
