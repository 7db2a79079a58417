using ModelBrowser.ViewModels;

namespace ModelBrowser
{
    /// <summary>
    /// 过滤配置
    /// </summary>
    public class FilterConfig
    {
        #region 属性
        /// <summary>
        /// 视图浏览方式 
        /// </summary>
        public TreeScope Scope { get; set; } = TreeScope.Project;

        /// <summary>
        /// 构件显示类型 
        /// </summary>
        public TreeType Type { get; set; } = TreeType.All;

        /// <summary>
        /// 图元阶段
        /// </summary>
        public int PhaseId { get; set; } = -1;

        /// <summary>
        /// 视图标高 
        /// </summary>
        public int LevelId { get; set; } = -1;

        /// <summary>
        /// 视图过滤器
        /// </summary>
        public int FilterId { get; set; } = -1;

        /// <summary>
        /// 工作集
        /// </summary>
        public int WorksetId { get; set; } = -1;

        /// <summary>
        /// 设计选项
        /// </summary>
        public int OptionId { get; set; } = -1;

        /// <summary>
        /// 创建用户
        /// </summary>
        public int CreatorId { get; set; } = -1;

        /// <summary>
        /// 编辑用户
        /// </summary>
        public int EditorId { get; set; } = -1;

        /// <summary>
        /// 关键字
        /// </summary>
        public string KeyWords { get; set; } = "";
        #endregion

        #region 方法
        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // These values must match the property initializers, so a reset config equals a newly
            // constructed one. When a setting is added or its default changes, update both places.
            Scope = TreeScope.Project;
            Type = TreeType.All;
            // -1 is the "show all" id, so after a reset no phase, level, view filter, workset,
            // design option, creator or editor narrows the tree.
            PhaseId = -1;
            LevelId = -1;
            FilterId = -1;
            WorksetId = -1;
            OptionId = -1;
            CreatorId = -1;
            EditorId = -1;
            KeyWords = "";
        }
        #endregion
    }
}
