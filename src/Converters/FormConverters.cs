/*
 * Avalonia value converters for the dynamic form and parameter-set views. Two of them turn an enum
 * field type into a visibility flag by comparing its name with the binding parameter. Two others
 * turn stored string values into bool or double and back. The fifth supplies fallback bounds for a
 * NumericUpDown when Min, Max or Step is missing. Bad or unexpected input yields false, 0, "0" or
 * an extreme double rather than an exception, except where a ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using AI.Models.Form;
using AI.Models.SpecialMessages;

namespace AI.Converters
{
    /// <summary>
    /// 当字段类型等于指定值时返回 true，用于 IsVisible 绑定
    /// </summary>
    public class FormFieldTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FormFieldType currentType && parameter is string targetTypeName)
            {
                // The "NotChoice" keyword ignores case and is true for every type except Choice.
                // Other parameters must equal the enum member name exactly, so "text" would not
                // match a member named Text.
                if (string.Equals(targetTypeName, "NotChoice", StringComparison.OrdinalIgnoreCase))
                    return currentType != FormFieldType.Choice;
                return currentType.ToString() == targetTypeName;
            }
            return false;
        }

        /// <summary>
        /// One-way only: a TwoWay binding on this converter throws as soon as it writes back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// 将字符串转换为 bool（用于 Boolean 类型的 DefaultValue 绑定）
    /// </summary>
    public class FormBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                // Only these exact trimmed spellings count as true; " True " is true, but "TRUE"
                // or "Yes" is false, as is a null or non-string value.
                return str.Trim() switch
                {
                    "1" or "true" or "True" or "yes" or "是" => true,
                    _ => false
                };
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes "True" or "False", which Convert reads back as true and false, so the value
            // survives a round trip unchanged.
            if (value is bool boolVal)
                return boolVal ? "True" : "False";
            return "False";
        }
    }

    /// <summary>
    /// 将字符串转换为 double（用于数字输入绑定）
    /// </summary>
    public class FormNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing uses the binding culture with NumberStyles.Any, so in a culture whose
            // decimal separator is a comma, "1,5" gives 1.5. Empty or unparseable text gives 0.
            if (value is string str && double.TryParse(str.Trim(), NumberStyles.Any, culture, out var d))
                return d;
            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Decimal is accepted as well and is formatted with the same culture. Any other value,
            // including null, is stored as "0".
            if (value is double d)
                return d.ToString(culture);
            if (value is decimal dec)
                return dec.ToString(culture);
            return "0";
        }
    }

    /// <summary>
    /// 将 double?/Nullable&lt;double&gt; 的 Min/Max/Step 转换为 NumericUpDown 可接受的 double 值
    /// </summary>
    public class FormNullableDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double d)
                return d;
            if (value is decimal dec)
                return (double)dec;
            // 缺失值时返回 container 默认
            var param = parameter?.ToString()?.ToLowerInvariant();
            // "max" gives double.MaxValue and "step" gives 1.0. Any other parameter, including
            // "min" or none, gives double.MinValue, so a missing bound leaves that side of the
            // range open.
            return param == "max" ? double.MaxValue
                : param == "step" ? 1.0
                : double.MinValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// 当参数集字段类型等于指定值时返回 true，用于 IsVisible 绑定
    /// </summary>
    public class ParameterSetFieldTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ParameterSetFieldType type && parameter is string s)
            {
                // This is an exact, case-sensitive name match with no "NotChoice" shortcut.
                return type.ToString() == s;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
