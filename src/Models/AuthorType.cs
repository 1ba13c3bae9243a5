namespace AI.Models;

/// <summary>
/// Who wrote a chat bubble; AuthorToColorConverter colours it by this.
/// </summary>
public enum AuthorType
{
    User,
    AI,
    Tool
}
