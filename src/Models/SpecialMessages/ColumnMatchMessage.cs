/*
 * Chat message model for matching required column names to columns found in a preview. It keeps
 * both column lists and the mapping rows built from them as observable collections. SetColumns
 * refills both lists and empties Mappings, so mappings have to be applied afterwards with
 * SetMappings, which also clears before adding. IsLive is fixed at false.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.SpecialMessages;

public class ColumnMatchMessage : ISpecialMessage, INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "ColumnMatch";
    public bool IsLive => false;

    public ObservableCollection<string> RequiredColumns { get; } = new();
    public ObservableCollection<string> PreviewColumns { get; } = new();
    public ObservableCollection<ColumnMappingItem> Mappings { get; } = new();

    private string _title = "列头匹配";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value ?? string.Empty);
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

    public void SetColumns(IEnumerable<string> requiredColumns, IEnumerable<string> previewColumns)
    {
        RequiredColumns.Clear();
        foreach (var c in requiredColumns ?? Array.Empty<string>())
            RequiredColumns.Add(c ?? string.Empty);

        PreviewColumns.Clear();
        foreach (var c in previewColumns ?? Array.Empty<string>())
            PreviewColumns.Add(c ?? string.Empty);

        // Old mappings are cleared because they refer to the previous column lists, so calling
        // SetColumns after SetMappings discards them.
        Mappings.Clear();
    }

    public void SetMappings(IEnumerable<KeyValuePair<string, string>> mappings)
    {
        Mappings.Clear();
        // A null argument leaves Mappings empty instead of throwing. Duplicate keys produce
        // duplicate rows, since nothing checks for them.
        if (mappings == null) return;
        foreach (var kv in mappings)
        {
            Mappings.Add(new ColumnMappingItem
            {
                RequiredColumn = kv.Key ?? string.Empty,
                MatchedColumn = kv.Value ?? string.Empty
            });
        }
    }
}
