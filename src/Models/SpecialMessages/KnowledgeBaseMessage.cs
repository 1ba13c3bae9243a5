namespace AI.Models.SpecialMessages
{
    /// <summary>
    /// Special message describing a versioned knowledge update.
    /// </summary>
    public class KnowledgeBaseMessage : ISpecialMessage
    {
        /// <summary>
        /// Fixed type name that identifies this message kind among special messages.
        /// </summary>
        public string TypeName => "KnowledgeBase";
        /// <summary>
        /// Always false, so this message is never treated as live.
        /// </summary>
        public bool IsLive => false;

        /// <summary>
        /// Knowledge base ID.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Knowledge scope/topic ID.
        /// </summary>
        public string KnowledgeId { get; set; } = string.Empty;

        /// <summary>
        /// Version for this entry.
        /// </summary>
        public string Version { get; set; } = "1";

        /// <summary>
        /// Topic key for tracking knowledge by topic.
        /// </summary>
        public string TopicKey { get; set; } = string.Empty;

        /// <summary>
        /// Query associated with this knowledge update.
        /// </summary>
        public string Query { get; set; } = string.Empty;

        /// <summary>
        /// Raw content of the knowledge update.
        /// </summary>
        public string RawContent { get; set; } = string.Empty;
    }
}
