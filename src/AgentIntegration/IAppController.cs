using AI.Models;
using AI.Models.Messages;
using System;

namespace AI.AgentIntegration
{
    /// <summary>
    /// 应用层（View/ViewModel -> Service）入口。
    /// Service 层不得引用 Avalonia UI 类型或 ViewModel，需要 UI 能力请通过此接口间接调用。
    /// </summary>
    public interface IAppController
    {
        /// <summary>
        /// Service code reaches these members only through AppControllerHolder.Instance, never
        /// through UI or ViewModel types.
        /// </summary>
        void ExecuteAgentWithConversation(ChatSnapshot conversation);
        void ExecuteAgentWithToolContinuation(ChatSnapshot conversation, Action<string>? errorCallback);
        void CancelChat(ChatSnapshot conversation);
        void Cancel(Chat chat);
        void MarkConversationCompleted(ChatSnapshot conversation);
        void StartChatInSession(string topicKey, string agentKey);
        void TriggerAgent(string topicKey, ChatMessageItem targetMessage);
        void TriggerAgentByName(string topicKey, string agentName);
        void ClearSession(ChatSessionSnapshot session);
        void StartQuiz();
        void SwitchToChatSessionWithFirstChat(string topicKey);
        void DeleteChatSession(ChatSessionSnapshot session);
        void SwitchChatStatus(ChatStatus newStatus);
        void RegisterAssistantMessageUpdatedCallback(ChatSnapshot conversation, Action<string, string> callback);
        /// <summary>
        /// Because message is dynamic, member access on it is bound at runtime, so a missing member
        /// fails only when called.
        /// </summary>
        void ExtractContentAndReasoningFromMessage(dynamic message, string conversationId, bool isUserMessage, string topicKey);
        void SynchronizeActiveSessionMessagesFromChat(ChatSnapshot chat, ChatSessionSnapshot chatSession);
        string GetChatSessionContextContent(ChatSnapshot chat);
    }
}
