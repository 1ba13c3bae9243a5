using System.Collections.Generic;
using AI.Models.Form;

namespace AI.Interface;

/// <summary>
/// 表单注册接口 — Service 层注册表单定义，AI 层通过此接口引用
/// </summary>
public interface IFormRegistry
{
    /// <summary>
    /// 获取表单定义
    /// </summary>
    FormDefinition? GetForm(string formId);

    /// <summary>
    /// 获取所有表单定义
    /// </summary>
    IEnumerable<FormDefinition> GetAll();
}
