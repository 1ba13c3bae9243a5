namespace AI.Models;

/// <summary>
/// Kind of a chat bubble; MessageTemplateSelector picks its template by this.
/// </summary>
public enum MessageType
{
    Text,
    File,
    WorkflowStatus,
    XyzLoadCard,
    GriddingParamCard,
    WellPointLoadCard,
    Form
}
