/*
 * Wraps a form definition as a chat message. The constructor copies each field definition into an
 * editable entry, and GetValues reads those entries back into a dictionary keyed by field Id.
 * Multi-select fields keep their chosen values in SelectedValues, seeded from DefaultValues first,
 * then from an enumerable DefaultValue, then from a comma-separated string. GetValues converts
 * each entry's current text by field type, so its result reflects edits made after construction.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FormTypes = AI.Models.Form;

namespace AI.Models.SpecialMessages;

public class FormRequestMessage : ISpecialMessage, INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "Form";
    public bool IsLive => false;

    public FormTypes.FormDefinition Definition { get; }
    public ObservableCollection<FormTypes.FormFieldEntry> FieldsWithValues { get; } = new();

    private string _submitLabel = "提交";
    public string SubmitLabel
    {
        get => _submitLabel;
        set => SetProperty(ref _submitLabel, value);
    }

    public FormRequestMessage(FormTypes.FormDefinition definition)
    {
        // A null definition throws at once. The label is written to the field directly, so no
        // PropertyChanged fires during construction.
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        _submitLabel = definition.SubmitLabel;
        foreach (var f in definition.Fields)
        {
            // DefaultValues is copied into a new list, so changes to the entry's list leave the
            // definition's list untouched. CurrentValue starts as the default's text, or empty
            // when there is no default.
            var entry = new FormTypes.FormFieldEntry
            {
                Id = f.Id,
                Label = f.Label,
                Description = f.Description,
                Type = f.Type,
                Required = f.Required,
                DefaultValue = f.DefaultValue,
                Options = f.Options,
                Min = f.Min,
                Max = f.Max,
                Step = f.Step,
                MaxLength = f.MaxLength,
                Placeholder = f.Placeholder,
                DefaultValues = f.DefaultValues != null ? new List<string>(f.DefaultValues) : null,
                CurrentValue = f.DefaultValue?.ToString() ?? string.Empty
            };
            if (f.Type == FormTypes.FormFieldType.MultiSelect)
            {
                if (f.DefaultValues != null && f.DefaultValues.Count > 0)
                {
                    foreach (var v in f.DefaultValues)
                        entry.SelectedValues.Add(v);
                }
                else if (f.DefaultValue is System.Collections.IEnumerable ienum && !(f.DefaultValue is string))
                {
                    // Strings skip this branch, since enumerating one would add single characters.
                    // CurrentValue would hold the list's type name, so it is left empty.
                    foreach (var obj in ienum)
                        entry.SelectedValues.Add(obj?.ToString() ?? string.Empty);
                    entry.CurrentValue = string.Empty;
                }
                else if (f.DefaultValue is string s && !string.IsNullOrEmpty(s))
                {
                    // For example "a, b,,c" yields a, b and c, because empty pieces are dropped
                    // and spaces trimmed. CurrentValue keeps the full string.
                    foreach (var part in s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        entry.SelectedValues.Add(part);
                }
            }
            // Each option's checked state is taken from SelectedValues at this point, so the
            // defaults must be filled before this loop runs.
            if (f.Type == FormTypes.FormFieldType.MultiSelect && f.Options != null)
            {
                foreach (var o in f.Options)
                    entry.MultiSelectOptions.Add(new FormTypes.MultiSelectOptionItem(entry, o, entry.SelectedValues.Contains(o)));
            }
            FieldsWithValues.Add(entry);
        }
    }

    public Dictionary<string, object> GetValues()
    {
        // Keys compare ignoring case, so two fields whose Ids differ only by case end up as one
        // key, and the later field wins.
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in FieldsWithValues)
        {
            var str = entry.CurrentValue?.Trim() ?? string.Empty;
            // Unparsable numbers become 0, so "abc" gives 0d. Booleans are true only for the
            // listed spellings. Multi-select falls back to splitting the text when nothing is
            // selected.
            object val = entry.Type switch
            {
                FormTypes.FormFieldType.Number => double.TryParse(str, out var d) ? d : 0d,
                FormTypes.FormFieldType.Boolean => str is "1" or "true" or "True" or "yes" or "是",
                FormTypes.FormFieldType.Json => str,
                FormTypes.FormFieldType.MultiSelect => entry.SelectedValues.Count > 0
                    ? new List<string>(entry.SelectedValues)
                    : str.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(),
                _ => str
            };
            result[entry.Id] = val;
        }
        return result;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
