/*
 * Holds form definitions by id, filled in the constructor with one file-path form for loading a
 * scatter file.
 */
using System;
using System.Collections.Generic;
using AI.Interface;
using AI.Models.Form;

namespace AI.Service;

public class FormRegistry : IFormRegistry
{
    /// <summary>
    /// Ids match case-insensitively, so "Gridding-Load-XYZ" finds the same entry.
    /// </summary>
    private readonly Dictionary<string, FormDefinition> _forms = new(StringComparer.OrdinalIgnoreCase);

    public FormRegistry()
    {
        RegisterLoadXyzForm();
    }

    private void RegisterLoadXyzForm()
    {
        _forms["gridding-load-xyz"] = new FormDefinition
        {
            Id = "gridding-load-xyz",
            Title = "加载散点文件",
            SubmitTarget = "GriddingModuleLoadXyz",
            SubmitLabel = "加载",
            Fields = new List<FormField>
            {
                new FormField { Id = "path", Label = "文件路径", Type = FormFieldType.FilePath, Required = true }
            }
        };
    }

    public FormDefinition? GetForm(string formId)
    {
        // A null id becomes an empty string before lookup, which finds nothing and returns null
        // instead of throwing.
        return _forms.TryGetValue(formId ?? string.Empty, out var form) ? form : null;
    }

    public IEnumerable<FormDefinition> GetAll() => _forms.Values;
}
