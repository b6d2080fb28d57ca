// Replacement for the document server's client SDK (PitServer.SDK.Service.Base and the project,
// folder and authority services of PitServer.SDK.Service.DDC): sign-in, dictionaries, rights,
// projects and folder trees, served from the store.
using System.Collections.Generic;
using System.Linq;
using PitServer.Replacement;
using PitServer.SDK.Bean.Request.Base;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;

namespace PitServer.SDK.Service.Base
{
    /// <summary>
    /// 用户登录与当前用户
    /// </summary>
    public class UserService
    {
        private readonly ApiInfo _api;

        public UserService(ApiInfo apiInfo)
        {
            _api = apiInfo;
        }

        public LoginBean UserLogin(UserRequest request)
        {
            LoginBean bean = Store.Run(_api, false, true, ctx =>
            {
                UserRec user = FindUser(ctx, request.account);
                if (request.flag == 3)
                {
                    if (user == null || user.password != request.password)
                    {
                        throw new PitServerSDKException("用户名或密码错误");
                    }
                }
                else if (request.flag == 2)
                {
                    if (user == null || string.IsNullOrEmpty(user.sign) || user.sign != request.sign)
                    {
                        throw new PitServerSDKException("账号 " + request.account + " 未绑定本机，请使用域账号和密码登录");
                    }
                }
                else
                {
                    throw new PitServerSDKException("不支持的登录方式");
                }
                SessionRec session = new SessionRec { token = Ctx.NewId(), userId = user.id, createTime = Ctx.Now() };
                ctx.Data.sessions.Add(session);
                return new LoginBean { token = session.token };
            });
            Session.Address = Store.AddressOf(_api.Url);
            Session.Host = Store.ParseUrl(_api.Url).Host;
            Session.Token = bean.token;
            return bean;
        }

        public void UpdateSign(UserRequest request)
        {
            Store.Run(_api, false, true, ctx =>
            {
                UserRec user = FindUser(ctx, request.account);
                if (user == null)
                {
                    throw new PitServerSDKException("用户不存在：" + request.account);
                }
                user.sign = request.sign;
                return true;
            });
        }

        public UserBean CurrentBaseInfo()
        {
            return Store.Read(_api, ctx => new UserBean { id = ctx.User.id, realName = ctx.User.realName });
        }

        private static UserRec FindUser(Ctx ctx, string account)
        {
            return ctx.Data.users.FirstOrDefault(x => string.Equals(x.account, account, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    public class DictionaryService
    {
        public IList<DictionaryBean> QueryDicNameByDicCode(string dicCode)
        {
            return Store.Read(null, ctx => (IList<DictionaryBean>)ctx.Data.dictionaries.Where(x => x.dicCode == dicCode).Select(x => Ctx.Copy<DictionaryBean>(x)).ToList());
        }
    }
}

namespace PitServer.SDK.Service.DDC
{
    public class DocauthorityService
    {
        /// <summary>
        /// 当前用户对文档（origId）的权限码，逗号分隔
        /// </summary>
        public string GetLoginUserDocumentAuth(string documentId)
        {
            return Store.Read(null, ctx =>
            {
                DocRec doc = ctx.Data.documents.FirstOrDefault(x => !x.deleted && (x.origId == documentId || x.documentId == documentId));
                if (doc == null)
                {
                    throw new PitServerSDKException("文档不存在");
                }
                return Rights.Of(ctx, doc.folderId, doc.origId);
            });
        }
    }

    public class FolderauthorityService
    {
        public string GetLoginUserFolderAuth(string folderId)
        {
            return Store.Read(null, ctx => Rights.Of(ctx, Folders.Get(ctx, folderId).folderId, null));
        }
    }

    public class ProjectService
    {
        /// <summary>
        /// 当前用户参与的项目
        /// </summary>
        public PageBean<ProjectBean> MyProjects()
        {
            return Store.Read(null, ctx => new PageBean<ProjectBean>
            {
                list = ctx.Data.projects.Where(x => ctx.User.isAdmin || x.members.Contains(ctx.UserId)).OrderBy(x => x.orderId).Select(x => Ctx.Copy<ProjectBean>(x)).ToList()
            });
        }

        public ProjectBean Info(string projectId)
        {
            return Store.Read(null, ctx => Ctx.Copy<ProjectBean>(Folders.Project(ctx, projectId)));
        }

        public ProjectBean InfoByOriginalProjectId(string originalProjectId)
        {
            return Store.Read(null, ctx =>
            {
                ProjectRec p = ctx.Data.projects.FirstOrDefault(x => x.originalProjectId == originalProjectId);
                if (p == null)
                {
                    throw new PitServerSDKException("未找到对应的项目：" + originalProjectId);
                }
                return Ctx.Copy<ProjectBean>(p);
            });
        }
    }

    public class FolderService
    {
        /// <summary>
        /// 项目-目录-文档树：[项目节点]，目录下带各文档的最新版本；项目不存在或非成员时为空
        /// </summary>
        public IList<FolderBeanEx> QueryProFolDocTree(string showType, string projectId)
        {
            return Store.Read(null, ctx => (IList<FolderBeanEx>)ctx.Data.projects.Where(x => x.projectId == projectId && (ctx.User.isAdmin || x.members.Contains(ctx.UserId)))
                .Select(x => Folders.ProjectNode(ctx, x, true)).ToList());
        }

        /// <summary>
        /// 项目-目录树（无文档）；projectId 为空时为当前用户的全部项目
        /// </summary>
        public IList<FolderBeanEx> QueryProFolTree(string showType, string projectId)
        {
            return Store.Read(null, ctx => (IList<FolderBeanEx>)ctx.Data.projects
                .Where(x => projectId == null ? ctx.User.isAdmin || x.members.Contains(ctx.UserId) : x.projectId == projectId)
                .OrderBy(x => x.orderId).Select(x => Folders.ProjectNode(ctx, x, false)).ToList());
        }
    }

    public class FolderVolumeService
    {
        public VolumeBean GetInfo(string projectId, string specialtyCode, string volumeCode)
        {
            return Store.Read(null, ctx =>
            {
                VolumeRec v = ctx.Data.volumes.FirstOrDefault(x => x.projectId == projectId && x.specialtyCode == specialtyCode && x.volumeCode == volumeCode);
                return v == null ? null : new VolumeBean { originalVolumeId = v.originalVolumeId };
            });
        }
    }
}

namespace PitServer.Replacement
{
    /// <summary>
    /// 权限计算：文档上的设置，否则目录（逐级向上）上的设置，否则项目成员的默认权限
    /// </summary>
    internal static class Rights
    {
        public const int Modify = 2, Delete = 3, Free = 5, CreateDoc = 10;

        private const string MemberDefault = "2,3,4,5,9,10";
        private const string AdminAll = "2,3,4,5,8,9,10";

        public static string Of(Ctx ctx, string folderId, string origId)
        {
            if (ctx.User.isAdmin)
            {
                return AdminAll;
            }
            string codes = Explicit(ctx, origId);
            for (FolderRec f = Folders.Find(ctx, folderId); codes == null && f != null; f = Folders.Find(ctx, f.upFolderId))
            {
                codes = Explicit(ctx, f.folderId);
            }
            if (codes == null)
            {
                FolderRec folder = Folders.Find(ctx, folderId);
                ProjectRec p = folder == null ? null : ctx.Data.projects.FirstOrDefault(x => x.projectId == folder.projectId);
                codes = p != null && p.members.Contains(ctx.UserId) ? MemberDefault : string.Empty;
            }
            return codes;
        }

        public static void Need(Ctx ctx, string folderId, string origId, int code, string what)
        {
            if (!Of(ctx, folderId, origId).Split(',').Contains(code.ToString()))
            {
                throw new PitServerSDKException("没有" + what + "权限");
            }
        }

        private static string Explicit(Ctx ctx, string objectId)
        {
            var rows = ctx.Data.rights.Where(x => objectId != null && x.objectId == objectId && (x.userId == ctx.UserId || x.userId == "*")).ToList();
            return rows.Count == 0 ? null : string.Join(",", rows.SelectMany(x => x.codes.Split(',')).Distinct());
        }
    }

    internal static class Folders
    {
        public static FolderRec Find(Ctx ctx, string folderId)
        {
            return folderId == null ? null : ctx.Data.folders.FirstOrDefault(x => x.folderId == folderId);
        }

        public static FolderRec Get(Ctx ctx, string folderId)
        {
            FolderRec f = Find(ctx, folderId);
            if (f == null)
            {
                throw new PitServerSDKException("目录不存在：" + folderId);
            }
            return f;
        }

        public static ProjectRec Project(Ctx ctx, string projectId)
        {
            ProjectRec p = ctx.Data.projects.FirstOrDefault(x => x.projectId == projectId);
            if (p == null)
            {
                throw new PitServerSDKException("项目不存在：" + projectId);
            }
            return p;
        }

        /// <summary>
        /// 目录及其上级目录中第一个不为空的值
        /// </summary>
        public static string Inherit(Ctx ctx, FolderRec f, System.Func<FolderRec, string> value)
        {
            for (; f != null; f = Find(ctx, f.upFolderId))
            {
                if (!string.IsNullOrEmpty(value(f)))
                {
                    return value(f);
                }
            }
            return null;
        }

        public static FolderBeanEx ProjectNode(Ctx ctx, ProjectRec p, bool withDocuments)
        {
            FolderBeanEx node = new FolderBeanEx { folderName = p.projectName, name = p.projectName, projectId = p.projectId };
            node.children = Children(ctx, p.projectId, null, withDocuments);
            return node;
        }

        private static IList<FolderBeanEx> Children(Ctx ctx, string projectId, string upFolderId, bool withDocuments)
        {
            return ctx.Data.folders.Where(x => x.projectId == projectId && x.upFolderId == upFolderId).OrderBy(x => x.folderIndex).Select(f => new FolderBeanEx
            {
                folderId = f.folderId,
                projectId = f.projectId,
                folderName = f.folderName,
                name = f.folderName,
                folderIndex = f.folderIndex,
                specialtyCode = f.specialtyCode,
                modelVolumeCode = f.modelVolumeCode,
                originalVolumeId = f.originalVolumeId,
                children = Children(ctx, projectId, f.folderId, withDocuments),
                documents = withDocuments ? Docs.Heads(ctx, f.folderId) : new List<DocumentBeanEx>()
            }).ToList();
        }
    }
}
