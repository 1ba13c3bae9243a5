namespace AI.AgentIntegration
{
    /// <summary>
    /// Service 层组件持有 UI 入口的静态引用（避免给每个服务类加构造注入）。
    /// </summary>
    public static class AppControllerHolder
    {
        /// <summary>
        /// Null until assigned, so every caller must handle null.
        /// </summary>
        public static IAppController? Instance { get; set; }
    }
}
