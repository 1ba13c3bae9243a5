/*
 * Exposes the chat session tied to the current async flow through an AsyncLocal.
 */
using System.Threading;
using AI.Models;

namespace AI.Service;

public static class CurrentSessionContext
{
    public static ChatSession? Current { get => _current.Value; set => _current.Value = value; }
    private static readonly AsyncLocal<ChatSession?> _current = new();
}
