/*
 * Holds one pairing of a required column name with the column matched to it, and raises
 * PropertyChanged when either name changes so bound views refresh. Both setters turn null into an
 * empty string, so readers never see null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.SpecialMessages;

public class ColumnMappingItem : INotifyPropertyChanged
{
    private string _requiredColumn = string.Empty;

    public string RequiredColumn
    {
        get => _requiredColumn;
        set => SetProperty(ref _requiredColumn, value ?? string.Empty);
    }

    private string _matchedColumn = string.Empty;

    public string MatchedColumn
    {
        get => _matchedColumn;
        set => SetProperty(ref _matchedColumn, value ?? string.Empty);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Equal values return false and raise no event, so reassigning the same name stays silent.
        // Callers can use the return value to tell whether anything changed.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
