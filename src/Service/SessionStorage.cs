/*
 * Stores chat sessions as one YAML file per session under a "Sessions" folder. Save maps a session
 * to a file DTO and writes it; Load and LoadAll read files back through LoadFromYaml, which
 * rebuilds the conversation store and workflow mode. Read failures yield null or are skipped
 * rather than thrown. The camelCase serializer and deserializer are shared static instances, so
 * keys like SessionId are written and read as sessionId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using AI.Models;
using AI.Models.Store;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace AI.Service;

public class SessionStorage
{
    private readonly string _directory;

    public SessionStorage(string? baseDirectory = null)
    {
        // Without a base directory the folder sits next to the application binaries.
        _directory = string.IsNullOrWhiteSpace(baseDirectory)
            ? Path.Combine(AppContext.BaseDirectory, "Sessions")
            : Path.Combine(baseDirectory, "Sessions");
    }

    public void EnsureDirectory()
    {
        if (!Directory.Exists(_directory)) Directory.CreateDirectory(_directory);
    }

    /// <summary>
    /// Creating the folder here means Load and Delete also create it as a side effect. The session
    /// id is used as the file name as is.
    /// </summary>
    public string GetFilePath(string sessionId)
    {
        EnsureDirectory();
        return Path.Combine(_directory, $"{sessionId}.yaml");
    }

    public void Save(ChatSession session)
    {
        if (session == null) return;

        var dto = new SessionFileDto
        {
            SessionId = session.Id,
            Title = session.Title ?? "新会话",
            CreatedAt = session.CreatedAt,
            UpdatedAt = session.UpdatedAt,
            WorkflowMode = session.WorkflowMode.ToString(),
            Entries = ConversationEntryMapper.ToDtoList(session.Store.Entries)
        };

        // The existing file for the session is overwritten.
        var yaml = _serializer.Serialize(dto);
        var path = GetFilePath(session.Id);
        File.WriteAllText(path, yaml);
    }

    public ChatSession? Load(string sessionId)
    {
        var path = GetFilePath(sessionId);
        // A missing file and any read or parse error both return null, so callers cannot tell them
        // apart.
        if (!File.Exists(path)) return null;

        try
        {
            var yaml = File.ReadAllText(path);
            return LoadFromYaml(yaml);
        }
        catch
        {
            return null;
        }
    }

    public ChatSession? LoadFromYaml(string yaml)
    {
        if (string.IsNullOrWhiteSpace(yaml)) return null;

        try
        {
            var dto = _deserializer.Deserialize<SessionFileDto>(yaml);
            if (dto == null) return null;

            var store = new ConversationStore();
            // A present but empty entries key gives a null list, which is replaced by an empty one
            // here.
            store.LoadFromEntries(dto.Entries ?? new List<ConversationEntryDto>());

            // 解析 WorkflowMode，若解析失败则默认为 Ask
            var workflowMode = WorkflowMode.Ask;
            // Parsing ignores case, so "ask" and "Ask" both work; text that fails to parse keeps
            // Ask. Enum.TryParse also accepts numeric text.
            if (!string.IsNullOrEmpty(dto.WorkflowMode) &&
                System.Enum.TryParse<WorkflowMode>(dto.WorkflowMode, ignoreCase: true, out var parsedMode))
            {
                workflowMode = parsedMode;
            }

            return new ChatSession(dto.SessionId, dto.Title, dto.CreatedAt, dto.UpdatedAt, workflowMode, store);
        }
        catch
        {
            return null;
        }
    }

    public IEnumerable<ChatSession> LoadAll()
    {
        EnsureDirectory();
        var sessions = new List<ChatSession>();

        foreach (var file in Directory.EnumerateFiles(_directory, "*.yaml"))
        {
            try
            {
                var yaml = File.ReadAllText(file);
                var session = LoadFromYaml(yaml);
                if (session != null)
                {
                    sessions.Add(session);
                }
            }
            catch { }
        }

        // Newest first: a session updated at 12:00 sorts before one updated at 10:00.
        sessions.Sort((a, b) => b.UpdatedAt.CompareTo(a.UpdatedAt));
        return sessions;
    }

    public void Delete(string sessionId)
    {
        var path = GetFilePath(sessionId);
        if (File.Exists(path)) File.Delete(path);
    }

    private static readonly ISerializer _serializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    /// <summary>
    /// Unknown keys in a file are skipped instead of failing the whole load.
    /// </summary>
    private static readonly IDeserializer _deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();
}

public class SessionFileDto
{
    public string SessionId { get; set; } = string.Empty;
    public string Title { get; set; } = "新会话";
    public System.DateTime CreatedAt { get; set; }
    public System.DateTime UpdatedAt { get; set; }
    public string WorkflowMode { get; set; } = "Ask";
    public List<ConversationEntryDto> Entries { get; set; } = new();
}
