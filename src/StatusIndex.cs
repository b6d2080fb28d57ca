using System.ComponentModel;

namespace NorreNex
{
    /// <summary>
    /// 文档状态图片的索引枚举
    /// </summary>
    public enum StatusIndex
    {
        /// <summary>
        /// 检入
        /// </summary>
        [Description("检入")]
        CheckIn = 1,

        /// <summary>
        /// 检出
        /// </summary>
        [Description("检出")]
        CheckOut = 2,

        /// <summary>
        /// 发布
        /// </summary>
        [Description("发布")]
        Published = 3,

        /// <summary>
        /// 锁定
        /// </summary>
        [Description("锁定")]
        Locked = 4,
    }
}
