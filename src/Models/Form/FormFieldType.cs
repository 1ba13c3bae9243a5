/*
 * Lists the input kinds a form field can declare through Type.
 */
namespace AI.Models.Form;

/// <summary>
/// 表单字段类型
/// </summary>
public enum FormFieldType
{
    Text,
    MultiLine,
    Number,
    Boolean,
    FilePath,
    Choice,
    MultiSelect,
    Json
}
