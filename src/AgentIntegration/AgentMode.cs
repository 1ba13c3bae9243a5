namespace AI.AgentIntegration
{
    /// <summary>
    /// The agent's working mode, as recorded in AppState.
    /// </summary>
    public enum AgentMode
    {
        Ask,
        Workflow
    }
}
