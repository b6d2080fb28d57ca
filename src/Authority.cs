using System.ComponentModel;

namespace NorreNex
{
    /// <summary>
    /// 权限枚举 2018
    /// </summary>
    public enum Authority
    {
        /// <summary>
        /// 修改
        /// </summary>
        [Description("修改")]
        Modify = 2,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete = 3,

        /// <summary>
        /// 下载
        /// </summary>
        [Description("下载")]
        Download = 4,

        /// <summary>
        /// 释放
        /// </summary>
        [Description("释放")]
        Free = 5,

        /// <summary>
        /// 设置权限
        /// </summary>
        [Description("设置权限")]
        Setpermission = 8,

        /// <summary>
        /// 创建目录
        /// </summary>
        [Description("创建目录")]
        CreateDir = 9,

        /// <summary>
        /// 创建文档
        /// </summary>
        [Description("创建文档")]
        CreateDoc = 10
    }
}
