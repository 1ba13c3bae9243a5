/*
 * Keeps chat sessions in a dictionary keyed by session Id, together with a pointer to the current
 * session. Both are guarded by one lock object. Mutating calls raise SessionsChanged when the set
 * of sessions changes and CurrentSessionChanged when the current pointer moves. CreateSession both
 * adds a session and makes it current, whereas AddSession only adds one.
 */
using AI.Models;

namespace AI.Service;

/// <summary>
/// 聊天会话管理器 - 管理多个会话的生命周期
/// </summary>
public class ChatSessionManager
{
    /// <summary>
    /// Keyed by ChatSession.Id, so adding a session whose Id is already present replaces the
    /// earlier entry.
    /// </summary>
    private readonly Dictionary<string, ChatSession> _sessions = new();
    private readonly object _lock = new();
    private ChatSession? _currentSession;

    /// <summary>
    /// 会话列表变更事件
    /// </summary>
    public event EventHandler? SessionsChanged;

    /// <summary>
    /// 当前会话变更事件
    /// </summary>
    public event EventHandler<ChatSession>? CurrentSessionChanged;

    /// <summary>
    /// 获取所有会话列表
    /// </summary>
    public IEnumerable<ChatSession> GetAllSessions()
    {
        lock (_lock)
        {
            // ToList copies the sessions, most recently updated first, so callers can iterate
            // after the lock is released.
            return _sessions.Values.OrderByDescending(s => s.UpdatedAt).ToList();
        }
    }

    /// <summary>
    /// 根据 ID 获取会话
    /// </summary>
    public ChatSession? GetSession(string sessionId)
    {
        lock (_lock)
        {
            return _sessions.TryGetValue(sessionId, out var session) ? session : null;
        }
    }

    /// <summary>
    /// 当前活动会话
    /// </summary>
    public ChatSession? CurrentSession
    {
        get
        {
            lock (_lock)
            {
                return _currentSession;
            }
        }
        set
        {
            lock (_lock)
            {
                // Sessions are compared by reference; assigning the current session again raises
                // no event, and assigning null raises the event with a null argument. The handler
                // runs while the lock is held.
                if (_currentSession != value)
                {
                    _currentSession = value;
                    CurrentSessionChanged?.Invoke(this, value!);
                }
            }
        }
    }

    /// <summary>
    /// 创建新会话
    /// </summary>
    public ChatSession CreateSession(string? title = null)
    {
        var session = new ChatSession(title: title);
        lock (_lock)
        {
            _sessions[session.Id] = session;
        }
        // The setter raises CurrentSessionChanged before SessionsChanged fires on the next line,
        // so listeners see the new current session first.
        CurrentSession = session;
        SessionsChanged?.Invoke(this, EventArgs.Empty);
        return session;
    }

    /// <summary>
    /// 加入已加载的会话（不切换当前会话）
    /// </summary>
    public void AddSession(ChatSession session)
    {
        lock (_lock)
        {
            // Unlike CreateSession, the current session is left as it was, even if this call
            // replaces its entry.
            _sessions[session.Id] = session;
        }
        SessionsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// 删除会话
    /// </summary>
    public bool DeleteSession(string sessionId)
    {
        ChatSession? removedSession = null;
        lock (_lock)
        {
            if (_sessions.TryGetValue(sessionId, out removedSession))
            {
                _sessions.Remove(sessionId);
                if (_currentSession?.Id == sessionId)
                {
                    // 切换到下一个会话，如果没有则设为 null
                    _currentSession = _sessions.Values.OrderByDescending(s => s.UpdatedAt).FirstOrDefault();
                    CurrentSessionChanged?.Invoke(this, _currentSession!);
                }
            }
        }
        if (removedSession != null)
        {
            // Raised outside the lock, and only when a session was actually removed; an unknown Id
            // returns false with no events.
            SessionsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 切换到指定会话
    /// </summary>
    public bool SwitchToSession(string sessionId)
    {
        var session = GetSession(sessionId);
        if (session != null)
        {
            // Goes through the setter, so switching to the session that is already current returns
            // true but raises no event.
            CurrentSession = session;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取会话数量
    /// </summary>
    public int SessionCount
    {
        get
        {
            lock (_lock)
            {
                return _sessions.Count;
            }
        }
    }

    /// <summary>
    /// 检查会话是否存在
    /// </summary>
    public bool SessionExists(string sessionId)
    {
        lock (_lock)
        {
            return _sessions.ContainsKey(sessionId);
        }
    }
}
