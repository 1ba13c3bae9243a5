using System;
using System.Collections.Generic;

namespace AI.Models.Form
{
    #region 数据结构模型

    /// <summary>
    /// 表单定义，用于描述一个动态表单的结构
    /// </summary>
    public class FormDefinition
    {
        /// <summary>
        /// 表单的唯一标识符，用于区分不同的表单实例并避免ID冲突
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// 表单标题，显示为Markdown格式的标题（如"# 标题"）
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 表单字段列表，包含表单中的所有输入控件定义
        /// </summary>
        public List<FormField> Fields { get; set; } = new List<FormField>();

        /// <summary>
        /// 提交目标，表单提交后将被发送到的Agent或系统组件
        /// </summary>
        public string SubmitTarget { get; set; } = string.Empty;

        /// <summary>
        /// 提交按钮文本，默认为"提交"，可自定义为其他文本
        /// </summary>
        public string SubmitLabel { get; set; } = "提交";
    }
    #endregion

    #region 字段定义模型

    /// <summary>
    /// 表单字段定义，描述表单中的一个输入控件
    /// </summary>
    public class FormField
    {
        /// <summary>
        /// 字段的唯一标识符，用于在表单提交时区分不同的字段
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// 字段标签，显示在控件旁边的文本，用于显示字段名称
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// 字段详细说明，可包含Markdown格式或智能体注释信息
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 字段类型，决定渲染何种输入控件
        /// </summary>
        public FormFieldType Type { get; set; }

        /// <summary>
        /// 是否为必填字段，如果为true则表单不能提交空值
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// 字段默认值，根据Type不同其类型也不同
        /// 对于MultiChoice -> List<string>；对于Boolean -> bool；其他 -> string
        /// </summary>
        public object? DefaultValue { get; set; }

        /// <summary>
        /// 数字输入的最小值，仅对Type为Number有效
        /// </summary>
        public double? Min { get; set; }

        /// <summary>
        /// 数字输入的最大值，仅对Type为Number有效
        /// </summary>
        public double? Max { get; set; }

        /// <summary>
        /// 数字输入的步进值，仅对Type为Number有效
        /// </summary>
        public double? Step { get; set; }

        /// <summary>
        /// 文本输入的最大长度，仅对Type为Text有效
        /// </summary>
        public int? MaxLength { get; set; }

        /// <summary>
        /// 文本输入的占位符，显示在空字段中的提示文本，仅对Type为Text有效
        /// </summary>
        public string? Placeholder { get; set; }

        /// <summary>
        /// 单选和多选的选项列表，用于Choice和MultiChoice类型
        /// </summary>
        public List<string>? Options { get; set; }

        /// <summary>
        /// 多选的默认选项列表，用于MultiChoice类型
        /// </summary>
        public List<string>? DefaultValues { get; set; }
    }
    #endregion
}
