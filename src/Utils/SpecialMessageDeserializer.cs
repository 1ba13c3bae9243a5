/*
 * Turns a message type tag plus a YAML payload into a concrete ISpecialMessage. It also builds
 * short placeholder text that stands in for such payloads in history sent to an LLM. Both public
 * entry points parse the payload through FromYaml into an untyped Dictionary<object, object>, then
 * read fields through the case-insensitive TryGet and its GetString and GetInt wrappers, so
 * payload keys match whatever their letter case. Deserialize dispatches on the trimmed tag to one
 * private builder per message kind. Each builder creates the model, copies only the keys it finds,
 * and keeps model defaults or fixed fallbacks for the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Interface;
using AI.Models;
using AI.Models.Form;
using AI.Models.SpecialMessages;
using YamlDotNet.Serialization;

namespace AI.Utils;

/// <summary>
/// 特殊消息 YAML 反序列化器
/// </summary>
public static class SpecialMessageDeserializer
{
    /// <summary>
    /// Single shared deserializer, built once and used only by FromYaml; unmatched properties are
    /// ignored instead of raising an error.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// 根据 Type 与 YAML 载荷反序列化为对应类型的 ISpecialMessage
    /// </summary>
    public static ISpecialMessage? Deserialize(string type, string yamlPayload, IFormRegistry? formRegistry = null)
    {
        // A blank tag or payload short-circuits to null before any parsing, so callers get the
        // same null as for an unknown tag or a failed parse.
        if (string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(yamlPayload))
            return null;

        // Anything a builder throws is caught below and turned into null after a debug trace. That
        // includes exceptions other than YamlException, which FromYaml lets through.
        try
        {
            // Only surrounding whitespace is ignored: the string switch is ordinal and
            // case-sensitive, so " Table " reaches DeserializeTable while "table" falls to the
            // default arm and yields null. Only the Form builder receives the registry.
            return type.Trim() switch
            {
                "Form" => DeserializeForm(yamlPayload, formRegistry),
                "ParameterSet" => DeserializeParameterSet(yamlPayload),
                "Table" => DeserializeTable(yamlPayload),
                "ColumnMatch" => DeserializeColumnMatch(yamlPayload),
                "WorkflowStatus" => DeserializeWorkflowStatus(yamlPayload),
                "KnowledgeBase" => DeserializeKnowledgeBase(yamlPayload),
                "XyzLoadCard" => DeserializeXyzLoadCard(yamlPayload),
                "GriddingParamCard" => DeserializeGriddingParamCard(yamlPayload),
                "WellPointLoadCard" => DeserializeWellPointLoadCard(yamlPayload),
                _ => null
            };
        }
        catch (Exception ex)
        {
            // The full exception and the tag go only to debug output; callers see just null.
            System.Diagnostics.Debug.WriteLine($"[SpecialMessageDeserializer] 反序列化失败: type={type}, error={ex}");
            return null;
        }
    }

    /// <summary>
    /// Per-tag display label, plus the payload keys tried in order for a distinguishing value in
    /// the LLM short description. Lookup ignores case. KnowledgeBase has no entry because it is
    /// handled before this table is consulted. GriddingParamCard has an empty key list, so its
    /// description is the label alone.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string TypeLabel, string[] KeyOrder)> ShortDescriptionTable = new Dictionary<string, (string, string[])>(StringComparer.OrdinalIgnoreCase)
    {
        ["Form"] = ("表单", ["title", "formId"]),
        ["ParameterSet"] = ("参数集", ["title"]),
        ["Table"] = ("表格", ["title"]),
        ["ColumnMatch"] = ("列匹配", ["title"]),
        ["WorkflowStatus"] = ("工作流状态", ["title"]),
        ["XyzLoadCard"] = ("散点文件加载卡片", ["filePath"]),
        ["GriddingParamCard"] = ("网格化参数卡片", []),
        ["WellPointLoadCard"] = ("井点导入卡片", ["filePath"])
    };

    /// <summary>
    /// 为发给 LLM 的历史消息生成短描述，避免把完整 YAML 再次发给模型。
    /// </summary>
    public static string GetShortDescriptionForLlm(string type, string? payload)
    {
        // A blank tag cannot be labelled, so a fixed unknown placeholder is returned without
        // looking at the payload.
        if (string.IsNullOrWhiteSpace(type))
            return "[已展示：未知]";

        if (string.IsNullOrWhiteSpace(payload))
            return $"[已展示：{type}]";

        try
        {
            // A payload that fails YAML parsing or parses to null falls back to the bare tag
            // rather than an error.
            var dict = FromYaml(payload);
            if (dict == null)
                return $"[已展示：{type}]";

            // Knowledge-base results are the one kind whose content is passed on in full. The raw
            // text follows a fixed header line; when rawContent is blank, a fixed no-match note
            // replaces it. The tag test here ignores case and surrounding whitespace.
            if (string.Equals(type.Trim(), "KnowledgeBase", StringComparison.OrdinalIgnoreCase))
            {
                var raw = GetString(dict, "rawContent");
                return string.IsNullOrWhiteSpace(raw) ? "[已查询知识库，无匹配内容]" : "[来自知识库的参考]" + Environment.NewLine + raw;
            }

            // Tags without a table entry keep their original, untrimmed spelling as the label.
            var typeLabel = type;
            string? keyValue = null;
            if (ShortDescriptionTable.TryGetValue(type.Trim(), out var entry))
            {
                typeLabel = entry.TypeLabel;
                // The first key with a non-blank value wins. For a Form payload with formId "f1"
                // and no title, the result is [已展示：表单「f1」]; if title "Login" is also present,
                // title is tried first and gives [已展示：表单「Login」].
                foreach (var key in entry.KeyOrder)
                {
                    var value = GetString(dict, key);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        keyValue = value;
                        break;
                    }
                }
            }

            // With no value found, or no table entry, only the label is shown, e.g. [已展示：参数集] for
            // a ParameterSet payload without a title.
            if (!string.IsNullOrWhiteSpace(keyValue))
                return $"[已展示：{typeLabel}「{keyValue}」]";

            return $"[已展示：{typeLabel}]";
        }
        catch
        {
            // Exceptions other than YamlException, such as those raised while reading values, end
            // in the same bare-tag placeholder.
            return $"[已展示：{type}]";
        }
    }

    /// <summary>
    /// Rebuilds a form request from the registry's definition and then overlays the saved values.
    /// Without a registry, a formId, or a form registered under that id, the result is null, so a
    /// form can only be restored while its definition can still be looked up.
    /// </summary>
    private static ISpecialMessage? DeserializeForm(string yaml, IFormRegistry? formRegistry)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var formId = GetString(dict, "formId") ?? string.Empty;
        FormDefinition? definition = null;
        if (formRegistry != null && !string.IsNullOrEmpty(formId))
        {
            definition = formRegistry.GetForm(formId);
        }

        if (definition == null)
            return null;

        var message = new FormRequestMessage(definition);
        // A key present with a null value leaves the constructor's Id unchanged, just like a
        // missing key; every builder uses this pattern for id.
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        if (TryGet(dict, "submitLabel", out var submitLabelVal)) message.SubmitLabel = submitLabelVal?.ToString() ?? message.SubmitLabel;

        // Saved fields are matched to the definition's entries by id, ignoring case. Saved fields
        // with no matching entry are dropped. Entries the payload does not mention keep whatever
        // the FormRequestMessage constructor gave them.
        if (TryGet(dict, "fields", out var fieldsObj) && fieldsObj is IEnumerable<object> fieldsList)
        {
            foreach (var item in fieldsList)
            {
                if (item is not Dictionary<object, object> fieldDict)
                    continue;

                var fieldId = GetString(fieldDict, "id") ?? string.Empty;
                var entry = message.FieldsWithValues.FirstOrDefault(f =>
                    string.Equals(f.Id, fieldId, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    continue;

                // A listed field without currentValue is reset to an empty string. SelectedValues,
                // by contrast, is replaced only when a selectedValues list is present.
                entry.CurrentValue = GetString(fieldDict, "currentValue") ?? string.Empty;
                if (TryGet(fieldDict, "selectedValues", out var selVal) && selVal is IEnumerable<object> selList)
                {
                    entry.SelectedValues.Clear();
                    foreach (var s in selList)
                    {
                        // Null list items are skipped; any other item is stored as its string
                        // form.
                        var str = s?.ToString();
                        if (str != null)
                            entry.SelectedValues.Add(str);
                    }
                }
            }
        }

        return message;
    }

    /// <summary>
    /// Non-dictionary items are skipped. Each kept item gets empty strings for missing name,
    /// valueText and description.
    /// </summary>
    private static ISpecialMessage? DeserializeParameterSet(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var message = new ParameterSetMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.Title = GetString(dict, "title") ?? message.Title;

        if (TryGet(dict, "items", out var itemsObj) && itemsObj is IEnumerable<object> itemsList)
        {
            foreach (var item in itemsList)
            {
                if (item is not Dictionary<object, object> itemDict)
                    continue;

                var name = GetString(itemDict, "name") ?? string.Empty;
                var valueText = GetString(itemDict, "valueText") ?? string.Empty;
                var description = GetString(itemDict, "description") ?? string.Empty;
                var fieldTypeStr = GetString(itemDict, "fieldType");
                // fieldType is parsed ignoring case and falls back to Text when missing or
                // unrecognised. Enum.TryParse also accepts numeric text, so a digit string selects
                // the member with that underlying value.
                var fieldType = ParameterSetFieldType.Text;
                if (!string.IsNullOrEmpty(fieldTypeStr) && Enum.TryParse<ParameterSetFieldType>(fieldTypeStr, true, out var ft))
                    fieldType = ft;

                var options = new List<string>();
                if (TryGet(itemDict, "options", out var optsObj) && optsObj is IEnumerable<object> optsList)
                {
                    foreach (var o in optsList)
                    {
                        var str = o?.ToString();
                        if (str != null) options.Add(str);
                    }
                }

                message.Items.Add(new ParameterSetItem
                {
                    Name = name,
                    ValueText = valueText,
                    Description = description,
                    FieldType = fieldType,
                    Options = options
                });
            }
        }

        return message;
    }

    private static ISpecialMessage? DeserializeTable(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var message = new TableDataMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.Title = GetString(dict, "title") ?? message.Title;
        // Missing or non-integer counts fall back to 0 total rows and 50 preview rows.
        message.TotalRowCount = GetInt(dict, "totalRowCount") ?? 0;
        message.MaxPreviewRows = GetInt(dict, "maxPreviewRows") ?? 50;

        var columnNames = new List<string>();
        if (TryGet(dict, "columnNames", out var colObj) && colObj is IEnumerable<object> colList)
        {
            foreach (var c in colList)
            {
                var str = c?.ToString();
                if (str != null) columnNames.Add(str);
            }
        }

        // Rows that are not lists are dropped, and a null cell becomes an empty string. Each kept
        // row therefore keeps the cell count it had in the YAML.
        var rows = new List<IEnumerable<string>>();
        if (TryGet(dict, "rows", out var rowsObj) && rowsObj is IEnumerable<object> rowsList)
        {
            foreach (var row in rowsList)
            {
                if (row is not IEnumerable<object> rowList)
                    continue;
                rows.Add(rowList.Select(c => c?.ToString() ?? string.Empty).ToList());
            }
        }

        // SetData receives the payload's totalRowCount when it is positive, otherwise the number
        // of rows actually read. Example: totalRowCount 1000 with 50 rows gives 1000, while a
        // missing or zero count with 3 rows gives 3.
        message.SetData(columnNames, rows, message.TotalRowCount > 0 ? message.TotalRowCount : rows.Count);
        return message;
    }

    private static ISpecialMessage? DeserializeColumnMatch(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var message = new ColumnMatchMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.Title = GetString(dict, "title") ?? message.Title;

        var requiredColumns = new List<string>();
        if (TryGet(dict, "requiredColumns", out var reqObj) && reqObj is IEnumerable<object> reqList)
        {
            foreach (var c in reqList)
            {
                var str = c?.ToString();
                if (str != null) requiredColumns.Add(str);
            }
        }

        var previewColumns = new List<string>();
        if (TryGet(dict, "previewColumns", out var prevObj) && prevObj is IEnumerable<object> prevList)
        {
            foreach (var c in prevList)
            {
                var str = c?.ToString();
                if (str != null) previewColumns.Add(str);
            }
        }

        // Columns are set before mappings. SetMappings runs only when a mappings list exists, so a
        // payload without one leaves the message as SetColumns left it.
        message.SetColumns(requiredColumns, previewColumns);

        if (TryGet(dict, "mappings", out var mapObj) && mapObj is IEnumerable<object> mapList)
        {
            var mappings = new List<KeyValuePair<string, string>>();
            foreach (var item in mapList)
            {
                if (item is not Dictionary<object, object> itemDict)
                    continue;
                // A missing side of a pair becomes an empty string instead of dropping the pair.
                // One mapping is therefore added per dictionary item.
                var req = GetString(itemDict, "requiredColumn") ?? string.Empty;
                var matched = GetString(itemDict, "matchedColumn") ?? string.Empty;
                mappings.Add(new KeyValuePair<string, string>(req, matched));
            }
            message.SetMappings(mappings);
        }

        return message;
    }

    private static ISpecialMessage? DeserializeKnowledgeBase(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var message = new KnowledgeBaseMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.KnowledgeId = GetString(dict, "knowledgeId") ?? string.Empty;
        // Version falls back to "1", while the other text fields fall back to empty strings.
        message.Version = GetString(dict, "version") ?? "1";
        message.TopicKey = GetString(dict, "topicKey") ?? string.Empty;
        message.Query = GetString(dict, "query") ?? string.Empty;
        message.RawContent = GetString(dict, "rawContent") ?? string.Empty;
        return message;
    }

    private static ISpecialMessage? DeserializeWorkflowStatus(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null)
            return null;

        var message = new WorkflowStatusMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.Title = GetString(dict, "title") ?? message.Title;

        // Steps are replaced only when a steps list is present; otherwise the message keeps the
        // collection it was constructed with.
        if (TryGet(dict, "steps", out var stepsObj) && stepsObj is IEnumerable<object> stepsList)
        {
            // A fresh collection is filled and assigned as a whole, rather than adding to the
            // existing one.
            var steps = new System.Collections.ObjectModel.ObservableCollection<WorkflowStepModel>();
            foreach (var item in stepsList)
            {
                if (item is not Dictionary<object, object> stepDict)
                    continue;

                var step = new WorkflowStepModel
                {
                    Id = GetString(stepDict, "id") ?? string.Empty,
                    DisplayName = GetString(stepDict, "displayName") ?? string.Empty,
                    Order = GetInt(stepDict, "order") ?? 0,
                    OutputResult = GetString(stepDict, "outputResult"),
                    Thought = GetString(stepDict, "thought")
                };
                // Status is parsed ignoring case; a missing or unparseable value leaves the step's
                // initial Status.
                var statusStr = GetString(stepDict, "status");
                if (!string.IsNullOrEmpty(statusStr) && Enum.TryParse<WorkflowStepStatus>(statusStr, true, out var status))
                    step.Status = status;
                steps.Add(step);
            }
            message.Steps = steps;
        }

        return message;
    }

    private static ISpecialMessage? DeserializeXyzLoadCard(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null) return null;

        var message = new XyzLoadCardMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.FilePath = GetString(dict, "filePath") ?? string.Empty;
        message.MatchButtonLabel = GetString(dict, "matchButtonLabel") ?? "确认匹配";

        // A missing or non-integer phase becomes 0 before the cast to the enum.
        var phaseVal = GetInt(dict, "phase");
        message.Phase = (XyzLoadPhase)(phaseVal ?? 0);

        // The nested preview is rebuilt the same way as a standalone Table payload, except that it
        // reads no id and has its own fixed default title.
        if (TryGet(dict, "tablePreview", out var tablePrevObj) && tablePrevObj is Dictionary<object, object> tablePrevDict)
        {
            var tableMsg = new TableDataMessage();
            tableMsg.Title = GetString(tablePrevDict, "title") ?? "数据预览";
            tableMsg.TotalRowCount = GetInt(tablePrevDict, "totalRowCount") ?? 0;
            tableMsg.MaxPreviewRows = GetInt(tablePrevDict, "maxPreviewRows") ?? 50;

            var columnNames = new List<string>();
            if (TryGet(tablePrevDict, "columnNames", out var colObj) && colObj is IEnumerable<object> colList)
                foreach (var c in colList) { var s = c?.ToString(); if (s != null) columnNames.Add(s); }

            var rows = new List<IEnumerable<string>>();
            if (TryGet(tablePrevDict, "rows", out var rowsObj) && rowsObj is IEnumerable<object> rowsList)
                foreach (var row in rowsList)
                    if (row is IEnumerable<object> rowList)
                        rows.Add(rowList.Select(c => c?.ToString() ?? string.Empty).ToList());

            tableMsg.SetData(columnNames, rows, tableMsg.TotalRowCount > 0 ? tableMsg.TotalRowCount : rows.Count);
            message.TablePreview = tableMsg;
        }

        // Each column-match field is recorded twice: as a FormField for the definition, and as a
        // FormFieldEntry carrying the saved currentValue. Both are required choice fields and
        // share the same options list instance. A missing label falls back to the field id.
        if (TryGet(dict, "columnMatchFields", out var fieldsObj) && fieldsObj is IEnumerable<object> fieldsList)
        {
            // The definition's title and submit target can be overridden from the payload;
            // otherwise the fixed fallbacks apply. They are read only when columnMatchFields
            // exists.
            var defTitle = GetString(dict, "columnMatchDefinitionTitle") ?? "列头匹配";
            var defSubmitTarget = GetString(dict, "columnMatchDefinitionSubmitTarget") ?? "GriddingModuleMatchColumns";
            var formFields = new List<FormField>();

            foreach (var item in fieldsList)
            {
                if (item is not Dictionary<object, object> fieldDict)
                    continue;
                var fieldId = GetString(fieldDict, "id") ?? string.Empty;
                var label = GetString(fieldDict, "label") ?? fieldId;
                var currentValue = GetString(fieldDict, "currentValue") ?? string.Empty;

                var options = new List<string>();
                if (TryGet(fieldDict, "options", out var optsObj) && optsObj is IEnumerable<object> optsList)
                    foreach (var o in optsList) { var s = o?.ToString(); if (s != null) options.Add(s); }

                formFields.Add(new FormField
                {
                    Id = fieldId,
                    Label = label,
                    Type = FormFieldType.Choice,
                    Options = options,
                    Required = true
                });

                message.ColumnMatchFields.Add(new FormFieldEntry
                {
                    Id = fieldId,
                    Label = label,
                    Type = FormFieldType.Choice,
                    Options = options,
                    Required = true,
                    CurrentValue = currentValue
                });
            }

            // The definition, with its fixed id and submit label, is created only if at least one
            // field survived. An empty or fully malformed list leaves ColumnMatchDefinition at its
            // default.
            if (formFields.Count > 0)
            {
                message.ColumnMatchDefinition = new FormDefinition
                {
                    Id = "gridding-match-columns",
                    Title = defTitle,
                    SubmitTarget = defSubmitTarget,
                    SubmitLabel = "确认匹配",
                    Fields = formFields
                };
            }
        }

        return message;
    }

    /// <summary>
    /// Items are read exactly as in DeserializeParameterSet. The phase is cast from an integer that
    /// defaults to 0, and a missing button label gets a fixed fallback.
    /// </summary>
    private static ISpecialMessage? DeserializeGriddingParamCard(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null) return null;

        var message = new GriddingParamCardMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        var phaseVal = GetInt(dict, "phase");
        message.Phase = (GriddingParamCardPhase)(phaseVal ?? 0);
        message.StatusMessage = GetString(dict, "statusMessage") ?? string.Empty;
        message.GenerateButtonLabel = GetString(dict, "generateButtonLabel") ?? "生成";

        if (TryGet(dict, "items", out var itemsObj) && itemsObj is IEnumerable<object> itemsList)
        {
            foreach (var item in itemsList)
            {
                if (item is not Dictionary<object, object> itemDict) continue;

                var name = GetString(itemDict, "name") ?? string.Empty;
                var valueText = GetString(itemDict, "valueText") ?? string.Empty;
                var description = GetString(itemDict, "description") ?? string.Empty;
                var fieldTypeStr = GetString(itemDict, "fieldType");
                var fieldType = ParameterSetFieldType.Text;
                if (!string.IsNullOrEmpty(fieldTypeStr) && Enum.TryParse<ParameterSetFieldType>(fieldTypeStr, true, out var ft))
                    fieldType = ft;

                var options = new List<string>();
                if (TryGet(itemDict, "options", out var optsObj) && optsObj is IEnumerable<object> optsList)
                    foreach (var o in optsList) { var s = o?.ToString(); if (s != null) options.Add(s); }

                message.Items.Add(new ParameterSetItem
                {
                    Name = name,
                    ValueText = valueText,
                    Description = description,
                    FieldType = fieldType,
                    Options = options
                });
            }
        }

        return message;
    }

    /// <summary>
    /// Same reading steps as DeserializeXyzLoadCard, but this one fills only the ColumnMatchFields
    /// entries and builds no FormDefinition from them.
    /// </summary>
    private static ISpecialMessage? DeserializeWellPointLoadCard(string yaml)
    {
        var dict = FromYaml(yaml);
        if (dict == null) return null;

        var message = new WellPointLoadCardMessage();
        if (TryGet(dict, "id", out var idVal)) message.Id = idVal?.ToString() ?? message.Id;
        message.FilePath = GetString(dict, "filePath") ?? string.Empty;
        message.MatchButtonLabel = GetString(dict, "matchButtonLabel") ?? "确认匹配";
        var phaseVal = GetInt(dict, "phase");
        message.Phase = (WellPointLoadPhase)(phaseVal ?? 0);

        if (TryGet(dict, "tablePreview", out var tablePrevObj) && tablePrevObj is Dictionary<object, object> tablePrevDict)
        {
            var tableMsg = new TableDataMessage();
            tableMsg.Title = GetString(tablePrevDict, "title") ?? "数据预览";
            tableMsg.TotalRowCount = GetInt(tablePrevDict, "totalRowCount") ?? 0;
            tableMsg.MaxPreviewRows = GetInt(tablePrevDict, "maxPreviewRows") ?? 50;

            var columnNames = new List<string>();
            if (TryGet(tablePrevDict, "columnNames", out var colObj) && colObj is IEnumerable<object> colList)
                foreach (var c in colList) { var s = c?.ToString(); if (s != null) columnNames.Add(s); }

            var rows = new List<IEnumerable<string>>();
            if (TryGet(tablePrevDict, "rows", out var rowsObj) && rowsObj is IEnumerable<object> rowsList)
                foreach (var row in rowsList)
                    if (row is IEnumerable<object> rowList)
                        rows.Add(rowList.Select(c => c?.ToString() ?? string.Empty).ToList());

            tableMsg.SetData(columnNames, rows, tableMsg.TotalRowCount > 0 ? tableMsg.TotalRowCount : rows.Count);
            message.TablePreview = tableMsg;
        }

        if (TryGet(dict, "columnMatchFields", out var fieldsObj) && fieldsObj is IEnumerable<object> fieldsList)
        {
            foreach (var item in fieldsList)
            {
                if (item is not Dictionary<object, object> fieldDict) continue;

                var fieldId = GetString(fieldDict, "id") ?? string.Empty;
                var label = GetString(fieldDict, "label") ?? fieldId;
                var currentValue = GetString(fieldDict, "currentValue") ?? string.Empty;

                var options = new List<string>();
                if (TryGet(fieldDict, "options", out var optsObj) && optsObj is IEnumerable<object> optsList)
                    foreach (var o in optsList) { var s = o?.ToString(); if (s != null) options.Add(s); }

                message.ColumnMatchFields.Add(new FormFieldEntry
                {
                    Id = fieldId,
                    Label = label,
                    Type = FormFieldType.Choice,
                    Options = options,
                    Required = true,
                    CurrentValue = currentValue
                });
            }
        }

        return message;
    }

    /// <summary>
    /// Only YamlException is caught here; other exceptions propagate to the public methods' catch
    /// blocks. Callers treat a null result as nothing to build.
    /// </summary>
    private static Dictionary<object, object>? FromYaml(string yaml)
    {
        try
        {
            return YamlDeserializer.Deserialize<Dictionary<object, object>>(yaml);
        }
        catch (YamlDotNet.Core.YamlException ex)
        {
            System.Diagnostics.Debug.WriteLine($"[SpecialMessageDeserializer] YAML 解析失败: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// A key present with a null value gives null, just like a missing key. Any other value is
    /// turned into text with ToString.
    /// </summary>
    private static string? GetString(Dictionary<object, object> dict, string key)
    {
        if (!TryGet(dict, key, out var val))
            return null;
        return val?.ToString();
    }

    /// <summary>
    /// Accepts a boxed int, a long narrowed by cast, or any value whose text parses as an int. "42"
    /// gives 42, while "4.5" or "abc" gives null, which callers replace with their own defaults.
    /// </summary>
    private static int? GetInt(Dictionary<object, object> dict, string key)
    {
        if (!TryGet(dict, key, out var val))
            return null;
        if (val is int i) return i;
        if (val is long l) return (int)l;
        if (val != null && int.TryParse(val.ToString(), out var parsed)) return parsed;
        return null;
    }

    /// <summary>
    /// 忽略大小写查找 key
    /// </summary>
    private static bool TryGet(Dictionary<object, object> dict, string key, out object? value)
    {
        // Linear scan comparing each key's string form with OrdinalIgnoreCase, so "Title" and
        // "title" both match "title". When several keys differ only by case, the first one
        // enumerated wins. A null key never matches, and each lookup costs one pass over the
        // mapping.
        value = null;
        var comparer = StringComparer.OrdinalIgnoreCase;
        foreach (var kv in dict)
        {
            if (comparer.Equals(kv.Key?.ToString(), key))
            {
                value = kv.Value;
                return true;
            }
        }
        return false;
    }
}
