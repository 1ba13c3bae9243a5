/*
 * Serializes special chat messages to YAML strings for storage. Serialize picks a builder by the
 * message's runtime type; each builder copies the fields it keeps into a dictionary with camelCase
 * keys, turning nulls into empty strings, empty lists or fixed defaults, and ToYaml writes the
 * dictionary out. Nested data such as table rows, parameter items and workflow steps becomes lists
 * of dictionaries or lists of strings. Optional sections are added only when present, so a reader
 * must treat missing keys as absent data.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Models.Form;
using AI.Models.SpecialMessages;
using AI.Models.Store;
using YamlDotNet.Serialization;

namespace AI.Utils
{
    /// <summary>
    /// 将特殊消息模型序列化为 YAML 字符串，用于存储到 <see cref="ConversationStore"/>。
    /// </summary>
    public static class SpecialMessageSerializer
    {
        public static string Serialize(ISpecialMessage message)
        {
            // A null message yields an empty string rather than an exception.
            if (message == null) return string.Empty; 

            // Cases are tried in order and the first matching type wins; a message of any other
            // type also yields an empty string.
            return message switch
            {
                FormRequestMessage form => SerializeForm(form),
                ParameterSetMessage param => SerializeParameterSet(param),
                TableDataMessage table => SerializeTable(table),
                ColumnMatchMessage col => SerializeColumnMatch(col),
                WorkflowStatusMessage wf => SerializeWorkflowStatus(wf),
                KnowledgeBaseMessage kb => SerializeKnowledgeBase(kb),
                XyzLoadCardMessage xyz => SerializeXyzLoadCard(xyz),
                GriddingParamCardMessage gp => SerializeGriddingParamCard(gp),
                WellPointLoadCardMessage card => SerializeWellPointLoadCard(card),
                _ => string.Empty
            };
        }

        private static string SerializeForm(FormRequestMessage form)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = form.Id,
                ["formId"] = form.Definition.Id,
                ["title"] = form.Definition.Title,
                ["submitLabel"] = form.SubmitLabel,
                ["status"] = form.SubmitLabel
            };

            var fieldValues = new List<Dictionary<string, object>>();
            // Only each field's id and value are stored, not its label or type, so a reader needs
            // the form definition, looked up by formId, to rebuild the fields.
            foreach (var field in form.FieldsWithValues)
            {
                var item = new Dictionary<string, object>
                {
                    ["id"] = field.Id,
                    ["currentValue"] = field.CurrentValue ?? string.Empty
                };

                // Selected values are written only for multi-select fields with at least one
                // choice; a multi-select with none, and every other field, stores only
                // currentValue.
                if (field.Type == FormFieldType.MultiSelect && field.SelectedValues.Count > 0)
                {
                    item["selectedValues"] = field.SelectedValues.ToList();
                }

                fieldValues.Add(item);
            }

            dict["fields"] = fieldValues;
            return ToYaml(dict);
        }

        private static string SerializeParameterSet(ParameterSetMessage param)
        {
            // Enum field types are stored by name and null text or options become empty values, so
            // every item has the same five keys.
            var items = param.Items.Select(i => new Dictionary<string, object>
            {
                ["name"] = i.Name,
                ["valueText"] = i.ValueText ?? string.Empty,
                ["description"] = i.Description ?? string.Empty,
                ["fieldType"] = i.FieldType.ToString(),
                ["options"] = i.Options ?? new List<string>()
            }).ToList();

            var dict = new Dictionary<string, object>
            {
                ["id"] = param.Id,
                ["title"] = param.Title,
                ["items"] = items
            };

            return ToYaml(dict);
        }

        private static string SerializeTable(TableDataMessage table)
        {
            // Rows are written as lists of cell strings in column order, and totalRowCount is
            // written separately, so it can differ from the number of rows in the YAML.
            var rows = table.Rows.Select(r => r.Cells.ToList()).ToList();

            var dict = new Dictionary<string, object>
            {
                ["id"] = table.Id,
                ["title"] = table.Title,
                ["columnNames"] = table.ColumnNames.ToList(),
                ["totalRowCount"] = table.TotalRowCount,
                ["maxPreviewRows"] = table.MaxPreviewRows,
                ["rows"] = rows
            };

            return ToYaml(dict);
        }

        private static string SerializeColumnMatch(ColumnMatchMessage col)
        {
            // Each mapping is stored as a pair of required and matched column names.
            var mappings = col.Mappings.Select(m => new Dictionary<string, string>
            {
                ["requiredColumn"] = m.RequiredColumn,
                ["matchedColumn"] = m.MatchedColumn
            }).ToList();
            var dict = new Dictionary<string, object>
            {
                ["id"] = col.Id,
                ["title"] = col.Title,
                ["requiredColumns"] = col.RequiredColumns.ToList(),
                ["previewColumns"] = col.PreviewColumns.ToList(),
                ["mappings"] = mappings
            };

            return ToYaml(dict);
        }

        private static string SerializeWorkflowStatus(WorkflowStatusMessage wf)
        {
            // A null step collection is treated as empty, giving an empty steps list.
            var steps = (wf.Steps ?? new System.Collections.ObjectModel.ObservableCollection<Models.WorkflowStepModel>()).Select(s => new Dictionary<string, object>
            {
                ["id"] = s.Id,
                ["displayName"] = s.DisplayName ?? string.Empty,
                ["order"] = s.Order,
                ["status"] = s.Status.ToString(),
                ["outputResult"] = s.OutputResult?.ToString() ?? string.Empty,
                ["thought"] = s.Thought ?? string.Empty
            }).ToList();

            var dict = new Dictionary<string, object>
            {
                ["id"] = wf.Id,
                ["title"] = wf.Title,
                ["steps"] = steps
            };

            return ToYaml(dict);
        }

        private static string SerializeKnowledgeBase(KnowledgeBaseMessage kb)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = kb.Id,
                ["knowledgeId"] = kb.KnowledgeId,
                ["version"] = kb.Version ?? "1",
                ["topicKey"] = kb.TopicKey ?? string.Empty,
                ["query"] = kb.Query ?? string.Empty,
                ["rawContent"] = kb.RawContent ?? string.Empty
            };

            return ToYaml(dict);
        }

        private static string SerializeXyzLoadCard(XyzLoadCardMessage xyz)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = xyz.Id,
                ["phase"] = (int)xyz.Phase,
                ["filePath"] = xyz.FilePath ?? string.Empty,
                ["matchButtonLabel"] = xyz.MatchButtonLabel ?? "确认匹配"
            };

            // The table preview is nested under one key and added only when present, using the
            // same shape as a table message.
            if (xyz.TablePreview != null)
            {
                var tableDict = new Dictionary<string, object>
                {
                    ["title"] = xyz.TablePreview.Title,
                    ["columnNames"] = xyz.TablePreview.ColumnNames.ToList(),
                    ["totalRowCount"] = xyz.TablePreview.TotalRowCount,
                    ["maxPreviewRows"] = xyz.TablePreview.MaxPreviewRows,
                    ["rows"] = xyz.TablePreview.Rows.Select(r => r.Cells.ToList()).ToList()
                };
                dict["tablePreview"] = tableDict;
            }

            // Column match fields are written only when there is at least one; an empty list
            // leaves the key out.
            if (xyz.ColumnMatchFields.Count > 0)
            {
                dict["columnMatchFields"] = xyz.ColumnMatchFields.Select(f => new Dictionary<string, object>
                {
                    ["id"] = f.Id,
                    ["label"] = f.Label,
                    ["currentValue"] = f.CurrentValue ?? string.Empty,
                    ["options"] = f.Options ?? new List<string>()
                }).ToList();
            }

            // Only the title and submit target of the column match definition are kept, flattened
            // into two top-level keys.
            if (xyz.ColumnMatchDefinition != null)
            {
                dict["columnMatchDefinitionTitle"] = xyz.ColumnMatchDefinition.Title ?? string.Empty;
                dict["columnMatchDefinitionSubmitTarget"] = xyz.ColumnMatchDefinition.SubmitTarget ?? string.Empty;
            }

            return ToYaml(dict);
        }

        private static string SerializeGriddingParamCard(GriddingParamCardMessage gp)
        {
            // Items use the same five keys as parameter set items.
            var items = gp.Items.Select(i => new Dictionary<string, object>
            {
                ["name"] = i.Name,
                ["valueText"] = i.ValueText ?? string.Empty,
                ["description"] = i.Description ?? string.Empty,
                ["fieldType"] = i.FieldType.ToString(),
                ["options"] = i.Options ?? new List<string>()
            }).ToList();

            var dict = new Dictionary<string, object>
            {
                ["id"] = gp.Id,
                ["phase"] = (int)gp.Phase,
                ["statusMessage"] = gp.StatusMessage ?? string.Empty,
                ["generateButtonLabel"] = gp.GenerateButtonLabel ?? "生成",
                ["items"] = items
            };

            return ToYaml(dict);
        }

        /// <summary>
        /// Same shape as the scatter file load card, but without the column match definition keys.
        /// </summary>
        private static string SerializeWellPointLoadCard(WellPointLoadCardMessage card)
        {
            var dict = new Dictionary<string, object>
            {
                ["id"] = card.Id,
                ["phase"] = (int)card.Phase,
                ["filePath"] = card.FilePath ?? string.Empty,
                ["matchButtonLabel"] = card.MatchButtonLabel ?? "确认匹配"
            };

            if (card.TablePreview != null)
            {
                var tableDict = new Dictionary<string, object>
                {
                    ["title"] = card.TablePreview.Title,
                    ["columnNames"] = card.TablePreview.ColumnNames.ToList(),
                    ["totalRowCount"] = card.TablePreview.TotalRowCount,
                    ["maxPreviewRows"] = card.TablePreview.MaxPreviewRows,
                    ["rows"] = card.TablePreview.Rows.Select(r => r.Cells.ToList()).ToList()
                };
                dict["tablePreview"] = tableDict;
            }

            if (card.ColumnMatchFields.Count > 0)
            {
                dict["columnMatchFields"] = card.ColumnMatchFields.Select(f => new Dictionary<string, object>
                {
                    ["id"] = f.Id,
                    ["label"] = f.Label,
                    ["currentValue"] = f.CurrentValue ?? string.Empty,
                    ["options"] = f.Options ?? new List<string>()
                }).ToList();
            }

            return ToYaml(dict);
        }

        private static string ToYaml(Dictionary<string, object> dict)
        {
            // A new serializer is built on each call, with the same camelCase convention as
            // session files.
            var serializer = new SerializerBuilder()
                .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
                .Build();
            return serializer.Serialize(dict);
        }
    }
}
