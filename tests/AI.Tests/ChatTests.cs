/*
 * Covers chat sessions from the view model down to the session store. Most tests run a Chat
 * against a FakeBackend built from a prompt-to-reply function, and some check what prompts and
 * sessions that backend received. The facts at the end test ChatSession and ChatSessionManager
 * directly: title rules, store entries, rebuilding history from a store, and which session becomes
 * current after a delete.
 */
using System.ComponentModel;
using AI.Models;
using AI.Models.Store;
using AI.Service;
using AI.Utils;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Microsoft.SemanticKernel.ChatCompletion;
using Xunit;

namespace AI.Tests;

public class ChatTests
{
    [AvaloniaFact]
    public async Task SessionsAreCreatedSwitchedAndDeleted()
    {
        // Every reply is "re: " plus the prompt, so a reply shows which question it answered.
        var chat = new Chat(backend: new FakeBackend(input => "re: " + input));
        var vm = chat.ViewModel;
        await chat.SendAsync("first question");
        var first = vm.SelectedSessionItem!;
        Assert.Equal("first question", first.Title);

        // The new session becomes selected, starts empty and has the default title.
        vm.CreateNewSessionCommand.Execute(null);
        var second = vm.SelectedSessionItem!;
        Assert.NotEqual(first.Id, second.Id);
        Assert.Equal("新会话", second.Title);
        Assert.Empty(vm.ChatMessages);
        await chat.SendAsync("second question");

        // Changing the selection reloads that session's messages.
        vm.SelectedSessionItem = vm.Sessions.Single(i => i.Id == first.Id);
        Assert.Equal(["first question", "re: first question"], vm.ChatMessages.Select(m => m.Message));

        vm.SelectedSessionItem = vm.Sessions.Single(i => i.Id == second.Id);
        // Deleting the selected session leaves the first one as the only session, selects it and
        // shows its messages again.
        vm.DeleteSessionCommand.Execute(second.Id);
        Assert.Equal(first.Id, Assert.Single(vm.Sessions).Id);
        Assert.Equal(first.Id, vm.SelectedSessionItem!.Id);
        Assert.Equal("re: first question", vm.ChatMessages[1].Message);
    }

    [AvaloniaFact]
    public async Task AskStreamsTheReplyIntoAnAiBubble()
    {
        var chat = new Chat();
        var scrolls = 0;
        chat.ViewModel.RequestScrollToBottom += () => scrolls++;
        var updates = 0;
        // PropertyChanged is hooked on each message as it is added, so changes to the reply bubble
        // during streaming are counted.
        chat.ViewModel.ChatMessages.CollectionChanged += (_, e) =>
        {
            foreach (INotifyPropertyChanged message in e.NewItems ?? Array.Empty<object>())
                message.PropertyChanged += (_, _) => updates++;
        };

        await chat.SendAsync("第一段\n\n第二段 more words");

        Assert.Equal(2, chat.ViewModel.ChatMessages.Count);
        Assert.Equal(AuthorType.User, chat.ViewModel.ChatMessages[0].Author);
        var reply = chat.ViewModel.ChatMessages[1];
        Assert.Equal(AuthorType.AI, reply.Author);
        Assert.Equal("第一段\n\n第二段 more words", reply.Message);
        Assert.Equal(reply.Message, reply.MarkdownBuilder.ToString());
        // More than one update and more than one scroll means the reply arrived in pieces. The
        // finished text still matches the input and the Markdown builder, and the session history
        // ends with it.
        Assert.True(updates > 1);
        Assert.True(scrolls > 1);
        Assert.Equal(reply.Message, chat.Current.History[^1].Content);
    }

    [AvaloniaFact]
    public async Task SendRunsInItsSessionShowsErrorsAndSkipsEmptyInput()
    {
        // Only the prompt "fail" throws; every other prompt gets "ok".
        var backend = new FakeBackend(input => input == "fail" ? throw new InvalidOperationException("后端不可用") : "ok");
        var chat = new Chat(backend: backend);

        // Input that is only whitespace reaches neither the backend nor the message list.
        await chat.SendAsync("   ");
        Assert.Empty(backend.Prompts);
        Assert.Empty(chat.ViewModel.ChatMessages);

        await chat.SendAsync("fail");
        // The exception's message becomes the reply bubble's text.
        Assert.Equal("后端不可用", chat.ViewModel.ChatMessages[1].Message);
        // The backend saw exactly the chat's current session, and the session context is cleared
        // again after the send.
        Assert.Same(chat.Current, Assert.Single(backend.Sessions));
        Assert.Null(Service.CurrentSessionContext.Current);
    }

    [AvaloniaFact]
    public async Task AttachedFilesBecomeFileBubblesAndReachTheModel()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "wells.csv");
        // 2048 zero bytes are expected to show as "2 KB".
        File.WriteAllBytes(path, new byte[2048]);
        var window = new Window();
        window.Show();
        var file = (await window.StorageProvider.TryGetFileFromPathAsync(path))!;
        var backend = new FakeBackend(_ => "ok");
        var chat = new Chat(backend: backend);
        chat.ViewModel.RequestFileSelection += () => Task.FromResult<IReadOnlyList<IStorageFile>>([file]);

        // The picker returns the same file both times, so the file is listed twice until the
        // second entry is removed.
        await chat.ViewModel.AddPendingFileCommand.ExecuteAsync(null);
        await chat.ViewModel.AddPendingFileCommand.ExecuteAsync(null);
        chat.ViewModel.RemovePendingFileCommand.Execute(chat.ViewModel.PendingFiles[1]);
        var pending = Assert.Single(chat.ViewModel.PendingFiles);
        Assert.Equal("wells.csv", pending.Name);
        Assert.Equal("2 KB", pending.FormattedSize);

        await chat.SendAsync("看看这个文件");

        // Sending clears the pending list, puts a file bubble after the user message and includes
        // the file path in the one prompt.
        Assert.Empty(chat.ViewModel.PendingFiles);
        var bubble = chat.ViewModel.ChatMessages[1];
        Assert.Equal(MessageType.File, bubble.Type);
        Assert.Equal(("wells.csv", path, 2048L), (bubble.FileName, bubble.FilePath, bubble.FileSize));
        Assert.Contains(path, Assert.Single(backend.Prompts));
    }

    [Fact]
    public void TitleFollowsOnlyTheFirstUserMessage()
    {
        var session = new ChatSession();
        session.AddSystemMessage("system");
        // Forty-five characters are cut to the first 30 plus "...". The system message and later
        // user messages do not change the title.
        session.AddUserMessage(new string('长', 45));
        session.AddUserMessage("later");
        Assert.Equal(new string('长', 30) + "...", session.Title);

        // A title given at construction is never replaced by a user message.
        var named = new ChatSession(title: "已命名");
        named.AddUserMessage("hello");
        Assert.Equal("已命名", named.Title);
    }

    [Fact]
    public void StoreHoldsTextAndSpecialEntriesAndRebuildsHistory()
    {
        var session = new ChatSession();
        var changes = 0;
        session.Store.StoreChanged += (_, _) => changes++;
        session.AddSystemMessage("system prompt");
        session.AddUserMessage("question");
        session.AppendSpecialEntry(SpecialMessageTypes.XyzLoadCard, "id: a\nfilePath: /data/points.csv\n");
        session.AddAssistantMessage("answer");

        // The system message neither fires StoreChanged nor becomes a store entry. The user text,
        // the special card and the assistant text each do both.
        Assert.Equal(3, changes);
        Assert.Equal(3, session.History.Count);
        Assert.Collection(session.Store.Entries,
            e => Assert.Equal((AuthorRole.User, "question"), (((TextConversationEntry)e).Role, ((TextConversationEntry)e).Content)),
            e => Assert.Equal(SpecialMessageTypes.XyzLoadCard, ((SpecialConversationEntry)e).Type),
            e => Assert.Equal(AuthorRole.Assistant, ((TextConversationEntry)e).Role));

        // Rebuilding from the store turns the special entry into an assistant line naming the card
        // and its file path. It keeps UpdatedAt and still takes the title from the first user
        // message.
        var rebuilt = new ChatSession(session.Id, session.Title, session.CreatedAt, session.UpdatedAt, WorkflowMode.Workflow, session.Store);
        Assert.Equal(
            [(AuthorRole.User, "question"), (AuthorRole.Assistant, "[已展示：散点文件加载卡片「/data/points.csv」]"), (AuthorRole.Assistant, "answer")],
            rebuilt.History.Select(m => (m.Role, m.Content!)));
        Assert.Equal(session.UpdatedAt, rebuilt.UpdatedAt);
        rebuilt.AddUserMessage("next");
        Assert.Equal("question", rebuilt.Title);
    }

    [Fact]
    public void DeletingTheCurrentSessionMovesToTheNewestLeft()
    {
        var manager = new ChatSessionManager();
        var oldest = manager.CreateSession();
        var middle = manager.CreateSession();
        var newest = manager.CreateSession();
        // Adding a message makes middle the latest-updated session, so deleting newest makes
        // middle current rather than oldest.
        middle.AddUserMessage("touched last");
        ChatSession? changedTo = null;
        manager.CurrentSessionChanged += (_, s) => changedTo = s;

        Assert.True(manager.DeleteSession(newest.Id));
        Assert.Same(middle, changedTo);
        Assert.Same(middle, manager.CurrentSession);

        // Deleting a session that is not current leaves the current one in place. A second delete
        // of the same id returns false, and deleting the last session leaves no current session.
        Assert.True(manager.DeleteSession(oldest.Id));
        Assert.Same(middle, manager.CurrentSession);
        Assert.False(manager.DeleteSession(oldest.Id));
        Assert.True(manager.DeleteSession(middle.Id));
        Assert.Null(manager.CurrentSession);
    }
}
