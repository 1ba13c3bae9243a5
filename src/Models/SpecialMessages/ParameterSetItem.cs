/*
 * One editable parameter row whose value is stored as text, with NumericValue as a numeric view of
 * that same text for number controls. Setting either property updates _valueText and raises change
 * events for both, so a text box and a numeric control bound to one item stay in step.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.SpecialMessages;

public class ParameterSetItem : INotifyPropertyChanged
{
    private string _name = string.Empty;
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value ?? string.Empty);
    }

    private string _valueText = string.Empty;
    public string ValueText
    {
        get => _valueText;
        set
        {
            if (SetProperty(ref _valueText, value ?? string.Empty))
                OnPropertyChanged(nameof(NumericValue));
        }
    }

    /// <summary>可选项（用于 Choice 类型选择器），如 计算成图方法</summary>
    public List<string> Options { get; set; } = new();

    public double NumericValue
    {
        get
        {
            // Parsing uses the invariant culture, so "1.5" gives 1.5, while text such as "abc" or
            // an empty string reads as 0.
            return double.TryParse(_valueText?.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
        }
        set
        {
            // Numeric writes are ignored unless FieldType is Number, so a control bound to
            // NumericValue cannot overwrite other kinds of values. The number is stored back as
            // invariant text, so 2.5 becomes "2.5".
            if (_fieldType == ParameterSetFieldType.Number)
            {
                var s = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (SetProperty(ref _valueText, s, nameof(ValueText)))
                    OnPropertyChanged(nameof(NumericValue));
            }
        }
    }

    private string _description = string.Empty;
    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value ?? string.Empty);
    }

    private ParameterSetFieldType _fieldType = ParameterSetFieldType.Text;
    /// <summary>控件类型（YAML 的 type 字段或推断），加载后由解析逻辑写入</summary>
    public ParameterSetFieldType FieldType
    {
        get => _fieldType;
        set => SetProperty(ref _fieldType, value);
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
