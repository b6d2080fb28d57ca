namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 参考方式
    /// </summary>
    public enum RefWay
    {
        /// <summary>
        /// 自己编辑中的版本
        /// </summary>
        EditingVersion = 1,

        /// <summary>
        /// 当前发布版本
        /// </summary>
        CurrentVersion = 2,

        /// <summary>
        /// 历史版本
        /// </summary>
        HistoryVersion = 3
    }
}
