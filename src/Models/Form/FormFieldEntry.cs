/*
 * Holds one form field's settings together with its live input state, for UI binding. CurrentValue
 * raises PropertyChanged only when it really changes. SelectedValues collects the chosen options
 * of a multi-select field. Each MultiSelectOptionItem wraps one option string and adds or removes
 * that string in its owning entry's SelectedValues when its IsSelected flag flips.
 * MultiSelectOptions starts empty, and nothing here builds it from Options, so callers must fill
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.Form;

/// <summary>
/// 表单字段条目
/// </summary>
public class FormFieldEntry : INotifyPropertyChanged
{
    /// <summary>
    /// Starts as an empty string, not DefaultValue; nothing in this class copies DefaultValue into
    /// it.
    /// </summary>
    private string _currentValue = string.Empty;

    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// 字段的详细描述/帮助说明
    /// </summary>
    public string? Description { get; set; }

    public FormFieldType Type { get; set; }
    public bool Required { get; set; }
    public object? DefaultValue { get; set; }

    /// <summary>
    /// 选项列表（用于 Choice 类型）
    /// </summary>
    public List<string>? Options { get; set; }

    /// <summary>
    /// 最小值（用于 Number 类型）
    /// </summary>
    public double? Min { get; set; }

    /// <summary>
    /// 最大值（用于 Number 类型）
    /// </summary>
    public double? Max { get; set; }

    /// <summary>
    /// 步长（用于 Number 类型）
    /// </summary>
    public double? Step { get; set; }

    /// <summary>
    /// 最大长度（用于 Text/MultiLine）
    /// </summary>
    public int? MaxLength { get; set; }

    /// <summary>
    /// 占位符
    /// </summary>
    public string? Placeholder { get; set; }

    /// <summary>
    /// 多选默认值列表（用于 MultiSelect 类型）
    /// </summary>
    public List<string>? DefaultValues { get; set; }

    /// <summary>
    /// 多选项包装集合（用于绑定 UI）
    /// </summary>
    public ObservableCollection<MultiSelectOptionItem> MultiSelectOptions { get; } = new();

    public string CurrentValue
    {
        get => _currentValue;
        // Assigning the string it already holds raises no notification, because SetProperty
        // compares the two values first.
        set { SetProperty(ref _currentValue, value); }
    }

    /// <summary>
    /// 已选中的多选项值（纯字符串，用于 Tool 校验）
    /// </summary>
    public ObservableCollection<string> SelectedValues { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns true and raises PropertyChanged only when the value differs under the type's default
    /// equality. The name comes from the calling member, so a call from CurrentValue reports
    /// "CurrentValue".
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}

/// <summary>
/// 多选选项的包装项（带 IsSelected 绑定）
/// </summary>
public class MultiSelectOptionItem : INotifyPropertyChanged
{
    /// <summary>
    /// The owning entry whose SelectedValues this item edits; it is set once in the constructor.
    /// </summary>
    private readonly FormFieldEntry _entry;
    private bool _isSelected;

    public string Option { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Assigning the current value again is a no-op, so SelectedValues and listeners stay
            // untouched.
            if (_isSelected == value) return;
            _isSelected = value;
            if (value)
            {
                // The Contains check keeps this option string from being added to SelectedValues
                // twice.
                if (!_entry.SelectedValues.Contains(Option))
                    _entry.SelectedValues.Add(Option);
            }
            else
            {
                // Remove drops the first matching string and does nothing if the string is absent.
                _entry.SelectedValues.Remove(Option);
            }
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The initial isSelected is stored directly without touching SelectedValues. A caller creating
    /// pre-selected items must therefore also add their options to the entry's SelectedValues to
    /// keep the two in step.
    /// </summary>
    public MultiSelectOptionItem(FormFieldEntry entry, string option, bool isSelected = false)
    {
        _entry = entry;
        Option = option;
        _isSelected = isSelected;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
