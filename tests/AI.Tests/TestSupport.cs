using System.Diagnostics;
using System.Net.Sockets;
using AI;
using AI.AgentIntegration;
using AI.Interface;
using AI.Models;
using AI.Models.SpecialMessages;
using AI.Utils;
using AI.Service;
using AI.Tests;
using AI.ViewModels;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]
[assembly: AssemblyFixture(typeof(LlmStubFixture))]
// The host stand-in is one instance for the whole app, so tests that use it take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AI.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Starts the LLM stand-in on the address ai-settings.json names, unless it already answers there.
/// </summary>
public sealed class LlmStubFixture : IDisposable
{
    private readonly Process? _process;

    public LlmStubFixture()
    {
        if (Answers()) return;
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "AI.slnx"))) root = Path.GetDirectoryName(root)!;
        _process = Process.Start(new ProcessStartInfo("dotnet",
            $"run --no-build --project \"{Path.Combine(root, "stubs", "LlmStub")}\" -- --urls http://127.0.0.1:5005")
        {
            RedirectStandardOutput = true,
        });
        for (var i = 0; i < 100 && !Answers(); i++) Thread.Sleep(200);
    }

    private static bool Answers()
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", 5005);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose() => _process?.Kill(entireProcessTree: true);
}

/// <summary>
/// The sample files copied beside the tests.
/// </summary>
public static class TestData
{
    public static readonly string Points = Path.Combine(AppContext.BaseDirectory, "Data", "points.csv");
    public static readonly string Wells = Path.Combine(AppContext.BaseDirectory, "Data", "wells.csv");
}

/// <summary>
/// The chat as App builds it, over a sessions folder of its own; a test may swap the backend.
/// </summary>
public sealed class Chat
{
    public string Directory { get; }
    public ServiceProvider Services { get; }
    public MainWindowViewModel ViewModel { get; }

    public Chat(string? directory = null, IChatBackend? backend = null)
    {
        Directory = directory ?? System.IO.Directory.CreateTempSubdirectory("ai-tests").FullName;
        var services = new ServiceCollection();
        services.AddCommonServices();
        services.AddSingleton(new SessionStorage(Directory));
        if (backend != null) services.AddSingleton(backend);
        Services = services.BuildServiceProvider();
        ViewModel = Services.GetRequiredService<MainWindowViewModel>();
        Services.GetRequiredService<IChatBackend>().Initialize(AppControllerHolder.Instance ?? new NoOpAppController());
    }

    public ChatSession Current => Services.GetRequiredService<ChatSessionManager>().CurrentSession!;

    /// <summary>
    /// Puts a one-step workflow status card into the session, as a Workflow run does.
    /// </summary>
    public void AddWorkflowCard(ChatSession session)
    {
        var card = new WorkflowStatusMessage { Steps = [new WorkflowStepModel { Id = "s1", DisplayName = "加载文件", Order = 1 }] };
        session.AppendSpecialEntry(SpecialMessageTypes.WorkflowStatus, SpecialMessageSerializer.Serialize(card));
    }

    public async Task SendAsync(string text)
    {
        ViewModel.ChatInput = text;
        await ViewModel.SendMessageCommand.ExecuteAsync(null);
    }
}

/// <summary>
/// A chat backend whose answers come from a test's function; like the real one, it writes the
/// exchange into the session.
/// </summary>
public sealed class FakeBackend(Func<string, string> answer) : IChatBackend
{
    public List<string> Prompts { get; } = new();
    public List<ChatSession?> Sessions { get; } = new();

    public void Initialize(IAppController appController)
    {
    }

    public Task<string> AskAsync(string input, ChatSession? session = null)
    {
        Prompts.Add(input);
        Sessions.Add(CurrentSessionContext.Current);
        session?.AddUserMessage(input);
        var reply = answer(input);
        session?.AddAssistantMessage(reply);
        return Task.FromResult(reply);
    }

    public async IAsyncEnumerable<string> AskStreamAsync(string input, ChatSession? session = null)
    {
        yield return await AskAsync(input, session);
    }
}
