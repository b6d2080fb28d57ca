// Replacement for the document server's document services (PitServer.SDK.Service.DDC): the
// document lifecycle (create, check out/in, lock, publish, revise, restore), check-in history and
// reference trees, with the server's state rules, kept in the store.
using System.Collections.Generic;
using System.Linq;
using PitServer.Replacement;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Exceptions;

namespace PitServer.SDK.Service.DDC
{
    /// <summary>
    /// 文档服务
    /// </summary>
    public class DocumentService
    {
        public void CheckOut(string documentId)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                Docs.NotPublished(d, "检出");
                if (Docs.Head(ctx, d.origId) != d)
                {
                    throw new PitServerSDKException("只能检出文档的最新版本");
                }
                Docs.NotHeldByOthers(ctx, d);
                Rights.Need(ctx, d.folderId, d.origId, Rights.Modify, "修改");
                if (d.checkoutUserId == null)
                {
                    d.checkoutStatus = true;
                    d.checkoutUserId = ctx.UserId;
                    d.checkoutUserName = ctx.User.realName;
                    d.checkoutTime = Ctx.Now();
                }
            });
        }

        public void CheckIn(FileRequest request)
        {
            CheckIn(request, true);
        }

        public void CheckInNotUpdateStatus(FileRequest request)
        {
            CheckIn(request, false);
        }

        private static void CheckIn(FileRequest request, bool release)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, request.documentId);
                Docs.NotPublished(d, "检入");
                if (d.checkoutUserId != ctx.UserId)
                {
                    throw new PitServerSDKException("文档 " + d.docName + " 未被当前用户检出，不能检入");
                }
                Docs.AddDetail(ctx, d, request.fileId, request.fileName, request.docDesc);
                Docs.SetRefs(ctx, d.documentId, request.documentrefList);
                if (release)
                {
                    Docs.Release(d);
                }
            });
        }

        /// <summary>
        /// 释放检出（不上传）
        /// </summary>
        public void Free(string documentId)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                if (d.checkoutUserId != null && d.checkoutUserId != ctx.UserId)
                {
                    Rights.Need(ctx, d.folderId, d.origId, Rights.Free, "释放");
                }
                Docs.Release(d);
            });
        }

        public void Publish(PublishRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, request.documentId);
                Docs.NotPublished(d, "发布");
                Docs.NotHeldByOthers(ctx, d);
                Rights.Need(ctx, d.folderId, d.origId, Rights.Modify, "修改");
                Docs.Release(d);
                d.publishStatus = 1;
                d.publishTime = Ctx.Now();
                d.publishUserName = ctx.User.realName;
                DetailRec detail = ctx.Data.details.First(x => x.documentdetailId == d.currentDetailId);
                PublishRec p = Ctx.Copy<PublishRec>(detail);
                p.publishDesc = request.docDesc;
                p.publishTime = d.publishTime;
                p.publishUserId = ctx.UserId;
                p.publishPurpose = request.publishPurpose;
                p.publishPurposeName = ctx.DicName("PUBLISH_PURPOSE", request.publishPurpose);
                p.notificationNumber = request.notificationNumber;
                p.bfileId = request.bfileId;
                p.bfileName = request.bfileName;
                p.bfileHashcode = request.bfileHashcode;
                p.bfileSize = request.bfileSize;
                ctx.Data.publishes.Add(p);
                if (!string.IsNullOrEmpty(request.bfileId))
                {
                    // 发布所带的BIM文件成为文档的p文件（复建由它重建设计文件）
                    d.pfileId = request.bfileId;
                    d.pfileName = request.bfileName;
                    d.pfileHashcode = request.bfileHashcode;
                    d.pfileSize = long.Parse(request.bfileSize);
                }
            });
        }

        /// <summary>
        /// 文档所属系列的发布记录，最新在前；withNewVersion：0 不含最新，1 全部，2 仅最新
        /// </summary>
        public IList<PublishBean> DocVersionRecord(string documentId, int publishStatus, int withNewVersion)
        {
            return Store.Read(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                var revisions = ctx.Data.documents.Where(x => x.origId == d.origId && !x.deleted).ToList();
                List<PublishBean> list = ctx.Data.publishes.Select(p => new { p, doc = revisions.FirstOrDefault(x => x.documentId == p.documentId) })
                    .Where(x => x.doc != null).OrderByDescending(x => x.doc.versionSeq).ThenByDescending(x => x.p.publishTime)
                    .Select(x => Docs.Fill(Ctx.Copy<PublishBean>(x.p), x.doc)).ToList();
                if (withNewVersion == 0)
                {
                    return (IList<PublishBean>)list.Skip(1).ToList();
                }
                return withNewVersion == 2 ? list.Take(1).ToList() : list;
            });
        }

        /// <summary>
        /// 还原到某次检入：以该次检入的文件追加一条检入记录，文档随之检入
        /// </summary>
        public DocumentBeanEx DetailsRest(string documentId, string documentdetailId, string restDesc)
        {
            return Store.Run(null, true, true, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                if (d.publishStatus == 1)
                {
                    throw new PitServerSDKException("文档已经发布，不能还原");
                }
                Docs.NotHeldByOthers(ctx, d);
                DetailRec detail = ctx.Data.details.FirstOrDefault(x => x.documentdetailId == documentdetailId && x.documentId == d.documentId);
                if (detail == null)
                {
                    throw new PitServerSDKException("检入记录不存在");
                }
                Docs.AddDetail(ctx, d, detail.fileId, detail.fileName, restDesc);
                Docs.Release(d);
                return Docs.Out(ctx, d);
            });
        }

        /// <summary>
        /// 还原到某个发布版本：把该版本的文件作为工作版本的新检入，工作版本随之检入
        /// </summary>
        public DocumentBeanEx DocRest(string documentId, string restDesc)
        {
            return Store.Run(null, true, true, ctx =>
            {
                DocRec published = Docs.Get(ctx, documentId);
                DocRec head = Docs.Head(ctx, published.origId);
                if (head.publishStatus == 1)
                {
                    throw new PitServerSDKException("最新版本已经发布，请先修订后再还原");
                }
                Docs.NotHeldByOthers(ctx, head);
                DetailRec detail = ctx.Data.details.First(x => x.documentdetailId == published.currentDetailId);
                Docs.AddDetail(ctx, head, detail.fileId, detail.fileName, restDesc);
                Docs.Release(head);
                return Docs.Out(ctx, head);
            });
        }

        /// <summary>
        /// 目录下各文档系列的最新版本
        /// </summary>
        public PageBean<DocumentBeanEx> PagePlugin(string folderId)
        {
            return Store.Read(null, ctx => new PageBean<DocumentBeanEx> { list = Docs.Heads(ctx, Folders.Get(ctx, folderId).folderId) });
        }

        public void UpdateDetail(FileRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Editable(ctx, request.documentId);
                Docs.AddDetail(ctx, d, request.fileId, request.fileName, null);
            });
        }

        /// <summary>
        /// 修改文档：名称、目录，并以新文件追加检入记录
        /// </summary>
        public void EditDocument(DocumentRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Editable(ctx, request.documentId);
                d.docName = request.docName ?? d.docName;
                d.folderId = request.folderId == null ? d.folderId : Folders.Get(ctx, request.folderId).folderId;
                if (request.documentdetail != null && request.documentdetail.fileId != null)
                {
                    Docs.AddDetail(ctx, d, request.documentdetail.fileId, ctx.File(request.documentdetail.fileId).fileName, null);
                }
            });
        }

        /// <summary>
        /// 复制文档到目录，成为新的文档系列
        /// </summary>
        public void CpDocument(DocumentRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec source = Docs.Get(ctx, request.documentId);
                DetailRec detail = ctx.Data.details.First(x => x.documentdetailId == source.currentDetailId);
                DocRec copy = Docs.Create(ctx, Ctx.NewId(), request.folderId ?? source.folderId, request.docName ?? source.docName, source.docDesc, source.fileName, source.pimsDocCode);
                Docs.AddDetail(ctx, copy, detail.fileId, detail.fileName, null);
                Docs.SetRefs(ctx, copy.documentId, Docs.RefsOf(ctx, source.documentId));
            });
        }

        public void Rename(DocumentRenameRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Editable(ctx, request.documentId);
                if (!string.IsNullOrEmpty(request.fileName) && request.fileName != d.fileName)
                {
                    Docs.UniqueFileName(ctx, d.folderId, request.fileName);
                    d.fileName = request.fileName;
                }
                d.docName = request.name ?? d.docName;
                d.docDesc = request.desc;
            });
        }

        /// <summary>
        /// 删除文档（该修订版本）；未知 Id 忽略
        /// </summary>
        public void Delete(string[] documentIds)
        {
            Store.Run(null, ctx =>
            {
                foreach (string id in documentIds)
                {
                    DocRec d = ctx.Data.documents.FirstOrDefault(x => x.documentId == id && !x.deleted);
                    if (d != null)
                    {
                        Docs.NotHeldByOthers(ctx, d);
                        Rights.Need(ctx, d.folderId, d.origId, Rights.Delete, "删除");
                        d.deleted = true;
                    }
                }
            });
        }

        public void LockDoc(string documentId)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                Docs.NotHeldByOthers(ctx, d);
                d.lockUserId = ctx.UserId;
                d.lockTime = Ctx.Now();
            });
        }

        public void UnLockDoc(string documentId)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                if (d.lockUserId != null && d.lockUserId != ctx.UserId && !ctx.User.isAdmin)
                {
                    throw new PitServerSDKException("文档被 " + ctx.UserName(d.lockUserId) + " 锁定，只有锁定人可以解锁");
                }
                d.lockUserId = null;
                d.lockTime = null;
            });
        }

        /// <summary>
        /// 新建文档及其第一次检入；documentId 给出时（PIMS 图纸）即用它
        /// </summary>
        public DocumentBean SaveDocAndDetail(DocumentRequest request)
        {
            return Store.Run(null, true, true, ctx =>
            {
                FolderRec folder = Folders.Get(ctx, request.folderId);
                Rights.Need(ctx, folder.folderId, null, Rights.CreateDoc, "创建文档");
                string id = string.IsNullOrEmpty(request.documentId) ? Ctx.NewId() : request.documentId;
                if (ctx.Data.documents.Any(x => x.documentId == id && !x.deleted))
                {
                    throw new PitServerSDKException("文档已存在：" + id);
                }
                DocRec d = Docs.Create(ctx, id, folder.folderId, request.docName, request.docDesc, request.fileName, request.pimsDocCode);
                Docs.AddDetail(ctx, d, request.documentdetail.fileId, request.documentdetail.fileName, request.docDesc);
                Docs.SetRefs(ctx, d.documentId, request.documentrefList);
                return (DocumentBean)Docs.Out(ctx, d);
            });
        }

        /// <summary>
        /// 设置版本号与版本说明（不产生新修订版本）
        /// </summary>
        public void AddVersion(DocumentRequest request)
        {
            Store.Run(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, request.documentId);
                Docs.NotHeldByOthers(ctx, d);
                d.version = request.version;
                d.versionDesc = request.versionDesc;
                d.modifyUserId = ctx.UserId;
                d.modifyTime = Ctx.Now();
            });
        }

        /// <summary>
        /// 修订已发布文档：生成新的工作修订版本（versionSeq + 1）
        /// </summary>
        public DocumentBeanEx DocPublishRevise(string documentId)
        {
            return Store.Run(null, true, true, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                if (d.publishStatus != 1)
                {
                    throw new PitServerSDKException("文档未发布，不能修订");
                }
                DocRec head = Docs.Head(ctx, d.origId);
                if (head.publishStatus != 1)
                {
                    throw new PitServerSDKException("文档已有工作版本，不能再次修订");
                }
                Rights.Need(ctx, d.folderId, d.origId, Rights.Modify, "修改");
                DetailRec detail = ctx.Data.details.First(x => x.documentdetailId == d.currentDetailId);
                DocRec revision = Docs.Create(ctx, Ctx.NewId(), head.folderId, d.docName, d.docDesc, null, d.pimsDocCode);
                revision.fileName = head.fileName;
                revision.origId = d.origId;
                revision.versionSeq = head.versionSeq + 1;
                revision.version = d.version;
                revision.versionDesc = d.versionDesc;
                revision.refWay = d.refWay;
                Docs.AddDetail(ctx, revision, detail.fileId, detail.fileName, null);
                Docs.SetRefs(ctx, revision.documentId, Docs.RefsOf(ctx, d.documentId));
                return Docs.Out(ctx, revision);
            });
        }

        /// <summary>
        /// 任一修订版本的信息；不存在时为 null
        /// </summary>
        public DocumentBeanEx GetDocInfo(string documentId)
        {
            return Store.Read(null, ctx =>
            {
                DocRec d = ctx.Data.documents.FirstOrDefault(x => x.documentId == documentId && !x.deleted);
                return d == null ? null : Docs.Out(ctx, d);
            });
        }
    }

    public class DocumentdetailService
    {
        /// <summary>
        /// 检入记录，最新在前
        /// </summary>
        public IList<DocumentdetailBean> QueryBydocumentId(string documentId)
        {
            return Store.Read(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                return (IList<DocumentdetailBean>)ctx.Data.details.Where(x => x.documentId == d.documentId).Reverse()
                    .Select(x => Docs.Fill(Ctx.Copy<DocumentdetailBean>(x), d)).ToList();
            });
        }
    }

    public class DocumentRefService
    {
        /// <summary>
        /// 文档的参考树（子参考递归，防环）
        /// </summary>
        public IList<DocumentRefBean> GetDocRefTree(string documentId)
        {
            return Store.Read(null, ctx => Docs.RefTree(ctx, Docs.Get(ctx, documentId).documentId, new HashSet<string>()));
        }

        /// <summary>
        /// 参考了该文档（任一修订版本）的母图
        /// </summary>
        public IList<DocumentBean> GetMasterDocTree(string documentId)
        {
            return Store.Read(null, ctx =>
            {
                DocRec d = Docs.Get(ctx, documentId);
                var lineage = ctx.Data.documents.Where(x => x.origId == d.origId).Select(x => x.documentId).ToList();
                var masters = ctx.Data.refs.Where(r => lineage.Contains(r.refdocId)).Select(r => r.documentId).Distinct().ToList();
                return (IList<DocumentBean>)ctx.Data.documents.Where(x => !x.deleted && masters.Contains(x.documentId)).Select(x => (DocumentBean)Docs.Out(ctx, x)).ToList();
            });
        }
    }
}

namespace PitServer.Replacement
{
    /// <summary>
    /// 文档规则与输出
    /// </summary>
    internal static class Docs
    {
        public static DocRec Get(Ctx ctx, string documentId)
        {
            DocRec d = ctx.Data.documents.FirstOrDefault(x => x.documentId == documentId && !x.deleted);
            if (d == null)
            {
                throw new PitServerSDKException("文档不存在：" + documentId);
            }
            return d;
        }

        /// <summary>
        /// 系列中 versionSeq 最大的修订版本
        /// </summary>
        public static DocRec Head(Ctx ctx, string origId)
        {
            return ctx.Data.documents.Where(x => x.origId == origId && !x.deleted).OrderByDescending(x => x.versionSeq).First();
        }

        public static List<DocumentBeanEx> Heads(Ctx ctx, string folderId)
        {
            return ctx.Data.documents.Where(x => x.folderId == folderId && !x.deleted).GroupBy(x => x.origId)
                .Select(g => g.OrderByDescending(x => x.versionSeq).First()).OrderBy(x => x.docName).Select(x => Out(ctx, x)).ToList();
        }

        public static void NotPublished(DocRec d, string what)
        {
            if (d.publishStatus == 1)
            {
                throw new PitServerSDKException("文档 " + d.docName + " 已发布，不能" + what);
            }
        }

        /// <summary>
        /// 不能被其他用户检出或锁定
        /// </summary>
        public static void NotHeldByOthers(Ctx ctx, DocRec d)
        {
            if (d.checkoutUserId != null && d.checkoutUserId != ctx.UserId)
            {
                throw new PitServerSDKException("文档 " + d.docName + " 已被 " + ctx.UserName(d.checkoutUserId) + " 检出");
            }
            if (d.lockUserId != null && d.lockUserId != ctx.UserId)
            {
                throw new PitServerSDKException("文档 " + d.docName + " 已被 " + ctx.UserName(d.lockUserId) + " 锁定");
            }
        }

        public static DocRec Editable(Ctx ctx, string documentId)
        {
            DocRec d = Get(ctx, documentId);
            NotPublished(d, "修改");
            NotHeldByOthers(ctx, d);
            Rights.Need(ctx, d.folderId, d.origId, Rights.Modify, "修改");
            return d;
        }

        public static void Release(DocRec d)
        {
            d.checkoutStatus = false;
            d.checkoutUserId = null;
            d.checkoutUserName = null;
            d.checkoutTime = null;
        }

        /// <summary>
        /// 同一目录下本地文件名必须唯一（本地路径按目录序号与版本号组织）
        /// </summary>
        public static void UniqueFileName(Ctx ctx, string folderId, string fileName)
        {
            if (ctx.Data.documents.Any(x => x.folderId == folderId && !x.deleted && string.Equals(x.fileName, fileName, System.StringComparison.OrdinalIgnoreCase)))
            {
                throw new PitServerSDKException("该目录下已存在同名文件：" + fileName);
            }
        }

        public static DocRec Create(Ctx ctx, string id, string folderId, string docName, string docDesc, string fileName, string pimsDocCode)
        {
            Folders.Get(ctx, folderId);
            if (fileName != null)
            {
                UniqueFileName(ctx, folderId, fileName);
            }
            DocRec d = new DocRec();
            d.documentId = id;
            d.origId = id;
            d.folderId = folderId;
            d.docName = docName;
            d.docDesc = docDesc;
            d.fileName = fileName;
            d.pimsDocCode = pimsDocCode;
            d.versionSeq = 0;
            d.publishStatus = 0;
            d.checkoutStatus = false;
            d.createUserId = ctx.UserId;
            d.createUserName = ctx.User.realName;
            d.createTime = Ctx.Now();
            ctx.Data.documents.Add(d);
            return d;
        }

        /// <summary>
        /// 追加检入记录并设为当前文件
        /// </summary>
        public static void AddDetail(Ctx ctx, DocRec d, string fileId, string fileName, string description)
        {
            FileRec f = ctx.File(fileId);
            DetailRec detail = new DetailRec();
            detail.documentdetailId = Ctx.NewId();
            detail.documentId = d.documentId;
            detail.fileId = f.fileId;
            detail.fileName = string.IsNullOrEmpty(fileName) ? f.fileName : fileName;
            detail.description = description;
            detail.createUserId = ctx.UserId;
            detail.createTime = Ctx.Now();
            ctx.Data.details.Add(detail);
            d.currentDetailId = detail.documentdetailId;
            d.fileId = f.fileId;
            d.modifyUserId = ctx.UserId;
            d.modifyTime = detail.createTime;
        }

        public static List<DocumentRefRequest> RefsOf(Ctx ctx, string documentId)
        {
            return ctx.Data.refs.Where(x => x.documentId == documentId).Select(x => Ctx.Copy<DocumentRefRequest>(x)).ToList();
        }

        /// <summary>
        /// 整体替换文档的参考记录；带 documentrefId 的保留原 Id
        /// </summary>
        public static void SetRefs(Ctx ctx, string documentId, IList<DocumentRefRequest> refs)
        {
            ctx.Data.refs.RemoveAll(x => x.documentId == documentId);
            foreach (DocumentRefRequest r in refs ?? new List<DocumentRefRequest>())
            {
                DocumentRefRequest rec = Ctx.Copy<DocumentRefRequest>(r);
                rec.documentId = documentId;
                rec.documentrefId = string.IsNullOrEmpty(rec.documentrefId) || ctx.Data.refs.Any(x => x.documentrefId == rec.documentrefId) ? Ctx.NewId() : rec.documentrefId;
                ctx.Data.refs.Add(rec);
            }
        }

        /// <summary>
        /// 被参考文档所在系列已有比它更新的发布版本（有意参考历史版本的除外）
        /// </summary>
        public static bool RefOutdated(Ctx ctx, DocumentRefRequest r)
        {
            DocRec referenced = ctx.Data.documents.FirstOrDefault(x => x.documentId == r.refdocId);
            return r.refWay != RefWayHistory && referenced != null
                && ctx.Data.documents.Any(x => x.origId == referenced.origId && !x.deleted && x.publishStatus == 1 && x.versionSeq > referenced.versionSeq);
        }

        /// <summary>
        /// 参考方式：参考历史版本
        /// </summary>
        private const int RefWayHistory = 3;

        public static DocumentBeanEx Out(Ctx ctx, DocRec d)
        {
            DocumentBeanEx bean = Ctx.Copy<DocumentBeanEx>(d);
            FolderRec f = Folders.Find(ctx, d.folderId);
            ProjectRec p = f == null ? null : ctx.Data.projects.FirstOrDefault(x => x.projectId == f.projectId);
            bean.folderIndex = f == null ? (int?)null : f.folderIndex;
            bean.specialtyCode = Folders.Inherit(ctx, f, x => x.specialtyCode);
            bean.modelVolumeCode = Folders.Inherit(ctx, f, x => x.modelVolumeCode);
            bean.projectId = p == null ? null : p.projectId;
            bean.projectCode = p == null ? null : p.projectCode;
            bean.newRefVersion = ctx.Data.refs.Where(r => r.documentId == d.documentId).Any(r => RefOutdated(ctx, r));
            return bean;
        }

        public static T Fill<T>(T bean, DocRec d) where T : DocumentdetailBean
        {
            bean.documentId = d.documentId;
            bean.origId = d.origId;
            bean.docName = d.docName;
            bean.versionSeq = (int?)d.versionSeq;
            return bean;
        }

        public static IList<DocumentRefBean> RefTree(Ctx ctx, string documentId, HashSet<string> path)
        {
            List<DocumentRefBean> list = new List<DocumentRefBean>();
            path.Add(documentId);
            foreach (DocumentRefRequest r in ctx.Data.refs.Where(x => x.documentId == documentId))
            {
                DocRec target = ctx.Data.documents.FirstOrDefault(x => x.documentId == r.refdocId);
                if (target == null)
                {
                    continue;
                }
                DocumentRefBean bean = Ctx.Copy<DocumentRefBean>(r);
                bean.docName = target.docName;
                bean.refDocName = target.docName;
                bean.docDesc = target.docDesc;
                bean.fileName = target.fileName;
                bean.fileId = target.fileId;
                bean.versionSeq = target.versionSeq;
                bean.folderIndex = Folders.Find(ctx, target.folderId)?.folderIndex;
                bean.publishStatus = target.publishStatus;
                bean.publishTime = target.publishTime;
                bean.checkoutStatus = target.checkoutStatus;
                bean.isConfirmversion = RefOutdated(ctx, r);
                bean.newRefVersion = bean.isConfirmversion;
                bean.children = path.Contains(target.documentId) ? new List<DocumentRefBean>() : RefTree(ctx, target.documentId, new HashSet<string>(path));
                list.Add(bean);
            }
            return list;
        }
    }
}
