/*
 * Runs a message card that loads XYZ data in three phases: choosing a file, reviewing the loaded
 * file with its table preview and column-match fields, then completion. Computed flags derive
 * button, input, preview and match visibility from Phase, IsLoading and TablePreview. Each of
 * those setters re-raises the flags that read it, but only when its own value actually changed.
 * ColumnMatchDefinition sits beside ColumnMatchFields as a plain property that raises no
 * notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AI.Models.Form;

namespace AI.Models.SpecialMessages;

/// <summary>
/// XYZ 数据加载阶段枚举
/// </summary>
public enum XyzLoadPhase
{
    SelectFile,
    FileLoaded,
    Completed
}

/// <summary>
/// XYZ 数据卡片消息类
/// </summary>
public class XyzLoadCardMessage : ISpecialMessage, INotifyPropertyChanged
{
    private XyzLoadPhase _phase = XyzLoadPhase.SelectFile;
    private string _filePath = string.Empty;
    private TableDataMessage? _tablePreview;
    private bool _isLoading;
    private string _matchButtonLabel = "确认匹配";
    private string _statusMessage = string.Empty;

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "XyzLoadCard";
    public bool IsLive => false;

    public XyzLoadPhase Phase
    {
        get => _phase;
        set
        {
            // Re-raises every flag that reads Phase; ShowLoadingHint is not among them because it
            // does not depend on Phase.
            if (SetProperty(ref _phase, value))
            {
                OnPropertyChanged(nameof(IsFileInputEnabled));
                OnPropertyChanged(nameof(ShowLoadButtons));
                OnPropertyChanged(nameof(HasSubmittedFile));
                OnPropertyChanged(nameof(ShowPreviewSection));
                OnPropertyChanged(nameof(ShowMatchSection));
                OnPropertyChanged(nameof(ShowMatchButton));
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        // While loading, the load buttons are hidden, file input is locked and the loading hint
        // shows. All three flags are refreshed on every real change.
        set { if (SetProperty(ref _isLoading, value)) { OnPropertyChanged(nameof(ShowLoadButtons)); OnPropertyChanged(nameof(IsFileInputEnabled)); OnPropertyChanged(nameof(ShowLoadingHint)); } }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        // Null is stored as empty text. HasStatusMessage is announced on every assignment, changed
        // or not.
        set { SetProperty(ref _statusMessage, value ?? string.Empty); OnPropertyChanged(nameof(HasStatusMessage)); }
    }

    public bool HasStatusMessage => !string.IsNullOrEmpty(_statusMessage);

    public string FilePath
    {
        get => _filePath;
        set => SetProperty(ref _filePath, value ?? string.Empty);
    }

    // 计算属性
    public bool IsFileInputEnabled => Phase == XyzLoadPhase.SelectFile && !IsLoading;
    /// <summary>
    /// Example: Phase SelectFile with IsLoading false gives true; switching to FileLoaded makes it
    /// false even if loading stops.
    /// </summary>
    public bool ShowLoadButtons => Phase == XyzLoadPhase.SelectFile && !IsLoading;
    public bool ShowLoadingHint => IsLoading;
    /// <summary>
    /// True for both FileLoaded and Completed.
    /// </summary>
    public bool HasSubmittedFile => Phase != XyzLoadPhase.SelectFile;

    public TableDataMessage? TablePreview
    {
        get => _tablePreview;
        set
        {
            // Only a different instance triggers the ShowPreviewSection notice; row edits inside
            // the same preview do not.
            if (SetProperty(ref _tablePreview, value))
            {
                OnPropertyChanged(nameof(ShowPreviewSection));
            }
        }
    }

    /// <summary>
    /// Requires a preview and a phase past SelectFile. A preview assigned while still selecting a
    /// file stays hidden until Phase advances.
    /// </summary>
    public bool ShowPreviewSection => _tablePreview != null && Phase != XyzLoadPhase.SelectFile;
    public ObservableCollection<FormFieldEntry> ColumnMatchFields { get; } = new();
    /// <summary>
    /// Bindings are not told when this is reassigned, because it is a plain auto-property.
    /// </summary>
    public FormDefinition? ColumnMatchDefinition { get; set; }
    public string MatchButtonLabel
    {
        get => _matchButtonLabel;
        set => SetProperty(ref _matchButtonLabel, value);
    }
    /// <summary>
    /// True only in FileLoaded, so in Completed both the match section and the button are hidden.
    /// </summary>
    public bool ShowMatchSection => Phase == XyzLoadPhase.FileLoaded;
    public bool ShowMatchButton => Phase == XyzLoadPhase.FileLoaded;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values return false without notifying, which lets the setters skip re-raising
        // their dependent flags.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
