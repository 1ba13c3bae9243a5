/*
 * Chat card model that lists gridding parameters and moves through the GriddingParamCardPhase
 * stages. Views bind to the boolean flags derived from the phase rather than to the phase itself.
 * For that reason, the setters for the phase and for the status text also raise change events for
 * the flags computed from them. Items holds the parameter rows, which are shown once the phase
 * leaves Loading.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.SpecialMessages;

public class GriddingParamCardMessage : ISpecialMessage, INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "GriddingParamCard";
    public bool IsLive => false;

    public ObservableCollection<ParameterSetItem> Items { get; } = new();
    private GriddingParamCardPhase _phase = GriddingParamCardPhase.Loading;
    public GriddingParamCardPhase Phase
    {
        get => _phase;
        // Flags are notified only when the phase actually changed. Any new flag derived from
        // _phase must be added to this list, or bound views will not update.
        set { if (SetProperty(ref _phase, value)) { OnPropertyChanged(nameof(IsLoading)); OnPropertyChanged(nameof(ShowItems)); OnPropertyChanged(nameof(ShowGenerateButton)); OnPropertyChanged(nameof(IsGenerating)); OnPropertyChanged(nameof(IsDone)); OnPropertyChanged(nameof(IsError)); OnPropertyChanged(nameof(ShowDoneBadge)); OnPropertyChanged(nameof(ShowErrorMessage)); } }
    }
    public bool IsLoading => _phase == GriddingParamCardPhase.Loading;
    public bool ShowItems => _phase != GriddingParamCardPhase.Loading;
    public bool ShowGenerateButton => _phase == GriddingParamCardPhase.Ready;
    public bool IsGenerating => _phase == GriddingParamCardPhase.Generating;
    public bool IsDone => _phase == GriddingParamCardPhase.Done;
    public bool IsError => _phase == GriddingParamCardPhase.Error;
    public bool ShowDoneBadge => _phase == GriddingParamCardPhase.Done;
    /// <summary>
    /// In an error with an empty status message, the message stays hidden while IsError is still
    /// true.
    /// </summary>
    public bool ShowErrorMessage => _phase == GriddingParamCardPhase.Error && !string.IsNullOrEmpty(_statusMessage);

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        // The dependent flags are raised even when the text is unchanged, because the SetProperty
        // result is ignored here.
        set { SetProperty(ref _statusMessage, value ?? string.Empty); OnPropertyChanged(nameof(ShowErrorMessage)); OnPropertyChanged(nameof(HasStatusMessage)); }
    }
    public bool HasStatusMessage => !string.IsNullOrEmpty(_statusMessage);

    private string _generateButtonLabel = "生成";
    public string GenerateButtonLabel
    {
        get => _generateButtonLabel;
        // Null resets the label to the default text, not to an empty string.
        set => SetProperty(ref _generateButtonLabel, value ?? "生成");
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
