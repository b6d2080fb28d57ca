// Replacement for the document server's client SDK (PitServer.SDK): the request and response beans
// the add-in sends and reads. Plain classes with public get/set properties, because the add-in's
// AutoMapping copies them by name and exact type.
using System.Collections.Generic;

namespace PitServer.SDK.Bean.Request.Base
{
    /// <summary>
    /// 登录请求：flag 3 账号密码，flag 2 账号机器码
    /// </summary>
    public class UserRequest
    {
        public string account { get; set; }
        public string password { get; set; }
        public string sign { get; set; }
        public int? flag { get; set; }
    }
}

namespace PitServer.SDK.Bean.Request.DDC
{
    public class CodeInfoRequest
    {
        public IList<string> eobjectsKKSCodeList { get; set; }
        public string facilitiesObjectType { get; set; }
    }

    /// <summary>
    /// 参考关系记录，签入时整体替换
    /// </summary>
    public class DocumentRefRequest
    {
        public string documentrefId { get; set; }
        public string documentId { get; set; }
        public string refdocId { get; set; }
        public int? masterModelid { get; set; }
        public string masterModelName { get; set; }
        public int? refModelid { get; set; }
        public string refModelName { get; set; }
        public long? elementId { get; set; }
        public int? refType { get; set; }
        public int? nestdepth { get; set; }
        public int? refWay { get; set; }
    }

    public class DocumentRenameRequest
    {
        public string documentId { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string fileName { get; set; }
    }

    public class DocumentdetailRequest
    {
        public string fileId { get; set; }
        public string fileName { get; set; }
        public string fileHashcode { get; set; }
        public long? fileSize { get; set; }
    }

    public class DocumentRequest
    {
        public string documentId { get; set; }
        public string docName { get; set; }
        public string docDesc { get; set; }
        public string fileName { get; set; }
        public string folderId { get; set; }
        public string pimsDocCode { get; set; }
        public string version { get; set; }
        public string versionDesc { get; set; }
        public DocumentdetailRequest documentdetail { get; set; } = new DocumentdetailRequest();
        public IList<DocumentRefRequest> documentrefList { get; set; } = new List<DocumentRefRequest>();
    }

    public class FileRequest
    {
        public string documentId { get; set; }
        public string docDesc { get; set; }
        public string fileId { get; set; }
        public string fileName { get; set; }
        public string fileHashcode { get; set; }
        public long? fileSize { get; set; }
        public IList<DocumentRefRequest> documentrefList { get; set; } = new List<DocumentRefRequest>();
    }

    public class PublishRequest
    {
        public string documentId { get; set; }
        public string docDesc { get; set; }
        public string notificationNumber { get; set; }
        public string publishPurpose { get; set; }
        public string bfileId { get; set; }
        public string bfileHashcode { get; set; }
        public string bfileName { get; set; }
        public string bfileSize { get; set; }
    }

    /// <summary>
    /// 工作空间资源上传：map 含 folderPathMap、filePathMap、fileMd5Map
    /// </summary>
    public class ResourcesRequest
    {
        public string workspaceId { get; set; }
        public string rootId { get; set; }
        public string rootPath { get; set; }
        public IDictionary<string, IDictionary<string, string>> map { get; set; }
    }

    public class WorkSpaceRequest
    {
        public string workspaceId { get; set; }
        public string classifyId { get; set; }
        public string classifyValue { get; set; }
        public string workspaceCode { get; set; }
        public string workspaceName { get; set; }
        public int? orderId { get; set; }
        public string softwareversionCode { get; set; }
        public string softwareversionName { get; set; }
        public int? workspaceType { get; set; }
    }
}

namespace PitServer.SDK.Bean.Request.Edata
{
    public class AttributeRequest
    {
        public string attributeCode { get; set; }
        public string attributeName { get; set; }
    }

    public class AttributeTypeRequest
    {
        public string attributeTypeCode { get; set; }
        public string attributeTypeName { get; set; }
        public string attributeTypeParentCode { get; set; }
        public IList<AttributeRequest> attrlist { get; set; } = new List<AttributeRequest>();
    }
}

namespace PitServer.SDK.Bean.Response.Base
{
    public class DictionaryBean
    {
        public string dictionarydataName { get; set; }
        public string dictionarydataValue { get; set; }
        public string description { get; set; }
    }

    public class LoginBean
    {
        public string token { get; set; }
    }

    public class PageBean<T>
    {
        public IList<T> list { get; set; } = new List<T>();
    }

    public class UserBean
    {
        public string id { get; set; }
        public string realName { get; set; }
    }
}

namespace PitServer.SDK.Bean.Response.DDC
{
    /// <summary>
    /// 文档（一个修订版本）
    /// </summary>
    public class DocumentBean
    {
        public string documentId { get; set; }
        public string origId { get; set; }
        public string folderId { get; set; }
        public int? folderIndex { get; set; }
        public string docName { get; set; }
        public string docDesc { get; set; }
        public string fileName { get; set; }
        public string fileId { get; set; }
        public string version { get; set; }
        public string versionDesc { get; set; }
        public long? versionSeq { get; set; }
        public string pimsDocCode { get; set; }
        public int? publishStatus { get; set; }
        public string publishTime { get; set; }
        public string publishUserName { get; set; }
        public bool? checkoutStatus { get; set; }
        public string checkoutUserId { get; set; }
        public string checkoutUserName { get; set; }
        public string checkoutTime { get; set; }
        public string lockUserId { get; set; }
        public string lockTime { get; set; }
        public string createUserId { get; set; }
        public string createUserName { get; set; }
        public string createTime { get; set; }
        public string modifyUserId { get; set; }
        public string modifyTime { get; set; }
        public bool? newRefVersion { get; set; }
        public int? refWay { get; set; }
        public string projectId { get; set; }
        public string projectCode { get; set; }
        public string specialtyCode { get; set; }
        public string modelVolumeCode { get; set; }
        public string pfileId { get; set; }
        public string pfileName { get; set; }
        public string pfileHashcode { get; set; }
        public long? pfileSize { get; set; }
    }

    public class DocumentBeanEx : DocumentBean
    {
    }

    /// <summary>
    /// 参考关系：记录字段 + 被参考文档字段 + 子参考
    /// </summary>
    public class DocumentRefBean
    {
        public string documentrefId { get; set; }
        public string documentId { get; set; }
        public string refdocId { get; set; }
        public int? masterModelid { get; set; }
        public string masterModelName { get; set; }
        public int? refModelid { get; set; }
        public string refModelName { get; set; }
        public long? elementId { get; set; }
        public int? refType { get; set; }
        public int? nestdepth { get; set; }
        public int? refWay { get; set; }
        public int? flags { get; set; }
        public string docName { get; set; }
        public string docDesc { get; set; }
        public string refDocName { get; set; }
        public string fileName { get; set; }
        public string fileId { get; set; }
        public int? folderIndex { get; set; }
        public long? versionSeq { get; set; }
        public string publishTime { get; set; }
        public int? publishStatus { get; set; }
        public bool? checkoutStatus { get; set; }
        public bool? newRefVersion { get; set; }
        public bool? isConfirmversion { get; set; }
        public IList<DocumentRefBean> children { get; set; } = new List<DocumentRefBean>();
    }

    /// <summary>
    /// 检入记录
    /// </summary>
    public class DocumentdetailBean
    {
        public string documentdetailId { get; set; }
        public string documentId { get; set; }
        public string origId { get; set; }
        public string docName { get; set; }
        public int? versionSeq { get; set; }
        public string fileId { get; set; }
        public string fileName { get; set; }
        public string description { get; set; }
        public string createUserId { get; set; }
        public string createTime { get; set; }
    }

    /// <summary>
    /// 发布记录
    /// </summary>
    public class PublishBean : DocumentdetailBean
    {
        public string publishDesc { get; set; }
        public string publishTime { get; set; }
        public string publishUserId { get; set; }
        public string publishPurpose { get; set; }
        public string publishPurposeName { get; set; }
        public string notificationNumber { get; set; }
    }

    /// <summary>
    /// 编码规则（只用到有无）
    /// </summary>
    public class EncodrulesBean
    {
        public string projectId { get; set; }
        public string facilityBasicType { get; set; }
    }

    public class FolderBeanEx
    {
        public string folderId { get; set; }
        public string projectId { get; set; }
        public string folderName { get; set; }
        public string name { get; set; }
        public int? folderIndex { get; set; }
        public string specialtyCode { get; set; }
        public string modelVolumeCode { get; set; }
        public string originalVolumeId { get; set; }
        public IList<FolderBeanEx> children { get; set; } = new List<FolderBeanEx>();
        public IList<DocumentBeanEx> documents { get; set; } = new List<DocumentBeanEx>();
    }

    public class IdenfyTypeCodeBean
    {
        public string identifycodeId { get; set; }
        public string identifycodeCode { get; set; }
        public string identifycodeName { get; set; }
        public string upIdentifycodeCode { get; set; }
        public string identifycodeType { get; set; }
        public string identifycodeDesc { get; set; }
    }

    public class ProjectBean
    {
        public string projectId { get; set; }
        public string upprojectId { get; set; }
        public string originalProjectId { get; set; }
        public string projectCode { get; set; }
        public string projectName { get; set; }
        public string projectType { get; set; }
        public string projectDesc { get; set; }
        public string designPhaseName { get; set; }
        public string designBasisName { get; set; }
        public string finishedVersionRule { get; set; }
        public string finishedVersionRuleName { get; set; }
        public string constructionUnit { get; set; }
        public string designUnit { get; set; }
        public string designunitLeader { get; set; }
        public string designTechnicaldirector { get; set; }
        public double? projectLongitude { get; set; }
        public double? projectLatitude { get; set; }
        public int? orderId { get; set; }
        public string createTime { get; set; }
        public string createUserId { get; set; }
    }

    public class VariateBean
    {
        public string variateId { get; set; }
        public string variateType { get; set; }
        public string variateCode { get; set; }
        public string variateName { get; set; }
        public string variateValue { get; set; }
        public string variateDesc { get; set; }
    }

    public class VariateTypeBean
    {
        public string variateType { get; set; }
        public string variateTypeValue { get; set; }
    }

    public class VariateValueBean
    {
        public string workspaceId { get; set; }
        public string variateId { get; set; }
        public string variateCode { get; set; }
        public string variateName { get; set; }
        public string variateDesc { get; set; }
        public string workspaceVariatevalue { get; set; }
        public int? operateType { get; set; }
    }

    public class VolumeBean
    {
        public string originalVolumeId { get; set; }
    }

    /// <summary>
    /// 按软件的基础资源包
    /// </summary>
    public class WKBasicResource
    {
        public string basicsResourceId { get; set; }
        public string softwareversionCode { get; set; }
        public string fileId { get; set; }
        public long? fileSize { get; set; }
        public string fullPath { get; set; }
        public string modifyTime { get; set; }
    }

    /// <summary>
    /// 文档绑定的工作空间
    /// </summary>
    public class WKBindWorkspaceItem
    {
        public string workspaceId { get; set; }
        public string level { get; set; }
        public string type { get; set; }
        public string version { get; set; }
        public string software { get; set; }
        public string lastUpdateTime { get; set; }
        public string zipFileId { get; set; }
        public string zipMd5 { get; set; }
        public int zipSize { get; set; }
        public string fullPath { get; set; }
        public string sourceIpAddr { get; set; }
    }

    public class WKFileResource
    {
        public string location { get; set; }
        public string fileId { get; set; }
        public string md5 { get; set; }
        public long? size { get; set; }
        public string fullPath { get; set; }
    }

    public class WKVarialbeItem
    {
        public string variateName { get; set; }
        public string value { get; set; }
        public string opType { get; set; }
    }

    public class WorkDirBean
    {
        public string workdirId { get; set; }
        public string upWorkdirId { get; set; }
        public string workdirName { get; set; }
        public string relativePath { get; set; }
        public string workdirDesc { get; set; }
        public IList<WorkDirBean> children { get; set; } = new List<WorkDirBean>();
    }

    public class WorkDirFileBean
    {
        public string workdirFileId { get; set; }
        public string workspaceId { get; set; }
        public string workdirId { get; set; }
        public string workdirFileName { get; set; }
        public string workdirFileDesc { get; set; }
        public string fileId { get; set; }
        public string fileMd5 { get; set; }
        public string workdirFileRelativepath { get; set; }
    }

    public class WorkspaceBean
    {
        public string workspaceId { get; set; }
        public string workspaceCode { get; set; }
        public string workspaceName { get; set; }
        public string classifyId { get; set; }
        public string classifyValue { get; set; }
        public string softwareversionCode { get; set; }
        public string softwareversionName { get; set; }
        public int? orderId { get; set; }
        public string createUserId { get; set; }
        public string createTime { get; set; }
    }

    /// <summary>
    /// 工作空间资源：文件/目录清单与变量表
    /// </summary>
    public class WorkspaceLocationBean
    {
        public string workspaceId { get; set; }
        public string version { get; set; }
        public IList<WKFileResource> fileResources { get; set; } = new List<WKFileResource>();
        public IList<WKVarialbeItem> variableTables { get; set; } = new List<WKVarialbeItem>();
    }
}

namespace PitServer.SDK.Bean.Response.FIle
{
    public class FileBean
    {
        public string fileName { get; set; }
        public long? fileSize { get; set; }
        public string md5 { get; set; }
        public long? crc32 { get; set; }
        public long? createTime { get; set; }
        public string fullPath { get; set; }
        public string sourceIpAddr { get; set; }
    }

    public class UploadBean
    {
        public bool? completed { get; set; }
        public string fileId { get; set; }
        public string fileName { get; set; }
        public string fullPath { get; set; }
    }
}
