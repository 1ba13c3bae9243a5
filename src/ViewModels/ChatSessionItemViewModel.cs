using CommunityToolkit.Mvvm.ComponentModel;

namespace AI.ViewModels;

/// <summary>
/// One entry of the session list in the sidebar.
/// </summary>
public partial class ChatSessionItemViewModel(string id, string title) : ViewModelBase
{
    public string Id { get; } = id;

    [ObservableProperty]
    private string _title = title;
}
