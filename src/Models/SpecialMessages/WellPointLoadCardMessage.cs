/*
 * Drives a message card for loading well point data through three phases: choosing a file,
 * reviewing the loaded file with a table preview and column matching, then completion. Phase and
 * IsLoading feed several computed visibility flags, and each setter re-raises PropertyChanged for
 * the flags that read it, so bound controls update. ColumnMatchFields holds the FormFieldEntry
 * items shown in the match section while Phase is FileLoaded.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AI.Models.Form;

namespace AI.Models.SpecialMessages;

/// <summary>
/// 井点数据加载阶段枚举
/// </summary>
public enum WellPointLoadPhase
{
    SelectFile,
    FileLoaded,
    Completed
}

/// <summary>
/// 井点数据卡片消息类
/// </summary>
public class WellPointLoadCardMessage : ISpecialMessage, INotifyPropertyChanged
{
    private WellPointLoadPhase _phase = WellPointLoadPhase.SelectFile;
    private bool _isLoading;
    private string _filePath = string.Empty;
    private string _statusMessage = string.Empty;
    private TableDataMessage? _tablePreview;
    private string _matchButtonLabel = "确认匹配";

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "WellPointLoadCard";
    public bool IsLive => false;

    public WellPointLoadPhase Phase
    {
        get => _phase;
        set
        {
            // Dependent flags are re-raised only on a real phase change. ShowLoadingHint is left
            // out because it reads IsLoading alone.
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
        // Null becomes empty. HasStatusMessage is re-raised on every assignment, even when the
        // text is unchanged.
        set { SetProperty(ref _statusMessage, value ?? string.Empty); OnPropertyChanged(nameof(HasStatusMessage)); }
    }

    public bool HasStatusMessage => !string.IsNullOrEmpty(_statusMessage);

    public string FilePath
    {
        get => _filePath;
        set => SetProperty(ref _filePath, value ?? string.Empty);
    }

    // 计算属性
    public bool IsFileInputEnabled => Phase == WellPointLoadPhase.SelectFile && !IsLoading;
    /// <summary>
    /// Once Phase leaves SelectFile, this stays false whatever IsLoading is.
    /// </summary>
    public bool ShowLoadButtons => Phase == WellPointLoadPhase.SelectFile && !IsLoading;
    public bool ShowLoadingHint => IsLoading;
    /// <summary>
    /// True for both FileLoaded and Completed.
    /// </summary>
    public bool HasSubmittedFile => Phase != WellPointLoadPhase.SelectFile;

    public TableDataMessage? TablePreview
    {
        get => _tablePreview;
        set
        {
            // Only assigning a different instance re-announces visibility; editing the rows of the
            // current preview does not.
            if (SetProperty(ref _tablePreview, value))
            {
                OnPropertyChanged(nameof(ShowPreviewSection));
            }
        }
    }

    /// <summary>
    /// Needs both a preview and a phase past SelectFile. A preview set during SelectFile stays
    /// hidden until Phase moves on.
    /// </summary>
    public bool ShowPreviewSection => _tablePreview != null && Phase != WellPointLoadPhase.SelectFile;
    public string MatchButtonLabel
    {
        get => _matchButtonLabel;
        set => SetProperty(ref _matchButtonLabel, value);
    }
    /// <summary>
    /// True only in FileLoaded, so the match section and its button disappear once Phase reaches
    /// Completed.
    /// </summary>
    public bool ShowMatchSection => Phase == WellPointLoadPhase.FileLoaded;
    public bool ShowMatchButton => Phase == WellPointLoadPhase.FileLoaded;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns whether the value changed; the Phase, IsLoading and TablePreview setters use this
    /// result to decide whether to raise their dependent flags.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Created empty and never replaced, so bindings keep one collection while callers add or clear
    /// entries.
    /// </summary>
    public ObservableCollection<FormFieldEntry> ColumnMatchFields { get; } = new();
}
