using System;
using System.Collections.Generic;
using System.Text.Json;

namespace AI.Workflow;

/// <summary>
/// 工作流状态快照 - 存储工作流执行过程中的所有状态数据（类似 LangGraph 的 State）
/// </summary>
public class WorkflowState : ICloneable
{
    /// <summary>
    /// 工作流ID
    /// </summary>
    public string WorkflowId { get; set; } = null!;

    /// <summary>
    /// 当前节点ID
    /// </summary>
    public string? CurrentNodeId { get; set; }

    /// <summary>
    /// 状态快照创建时间
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// 状态槽 - 存储所有需要持久化的数据
    /// 直接存储原始值
    /// </summary>
    private readonly Dictionary<string, object> _slots = new();

    /// <summary>
    /// 获取状态值（类型安全）
    /// </summary>
    /// <typeparam name="T">期望的类型</typeparam>
    /// <param name="key">状态键</param>
    /// <returns>状态值</returns>
    /// <exception cref="KeyNotFoundException">如果键不存在</exception>
    public T Get<T>(string key) where T : class
    {
        if (!_slots.TryGetValue(key, out var value))
        {
            throw new KeyNotFoundException($"Key '{key}' not found in workflow state");
        }

        // A stored value of another type throws InvalidCastException here; TryGet returns false
        // instead.
        return (T)value;
    }

    /// <summary>
    /// 尝试获取状态值（类型安全）
    /// </summary>
    /// <typeparam name="T">期望的类型</typeparam>
    /// <param name="key">状态键</param>
    /// <param name="value">输出状态值</param>
    /// <returns>是否成功获取</returns>
    public bool TryGet<T>(string key, out T? value) where T : class
    {
        if (_slots.TryGetValue(key, out var slotValue))
        {
            if (slotValue is T typedValue)
            {
                value = typedValue;
                return true;
            }
        }

        value = null;
        return false;
    }

    /// <summary>
    /// 设置状态值（不进行序列化，直接存储）
    /// </summary>
    /// <typeparam name="T">值类型</typeparam>
    /// <param name="key">状态键</param>
    /// <param name="value">状态值</param>
    /// <exception cref="ArgumentNullException">如果键或值为空</exception>
    public void Set<T>(string key, T value) where T : class
    {
        // 参数验证
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentNullException(nameof(key), "Key cannot be null or whitespace");
        }
        if (value is null)
        {
            throw new ArgumentNullException(nameof(value), "Value cannot be null");
        }

        // Storing again under an existing key replaces the earlier value.
        _slots[key] = value;  // 直接存储类型化的值
    }

    /// <summary>
    /// 检查是否包含指定的状态键
    /// </summary>
    /// <param name="key">状态键</param>
    /// <returns>是否包含</returns>
    public bool ContainsKey(string key)
    {
        return _slots.ContainsKey(key);
    }

    /// <summary>
    /// 移除指定的状态键
    /// </summary>
    /// <param name="key">状态键</param>
    /// <returns>是否成功移除</returns>
    public bool Remove(string key)
    {
        return _slots.Remove(key);
    }

    /// <summary>
    /// 清空所有状态数据
    /// </summary>
    public void Clear()
    {
        _slots.Clear();
    }

    /// <summary>
    /// 获取所有状态键
    /// </summary>
    /// <returns>状态键列表</returns>
    public IEnumerable<string> GetKeys()
    {
        return _slots.Keys;
    }

    /// <summary>
    /// 克隆状态快照（通过 JSON 序列化进行深拷贝）
    /// </summary>
    /// <returns>新的状态快照（深拷贝）</returns>
    public object Clone()
    {
        // 使用 JSON 序列化进行深拷贝，不会共享引用
        var json = JsonSerializer.Serialize(_slots);
        // The round trip gives JsonElement values; each is read back below as its original type,
        // so Get and TryGet on the clone work as on this state.
        var deepCopiedSlots = JsonSerializer.Deserialize<Dictionary<string, object>>(json);

        var cloned = new WorkflowState
        {
            WorkflowId = WorkflowId,
            CurrentNodeId = CurrentNodeId,
            CreatedAt = CreatedAt
        };

        // 复制深拷贝后的数据
        if (deepCopiedSlots != null)
        {
            foreach (var kvp in deepCopiedSlots)
            {
                cloned._slots[kvp.Key] = ((JsonElement)kvp.Value).Deserialize(_slots[kvp.Key].GetType())!;
            }
        }

        return cloned;
    }
}
