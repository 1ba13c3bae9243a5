/*
 * Drives the chat's card messages through their commands and checks what each card shows. Each
 * test builds a Chat and puts a card in the message list, either by sending text or by calling an
 * Add…Message method. It then runs the view model's commands against the card and asserts its
 * phase and status text. Card<T> picks the newest card of a type. Several tests open a second Chat
 * on the same Directory to prove the card's state was saved and reloaded. The last two facts test
 * form defaults and parameter-text parsing without any chat.
 */
using AI.AgentIntegration;
using AI.Interface;
using AI.Models;
using AI.Models.Form;
using AI.Models.SpecialMessages;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AI.Tests.TestData;

namespace AI.Tests;

public class CardTests
{
    /// <summary>
    /// Takes the last message whose SpecialContent is a T; Last() throws when there is none, so a
    /// missing card fails the test here.
    /// </summary>
    private static T Card<T>(Chat chat) => chat.ViewModel.ChatMessages.Select(m => m.SpecialContent).OfType<T>().Last();

    [AvaloniaFact]
    public async Task XyzCardLoadsPreviewsAndMatchesColumns()
    {
        var chat = new Chat();
        // The text names a form id, yet the test expects an XYZ load card as the newest message
        // rather than a generic form.
        await chat.SendAsync("FormRequest-ShowForm {\"formId\":\"gridding-load-xyz\"}");
        // Drains queued UI-thread work so that a card posted through the dispatcher is in
        // ChatMessages before it is read.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(MessageType.XyzLoadCard, chat.ViewModel.ChatMessages[^1].Type);
        var card = Card<XyzLoadCardMessage>(chat);

        // Appending a suffix gives a path that does not exist; the card stays in SelectFile and
        // its status quotes that path.
        card.FilePath = Points + ".missing";
        await chat.ViewModel.LoadCardFileCommand.ExecuteAsync(card);
        Assert.Equal((XyzLoadPhase.SelectFile, $"文件不存在：{Points}.missing"), (card.Phase, card.StatusMessage));

        card.FilePath = Points;
        var hints = new List<bool>();
        // Records every change of ShowLoadingHint, so the later assert proves the hint went on
        // during the load and off after it.
        card.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(card.ShowLoadingHint)) hints.Add(card.ShowLoadingHint); };
        await chat.ViewModel.LoadCardFileCommand.ExecuteAsync(card);
        Assert.Equal([true, false], hints);
        Assert.Equal(XyzLoadPhase.FileLoaded, card.Phase);
        // Preview columns follow the file header in order, and five data rows are read.
        Assert.Equal(["east", "north", "depth", "name"], card.TablePreview!.ColumnNames);
        Assert.Equal(5, card.TablePreview.Rows.Count);
        // Exactly X, Y and Z must be matched, and each field offers every preview column as an
        // option.
        Assert.Equal(["X", "Y", "Z"], card.ColumnMatchFields.Select(f => f.Id));
        Assert.All(card.ColumnMatchFields, f => Assert.Equal(card.TablePreview.ColumnNames, f.Options!));

        card.ColumnMatchFields[0].CurrentValue = "east";
        card.ColumnMatchFields[1].CurrentValue = "north";
        // Z is still unmatched, so confirm keeps the card in FileLoaded and names the missing
        // required column instead of importing.
        await chat.ViewModel.ConfirmCardCommand.ExecuteAsync(card);
        Assert.Equal((XyzLoadPhase.FileLoaded, "必须列 Z 没有匹配"), (card.Phase, card.StatusMessage));
        card.ColumnMatchFields[2].CurrentValue = "depth";
        await chat.ViewModel.ConfirmCardCommand.ExecuteAsync(card);
        // The preview held five rows, but the import reports 4 points and 1 skipped row, so one
        // row of the file is rejected at confirm time.
        Assert.Equal((XyzLoadPhase.Completed, "已导入 4 个点（跳过 1 行）"), (card.Phase, card.StatusMessage));

        // A new Chat over the same Directory reloads the session; the reloaded card keeps its id,
        // its phase and the column chosen for Z.
        var saved = Card<XyzLoadCardMessage>(new Chat(chat.Directory));
        Assert.Equal((card.Id, XyzLoadPhase.Completed, "depth"), (saved.Id, saved.Phase, saved.ColumnMatchFields[2].CurrentValue));
    }

    [AvaloniaFact]
    public async Task GriddingCardLoadsItsParametersAndGenerates()
    {
        // Points are imported first through the XYZ card, so the gridding card has data to work
        // on.
        var chat = new Chat();
        await chat.SendAsync("FormRequest-ShowForm {\"formId\":\"gridding-load-xyz\"}");
        Dispatcher.UIThread.RunJobs();
        var xyz = Card<XyzLoadCardMessage>(chat);
        xyz.FilePath = Points;
        await chat.ViewModel.LoadCardFileCommand.ExecuteAsync(xyz);
        xyz.ColumnMatchFields[0].CurrentValue = "east";
        xyz.ColumnMatchFields[1].CurrentValue = "north";
        xyz.ColumnMatchFields[2].CurrentValue = "depth";
        await chat.ViewModel.ConfirmCardCommand.ExecuteAsync(xyz);

        chat.ViewModel.AddGriddingParamCardMessage(null);
        var card = Card<GriddingParamCardMessage>(chat);
        Assert.Equal(GriddingParamCardPhase.Ready, card.Phase);
        // The card starts Ready with four items: algorithm, column count, row count and power
        // exponent. The algorithm item is a choice with two options, and the counts are numbers.
        Assert.Equal(["成图算法", "网格列数", "网格行数", "幂指数"], card.Items.Select(i => i.Name));
        Assert.Equal((ParameterSetFieldType.Choice, 2), (card.Items[0].FieldType, card.Items[0].Options.Count));
        Assert.Equal(ParameterSetFieldType.Number, card.Items[1].FieldType);

        // Setting columns to 6 and rows to 3 shows up in the status as a 6×3 grid, along with the
        // Z range of the imported points.
        card.Items[1].ValueText = "6";
        card.Items[2].ValueText = "3";
        await chat.ViewModel.GenerateGridCommand.ExecuteAsync(card);
        Assert.Equal((GriddingParamCardPhase.Done, "网格化完成：6×3 网格，Z 范围 10 ~ 40"), (card.Phase, card.StatusMessage));
        // The Done phase survives a reload from the same Directory.
        Assert.Equal(GriddingParamCardPhase.Done, Card<GriddingParamCardMessage>(new Chat(chat.Directory)).Phase);
    }

    [AvaloniaFact]
    public async Task GriddingCardReportsAFailedRun()
    {
        // AppControllerHolder.Instance is static, so the test swaps in a fresh HostAppController;
        // with that controller, generating fails with the no-imported-points error.
        var host = AppControllerHolder.Instance;
        AppControllerHolder.Instance = new HostAppController();
        try
        {
            var chat = new Chat();
            chat.ViewModel.AddGriddingParamCardMessage(null);
            var card = Card<GriddingParamCardMessage>(chat);
            await chat.ViewModel.GenerateGridCommand.ExecuteAsync(card);
            Assert.Equal((GriddingParamCardPhase.Error, "没有已导入的数据点，请先导入数据"), (card.Phase, card.StatusMessage));
            Assert.True(card.ShowErrorMessage);
        }
        finally
        {
            // Restored in finally so that a failed assertion cannot leave the replacement
            // controller in place for other tests.
            AppControllerHolder.Instance = host;
        }
    }

    [AvaloniaFact]
    public async Task WellPointCardImportsAFile()
    {
        // The well-point card is added directly, without a chat request.
        var chat = new Chat();
        chat.ViewModel.AddWellPointLoadCardMessage(null);
        var card = Card<WellPointLoadCardMessage>(chat);
        Assert.Equal(MessageType.WellPointLoadCard, chat.ViewModel.ChatMessages[^1].Type);
        card.FilePath = Wells;
        var hints = new List<bool>();
        card.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(card.ShowLoadingHint)) hints.Add(card.ShowLoadingHint); };

        // A single load both fills the preview and reports two imported well records. Confirm then
        // only moves the card to Completed.
        await chat.ViewModel.LoadCardFileCommand.ExecuteAsync(card);
        Assert.Equal([true, false], hints);
        Assert.Equal(WellPointLoadPhase.FileLoaded, card.Phase);
        Assert.Equal(["W1", "1", "2"], card.TablePreview!.Rows[0].Cells);
        Assert.StartsWith("已导入 2 条井点记录", card.StatusMessage);
        await chat.ViewModel.ConfirmCardCommand.ExecuteAsync(card);
        Assert.Equal(WellPointLoadPhase.Completed, card.Phase);
    }

    [AvaloniaFact]
    public async Task FormCardSubmitsToItsTarget()
    {
        var chat = new Chat();
        // The form definition comes from the chat's own service container, the same registry the
        // app resolves forms from.
        var registry = chat.Services.GetRequiredService<IFormRegistry>();
        chat.ViewModel.AddFormMessage(registry.GetForm("gridding-load-xyz")!, null);
        var form = Card<FormRequestMessage>(chat);
        Assert.Equal(MessageType.Form, chat.ViewModel.ChatMessages[^1].Type);

        // Submitting with a missing file reports the failure in SubmitLabel, which is the form's
        // only feedback line.
        form.FieldsWithValues[0].CurrentValue = "/no/such.csv";
        await chat.ViewModel.SubmitFormCommand.ExecuteAsync(form);
        Assert.Equal("提交失败：文件不存在：/no/such.csv", form.SubmitLabel);
        form.FieldsWithValues[0].CurrentValue = Points;
        await chat.ViewModel.SubmitFormCommand.ExecuteAsync(form);
        Assert.StartsWith("已提交：已加载 5 行", form.SubmitLabel);
        // The field value written before submit is what a reloaded Chat finds in the form.
        Assert.Equal(Points, Card<FormRequestMessage>(new Chat(chat.Directory)).FieldsWithValues[0].CurrentValue);
    }

    [Fact]
    public void FormStartsFromItsDefaultsAndReturnsTypedValues()
    {
        // Each default is given as text in the form it would arrive in, apart from the last one,
        // which is a list.
        var form = new FormRequestMessage(new FormDefinition
        {
            Id = "f",
            Fields =
            [
                new FormField { Id = "count", Type = FormFieldType.Number, DefaultValue = "2.5" },
                new FormField { Id = "bad", Type = FormFieldType.Number, DefaultValue = "many" },
                new FormField { Id = "flag", Type = FormFieldType.Boolean, DefaultValue = "是" },
                new FormField { Id = "no", Type = FormFieldType.Boolean, DefaultValue = "TRUE" },
                new FormField { Id = "tags", Type = FormFieldType.MultiSelect, DefaultValue = "a, b,,c", Options = ["a", "c", "d"] },
                new FormField { Id = "name", Type = FormFieldType.Text, DefaultValue = "  井1  " },
                new FormField { Id = "picked", Type = FormFieldType.MultiSelect, DefaultValue = new List<string> { "a" }, Options = ["a", "b"] }
            ]
        });

        // A new form shows the plain submit label.
        Assert.Equal("提交", form.SubmitLabel);
        var tags = form.FieldsWithValues[4];
        // "a, b,,c" is split on commas, trimmed and cleared of the empty piece. "b" is kept even
        // though it is not among the options.
        Assert.Equal(["a", "b", "c"], tags.SelectedValues);
        // Checkboxes exist only for the options a, c and d, and only those also found in the
        // defaults start checked.
        Assert.Equal([true, true, false], tags.MultiSelectOptions.Select(o => o.IsSelected));
        // Checking d appends it after the text values, giving a, b, c, d.
        tags.MultiSelectOptions[2].IsSelected = true;
        // Unchecking the only option given by the list default leaves "picked" empty.
        form.FieldsWithValues[6].MultiSelectOptions[0].IsSelected = false;

        var values = form.GetValues();
        Assert.Equal(2.5, values["count"]);
        // "many" cannot be parsed as a number and yields 0.
        Assert.Equal(0d, values["bad"]);
        // The default "是" reads as true, while "TRUE" reads as false.
        Assert.Equal(true, values["flag"]);
        Assert.Equal(false, values["no"]);
        Assert.Equal(["a", "b", "c", "d"], (List<string>)values["tags"]);
        // Lookup by "NAME" finds the "name" field, so keys ignore case; the text value comes back
        // trimmed.
        Assert.Equal("井1", values["NAME"]);
        Assert.Empty((List<string>)values["picked"]);
    }

    [Fact]
    public void ParameterTextGivesFieldTypesByTypeNameOrInference()
    {
        // LoadFromJson is given YAML-style text here, with a ParameterTypes root.
        var parameters = new ParameterSetMessage();
        parameters.LoadFromJson("""
            ParameterTypes:
              成图算法: { value: 克里金 }
              步长: { value: abc }
              Input: { value: a.grd }
              输出: { value: b.grd, description: 结果文件的保存路径 }
              幂: { value: "2" }
              模式: { value: 快, type: choice, options: [快, 慢] }
              开关: { value: true, type: bool }
            """);

        // The types show the inference rules. 成图算法 becomes a four-option choice by its name alone.
        // 步长 is a number although its value is "abc". Input and 输出 become file paths. The quoted
        // "2" becomes a number. An explicit choice keeps its two options. Type "bool" is not
        // recognised and falls back to Text.
        Assert.Equal(
            [
                ("成图算法", ParameterSetFieldType.Choice, 4),
                ("步长", ParameterSetFieldType.Number, 0),
                ("Input", ParameterSetFieldType.FilePath, 0),
                ("输出", ParameterSetFieldType.FilePath, 0),
                ("幂", ParameterSetFieldType.Number, 0),
                ("模式", ParameterSetFieldType.Choice, 2),
                ("开关", ParameterSetFieldType.Text, 0)
            ],
            parameters.Items.Select(i => (i.Name, i.FieldType, i.Options.Count)));
        Assert.Equal("true", parameters.Items[6].ValueText);

        // A second load replaces every item rather than merging, and a bare root without
        // ParameterTypes is accepted.
        parameters.LoadFromJson("幂: { value: 3, description: 权重 }");
        Assert.Equal([("幂", "3")], parameters.Items.Select(i => (i.Name, i.ValueText)));
    }
}
