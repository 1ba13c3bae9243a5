// Stand-in for the LLM server the chat assistant talks to: a small OpenAI-compatible
// POST /v1/chat/completions, plain and streamed. Every reply is computed from the request:
// - the last message is a tool result: a text that quotes it;
// - the last user message names an offered tool: a call of that tool, its arguments the first
//   JSON object in the message (else {});
// - otherwise: a text that repeats the last user message, with a line break after each "：".
// Start: dotnet run --project stubs/LlmStub -- --urls http://127.0.0.1:5005
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/v1/chat/completions", async (HttpContext http) =>
{
    var request = JsonNode.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync())!.AsObject();
    var messages = request["messages"]!.AsArray();
    var last = messages[^1]!;
    var lastUser = messages.LastOrDefault(m => (string?)m!["role"] == "user");
    var toolNames = request["tools"]?.AsArray().Select(t => (string)t!["function"]!["name"]!).ToList() ?? [];

    string? text = null;
    JsonObject? toolCall = null;
    if ((string?)last["role"] == "tool")
    {
        text = $"工具返回：{ContentOf(last)}";
    }
    else
    {
        var userText = lastUser == null ? string.Empty : ContentOf(lastUser);
        var tool = toolNames
            .Select(name => (Name: name, Index: userText.IndexOf(name, StringComparison.Ordinal)))
            .Where(t => t.Index >= 0)
            .OrderBy(t => t.Index).ThenByDescending(t => t.Name.Length)
            .FirstOrDefault();
        if (tool.Name != null)
        {
            toolCall = new JsonObject
            {
                ["id"] = "call_" + Guid.NewGuid().ToString("N"),
                ["type"] = "function",
                ["function"] = new JsonObject { ["name"] = tool.Name, ["arguments"] = FirstJsonObject(userText) ?? "{}" }
            };
        }
        else
        {
            text = userText.Replace("：", "：\n");
        }
    }

    var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
    var model = (string?)request["model"] ?? "llm-stub";
    var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var finish = toolCall != null ? "tool_calls" : "stop";

    if (request["stream"]?.GetValue<bool>() != true)
    {
        var message = new JsonObject { ["role"] = "assistant", ["content"] = text };
        if (toolCall != null) message["tool_calls"] = new JsonArray(toolCall);
        return Results.Json(new JsonObject
        {
            ["id"] = id,
            ["object"] = "chat.completion",
            ["created"] = created,
            ["model"] = model,
            ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = finish }),
            ["usage"] = Usage()
        });
    }

    http.Response.ContentType = "text/event-stream";
    async Task Send(JsonObject delta, string? finishReason)
    {
        var chunk = new JsonObject
        {
            ["id"] = id,
            ["object"] = "chat.completion.chunk",
            ["created"] = created,
            ["model"] = model,
            ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = finishReason })
        };
        await http.Response.WriteAsync($"data: {chunk.ToJsonString()}\n\n");
        await http.Response.Body.FlushAsync();
    }

    if (toolCall != null)
    {
        toolCall["index"] = 0;
        await Send(new JsonObject { ["role"] = "assistant", ["tool_calls"] = new JsonArray(toolCall) }, null);
    }
    else
    {
        // Words and line breaks go out as separate chunks, the way a model streams them.
        foreach (var piece in Regex.Split(text!, @"(\n|\s+)").Where(p => p.Length > 0))
            await Send(new JsonObject { ["role"] = "assistant", ["content"] = piece }, null);
    }
    await Send(new JsonObject(), finish);
    await http.Response.WriteAsync("data: [DONE]\n\n");
    return Results.Empty;
});

app.Run();

static JsonObject Usage() => new() { ["prompt_tokens"] = 0, ["completion_tokens"] = 0, ["total_tokens"] = 0 };

// Content is a string, or a list of parts whose text parts are joined.
static string ContentOf(JsonNode message) => message["content"] switch
{
    JsonValue value => (string?)value ?? string.Empty,
    JsonArray parts => string.Concat(parts.Select(p => (string?)p!["text"] ?? string.Empty)),
    _ => string.Empty
};

// The first balanced {...} in the text that parses as a JSON object.
static string? FirstJsonObject(string text)
{
    for (var start = text.IndexOf('{'); start >= 0; start = text.IndexOf('{', start + 1))
    {
        for (var end = text.IndexOf('}', start); end >= 0; end = text.IndexOf('}', end + 1))
        {
            try
            {
                var candidate = text[start..(end + 1)];
                if (JsonNode.Parse(candidate) is JsonObject) return candidate;
            }
            catch (JsonException)
            {
            }
        }
    }
    return null;
}
