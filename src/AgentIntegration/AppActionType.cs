namespace AI.AgentIntegration
{
    /// <summary>
    /// 动作类型 — 每个值由控制器中标记 [ActionHandler] 的方法处理
    /// </summary>
    public enum AppActionType
    {
        /// <summary>
        /// These names are the submit targets that SubmitAsync in MainWindowViewModel parses, so
        /// renaming a value breaks any form that names it.
        /// </summary>
        OpenFile,
        CloseFile,
        CloseAllFiles,
        SaveFile,
        SaveAll,
        ReloadFile,
        SwitchTab,
        Navigate,
        NavigateBack,
        NavigateForward,
        SetBusy,
        Refresh,
        Exit,
        Undo,
        Redo,
        AddScaleBar,
        AddLegend,
        GriddingModuleLoadXyz,
        GriddingModuleGetColumns,
        GriddingModuleMatchColumns,
        GriddingModuleImport,
        GriddingModulePreviewData,
        GriddingModuleGetParameters,
        GriddingModuleSetParameters,
        GriddingModuleRun,
        ImportWellPoints,
        ImportWellCurves
    }
}
