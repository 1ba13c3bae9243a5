/*
 * Checks that chat sessions persist in a sessions folder and come back intact. The first test
 * drives a headless Chat through two sends, a new-session command and a mode switch. It then
 * builds a second Chat over the same directory and checks order, titles, selection, mode, rebuilt
 * bubbles and deletion. The second test serializes one of each special message into a session,
 * saves and reloads it, and deserializes each entry back. The last two check the one-line
 * descriptions given for special entries, and that LoadAll skips an unparsable file and reads an
 * unknown mode as Ask.
 */
using AI.Models;
using AI.Models.Form;
using AI.Models.SpecialMessages;
using AI.Models.Store;
using AI.Service;
using AI.Utils;
using Avalonia.Headless.XUnit;
using Xunit;

namespace AI.Tests;

public class SessionStorageTests
{
    /// <summary>
    /// Runs under the headless Avalonia application that TestSupport registers, because Chat
    /// resolves MainWindowViewModel and executes its commands.
    /// </summary>
    [AvaloniaFact]
    public async Task SessionsComeBackInANewViewModel()
    {
        var first = new Chat();
        await first.SendAsync("older question");
        var older = first.Current;
        // The card is appended straight to the older session rather than produced by a run, so the
        // reload has a Special entry to rebuild as a bubble and as a history line.
        first.AddWorkflowCard(older);
        // After this command `older` still refers to the first session, and the mode index set
        // next belongs to the new current session only.
        first.ViewModel.CreateNewSessionCommand.Execute(null);
        first.ViewModel.CurrentWorkflowModeIndex = 1;
        // Sent last, so the newer session carries the later UpdatedAt.
        await first.SendAsync("newer question");
        var newer = first.Current;

        // The same directory makes the second Chat read the saved YAML files; apart from those
        // files it shares nothing with `first`.
        var second = new Chat(first.Directory);
        var vm = second.ViewModel;
        // Sessions are listed newest first, and the newest is selected at start with its mode
        // index of 1 restored.
        Assert.Equal([newer.Id, older.Id], vm.Sessions.Select(s => s.Id));
        Assert.Equal(["newer question", "older question"], vm.Sessions.Select(s => s.Title));
        Assert.Equal(newer.Id, vm.SelectedSessionItem!.Id);
        Assert.Equal(1, vm.CurrentWorkflowModeIndex);
        // Comparing UpdatedAt shows the timestamp is read back from the file rather than reset on
        // load.
        Assert.Equal(newer.UpdatedAt, second.Current.UpdatedAt);

        // Selecting the older session sets the mode index back to 0 and rebuilds ChatMessages from
        // that session's stored entries.
        vm.SelectedSessionItem = vm.Sessions[1];
        Assert.Equal(0, vm.CurrentWorkflowModeIndex);
        // Three bubbles: the question, an AI reply with the same text, and the workflow card,
        // whose Message is empty because its content sits in SpecialContent.
        Assert.Equal(["older question", "older question", ""], vm.ChatMessages.Select(m => m.Message));
        Assert.Equal([AuthorType.User, AuthorType.AI, AuthorType.AI], vm.ChatMessages.Select(m => m.Author));
        var card = Assert.IsType<WorkflowStatusMessage>(vm.ChatMessages[2].SpecialContent);
        Assert.Equal(MessageType.WorkflowStatus, vm.ChatMessages[2].Type);
        Assert.Equal("加载文件", Assert.Single(card.Steps).DisplayName);
        // In the history the card is a one-line description, not its YAML payload, and it is the
        // last entry.
        Assert.Equal("[已展示：工作流状态「工作流进度」]", second.Current.History[^1].Content);

        // Deleting by id removes the file named after the id under the Sessions subfolder.
        vm.DeleteSessionCommand.Execute(older.Id);
        Assert.False(File.Exists(Path.Combine(first.Directory, "Sessions", older.Id + ".yaml")));
        // A fresh SessionStorage over the same folder finds only the newer session.
        Assert.Single(new SessionStorage(first.Directory).LoadAll());
    }

    [Fact]
    public void SpecialMessagesRoundTripThroughASavedSession()
    {
        // The same registry is passed to Deserialize later, so the form is rebuilt from its
        // definition looked up by id.
        var registry = new FormRegistry();
        var form = new FormRequestMessage(registry.GetForm("gridding-load-xyz")!) { SubmitLabel = "已加载" };
        // The field value and the custom submit label are state beyond the definition that the
        // round trip has to keep.
        form.FieldsWithValues[0].CurrentValue = "/data/a.csv";
        var parameters = new ParameterSetMessage { Title = "插值参数" };
        parameters.Items.Add(new ParameterSetItem { Name = "method", ValueText = "克里金", FieldType = ParameterSetFieldType.Choice, Options = ["克里金", "反距离"] });
        var table = new TableDataMessage { Title = "预览" };
        // A total of 10 against two given rows checks that the total row count is stored
        // separately from the rows.
        table.SetData(["X", "Y"], [["1", "2"], ["3", "4"]], 10);
        var columns = new ColumnMatchMessage();
        columns.SetColumns(["X"], ["east"]);
        columns.SetMappings([new("X", "east")]);
        var workflow = new WorkflowStatusMessage { Steps = [new WorkflowStepModel { Id = "s1", DisplayName = "加载", Order = 1, Status = WorkflowStepStatus.Failed, Thought = "想" }] };
        var knowledge = new KnowledgeBaseMessage { Id = "kb", KnowledgeId = "docs", Version = "3", Query = "成图", RawContent = "流程" };
        // The card nests the table message, so the table's columns have to survive inside the
        // card's own payload.
        var xyz = new XyzLoadCardMessage { FilePath = "/data/a.csv", Phase = XyzLoadPhase.FileLoaded, TablePreview = table };
        xyz.ColumnMatchFields.Add(new FormFieldEntry { Id = "X", Label = "X", Type = FormFieldType.Choice, Options = ["east"], CurrentValue = "east" });
        var gridding = new GriddingParamCardMessage { Phase = GriddingParamCardPhase.Done, StatusMessage = "网格 10x10" };
        gridding.Items.Add(new ParameterSetItem { Name = "cellSize", ValueText = "2.5", FieldType = ParameterSetFieldType.Number });
        var wells = new WellPointLoadCardMessage { FilePath = "/data/w.csv", Phase = WellPointLoadPhase.Completed };

        var session = new ChatSession();
        ISpecialMessage[] messages = [form, parameters, table, columns, workflow, knowledge, xyz, gridding, wells];
        // The type name saved with each entry is what selects the deserializer on the way back.
        foreach (var message in messages)
            session.AppendSpecialEntry(message.TypeName, SpecialMessageSerializer.Serialize(message));
        var storage = new SessionStorage(Directory.CreateTempSubdirectory().FullName);
        // A fresh temporary folder means no other session file affects Load.
        storage.Save(session);
        // Every entry here is special, so the Cast succeeds; a text entry in the store would make
        // it throw.
        var loaded = storage.Load(session.Id)!.Store.Entries.Cast<SpecialConversationEntry>()
            .Select(e => SpecialMessageDeserializer.Deserialize(e.Type, e.Payload, registry)!).ToList();

        // Matching types and ids in the same order show that entries keep their append order and
        // that ids survive.
        Assert.Equal(messages.Select(m => (m.GetType(), m.Id)), loaded.Select(m => (m.GetType(), m.Id)));
        var loadedForm = (FormRequestMessage)loaded[0];
        Assert.Equal(("已加载", "/data/a.csv"), (loadedForm.SubmitLabel, loadedForm.FieldsWithValues[0].CurrentValue));
        var item = ((ParameterSetMessage)loaded[1]).Items.Single();
        // The option count of 2 checks that the whole option list is restored, not only the chosen
        // value.
        Assert.Equal(("method", "克里金", ParameterSetFieldType.Choice, 2), (item.Name, item.ValueText, item.FieldType, item.Options.Count));
        var loadedTable = (TableDataMessage)loaded[2];
        Assert.Equal((10, "3"), (loadedTable.TotalRowCount, loadedTable.Rows[1].Cells[0]));
        Assert.Equal("east", ((ColumnMatchMessage)loaded[3]).Mappings.Single().MatchedColumn);
        var step = ((WorkflowStatusMessage)loaded[4]).Steps.Single();
        Assert.Equal(("加载", WorkflowStepStatus.Failed, "想"), (step.DisplayName, step.Status, step.Thought));
        Assert.Equal(("docs", "3", "流程"), (((KnowledgeBaseMessage)loaded[5]).KnowledgeId, ((KnowledgeBaseMessage)loaded[5]).Version, ((KnowledgeBaseMessage)loaded[5]).RawContent));
        var loadedXyz = (XyzLoadCardMessage)loaded[6];
        // "Y" is the second column name of the nested preview table, read through the reloaded
        // card.
        Assert.Equal((XyzLoadPhase.FileLoaded, "/data/a.csv", "east", "Y"), (loadedXyz.Phase, loadedXyz.FilePath, loadedXyz.ColumnMatchFields[0].CurrentValue, loadedXyz.TablePreview!.ColumnNames[1]));
        var loadedGridding = (GriddingParamCardMessage)loaded[7];
        // The item was saved with ValueText "2.5"; a NumericValue of 2.5 shows it parses back as a
        // number.
        Assert.Equal((GriddingParamCardPhase.Done, "网格 10x10", 2.5), (loadedGridding.Phase, loadedGridding.StatusMessage, loadedGridding.Items[0].NumericValue));
        Assert.Equal((WellPointLoadPhase.Completed, "/data/w.csv"), (((WellPointLoadCardMessage)loaded[8]).Phase, ((WellPointLoadCardMessage)loaded[8]).FilePath));
    }

    [Fact]
    public void ShortDescriptionsNameEachSpecialMessage()
    {
        // The form is named by its formId, since the title in the payload is empty.
        Assert.Equal("[已展示：表单「f1」]", SpecialMessageDeserializer.GetShortDescriptionForLlm("Form", "title: ''\nformId: f1\n"));
        Assert.Equal("[已展示：网格化参数卡片]", SpecialMessageDeserializer.GetShortDescriptionForLlm("GriddingParamCard", "id: g\nphase: 1\n"));
        // With content, a knowledge-base entry gives a header line, then Environment.NewLine, then
        // the raw content. With empty content it gives a different fixed line.
        Assert.Equal("[来自知识库的参考]" + Environment.NewLine + "步骤", SpecialMessageDeserializer.GetShortDescriptionForLlm("KnowledgeBase", "rawContent: 步骤\n"));
        Assert.Equal("[已查询知识库，无匹配内容]", SpecialMessageDeserializer.GetShortDescriptionForLlm("KnowledgeBase", "rawContent: ''\n"));
        // An unrecognised type name is shown as itself, while a blank name gets a fixed
        // placeholder.
        Assert.Equal("[已展示：Chart]", SpecialMessageDeserializer.GetShortDescriptionForLlm("Chart", "id: c\n"));
        Assert.Equal("[已展示：未知]", SpecialMessageDeserializer.GetShortDescriptionForLlm(" ", "id: c\n"));
    }

    [Fact]
    public void LoadAllSkipsCorruptFilesAndReadsUnknownModesAsAsk()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        var storage = new SessionStorage(directory);
        var session = new ChatSession();
        session.AddUserMessage("hello");
        storage.Save(session);
        // GetFilePath gives the path storage uses for an id, so these files sit beside the real
        // session. This first one is not valid YAML.
        File.WriteAllText(storage.GetFilePath("broken"), "sessionId: [unclosed\n  : :");
        // The YAML is valid, but Chart is not read as any mode this storage knows.
        File.WriteAllText(storage.GetFilePath("odd"), "sessionId: odd\ntitle: 旧会话\nworkflowMode: Chart\nentries: []\n");

        var loaded = storage.LoadAll().ToList();

        // The saved session and "odd" both load, and the broken file is skipped instead of failing
        // the whole load.
        Assert.Equal(2, loaded.Count);
        Assert.Equal(WorkflowMode.Ask, loaded.Single(s => s.Id == "odd").WorkflowMode);
        // The plain session's history holds only the message added through AddUserMessage.
        Assert.Equal("hello", loaded.Single(s => s.Id == session.Id).History.Single().Content);
    }
}
