/*
 * String constants shared across the add-in: check levels, operation names, drawing states, link
 * types and message box captions. Also holds the seed file path and the signing posts. GW.List
 * fixes the order of the signature slots: a post's index in the list is the n of its SignImg{n}
 * image, so DESIGNED_1 is 0 and APPROVED is 5.
 */
using System.Collections.Generic;
using System.IO;
using NorreNex.XmlHelper;

namespace NorreNex
{
    /// <summary>
    /// PIMS 常量
    /// </summary>
    public static class PIMSApp
    {
        // 校验级别
        public const string CHECK_File = "File";
        public const string CHECK_Volume = "Volume";

        // 操作
        public const string CHECK_AddNew = "AddNew";
        public const string CHECK_Delete = "Delete";
        public const string CHECK_Upload = "Upload";
        public const string CHECK_GenPDF = "GenPDF";
        public const string CHECK_GenSign = "GenSign";

        // 图纸状态
        public const string FILESTATE_PRINTBACK = "PrintBack";
        public const string FILESTATE_PRINTAUDIT = "PrintAudit";

        // 链接类型
        public const string LINK_TYPE_VOLUME = "Volume";
        public const string LINK_VOLUME_DGN = "VolumeDgn";

        // 消息框标题
        public const string MESSAGE_TYPE_ERROR = "错误";
        public const string MESSAGE_TYPE_WARNING = "警告";
        public const string MESSAGE_TYPE_INFORMATION = "信息";
        public const string MESSAGE_TYPE_PROMPT = "提示";

        /// <summary>
        /// ProjectWise 本地路径接口所在的库
        /// </summary>
        public const string PW_DLL_NAME = "PimsPwLocal.dll";

        /// <summary>
        /// 图框比例的用户数据块ID
        /// </summary>
        public const int Scale_DataBlockID = 22301;

        /// <summary>
        /// 新建图纸的种子文件,在插件安装目录下
        /// </summary>
        public static string GetSeedFileFullPath()
        {
            // The path is built from the folder of the system config file, not the add-in folder.
            // A config file in folder D gives D\PITCMSCE\Seed\pims-abdce-seed.dgn. DlgNewDrawing
            // copies this file for every new drawing.
            return Path.GetDirectoryName(SysCfgXml.CfgFullName) + @"\PITCMSCE\Seed\pims-abdce-seed.dgn";
        }
    }

    /// <summary>
    /// 签署岗位
    /// </summary>
    public static class GW
    {
        public const string DESIGNED_1 = "gw_designed_1";
        public const string CHECKED_1 = "gw_checked_1";
        public const string CHECKED_2 = "gw_checked_2";
        public const string REVIEWED_1 = "gw_reviewed_1";
        public const string REVIEWED_2 = "gw_reviewed_2";
        public const string APPROVED = "gw_approved";

        /// <summary>
        /// 岗位顺序,序号即签名图片 SignImg{n} 的编号
        /// </summary>
        public static readonly List<string> List = new List<string> { DESIGNED_1, CHECKED_1, CHECKED_2, REVIEWED_1, REVIEWED_2, APPROVED };
    }
}
