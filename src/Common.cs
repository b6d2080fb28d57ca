/*
 * Holds process-wide shared values: the signed-in user's identity and workspace path, string and
 * integer codes for item kinds, menu captions, reference kinds, categories, display filters,
 * workspace kinds, publish states and check-in purposes, and the texts shown in message boxes.
 * Nothing here computes state. CurrUser keeps one user per process in static properties that stay
 * null until something assigns them, and Program reads them from its event handlers. SysMsg mixes
 * mutable static text fields with small methods that insert a name or path into a message.
 */
using System;

namespace NorreNex
{
    /// <summary>
    /// Every member is static, so all callers share one user for the whole process and no instance
    /// ever carries data.
    /// </summary>
    public class CurrUser
    {
        public static string UserName { get; set; }
        public static string UserAccount { get; set; }
        /// <summary>
        /// Program's selection handler does nothing while this is null, so it must be assigned once
        /// sign-in succeeds.
        /// </summary>
        public static string UserId { get; set; }
        /// <summary>
        /// DocumentUtils.GetCombinePath joins this with a document's folder data to get its local
        /// file path. Program compares that result with the platform's file name using ordinal
        /// string equality, so the two must match exactly, including case and separators.
        /// </summary>
        public static string UserWksPath { get; set; }
        public static string WorkSpaceId { get; set; }
    }

    /// <summary>
    /// String codes, compared as text, for the three kinds of node a project tree can hold.
    /// </summary>
    public class ItemType
    {
        public const string Project = "Project";
        public const string Folder = "Folder";
        public const string Document = "Document";
    }

    /// <summary>
    /// The Chinese values are the captions users see, and the English names identify them in code.
    /// Being const, each value is copied into every caller when it is compiled, so changing a
    /// caption means rebuilding all code that uses it.
    /// </summary>
    class MenuItem
    {
        // pims
        public const string PimsDgn = "PIMS-DGN";
        public const string Pims_Sep = "Pims_Sep";
        public const string Sep = "Sep";
        public const string NPims_Sep = "NPims_Sep";
        public const string Pims_NewSheet = "新建图纸";
        public const string Pims_Upload = "上传";
        public const string Pims_Delete = "删除图纸";
        public const string Pims_ToPDF = "生成PDF";
        public const string Pims_ToSign = "电子签名";
        public const string Pims_BatchNew = "批量新建";
        public const string Pims_BatchUpload = "批量上传";
        public const string Pims_BatchPDF = "批量生成PDF";
        public const string Pims_BatchSign = "批量电子签名";
        public const string Pims_Link = "Pims链接";

        public const string NewDocument = "新建文档";
        public const string NewVersion = "新建版本";
        public const string Refresh = "刷新";
        public const string Open = "打开";
        public const string OpenAsReadonly = "以只读方式打开";
        public const string OpenFolder = "打开文件夹";
        public const string Free = "释放";
        public const string CopyOut = "复制出";
        public const string Reference = "参考";
        public const string Reconstruction = "复建";
        public const string RefNewest = "参考最新版本";
        public const string RefHistory = "参考历史版本";
        public const string Cat = "剪切";
        public const string CheckIn = "检入";
        public const string Copy = "复制";
        public const string Paste = "粘贴";
        public const string Rename = "修改";
        public const string Detele = "删除";
        public const string Lock = "锁定";
        public const string Unlock = "解锁";
        public const string Publish = "发布";
        public const string Import = "生成DGN";
        public const string PublishedVer = "已发布版本";
        public const string Recording = "检入记录";
        public const string Attribute = "属性";
        public const string Revise = "修订";
        public const string ReferenceList = "查看参考关系";

    }

    /// <summary>
    /// Integer codes stored in DocRefModel.RefType. Program sets WuQianTao when an attachment's
    /// NestDepth is 0 and ShiShiQianTao for any other depth.
    /// </summary>
    internal class RefType
    {
        public const int WuQianTao = 1;
        public const int ShiShiQianTao = 2;
        public const int FuZhiLianJieTu = 3;
    }

    /// <summary>
    /// The codes are strings rather than integers, so comparisons must be against "1" or "2" as
    /// text.
    /// </summary>
    internal class CategoryType
    {
        public const string Bentley = "1";
        public const string Revit = "2";
    }

    /// <summary>
    /// The filter codes are strings, ranging from "1" to "3".
    /// </summary>
    internal class ShowType
    {
        public const string ShowAboutMe = "1"; // 与本人所有
        public const string ShowNotAboutMe = "2"; // 网我开放
        public const string ShowAll = "3";
    }

    /// <summary>
    /// Integer codes for the two kinds of workspace item that can be created.
    /// </summary>
    internal class CreateWSType
    {
        public const int Workspace = 1; // 工作空间
        public const int WorkspaceTemplate = 2; // 模板文件
    }

    /// <summary>
    /// Published is 1 and Revise is 0, so a status left at the default value of an int reads as
    /// Revise.
    /// </summary>
    internal class PublishStatus
    {
        public const int Published = 1;         // 已经发布
        public const int Revise = 0;            // 版本修订
    }

    /// <summary>
    /// Check-in purpose codes: the letter P followed by a two-digit number.
    /// </summary>
    public class PurposeType //检入目的
    {
        public const string SolicitOpinions = "P01"; //征求意见
        public const string Proofreading = "P02"; //校审修改
        public const string PrintOff = "P03"; //下发刻图
    }

    /// <summary>
    /// The text fields are public static and not readonly, so any code can reassign one at runtime,
    /// and every later message then uses the new text. Most failure texts end in ": " so that the
    /// caller can append the error detail. For example, DOC_UPLOAD_FAIL + "timeout" gives "文件上传失败:
    /// timeout".
    /// </summary>
    public class SysMsg
    {
        // 错误来源
        public static string ATTRIBUTETYPE_SAVE_FAIL = "属性类型保存失败: ";

        public static string FILE_GETINFO_FAIL = "文档信息查询失败: ";
        public static string UPDATE_FAIL = "插件更新失败，未获取更新文件: ";
        public static string DOC_DOWNLOAD_FAIL = "文件下载失败: ";
        public static string DOC_UPLOAD_FAIL = "文件上传失败: ";
        public static string REFINFO_GET_FAIL = "参考信息查询失败: ";
        public static string REFINFO_ADD_FAIL = "参考信息添加失败: ";
        public static string REFINFO_DELETE_FAIL = "参考信息删除失败: ";
        public static string REFINFO_UPDATE_FAIL = "参考信息更新失败: ";
        public static string DOC_CHECKOUT_FAIL = "检出文档失败: ";
        public static string DOC_CHECKIN_FAIL = "检入文档失败: ";
        public static string DOC_FREE_FAIL = "释放文档失败: ";
        public static string DOC_PUBLISH_FAIL = "发布文档失败: ";
        public static string DOC_REST_FAIL = "还原文档失败: ";
        public static string DOC_COPY_FAIL = "复制文档失败: ";
        public static string DOC_CUT_FAIL = "剪切文档失败: ";
        public static string DOC_EDIT_FAIL = "修改文档失败: ";
        public static string DOC_RENAME_FAIL = "重命名文档失败: ";
        public static string DOC_DELETE_FAIL = "删除文档失败: ";
        public static string DOC_LOCKDOC_FAIL = "锁定文档失败: ";
        public static string DOC_UNLOCKDOC_FAIL = "解锁文档失败: ";
        public static string DOC_NEW_FAIL = "新建文档失败: ";
        public static string DOC_NEWVERSION_FAIL = "新建版本失败: ";
        public static string DOC_REVISE_FAIL = "修订文档失败: ";
        public static string DOC_GETINFO_FAIL = "文档详情查询失败: ";
        public static string DOC_PUBLISHLIST_FAIL = "发布版本查询失败: ";
        public static string DOCLIST_GET_FAIL = "文档列表查询失败: ";
        public static string PROJECT_GET_FAIL = "项目资源查询失败: ";
        public static string VOLUME_GET_FAIL = "卷册信息查询失败: ";
        public static string PROJECT_GETINFO_FAIL = "项目信息查询失败: ";
        public static string WORKDIR_SET_FAIL = "工作目录设置失败: ";
        public static string WORKDIR_GET_FAIL = "工作目录查询失败: ";
        public static string WORKSPACEDIR_GET_FAIL = "工作空间目录查询失败: ";
        public static string WORKSPACEFILE_GET_FAIL = "工作空间文件查询失败: ";
        public static string WORKSPACERES_DOWNLOAD_FAIL = "工作空间资源下载失败: ";
        public static string WORKSPACERES_UPLOAD_FAIL = "工作空间资源上传失败: ";
        public static string WORKSPACERES_CORRESPOND_FAIL = "工作空间资源下载通信失败: ";
        public static string WORKSPACE_GETLIST_FAIL = "工作空间列表查询失败: ";
        public static string WORKSPACE_GET_FAIL = "工作空间查询失败: ";
        public static string WORKSPACE_SAVE_FAIL = "工作空间保存失败: ";
        public static string WORKSPACE_SET_FAIL = "工作空间修改失败: ";
        public static string WORKSPACE_DELETE_FAIL = "工作空间删除失败: ";
        public static string VARIATEVALUE_GETLIST_FAIL = "工作空间参数值列表查询失败: ";
        public static string VARIATEVALUE_GET_FAIL = "工作空间参数值信息查询失败: ";
        public static string VARIATEVALUE_SAVE_FAIL = "工作空间参数值保存失败: ";
        public static string VARIATEVALUE_SET_FAIL = "工作空间参数值修改失败: ";
        public static string VARIATEVALUE_DELETE_FAIL = "工作空间参数值删除失败: ";
        public static string VARIATE_GET_FAIL = "工作空间变量查询失败: ";
        public static string VARIATETYPE_GET_FAIL = "工作空间变量类型查询失败: ";
        public static string AUTHORITY_GET_FAIL = "权限查询失败: ";
        /// <summary>
        /// Puts the code between square brackets. A null argument adds nothing, because C# string
        /// concatenation treats null as an empty string.
        /// </summary>
        public static string CODEINFO_GETINFO_FAIL( string SubsegmentCode ) { return "标识码 [" + SubsegmentCode + "] 信息查询失败: "; }
        /// <summary>
        /// Unlike the prefixes above, this ends in "!" and so reads as a complete message with no
        /// detail appended.
        /// </summary>
        public static string RULES_GETINFO_FAIL(string specialtyName) { return "未查询到" + specialtyName + "专业编码规则!"; }
        public static string KKSCODE_CHECK_FAIL = "KKS码校验失败!";
        public static string LOGIN_FAIL = "登录失败: ";
        /// <summary>
        /// Puts the text returned by GetDescriptionByName for the given Authority between square
        /// brackets. FOL_NO_AUTHORITY builds the same text with folder wording.
        /// </summary>
        public static string DOC_NO_AUTHORITY(Authority authority) { return "尚未配置此文档的 [" + authority.GetDescriptionByName() + "] 权限！"; }
        public static string FOL_NO_AUTHORITY(Authority authority) { return "尚未配置此目录的 [" + authority.GetDescriptionByName() + "] 权限！"; }

        public static string LOGIN_FAIL2 = "";
        public static string DOMAINLOGIN_FAIL = "域登录失败: ";

        // 提示信息
        public static string PLEASE_CHOOSE_WORKSPACE = "请选择工作目录！";
        public static string PLEASE_INPUT_SERVERURL = "请输入服务器地址！";
        public static string PLEASE_INPUT_NEWEDITION = "请输入新版本名称！";
        public static string NO_SPECIFIEDWORKSPACE = "文档没有指定协同平台的工作空间";
        public static string WORKSPACE_CREATE_FAIL = "工作目录创建失败: ";
        public static string DOC_CHECKIN_SUCCESS = "文档检入成功！";
        public static string DOC_FREE_SUCCESS = "文档释放成功！";
        public static string DOC_PUBLISH_SUCCESS = "文档发布成功！";
        public static string WORKDIR_SET_SUCCESS = "工作目录设置成功，重启软件后生效！";
        /// <summary>
        /// Quotes the path in double quotes and uses "\n" to break the question over several lines,
        /// leaving a blank line before the last sentence.
        /// </summary>
        public static string IF_CREATE_WORKSPACE(string workSpacePath) { return "工作目录 \"" + workSpacePath  + "\" 不存在。\n您要创建它吗？\n\n单击\"否\"浏览其他文件夹。"; }
        /// <summary>
        /// Each of these builders wraps the name in square brackets inside a confirmation question,
        /// so the caller only supplies the name.
        /// </summary>
        public static string IF_DELETE_DOCUMENT(string docName) { return "确定删除文档 [" + docName + "] 吗？"; }
        public static string IF_REVISE_DOCUMENT(string docName) { return "确定修订文档 [" + docName + "] 吗？"; }
        public static string IF_PUBLISH_DOCUMENT(string docName) { return "确定发布文档 [" + docName + "] 吗？"; }
        public static string IF_RETURN_DOCUMENT(string docName) { return "确定还原文档 [" + docName + "] 吗？"; }
        public static string IF_DELETE_WORKSPACE(string workspaceName) { return "确定删除工作空间 [" + workspaceName + "] 吗？"; }
        public static string DOC_INUSE(string FileName) { return "文件 [" + FileName + "] 已经打开或正被其他程序使用！"; }

        /// <summary>
        /// Captions for message boxes. Program passes TYPE_WARNING as the title of its
        /// MessageBox.Show warnings.
        /// </summary>
        public static string TYPE_NONE = "";
        public static string TYPE_INFORMATION = "消息";
        public static string TYPE_PROMPT = "提示";
        public static string TYPE_WARNING = "警告";
        public static string TYPE_ERROR = "错误";
        public static string TYPE_QUESTION = "询问";
    }
}
