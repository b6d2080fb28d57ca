/*
 * Enumerates image slots by integer value, each tagged with a Description text. Values run without
 * gaps from 0 to 12, and LoadingWait is set apart at 19.
 */
using System.ComponentModel;

namespace NorreNex
{
    /// <summary>
    /// 图片索引
    /// </summary>
    public enum ImageIndex
    {
        [Description("项目")]
        Project = 0,

        [Description("文件夹")]
        Folder = 1,

        [Description("检入")]
        CheckIn = 2,

        [Description("检出")]
        CheckOut = 3,

        [Description("发布")]
        Publish = 4,

        [Description("文档有更新")]
        HaveUpdate = 5,

        [Description("刷新")]
        Refresh=6,

        [Description("搜索")]
        Search = 7,

        [Description("工作目录设置")]
        SetWorkDirectory = 8,

        [Description("项目列表")]
        ProjectList = 9,

        [Description("参考文件锁定")]
        masterFrameLockIndex = 10,

        [Description("参考文件检出")]
        masterFrameCheckoutIndex = 11,

        [Description("参考文件")]
        masterFrame = 12,

        /// <summary>
        /// Explicitly 19, so the values 13 to 18 have no name in this enum.
        /// </summary>
        [Description("等待")]
        LoadingWait=19
    }
}
