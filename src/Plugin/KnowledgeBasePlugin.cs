/*
 * Lets the model search the injected IKnowledgeBase by passing its query through unchanged, and
 * with SimpleKnowledgeBase only a query equal to one of its keys finds anything.
 */
using AI.KnowledgeBase;
using Microsoft.SemanticKernel;
using System.ComponentModel;
namespace AI.Plugin;
public class KnowledgeBasePlugin
{
    private readonly IKnowledgeBase knowledgeBase;

    public KnowledgeBasePlugin(IKnowledgeBase knowledgeBase)
    {
        this.knowledgeBase = knowledgeBase;
    }

    [KernelFunction]
    [Description("当需要回答有关特定主题的知识时，搜索知识库。")]
    [return: Description("从知识库中检索到的相关信息，用于回答用户的问题。")]
    public async Task<string> QueryKnowledgeBaseAsync(string query)
    {
        return await this.knowledgeBase.SearchKnowledgeAsync(query);
    }
}
