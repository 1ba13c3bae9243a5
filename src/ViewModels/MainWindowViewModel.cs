using System.Collections.ObjectModel;
using System.Text;
using AI.AgentIntegration;
using AI.Interface;
using AI.Models;
using AI.Models.Form;
using AI.Models.SpecialMessages;
using AI.Models.Store;
using AI.Service;
using AI.Utils;
using AI.Workflow;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Newtonsoft.Json.Linq;

namespace AI.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly ChatSessionManager _sessionManager;
    private readonly IChatBackend _chatBackend;
    private readonly SessionStorage _sessionStorage;
    private readonly IFormRegistry _formRegistry;

    /// <summary>
    /// The store entry behind each shown special message, by message id, so a message that
    /// changes is written back into its session.
    /// </summary>
    private readonly Dictionary<string, (ChatSession Session, SpecialConversationEntry Entry)> _specialEntries = new();

    public ObservableCollection<ChatSessionItemViewModel> Sessions { get; } = new();
    public ObservableCollection<ChatMessageModel> ChatMessages { get; } = new();
    public ObservableCollection<PendingFileModel> PendingFiles { get; } = new();

    [ObservableProperty]
    private ChatSessionItemViewModel? _selectedSessionItem;

    [ObservableProperty]
    private string _chatInput = string.Empty;

    /// <summary>
    /// 0 is Ask, 1 is Workflow, in the order of WorkflowMode.
    /// </summary>
    [ObservableProperty]
    private int _currentWorkflowModeIndex;

    public event Action? RequestScrollToBottom;
    public event Func<Task<IReadOnlyList<IStorageFile>>>? RequestFileSelection;

    public MainWindowViewModel(ChatSessionManager sessionManager, IChatBackend chatBackend, SessionStorage sessionStorage,
        IMessageNotifier messageNotifier, IFormRegistry formRegistry)
    {
        _sessionManager = sessionManager;
        _chatBackend = chatBackend;
        _sessionStorage = sessionStorage;
        _formRegistry = formRegistry;

        _sessionManager.SessionsChanged += (_, _) => RefreshSessions();
        _sessionManager.CurrentSessionChanged += (_, session) => ShowSession(session);
        // Tool calls arrive on the model's thread.
        messageNotifier.ToolCallReceived += (_, message) =>
            Dispatcher.UIThread.Post(() => AddMessage(new ChatMessageModel(AuthorType.Tool, message)));

        // Track runs before AddSession, so each loaded session already has the guide prompt when
        // the manager lists it.
        foreach (var session in _sessionStorage.LoadAll())
        {
            Track(session);
            _sessionManager.AddSession(session);
        }
        // An empty store starts with one new session; otherwise the first listed session becomes
        // current.
        if (_sessionManager.SessionCount == 0)
            CreateNewSession();
        else
            _sessionManager.CurrentSession = _sessionManager.GetAllSessions().First();
    }

    [RelayCommand]
    private void CreateNewSession() => Track(_sessionManager.CreateSession());

    [RelayCommand]
    private void DeleteSession(string sessionId)
    {
        _sessionManager.DeleteSession(sessionId);
        _sessionStorage.Delete(sessionId);
    }

    [RelayCommand]
    private async Task AddPendingFile()
    {
        if (RequestFileSelection == null) return;
        foreach (var file in await RequestFileSelection())
        {
            var properties = await file.GetBasicPropertiesAsync();
            // A size the storage provider does not report counts as 0.
            PendingFiles.Add(new PendingFileModel { StorageFile = file, Size = (long)(properties.Size ?? 0) });
        }
    }

    [RelayCommand]
    private void RemovePendingFile(PendingFileModel file) => PendingFiles.Remove(file);

    [RelayCommand]
    private async Task SendMessage()
    {
        var input = ChatInput.Trim();
        // Input of only whitespace counts as empty, but attached files alone still send.
        if (input.Length == 0 && PendingFiles.Count == 0) return;

        var session = _sessionManager.CurrentSession;
        if (session == null)
        {
            CreateNewSession();
            // The ! relies on CreateSession making the new session current.
            session = _sessionManager.CurrentSession!;
        }
        // Copied before the Clear below, which empties the list it came from.
        var files = PendingFiles.ToList();
        ChatInput = string.Empty;
        PendingFiles.Clear();

        if (input.Length > 0)
            AddMessage(new ChatMessageModel(AuthorType.User, input));
        // The model reads the attached files from their full paths.
        var prompt = new StringBuilder(input);
        foreach (var file in files)
        {
            // Without a local path, the model gets only the file name.
            var path = file.StorageFile.TryGetLocalPath() ?? file.Name;
            AddMessage(new ChatMessageModel(AuthorType.User, string.Empty)
            {
                Type = MessageType.File,
                FileName = file.Name,
                FilePath = path,
                FileSize = file.Size
            });
            // Each attachment adds a line. With no text the prompt starts with a newline, which
            // the Trim below removes.
            prompt.AppendLine().Append("附件：").Append(path);
        }

        // Set inside this call, so the session reaches the model's tools and resets afterwards.
        CurrentSessionContext.Current = session;
        if (session.WorkflowMode == WorkflowMode.Workflow)
            await RunWorkflowAsync(prompt.ToString().Trim(), session);
        else
            await AskAsync(prompt.ToString().Trim(), session);
    }

    private async Task AskAsync(string prompt, ChatSession session)
    {
        // The empty bubble goes in first and grows as chunks arrive.
        var reply = new ChatMessageModel(AuthorType.AI, string.Empty);
        AddMessage(reply);
        try
        {
            await foreach (var chunk in _chatBackend.AskStreamAsync(prompt, session))
            {
                reply.Message += chunk;
                RequestScrollToBottom?.Invoke();
            }
        }
        catch (Exception ex)
        {
            // The error is appended to the text that already arrived, so a partial reply stays
            // visible.
            reply.Message += ex.Message;
        }
        UpdateTitle(session);
    }

    private async Task RunWorkflowAsync(string goal, ChatSession session)
    {
        // Recorded before the run, so the goal stays in the session even if the run fails.
        session.AddUserMessage(goal);
        UpdateTitle(session);

        var agent = new Agent(_chatBackend);
        // One status card per run. It enters the chat only once the plan is ready.
        var status = new WorkflowStatusMessage();
        // Invoke runs synchronously on the UI thread, so each agent event is applied before the
        // agent goes past it.
        agent.PlanCompleted += (_, e) => Dispatcher.UIThread.Invoke(() =>
        {
            status.Steps = Agent.ConvertPlanToStepModels(e.Plan);
            AddSpecialMessage(status, SpecialMessageTypes.WorkflowStatus, session);
        });
        agent.StepStatusUpdated += (_, e) => Dispatcher.UIThread.Invoke(() => UpdateStep(status, e.Step));
        agent.StepThoughtUpdated += (_, e) => Dispatcher.UIThread.Invoke(() =>
        {
            // Thoughts for steps that are not on the card are dropped.
            var step = status.Steps.FirstOrDefault(s => s.Id == e.Step.Id);
            if (step != null) step.Thought = e.Thought;
        });

        try
        {
            var result = await agent.ExecuteAsync(goal);
            // Only a successful result is stored in the session. A failure shows only in the chat.
            session.AddAssistantMessage(result);
            AddMessage(new ChatMessageModel(AuthorType.AI, result));
        }
        catch (Exception ex)
        {
            // The step that stopped the run raises no status event of its own.
            if (agent.GetCurrentStep() is { } failed)
                UpdateStep(status, failed);
            AddMessage(new ChatMessageModel(AuthorType.AI, $"工作流执行失败：{ex.Message}"));
        }
    }

    /// <summary>
    /// A step reported while still Pending is the one about to run, so it shows as running.
    /// </summary>
    private void UpdateStep(WorkflowStatusMessage status, PlanStep planStep)
    {
        var step = status.Steps.FirstOrDefault(s => s.Id == planStep.Id);
        if (step == null) return;
        var converted = Agent.ConvertToWorkflowStepModel(planStep);
        step.Status = planStep.Status == PlanStepStatus.Pending ? WorkflowStepStatus.Running : converted.Status;
        step.OutputResult = converted.OutputResult;
        // Every step change rewrites the card's store entry and saves the session.
        SaveSpecialMessage(status);
    }

    public void AddFormMessage(FormDefinition definition, ChatSession? session)
        => AddSpecialMessage(new FormRequestMessage(definition), SpecialMessageTypes.Form, session);

    public void AddXyzLoadCardMessage(ChatSession? session)
        => AddSpecialMessage(new XyzLoadCardMessage(), SpecialMessageTypes.XyzLoadCard, session);

    public void AddGriddingParamCardMessage(ChatSession? session)
        => AddSpecialMessage(new GriddingParamCardMessage(), SpecialMessageTypes.GriddingParamCard, session);

    public void AddWellPointLoadCardMessage(ChatSession? session)
        => AddSpecialMessage(new WellPointLoadCardMessage(), SpecialMessageTypes.WellPointLoadCard, session);

    /// <summary>
    /// Puts the message into the session's store, and into the chat when that session is shown.
    /// Without a session it goes to the current one.
    /// </summary>
    private void AddSpecialMessage(ISpecialMessage message, string type, ChatSession? session)
    {
        session ??= _sessionManager.CurrentSession;
        if (session == null) return;
        session.AppendSpecialEntry(type, SpecialMessageSerializer.Serialize(message));
        // Assumes AppendSpecialEntry adds at the end, so the last entry is the one just written.
        var entry = (SpecialConversationEntry)session.Store.Entries[^1];
        // A card for a session that is not shown is still tracked, so later saves reach its own
        // session.
        if (session == _sessionManager.CurrentSession)
            ShowSpecialMessage(message, session, entry);
        else
            _specialEntries[message.Id] = (session, entry);
    }

    private void ShowSpecialMessage(ISpecialMessage message, ChatSession session, SpecialConversationEntry entry)
    {
        // Showing a session again replaces the mapping for the same id.
        _specialEntries[message.Id] = (session, entry);
        AddMessage(new ChatMessageModel(AuthorType.AI, string.Empty)
        {
            Type = message switch
            {
                WorkflowStatusMessage => MessageType.WorkflowStatus,
                XyzLoadCardMessage => MessageType.XyzLoadCard,
                GriddingParamCardMessage => MessageType.GriddingParamCard,
                WellPointLoadCardMessage => MessageType.WellPointLoadCard,
                FormRequestMessage => MessageType.Form,
                _ => MessageType.Text
            },
            SpecialContent = message
        });
        // The gridding card loads its parameters itself once it is shown.
        if (message is GriddingParamCardMessage { Phase: GriddingParamCardPhase.Loading } card)
            _ = LoadGriddingParametersAsync(card);
    }

    /// <summary>
    /// The host application's controller, or the placeholder that refuses every action.
    /// </summary>
    private static IAppController Host => AppControllerHolder.Instance ?? new NoOpAppController();

    /// <summary>
    /// Targets are AppActionType names, matched case-sensitively. An unknown name fails without
    /// reaching the host.
    /// </summary>
    private static Task<AppActionResult> SubmitAsync(string target, Dictionary<string, object?> values)
        => Enum.TryParse<AppActionType>(target, out var type)
            ? Host.ExecuteAsync(AppAction.CreateAction(type, values))
            : Task.FromResult(AppActionResult.Fail($"未知的提交目标：{target}"));

    [RelayCommand]
    private async Task BrowseCardFile(ISpecialMessage card)
    {
        if (RequestFileSelection == null) return;
        var file = (await RequestFileSelection()).FirstOrDefault();
        // Cancelling the picker leaves the path as it was.
        if (file == null) return;
        var path = file.TryGetLocalPath() ?? file.Name;
        if (card is XyzLoadCardMessage xyz) xyz.FilePath = path;
        if (card is WellPointLoadCardMessage wells) wells.FilePath = path;
    }

    [RelayCommand]
    private Task LoadCardFile(ISpecialMessage card) => card switch
    {
        XyzLoadCardMessage xyz => LoadXyzFileAsync(xyz),
        WellPointLoadCardMessage wells => LoadWellPointsAsync(wells),
        _ => Task.CompletedTask
    };

    [RelayCommand]
    private Task ConfirmCard(ISpecialMessage card) => card switch
    {
        XyzLoadCardMessage xyz => ConfirmXyzColumnsAsync(xyz),
        WellPointLoadCardMessage wells => ConfirmWellPointsAsync(wells),
        _ => Task.CompletedTask
    };

    /// <summary>
    /// Loads the file, then offers one choice of the available columns per required column, with
    /// the table preview. A failure shows the host's message and keeps the phase.
    /// </summary>
    private async Task LoadXyzFileAsync(XyzLoadCardMessage card)
    {
        card.IsLoading = true;
        var loaded = await Host.ExecuteAsync(AppAction.CreateLoadXyz(card.FilePath));
        // Each call runs only if the one before succeeded. Otherwise the failed result is carried
        // forward, so preview holds the first failure.
        var columns = loaded.Success ? await Host.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleGetColumns)) : loaded;
        var preview = columns.Success ? await Host.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModulePreviewData)) : columns;
        card.IsLoading = false;
        if (!preview.Success)
        {
            card.StatusMessage = preview.Message ?? string.Empty;
            SaveSpecialMessage(card);
            return;
        }

        // The column lists arrive as JSON in the message. A null message parses as an empty
        // object, which gives no fields.
        var available = JObject.Parse(columns.Message ?? "{}");
        var options = available["可用列"]?.Values<string>().OfType<string>().ToList() ?? [];
        // A required column preselects the available column of the same name.
        var fields = (available["必须列"]?.Values<string>().OfType<string>() ?? [])
            .Select(required => new FormField
            {
                Id = required,
                Label = required,
                Type = FormFieldType.Choice,
                Options = options,
                Required = true,
                DefaultValue = options.FirstOrDefault(o => string.Equals(o, required, StringComparison.OrdinalIgnoreCase))
            })
            .ToList();
        // Field ids are the required column names, so the submitted values are keyed by them.
        card.ColumnMatchDefinition = new FormDefinition
        {
            Id = "gridding-match-columns",
            Title = "列头匹配",
            SubmitTarget = nameof(AppActionType.GriddingModuleMatchColumns),
            SubmitLabel = card.MatchButtonLabel,
            Fields = fields
        };
        // The form card's own conversion turns the definition's fields into editable entries.
        card.ColumnMatchFields.Clear();
        foreach (var entry in new FormRequestMessage(card.ColumnMatchDefinition).FieldsWithValues)
            card.ColumnMatchFields.Add(entry);
        // Data of another type leaves the card without a preview.
        card.TablePreview = preview.Data as TableDataMessage;
        // Shows the load message, not the columns JSON.
        card.StatusMessage = loaded.Message ?? string.Empty;
        card.Phase = XyzLoadPhase.FileLoaded;
        SaveSpecialMessage(card);
    }

    /// <summary>
    /// Submits the chosen columns, then imports the points through them, so the data is ready for
    /// gridding when the card completes.
    /// </summary>
    private async Task ConfirmXyzColumnsAsync(XyzLoadCardMessage card)
    {
        // Falls back to the match action when no definition was built.
        var result = await SubmitAsync(card.ColumnMatchDefinition?.SubmitTarget ?? nameof(AppActionType.GriddingModuleMatchColumns),
            card.ColumnMatchFields.ToDictionary(f => f.Id, f => (object?)f.CurrentValue));
        // Import runs only after a successful match. The status shows whichever result came last.
        if (result.Success)
            result = await Host.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleImport));
        card.StatusMessage = result.Message ?? string.Empty;
        // On failure the phase stays, so the columns can be changed and confirmed again.
        if (result.Success)
            card.Phase = XyzLoadPhase.Completed;
        SaveSpecialMessage(card);
    }

    private async Task LoadWellPointsAsync(WellPointLoadCardMessage card)
    {
        card.IsLoading = true;
        var result = await Host.ExecuteAsync(AppAction.CreateImportWellPoints(card.FilePath));
        card.IsLoading = false;
        card.StatusMessage = result.Message ?? string.Empty;
        // A failed load keeps the phase and any earlier preview.
        if (result.Success)
        {
            card.TablePreview = result.Data as TableDataMessage;
            card.Phase = WellPointLoadPhase.FileLoaded;
        }
        SaveSpecialMessage(card);
    }

    private Task ConfirmWellPointsAsync(WellPointLoadCardMessage card)
    {
        // Calls nothing on the host, because the points were already imported when the file
        // loaded.
        card.Phase = WellPointLoadPhase.Completed;
        SaveSpecialMessage(card);
        return Task.CompletedTask;
    }

    private async Task LoadGriddingParametersAsync(GriddingParamCardMessage card)
    {
        var result = await Host.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleGetParameters));
        if (result.Success)
        {
            var parameters = new ParameterSetMessage();
            parameters.LoadFromJson(result.Message ?? string.Empty);
            foreach (var item in parameters.Items)
                card.Items.Add(item);
        }
        // Success clears the status, and failure shows the host's message.
        card.StatusMessage = result.Success ? string.Empty : result.Message ?? string.Empty;
        card.Phase = result.Success ? GriddingParamCardPhase.Ready : GriddingParamCardPhase.Error;
        SaveSpecialMessage(card);
    }

    /// <summary>
    /// Hands the edited parameters to the host, then makes the map.
    /// </summary>
    [RelayCommand]
    private async Task GenerateGrid(GriddingParamCardMessage card)
    {
        // Set before the awaits, so the card shows it is working. It is saved only when the run
        // ends.
        card.Phase = GriddingParamCardPhase.Generating;
        var values = new JObject();
        foreach (var item in card.Items)
            values[item.Name] = item.ValueText;
        var result = await Host.ExecuteAsync(AppAction.CreateSetParameters(values.ToString()));
        if (result.Success)
            result = await Host.ExecuteAsync(AppAction.CreateAction(AppActionType.GriddingModuleRun));
        card.StatusMessage = result.Message ?? string.Empty;
        card.Phase = result.Success ? GriddingParamCardPhase.Done : GriddingParamCardPhase.Error;
        SaveSpecialMessage(card);
    }

    /// <summary>
    /// Runs the action the form's definition names with the form's values; the submit label shows
    /// the outcome.
    /// </summary>
    [RelayCommand]
    private async Task SubmitForm(FormRequestMessage form)
    {
        var result = await SubmitAsync(form.Definition.SubmitTarget, new Dictionary<string, object?>(form.GetValues()!));
        form.SubmitLabel = result.Success ? $"已提交：{result.Message}" : $"提交失败：{result.Message}";
        SaveSpecialMessage(form);
    }

    /// <summary>
    /// Writes the message's current state over its store entry and saves its session.
    /// </summary>
    private void SaveSpecialMessage(ISpecialMessage message)
    {
        // Messages that were never added or shown have no entry, so they are not saved.
        if (!_specialEntries.TryGetValue(message.Id, out var saved)) return;
        saved.Entry.Payload = SpecialMessageSerializer.Serialize(message);
        _sessionStorage.Save(saved.Session);
    }

    private void AddMessage(ChatMessageModel message)
    {
        ChatMessages.Add(message);
        RequestScrollToBottom?.Invoke();
    }

    /// <summary>
    /// Starts the session's model history with the guide prompt, which is not saved, and saves the
    /// session whenever its store changes.
    /// </summary>
    private void Track(ChatSession session)
    {
        // Inserted at 0 so the prompt leads the history. Track must run once per session, or the
        // prompt repeats and the session is saved more than once per change.
        session.History.Insert(0, new ChatMessageContent(AuthorRole.System, AppPrompt.InteractiveGuidePrompt));
        session.Store.StoreChanged += (_, _) => _sessionStorage.Save(session);
    }

    private void RefreshSessions()
    {
        // Clearing the list drops the selection. Reselecting below calls SwitchToSession for the
        // session that is already current.
        Sessions.Clear();
        foreach (var session in _sessionManager.GetAllSessions())
            Sessions.Add(new ChatSessionItemViewModel(session.Id, session.Title));
        SelectedSessionItem = Sessions.FirstOrDefault(i => i.Id == _sessionManager.CurrentSession?.Id);
    }

    private void UpdateTitle(ChatSession session)
    {
        var item = Sessions.FirstOrDefault(i => i.Id == session.Id);
        if (item != null) item.Title = session.Title;
    }

    /// <summary>
    /// Rebuilds the bubbles from the session's store. Knowledge-base entries only feed the model.
    /// </summary>
    private void ShowSession(ChatSession? session)
    {
        // Old entries stay in _specialEntries, so cards from earlier sessions still save into
        // their own session.
        ChatMessages.Clear();
        SelectedSessionItem = Sessions.FirstOrDefault(i => i.Id == session?.Id);
        if (session == null) return;
        // When this session is current, the changed handler finds the mode already matches and
        // saves nothing.
        CurrentWorkflowModeIndex = (int)session.WorkflowMode;

        foreach (var entry in session.Store.Entries)
        {
            if (entry is TextConversationEntry text)
            {
                // System and tool entries are not shown.
                if (text.Role == AuthorRole.User || text.Role == AuthorRole.Assistant)
                    AddMessage(new ChatMessageModel(text.Role == AuthorRole.User ? AuthorType.User : AuthorType.AI, text.Content));
            }
            else if (entry is SpecialConversationEntry special && special.Type != SpecialMessageTypes.KnowledgeBase
                && SpecialMessageDeserializer.Deserialize(special.Type, special.Payload, _formRegistry) is { } message)
            {
                ShowSpecialMessage(message, session, special);
            }
        }
    }

    partial void OnSelectedSessionItemChanged(ChatSessionItemViewModel? value)
    {
        // Null, as when the list is cleared, keeps the current session.
        if (value != null) _sessionManager.SwitchToSession(value.Id);
    }

    partial void OnCurrentWorkflowModeIndexChanged(int value)
    {
        var session = _sessionManager.CurrentSession;
        // Skipping an unchanged mode avoids a save on every session switch.
        if (session == null || session.WorkflowMode == (WorkflowMode)value) return;
        session.WorkflowMode = (WorkflowMode)value;
        _sessionStorage.Save(session);
    }
}
