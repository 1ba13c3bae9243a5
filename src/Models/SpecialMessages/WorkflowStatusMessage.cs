/*
 * A live special message shows workflow progress as a title and an ordered list of steps, with
 * change notices so the card updates in place.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace AI.Models.SpecialMessages;
public class WorkflowStatusMessage : ISpecialMessage, INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "WorkflowStatus";
    public bool IsLive => true;

    private string _title = "工作流进度";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// The collection itself announces added or removed steps, and SetProperty fires only when the
    /// whole collection is replaced.
    /// </summary>
    private ObservableCollection<WorkflowStepModel> _steps = [];
    public ObservableCollection<WorkflowStepModel> Steps
    {
        get => _steps;
        set => SetProperty(ref _steps, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values are dropped without a notice, which for a reference type such as the steps
        // collection means the same instance.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
