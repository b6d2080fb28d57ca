// Replacement for the document server's workspace services (PitServer.SDK.Service.DDC): workspace
// definitions, their resource folders, files and ZIP packages, bindings to projects, folders and
// documents, base packages per product, and workspace variables, kept in the store.
using System;
using System.Collections.Generic;
using System.Linq;
using PitServer.Replacement;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;

namespace PitServer.SDK.Service.DDC
{
    /// <summary>
    /// 工作空间服务
    /// </summary>
    public class WorkSpaceService
    {
        /// <summary>
        /// 按分类与类型（1 工作空间，2 模板）列出工作空间；分类为空时不限
        /// </summary>
        public PageBean<WorkspaceBean> Page(string classifyId, string workspaceType, string showType)
        {
            return Store.Read(null, ctx => new PageBean<WorkspaceBean>
            {
                list = ctx.Data.workspaces.Where(x => x.workspaceType.ToString() == workspaceType && (string.IsNullOrEmpty(classifyId) || x.classifyId == classifyId))
                    .OrderBy(x => x.orderId).Select(x => Ctx.Copy<WorkspaceBean>(x)).ToList()
            });
        }

        public void Save(WorkSpaceRequest request)
        {
            Store.Run(null, ctx =>
            {
                WorkspaceRec ws = new WorkspaceRec();
                ws.workspaceId = Ctx.NewId();
                ws.workspaceType = request.workspaceType ?? 1;
                ws.classifyId = request.classifyId;
                ws.classifyValue = request.classifyValue;
                ws.createUserId = ctx.UserId;
                ws.createTime = Ctx.Now();
                ws.version = "0";
                Workspaces.Apply(ctx, ws, request);
                ctx.Data.workspaces.Add(ws);
                ctx.Data.workdirs.Add(new DirRec { workdirId = Ctx.NewId(), workspaceId = ws.workspaceId, workdirName = ws.workspaceCode, relativePath = "/" });
                Workspaces.BuildZip(ctx, ws);
            });
        }

        public WorkspaceBean Info(string workspaceId)
        {
            return Store.Read(null, ctx => Ctx.Copy<WorkspaceBean>(Workspaces.Get(ctx, workspaceId)));
        }

        public void Update(WorkSpaceRequest request)
        {
            Store.Run(null, ctx => Workspaces.Apply(ctx, Workspaces.Get(ctx, request.workspaceId), request));
        }

        /// <summary>
        /// 删除工作空间及其目录、文件、变量值与绑定
        /// </summary>
        public void Delete(string workspaceId)
        {
            Store.Run(null, ctx =>
            {
                Workspaces.Get(ctx, workspaceId);
                ctx.Data.workspaces.RemoveAll(x => x.workspaceId == workspaceId);
                ctx.Data.workdirs.RemoveAll(x => x.workspaceId == workspaceId);
                ctx.Data.workdirFiles.RemoveAll(x => x.workspaceId == workspaceId);
                ctx.Data.variateValues.RemoveAll(x => x.workspaceId == workspaceId);
                ctx.Data.bindings.RemoveAll(x => x.workspaceId == workspaceId);
            });
        }

        public IList<WorkspaceLocationBean> DownloadResources(string documentId)
        {
            return Store.Read(null, ctx => Workspaces.Locations(ctx, Workspaces.Bound(ctx, documentId).Select(x => x.workspaceId)));
        }

        /// <summary>
        /// 文档绑定的工作空间：项目、各级目录、文档本身，依次
        /// </summary>
        public IList<WKBindWorkspaceItem> GetWorkspaceByDocumentId(string documentId)
        {
            return Store.Read(null, ctx => Workspaces.Bound(ctx, documentId));
        }

        /// <summary>
        /// 软件（SC0x）的基础资源包；没有时为 null
        /// </summary>
        public WKBasicResource GetWorkspaceBasicResourceByCode(string softwareCode)
        {
            return Store.Read(null, ctx =>
            {
                BasicRec b = ctx.Data.basicResources.FirstOrDefault(x => x.softwareversionCode == softwareCode);
                if (b == null)
                {
                    return null;
                }
                WKBasicResource bean = Ctx.Copy<WKBasicResource>(b);
                bean.fileSize = ctx.File(b.fileId).fileSize;
                bean.fullPath = ctx.FullPath(b.fileId);
                return bean;
            });
        }

        public IList<WorkspaceLocationBean> GetResourseByDocumentIdAndWorkspaceIds(IList<string> workspaceIds, string documentId)
        {
            return Store.Read(null, ctx => Workspaces.Locations(ctx, workspaceIds));
        }

        /// <summary>
        /// 工作空间已设置值的变量类别
        /// </summary>
        public IList<VariateTypeBean> GetVariateTypeByWorkspaceId(string workspaceId)
        {
            return Store.Read(null, ctx =>
            {
                var types = ctx.Data.variateValues.Where(x => x.workspaceId == workspaceId)
                    .Select(v => ctx.Data.variates.FirstOrDefault(x => x.variateId == v.variateId)).Where(x => x != null).Select(x => x.variateType).Distinct().ToList();
                return (IList<VariateTypeBean>)ctx.Data.variateTypes.Where(x => types.Contains(x.variateType)).Select(x => Ctx.Copy<VariateTypeBean>(x)).ToList();
            });
        }

        /// <summary>
        /// 软件可用的变量类别（未指定软件的类别对所有软件可用）
        /// </summary>
        public IList<VariateTypeBean> GetVariateTypeBySoft(string softwareversionCode)
        {
            return Store.Read(null, ctx => (IList<VariateTypeBean>)ctx.Data.variateTypes
                .Where(x => string.IsNullOrEmpty(x.softwareversionCode) || x.softwareversionCode == softwareversionCode).Select(x => Ctx.Copy<VariateTypeBean>(x)).ToList());
        }

        /// <summary>
        /// 上传资源：在 rootPath 下建目录、放文件（同路径替换），并更新版本与资源包
        /// </summary>
        public void UploadResources(ResourcesRequest request)
        {
            Store.Run(null, ctx =>
            {
                WorkspaceRec ws = Workspaces.Get(ctx, request.workspaceId);
                string root = "/" + (request.rootPath ?? string.Empty).Trim('/');
                IDictionary<string, string> folders, files, md5s;
                request.map.TryGetValue("folderPathMap", out folders);
                request.map.TryGetValue("filePathMap", out files);
                request.map.TryGetValue("fileMd5Map", out md5s);
                foreach (string folder in (folders ?? new Dictionary<string, string>()).Keys)
                {
                    Workspaces.Dir(ctx, ws, Workspaces.Join(root, folder));
                }
                foreach (var pair in files ?? new Dictionary<string, string>())
                {
                    string path = Workspaces.Join(root, pair.Key);
                    int cut = path.LastIndexOf('/');
                    DirRec dir = Workspaces.Dir(ctx, ws, cut == 0 ? "/" : path.Substring(0, cut));
                    FileRec f = ctx.File(pair.Value);
                    ctx.Data.workdirFiles.RemoveAll(x => x.workspaceId == ws.workspaceId && x.workdirFileRelativepath == path);
                    ctx.Data.workdirFiles.Add(new WorkDirFileBean
                    {
                        workdirFileId = Ctx.NewId(),
                        workspaceId = ws.workspaceId,
                        workdirId = dir.workdirId,
                        workdirFileName = path.Substring(cut + 1),
                        fileId = f.fileId,
                        fileMd5 = md5s != null && md5s.ContainsKey(f.fileId) ? md5s[f.fileId] : f.md5,
                        workdirFileRelativepath = path
                    });
                }
                Workspaces.BuildZip(ctx, ws);
            });
        }
    }

    public class WorkspacedirService
    {
        private readonly ApiInfo _api;

        public WorkspacedirService(ApiInfo apiInfo)
        {
            _api = apiInfo;
        }

        /// <summary>
        /// 工作空间的目录树
        /// </summary>
        public IList<WorkDirBean> QueryTree(string workspaceId)
        {
            return Store.Read(_api, ctx => Workspaces.Tree(ctx, workspaceId, null));
        }
    }

    public class WorkspacedirfileService
    {
        private readonly ApiInfo _api;

        public WorkspacedirfileService(ApiInfo apiInfo)
        {
            _api = apiInfo;
        }

        public PageBean<WorkDirFileBean> GetWorkDirFiles(string workdirId)
        {
            return Store.Read(_api, ctx => new PageBean<WorkDirFileBean>
            {
                list = ctx.Data.workdirFiles.Where(x => x.workdirId == workdirId).OrderBy(x => x.workdirFileName).ToList<WorkDirFileBean>()
            });
        }
    }

    public class WorkspacevariateService
    {
        private readonly ApiInfo _api;

        public WorkspacevariateService(ApiInfo apiInfo)
        {
            _api = apiInfo;
        }

        /// <summary>
        /// 变量目录；类别为空时为全部
        /// </summary>
        public PageBean<VariateBean> GetWorkspaceVariates(string variateType)
        {
            return Store.Read(_api, ctx => new PageBean<VariateBean>
            {
                list = ctx.Data.variates.Where(x => string.IsNullOrEmpty(variateType) || x.variateType == variateType).ToList()
            });
        }
    }

    public class WorkspacevariatevalueService
    {
        private readonly ApiInfo _api;

        public WorkspacevariatevalueService(ApiInfo apiInfo)
        {
            _api = apiInfo;
        }

        public PageBean<VariateValueBean> Page(string workspaceId, string variateType)
        {
            return Store.Read(_api, ctx => new PageBean<VariateValueBean>
            {
                list = ctx.Data.variateValues.Where(x => x.workspaceId == workspaceId).Select(x => Workspaces.Value(ctx, x))
                    .Where(x => string.IsNullOrEmpty(variateType) || ctx.Data.variates.Any(v => v.variateId == x.variateId && v.variateType == variateType)).ToList()
            });
        }

        public VariateValueBean Info(string workspaceId, string variateId)
        {
            return Store.Read(_api, ctx => Workspaces.Value(ctx, Workspaces.GetValue(ctx, workspaceId, variateId)));
        }

        public void Delete(string workspaceId, string variateId)
        {
            Store.Run(_api, ctx => { ctx.Data.variateValues.Remove(Workspaces.GetValue(ctx, workspaceId, variateId)); });
        }
    }
}

namespace PitServer.Replacement
{
    internal static class Workspaces
    {
        public static WorkspaceRec Get(Ctx ctx, string workspaceId)
        {
            WorkspaceRec ws = ctx.Data.workspaces.FirstOrDefault(x => x.workspaceId == workspaceId);
            if (ws == null)
            {
                throw new PitServerSDKException("工作空间不存在：" + workspaceId);
            }
            return ws;
        }

        public static void Apply(Ctx ctx, WorkspaceRec ws, WorkSpaceRequest request)
        {
            ws.workspaceCode = request.workspaceCode;
            ws.workspaceName = request.workspaceName;
            ws.orderId = request.orderId;
            ws.softwareversionCode = request.softwareversionCode;
            ws.softwareversionName = request.softwareversionName ?? ctx.DicName("SOFTWARE_SUPPORT", request.softwareversionCode);
        }

        public static string Join(string root, string relative)
        {
            return "/" + (root.Trim('/') + "/" + (relative ?? string.Empty).Replace('\\', '/').Trim('/')).Trim('/');
        }

        /// <summary>
        /// 取得（必要时逐级建立）相对路径对应的目录
        /// </summary>
        public static DirRec Dir(Ctx ctx, WorkspaceRec ws, string path)
        {
            DirRec dir = ctx.Data.workdirs.FirstOrDefault(x => x.workspaceId == ws.workspaceId && x.relativePath == path);
            if (dir == null)
            {
                int cut = path.LastIndexOf('/');
                DirRec parent = path == "/" ? null : Dir(ctx, ws, cut == 0 ? "/" : path.Substring(0, cut));
                dir = new DirRec
                {
                    workdirId = Ctx.NewId(),
                    workspaceId = ws.workspaceId,
                    upWorkdirId = parent == null ? null : parent.workdirId,
                    workdirName = parent == null ? ws.workspaceCode : path.Substring(cut + 1),
                    relativePath = path
                };
                ctx.Data.workdirs.Add(dir);
            }
            return dir;
        }

        public static IList<WorkDirBean> Tree(Ctx ctx, string workspaceId, string upWorkdirId)
        {
            return ctx.Data.workdirs.Where(x => x.workspaceId == workspaceId && x.upWorkdirId == upWorkdirId).OrderBy(x => x.workdirName).Select(x =>
            {
                WorkDirBean bean = Ctx.Copy<WorkDirBean>(x);
                bean.children = Tree(ctx, workspaceId, x.workdirId);
                // 没有子目录时服务器返回的 children 为 null
                bean.children = bean.children.Count > 0 ? bean.children : null;
                return bean;
            }).ToList();
        }

        /// <summary>
        /// 资源包的顶层目录名（根目录名）
        /// </summary>
        private static string Top(Ctx ctx, WorkspaceRec ws)
        {
            return Dir(ctx, ws, "/").workdirName;
        }

        /// <summary>
        /// 按目录文件重建工作空间的 ZIP（内容相对顶层目录），并更新版本
        /// </summary>
        public static void BuildZip(Ctx ctx, WorkspaceRec ws)
        {
            var entries = ctx.Data.workdirFiles.Where(x => x.workspaceId == ws.workspaceId).OrderBy(x => x.workdirFileRelativepath)
                .Select(x => new KeyValuePair<string, byte[]>(x.workdirFileRelativepath.TrimStart('/'), System.IO.File.ReadAllBytes(ctx.BlobPath(ctx.File(x.fileId).fileId)))).ToList();
            if (ws.zipFileId != null && ctx.Data.files.RemoveAll(x => x.fileId == ws.zipFileId) > 0)
            {
                System.IO.File.Delete(ctx.BlobPath(ws.zipFileId));
            }
            ws.zipFileId = ctx.AddFile(Top(ctx, ws) + ".zip", Zip.Build(entries)).fileId;
            int version;
            ws.version = ((int.TryParse(ws.version, out version) ? version : 0) + 1).ToString();
            ws.lastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static IList<WKBindWorkspaceItem> Bound(Ctx ctx, string documentId)
        {
            DocRec d = Docs.Get(ctx, documentId);
            List<FolderRec> chain = new List<FolderRec>();
            for (FolderRec f = Folders.Find(ctx, d.folderId); f != null; f = Folders.Find(ctx, f.upFolderId))
            {
                chain.Insert(0, f);
            }
            List<KeyValuePair<string, string>> targets = new List<KeyValuePair<string, string>>();
            targets.Add(new KeyValuePair<string, string>(chain.Count > 0 ? chain[0].projectId : null, "project"));
            for (int i = 0; i < chain.Count; i++)
            {
                targets.Add(new KeyValuePair<string, string>(chain[i].folderId, "directory" + (i + 1)));
            }
            targets.Add(new KeyValuePair<string, string>(d.origId, "document"));
            List<WKBindWorkspaceItem> items = new List<WKBindWorkspaceItem>();
            foreach (var target in targets)
            {
                foreach (BindRec b in ctx.Data.bindings.Where(x => x.targetId == target.Key))
                {
                    WorkspaceRec ws = Get(ctx, b.workspaceId);
                    FileRec zip = ctx.File(ws.zipFileId);
                    items.Add(new WKBindWorkspaceItem
                    {
                        workspaceId = ws.workspaceId,
                        level = target.Value,
                        type = b.type,
                        version = ws.version,
                        software = ws.softwareversionCode,
                        lastUpdateTime = ws.lastUpdateTime,
                        zipFileId = zip.fileId,
                        zipMd5 = zip.md5,
                        zipSize = (int)zip.fileSize,
                        fullPath = ctx.FullPath(zip.fileId),
                        sourceIpAddr = ctx.FileHost
                    });
                }
            }
            return items;
        }

        /// <summary>
        /// 工作空间的资源清单（目录、文件，位置以 "/顶层目录" 开头）与变量表
        /// </summary>
        public static IList<WorkspaceLocationBean> Locations(Ctx ctx, IEnumerable<string> workspaceIds)
        {
            List<WorkspaceLocationBean> list = new List<WorkspaceLocationBean>();
            foreach (string id in workspaceIds)
            {
                WorkspaceRec ws = Get(ctx, id);
                string top = "/" + Top(ctx, ws);
                WorkspaceLocationBean bean = new WorkspaceLocationBean { workspaceId = ws.workspaceId, version = ws.version };
                foreach (DirRec dir in ctx.Data.workdirs.Where(x => x.workspaceId == ws.workspaceId).OrderBy(x => x.relativePath))
                {
                    bean.fileResources.Add(new WKFileResource { location = (top + dir.relativePath).TrimEnd('/') });
                }
                foreach (WorkDirFileBean file in ctx.Data.workdirFiles.Where(x => x.workspaceId == ws.workspaceId).OrderBy(x => x.workdirFileRelativepath))
                {
                    FileRec f = ctx.File(file.fileId);
                    bean.fileResources.Add(new WKFileResource { location = top + file.workdirFileRelativepath, fileId = f.fileId, md5 = f.md5, size = f.fileSize, fullPath = ctx.FullPath(f.fileId) });
                }
                foreach (VariateValueBean v in ctx.Data.variateValues.Where(x => x.workspaceId == ws.workspaceId))
                {
                    VariateValueBean value = Value(ctx, v);
                    bean.variableTables.Add(new WKVarialbeItem { variateName = value.variateName, value = value.workspaceVariatevalue, opType = (value.operateType ?? 0).ToString() });
                }
                list.Add(bean);
            }
            return list;
        }

        public static VariateValueBean GetValue(Ctx ctx, string workspaceId, string variateId)
        {
            VariateValueBean v = ctx.Data.variateValues.FirstOrDefault(x => x.workspaceId == workspaceId && x.variateId == variateId);
            if (v == null)
            {
                throw new PitServerSDKException("工作空间未设置该变量");
            }
            return v;
        }

        /// <summary>
        /// 变量值连同变量的编码、名称、说明
        /// </summary>
        public static VariateValueBean Value(Ctx ctx, VariateValueBean v)
        {
            VariateValueBean bean = Ctx.Copy<VariateValueBean>(v);
            VariateBean variate = ctx.Data.variates.FirstOrDefault(x => x.variateId == v.variateId);
            if (variate != null)
            {
                bean.variateCode = variate.variateCode;
                bean.variateName = variate.variateName;
                bean.variateDesc = variate.variateDesc;
            }
            return bean;
        }
    }
}
