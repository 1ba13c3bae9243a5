namespace AI.KnowledgeBase;

/// <summary>
/// 知识库检索接口
/// </summary>
public interface IKnowledgeBase
{
    Task<string> SearchKnowledgeAsync(string query);
}
