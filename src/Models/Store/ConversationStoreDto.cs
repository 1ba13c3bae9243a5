using System.Collections.Generic;

namespace AI.Models.Store
{
    // Top-level persisted document
    public class ConversationStoreDto
    {
        /// <summary>
        /// Starts as an empty list so a new store serializes with an empty array rather than null.
        /// </summary>
        public List<ConversationEntryDto> Entries { get; set; } = new List<ConversationEntryDto>();
    }

    // Unified DTO representing both text and special entries
    public class ConversationEntryDto
    {
        // "Text" or "Special"
        public string Kind { get; set; } = string.Empty;

        // For Text entries
        public string? Role { get; set; }
        /// <summary>
        /// Content and Role stay null for special entries; Type and Payload stay null for text
        /// entries.
        /// </summary>
        public string? Content { get; set; }

        // For Special entries
        public string? Type { get; set; }
        public string? Payload { get; set; }
    }
}
