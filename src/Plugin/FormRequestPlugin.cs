/*
 * Lets the language model open a UI form by id; the id goes straight to the notifier.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;
using AI.Interface;

namespace AI.Plugin;

public class FormRequestPlugin
{
    private readonly IFormRequestNotifier _notifier;

    public FormRequestPlugin(IFormRequestNotifier notifier) => _notifier = notifier;

    [KernelFunction]
    [Description("当需要用户填写表单（如文件路径、参数等）时调用。调用后界面会自动弹出表单供用户填写。")]
    [return: Description("通知结果，告知表单是否已发送给用户")]
    public string ShowForm(
        [Description("表单 ID。可选值：gridding-load-xyz（散点文件加载卡片，自动完成文件选择、数据预览和列头匹配）；gridding-parameters（网格化参数设置卡片，自动加载参数，用户确认后点击生成完成成图）")] string formId)
    {
        _notifier.RequestForm(formId);
        // Returns this same text whether or not the notifier found a form for the id.
        return "已向用户展示表单，等待用户填写并提交。";
    }
}
