/*
 * Reads ai-settings.json from the application base directory and deserializes it into an
 * AISettings. Load either returns settings whose three fields are all non-blank or throws an
 * exception.
 */
using Avalonia;
using System;
using System.IO;
using System.Text.Json;

namespace AI;

/// <summary>
/// AI 配置，从应用程序目录下的 ai-settings.json 加载。
/// </summary>
public class AISettings
{
    /// <summary>
    /// Each field defaults to empty, so a key missing from the JSON fails validation in Load.
    /// </summary>
    public string ModelId { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// 从应用程序目录下的 ai-settings.json 读取配置。
    /// </summary>
    public static AISettings Load()
    {
        var baseDir = AppContext.BaseDirectory;
        var filePath = Path.Combine(baseDir, "ai-settings.json");

        // A missing file throws with the full expected path and a sample layout in the message.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException(
                "AI 配置文件未找到，请在以下位置创建 ai-settings.json：" + filePath + "\n" +
                "文件格式示例：\n" +
                "{\n" +
                "  \"ModelId\": \"deepseek-v3\",\n" +
                "  \"ApiKey\": \"sk-xxx\",\n" +
                "  \"Endpoint\": \"https://dashscope.aliyuncs.com/compatible-mode/v1\"\n" +
                "}",
                filePath);
        }

        var json = File.ReadAllText(filePath);
        // Case-insensitive matching lets keys such as "modelid" bind to ModelId.
        var settings = JsonSerializer.Deserialize<AISettings>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });

        // Deserialize returns null when the file holds the JSON literal null.
        if (settings is null)
        {
            throw new InvalidOperationException("ai-settings.json 解析失败，请检查 JSON 格式。");
        }

        // Whitespace-only values count as blank. The checks run in order, so only the first
        // failing field is reported.
        if (string.IsNullOrWhiteSpace(settings.ModelId))
            throw new InvalidOperationException("ai-settings.json 中 ModelId 不能为空。");
        if (string.IsNullOrWhiteSpace(settings.ApiKey))
            throw new InvalidOperationException("ai-settings.json 中 ApiKey 不能为空。");
        if (string.IsNullOrWhiteSpace(settings.Endpoint))
            throw new InvalidOperationException("ai-settings.json 中 Endpoint 不能为空。");

        return settings;
    }
}
