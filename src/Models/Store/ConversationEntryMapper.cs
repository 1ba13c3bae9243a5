/*
 * Converts conversation entries to and from flat DTOs for persistence. ToDtoList copies Role and
 * Content from text entries and Type and Payload from special entries, keeping each entry's Kind.
 * ToEntryList rebuilds entries by matching Kind, ignoring case, against "Text" or "Special". Any
 * other Kind is dropped, so such entries are lost on a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SemanticKernel.ChatCompletion;

namespace AI.Models.Store
{
    public static class ConversationEntryMapper
    {
        public static List<ConversationEntryDto> ToDtoList(IEnumerable<ConversationEntry> entries)
        {
            // A null sequence gives an empty list rather than an exception.
            if (entries == null)
            {
                return new List<ConversationEntryDto>();
            }

            return entries.Select(e =>
            {
                if (e is TextConversationEntry t)
                {
                    return new ConversationEntryDto
                    {
                        Kind = t.Kind,
                        Role = t.Role.ToString(),
                        Content = t.Content
                    };
                }
                if (e is SpecialConversationEntry s)
                {
                    return new ConversationEntryDto
                    {
                        Kind = s.Kind,
                        Type = s.Type,
                        Payload = s.Payload
                    };
                }
                // Fallback: Kind only
                return new ConversationEntryDto { Kind = e?.Kind ?? string.Empty };
            }).ToList();
        }

        public static List<ConversationEntry> ToEntryList(IEnumerable<ConversationEntryDto>? entries)
        {
            var result = new List<ConversationEntry>();
            if (entries == null) return result;

            foreach (var dto in entries)
            {
                // Null DTOs are skipped, and so are DTOs whose Kind matches neither branch.
                if (dto == null) continue;

                if (string.Equals(dto.Kind, "Text", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Role falls back to User when the stored role is null, empty or whitespace.
                    // Otherwise the stored label becomes a new AuthorRole.
                    var role = AuthorRole.User;
                    if (!string.IsNullOrWhiteSpace(dto.Role))
                        role = new AuthorRole(dto.Role);

                    result.Add(new TextConversationEntry(role, dto.Content ?? string.Empty));
                }
                else if (string.Equals(dto.Kind, "Special", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Missing Type or Payload becomes an empty string, so the entry is still
                    // added.
                    result.Add(new SpecialConversationEntry(dto.Type ?? string.Empty, dto.Payload ?? string.Empty));
                }
            }
            return result;
        }
    }
}
