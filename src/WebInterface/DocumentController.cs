/*
 * Wraps a document-management server SDK for a MicroStation add-in, covering check-in and
 * check-out, lock release, publishing, restores, listing, copying, renaming, deleting, locking and
 * versioning of documents. Each public static method returns false at once when
 * ServerController.ServerApiInfo is null. Otherwise it creates a new DocumentService in the shared
 * static field, fills an SDK request, and catches only PitServerSDKException, which it hands to
 * ServerController.DealWithException with a SysMsg key. Methods that send a file upload it first
 * through FileController.UploadFileWithProg, which fills an UploadModel. Some of them then read
 * name, md5 and size back from FileService. Results reach the caller through ref parameters, built
 * by AutoMapping and SetOtherProp and then given the folder context passed in.
 */
using Bentley.MstnPlatformNET.InteropServices;
using NativeCode;
using PimsWebReference;
using NorreNex.ViewModel.Model;
using NorreNex.XmlHelper;
using PitServer.SDK.Bean;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Bean.Response.FIle;
using PitServer.SDK.Service.DDC;
using PitServer.SDK.Service.File;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorreNex.WebInterface
{
    /// <summary>
    /// All methods are static and report the outcome as a bool; only PitServerSDKException is
    /// caught, so any other exception type thrown inside a method reaches the caller unchanged.
    /// </summary>
    public class DocumentController : CommonController
    {
        /// <summary>
        /// Every method assigns a fresh DocumentService here before its first service call and uses
        /// it only within that same call, so nothing carries over from one operation to the next.
        /// </summary>
        private static DocumentService documentService;

        #region  方法

        /// <summary>
        /// 签入
        /// </summary>
        /// <param name="docId">待签入文档Id</param>
        /// <param name="docDesc">文档描述</param>
        /// <returns></returns>

        public static bool CheckIn(string docId, string docDesc, bool checkInType = true)
        {
            // Without server API info no request can be made, so the method returns false before
            // the design file is saved or anything is uploaded.
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                // Saving first makes the file at ActiveDesignFile.FullName, which is the file
                // uploaded below, include the edits made in the session; the save is a COM call,
                // so its exceptions are not caught by the SDK handler.
                Utilities.ComApp.ActiveDesignFile.Save();//先保存当前文件
                // Collects the reference-document records to send with the check-in; it stays
                // empty when ActiveRefDoc is null, and then the request carries no reference
                // entries.
                ObservableCollection<DocRefModel> uploadRefDocs = new ObservableCollection<DocRefModel>();
                if (CurrDocument.ActiveRefDoc != null)//修改后的参考档ID
                {
                    // Visits every attachment of every model and looks for an ActiveRefDoc entry
                    // whose ElementId equals the attachment's ElementID; the break stops after the
                    // first match for that attachment. Example: attachments 10 and 20 against
                    // entries 20 and 30 add only entry 20. Two attachments with the same element
                    // id in different models add the same entry twice.
                    foreach (Bentley.Interop.MicroStationDGN.ModelReference modelRef in Utilities.ComApp.ActiveDesignFile.Models)
                    {
                        foreach (Bentley.Interop.MicroStationDGN.Attachment att in modelRef.Attachments)
                        {
                            foreach (DocRefModel refDocInfo in CurrDocument.ActiveRefDoc)
                            {
                                if (att.ElementID == refDocInfo.ElementId)
                                {
                                    uploadRefDocs.Add(refDocInfo);//参考档只有一个上传，剩下的在签入时全替换一遍。
                                    break;
                                }
                            }
                        }
                    }
                }
                // Filled by the upload call below; only its FileId is used afterwards in this
                // method.
                UploadModel model = new UploadModel();
                // When the upload does not succeed, or the file info is not found, no check-in
                // request is sent and false is returned.
                if (FileController.UploadFileWithProg(Utilities.ComApp.ActiveDesignFile.FullName, ref model))
                {
                    // The file server is queried by the uploaded FileId, and the request takes
                    // fileName, md5 and fileSize from that record rather than from the local file;
                    // a null record skips the check-in and leads to false.
                    FileBean fileInfo = new PitServer.SDK.Service.File.FileService(ServerController.FileServerApiInfo).GetFileInfoById(model.FileId);
                    if (fileInfo != null)
                    {
                        documentService = new DocumentService();
                        FileRequest request = new FileRequest();
                        request.docDesc = docDesc;
                        request.documentId = docId;
                        request.fileId = model.FileId;
                        request.fileName = fileInfo.fileName;
                        request.fileHashcode = fileInfo.md5;
                        request.fileSize = fileInfo.fileSize;
                        if (uploadRefDocs != null)
                        {
                            // Each matched reference record is copied field by field into a
                            // DocumentRefRequest, so every field the server needs must already be
                            // set on the DocRefModel entries in ActiveRefDoc.
                            foreach (var info in uploadRefDocs)
                            {
                                DocumentRefRequest refDocRequest = new DocumentRefRequest();
                                refDocRequest.documentId = info.DocumentId;
                                refDocRequest.documentrefId = info.DocumentrefId;
                                refDocRequest.masterModelid = info.MasterModelid;
                                refDocRequest.nestdepth = info.Nestdepth;
                                refDocRequest.refdocId = info.RefdocId;
                                refDocRequest.refModelid = info.RefModelid;
                                refDocRequest.refType = info.RefType;
                                refDocRequest.elementId = info.ElementId;
                                refDocRequest.refModelName = info.RefModelName;
                                refDocRequest.masterModelName = info.MasterModelName;
                                refDocRequest.refWay = info.RefWay;
                                // documentrefList is used without being created here, so
                                // FileRequest has to supply a non-null list.
                                request.documentrefList.Add(refDocRequest);
                            }
                        }
                        // checkInType defaults to true and calls CheckIn; false sends the same
                        // request through CheckInNotUpdateStatus instead.
                        if (checkInType)
                        {
                            documentService.CheckIn(request);
                        }
                        else
                        {
                            documentService.CheckInNotUpdateStatus(request);
                        }
                        // Success means only that the service call returned without throwing; no
                        // return value from the service is examined.
                        return true;
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // The exception and the DOC_CHECKIN_FAIL key are passed on before returning false.
                ServerController.DealWithException(ex, SysMsg.DOC_CHECKIN_FAIL);
                return false;
            }
            // Reached when the upload reports failure or the file-info lookup returns null.
            return false;
        }

        /// <summary>
        /// 文档-释放锁
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static bool FreeFileLock(string docId)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                // Sends the document id to the service's Free call; success is the absence of an
                // SDK exception, not a value from the server.
                documentService = new DocumentService();
                documentService.Free(docId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_FREE_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文档发放
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="docDesc"></param>
        /// <param name="notificationNumber"></param>
        /// <param name="publishPurpose"></param>
        /// <returns></returns>
        public static bool Publish(string docId, string docDesc, string notificationNumber, string publishPurpose,
            string BFileId, string BFileHashCode, string BFileName, string BFileSize)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Each argument is copied into the PublishRequest unchanged; no upload happens
                // here, and the B-file id, hash, name and size, including the size, are forwarded
                // as the strings the caller gives.
                var request = new PublishRequest();
                request.documentId = docId;
                request.docDesc = docDesc;
                request.notificationNumber = notificationNumber;
                request.publishPurpose = publishPurpose;
                request.bfileId = BFileId;
                request.bfileHashcode = BFileHashCode;
                request.bfileName = BFileName;
                request.bfileSize = BFileSize;
                documentService.Publish(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_PUBLISH_FAIL);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取文档发放版本记录
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="publishStatus"></param>
        /// <param name="withNewVersion"></param>
        /// <param name="docInfos"></param>
        /// <returns></returns>
        public static bool DocVersionRecord(string docId, int publishStatus, int withNewVersion, ref ObservableCollection<DocdetailModel> docInfos)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // publishStatus and withNewVersion are passed through as given; a null or empty
                // result is not an error and still returns true with docInfos unchanged.
                IList<PitServer.SDK.Bean.Response.DDC.PublishBean> version = documentService.DocVersionRecord(docId, publishStatus, withNewVersion);
                if (version != null && version.Count > 0)
                {
                    foreach (PitServer.SDK.Bean.Response.DDC.PublishBean item in version)
                    {
                        DocdetailModel model = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.PublishBean, DocdetailModel>(item);
                        // Ordinal is the 1-based position found by IndexOf, so three records get
                        // 1, 2 and 3. IndexOf returns the first equal element, so an item that
                        // appears twice gets the earlier ordinal both times.
                        model.Ordinal = version.IndexOf(item) + 1;
                        // Items are appended to the caller's collection without clearing it, so
                        // docInfos must be non-null and any existing entries stay in front.
                        docInfos.Add(model);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_PUBLISHLIST_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文档还原
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="documentdetailId"></param>
        /// <param name="restDesc"></param>
        /// <returns></returns>
        public static bool DetailsRest(string docId, string documentdetailId, string restDesc, ProFolTreeModel parentFolder, ref DocModel model)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Sends the document id, the detail id and the description to the restore call; a
                // null result is treated as failure and leaves model untouched.
                var resutlt = documentService.DetailsRest(docId, documentdetailId, restDesc);//还原
                if (resutlt != null)
                {
                    // The returned bean is mapped onto a new DocModel, and SetOtherProp then
                    // receives its newRefVersion, publishStatus, versionSeq, docName and
                    // checkoutStatus.
                    model = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBeanEx, DocModel>(resutlt);
                    CommonController.SetOtherProp(ref model, resutlt.newRefVersion, resutlt.publishStatus, resutlt.versionSeq, resutlt.docName, resutlt.checkoutStatus);
                    // parentFolder is dereferenced without a check, so callers must pass a folder;
                    // the restored model takes its folder index, project id and parent reference.
                    model.FolderIndex = parentFolder.FolderIndex;
                    model.ProjectId = parentFolder.ProjectId;
                    model.ParentFolder = parentFolder;
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // Unlike most methods here, the catch does not return, so execution falls through
                // to the false below.
                ServerController.DealWithException(ex, SysMsg.DOC_REST_FAIL);
            }
            return false;
        }

        /// <summary>
        /// 文档信息还原
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="restDesc"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool DocRest(string docId, string restDesc, ProFolTreeModel parentFolder, ref DocModel model)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Same flow as DetailsRest but without a detail id: the document id and
                // description go to DocRest, and a null result means failure.
                var resutlt = documentService.DocRest(docId, restDesc);//文档信息还原
                if (resutlt != null)
                {
                    model = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBeanEx, DocModel>(resutlt);
                    CommonController.SetOtherProp(ref model, resutlt.newRefVersion, resutlt.publishStatus, resutlt.versionSeq, resutlt.docName, resutlt.checkoutStatus);

                    model.FolderIndex = parentFolder.FolderIndex;
                    model.ProjectId = parentFolder.ProjectId;
                    model.ParentFolder = parentFolder;
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // Falls through to return false after the exception is handed over.
                ServerController.DealWithException(ex, SysMsg.DOC_REST_FAIL);
            }
            return false;
        }


        /// <summary>
        /// 获取文档列表
        /// </summary>
        /// <param name="folderModel">父级文件夹</param>
        /// <param name="docList">文档列表</param>
        /// <returns></returns>
        public static bool GetDocList(ProFolTreeModel folderModel, ref ObservableCollection<DocModel> docList)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            // A null FolderId returns false without contacting the server; an empty string is not
            // caught here and is sent as is.
            if (folderModel.FolderId == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Fetches the folder's documents through PagePlugin and walks result.list; a null
                // result skips the loop and ends in the empty-list check below.
                var result = documentService.PagePlugin(folderModel.FolderId);
                if (result != null)
                {
                    ServiceXml.AllDataXml allDataXml = null;

                    // PIMS data is loaded once per call, and only when logged in; otherwise
                    // allDataXml stays null.
                    if (PimsService.Logined)
                    {
                        allDataXml = PimsService.GetAllDataXml(false);
                    }
                    foreach (DocumentBeanEx doc in result.list)
                    {
                        // A document is kept when its fileName passes IsDgnFile, or when the
                        // configuration enables rebuilding from BIM files and its pfileName passes
                        // IsBimFile. A document with neither is skipped silently.
                        if ((!string.IsNullOrEmpty(doc.fileName) && SysUtils.IsDgnFile(doc.fileName)) || (SysCfgXml.Instance().IsReBuildFromBIMFile() && !string.IsNullOrEmpty(doc.pfileName) && SysUtils.IsBimFile(doc.pfileName)))
                        {
                            DocModel model = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBeanEx, DocModel>(doc);
                            CommonController.SetOtherProp(ref model, doc.newRefVersion, doc.publishStatus, doc.versionSeq, doc.docName, doc.checkoutStatus);

                            model.FolderIndex = folderModel.FolderIndex;
                            // ModelVolumeCode is copied from the folder only in this method; the
                            // other methods that build a DocModel set folder index, project id and
                            // parent folder only.
                            model.ModelVolumeCode = folderModel.ModelVolumeCode;
                            model.ProjectId = folderModel.ProjectId;
                            model.ParentFolder = folderModel;

                            // A document with a PIMS code is listed only when PIMS data is loaded
                            // and GetItemFromID finds that code, so while logged out all such
                            // documents are dropped. Documents without a code are always listed.
                            if (!string.IsNullOrEmpty(doc.pimsDocCode))
                            {
                                if (allDataXml != null)
                                {
                                    model.PimsDgnInfo = allDataXml.GetItemFromID(doc.pimsDocCode);
                                    if (model.PimsDgnInfo != null)
                                    {
                                        docList.Add(model);
                                    }
                                }
                            }
                            else
                            {
                                docList.Add(model);
                            }
                        }
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOCLIST_GET_FAIL);
                return false;
            }
            // False is also returned when the call succeeded but nothing passed the filters. Since
            // docList is appended to and not cleared, entries already in it before the call make
            // this check pass even if nothing new was added.
            if (docList == null || docList.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文档签出
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static bool CheckOut(string docId)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                // Sends only the document id; true means the service call did not throw.
                documentService = new DocumentService();
                documentService.CheckOut(docId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_CHECKOUT_FAIL);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 文档-修改
        /// </summary>
        /// <param name="document"></param>
        /// <param name="replaceFileName"></param>
        /// <returns></returns>
        public static bool UpdateDetail(ref DocModel document, string replaceFileName)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                // If the upload fails, nothing is sent and false is returned.
                UploadModel model = new UploadModel();
                // Nothing is sent to the document service unless the upload reports success.
                if (FileController.UploadFileWithProg(replaceFileName, ref model))
                {
                    documentService = new DocumentService();
                    // Unlike CheckIn, the file name, size and md5 come straight from the
                    // UploadModel, with no lookup on the file server.
                    FileRequest request = new FileRequest();
                    request.documentId = document.DocumentId;
                    request.fileId = model.FileId;
                    request.fileName = model.FileName;
                    request.fileSize = model.Size;
                    request.fileHashcode = model.Md5;
                    #region 回传修改的文档
                    // The caller's document takes the new FileId and FileName before UpdateDetail
                    // is sent, so if that call throws, the method returns false while the document
                    // already holds the new values.
                    document.FileId = model.FileId;
                    document.FileName = model.FileName;
                    #endregion
                    documentService.UpdateDetail(request);
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_EDIT_FAIL);
                return false;
            }
            return false;
        }

        /// <summary>
        /// 替换文档附件
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="folderId"></param>
        /// <param name="docName"></param>
        /// <param name="replaceFileName"></param>
        /// <returns></returns>
        public static bool ReplaceDoc(string documentId, string folderId, string docName, string replaceFileName, bool showMessage = true)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                UploadModel model = new UploadModel();
                // The replacement file is uploaded first; if the upload reports failure, no edit
                // request is sent and false is returned.
                if (FileController.UploadFileWithProg(replaceFileName, ref model))
                {
                    documentService = new DocumentService();
                    DocumentRequest request = new DocumentRequest();
                    request.documentId = documentId;
                    request.docName = docName;
                    request.folderId = folderId;
                    // documentdetail is written without being created here, so DocumentRequest
                    // must supply it. Its fileName is set to docName, not the uploaded file's
                    // name, and no file size is set.
                    request.documentdetail.fileId = model.FileId;
                    request.documentdetail.fileName = docName;
                    request.documentdetail.fileHashcode = model.Md5;
                    documentService.EditDocument(request);
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // showMessage picks ShowMsgType.Show or NotShow for the handler; the catch does
                // not return, so control reaches the false below.
                ServerController.DealWithException(ex, SysMsg.DOC_EDIT_FAIL, showMessage ? ServerController.ShowMsgType.Show : ServerController.ShowMsgType.NotShow);
            }
            return false;
        }

        /// <summary>
        /// 复制文档
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public static bool CpDocument(DocModel doc, string folderId)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                DocumentRequest request = new DocumentRequest();
                request.documentId = doc.DocumentId;
                request.folderId = folderId;
                request.docName = doc.DocName;
                // documentdetail is cleared so the copy request carries only the source id, the
                // target folder id and the name, with no file detail.
                request.documentdetail = null;
                documentService.CpDocument(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_COPY_FAIL);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 重命名文档
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool RenameDocument(DocModel doc)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                DocumentRenameRequest request = new DocumentRenameRequest();
                // The description, name and file name are taken from the model as they stand, so
                // the caller sets the new values on doc before calling.
                request.documentId = doc.DocumentId;
                request.desc = doc.DocDesc;
                request.name = doc.DocName;
                request.fileName = doc.FileName;
                documentService.Rename(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_RENAME_FAIL);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 删除文档
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static bool Delete(string docId)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // The single id is wrapped in a one-element array for the service's batch Delete.
                documentService.Delete(new string[] { docId });
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_DELETE_FAIL);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 锁定文档
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool LockDoc(DocModel doc)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Only DocumentId is read from the model; its lock state is not updated here.
                documentService.LockDoc(doc.DocumentId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_LOCKDOC_FAIL);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 解除锁定
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool UnLockDoc(DocModel doc)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // As with LockDoc, only the id is sent, and the model's properties are left as
                // they are.
                documentService.UnLockDoc(doc.DocumentId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_UNLOCKDOC_FAIL);
                return false;
            }
            return true;
        }



        /// <summary>
        /// 保存文档及明细
        /// </summary>
        /// <param name="newFileName"></param>
        /// <param name="folderModel"></param>
        /// <param name="docName"></param>
        /// <param name="docDesc"></param>
        /// <param name="fileName"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool SaveDocAndDetail(string newFileName, ProFolTreeModel folderModel, string docName, string docDesc, string fileName, ref DocModel model, string pimsdocId = null, ASuccessModel sModel = null, int refFolderIndex = 0)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            // The upload sits outside the try block, so any exception thrown during upload reaches
            // the caller instead of the SDK handler.
            UploadModel fileInfo = new UploadModel();
            if (FileController.UploadFileWithProg(newFileName, ref fileInfo))
            {
                try
                {
                    // The stored file's record supplies the detail's file name, md5 and size; a
                    // null record means no document is saved.
                    FileBean result = new FileService(ServerController.FileServerApiInfo).GetFileInfoById(fileInfo.FileId);
                    if (result != null)
                    {
                        documentService = new DocumentService();
                        DocumentRequest request = new DocumentRequest();
                        request.docName = docName;
                        request.docDesc = docDesc;
                        // The document-level fileName is the caller's value, while
                        // documentdetail.fileName is the name recorded by the file server; the two
                        // can differ.
                        request.fileName = fileName;
                        request.folderId = folderModel.FolderId;
                        request.documentdetail.fileId = fileInfo.FileId;
                        request.documentdetail.fileName = result.fileName;
                        request.documentdetail.fileHashcode = result.md5;
                        request.documentdetail.fileSize = result.fileSize;
                        // pimsdocId, null by default, fills both pimsDocCode and documentId.
                        request.pimsDocCode = pimsdocId;
                        request.documentId = pimsdocId;
                        // A reference entry is added only when sModel is given and has a DocId; it
                        // is always sent as refType 2 with refWay 0, and sModel.eid is cast to
                        // long for elementId.
                        if (sModel != null && !string.IsNullOrEmpty(sModel.DocId))
                        {
                            //refdocdocumentId,masterModelid,nestdepth,refdocId,refModelid,refType,elementId,refModelName,masterModelName,refWay
                            //documentrefId必填,documentrefId情况下全新增加,注意refType参考档类型0是本地参考 1图纸集参考 2文档参考.
                            DocumentRefRequest refDocRequest = new DocumentRefRequest();
                            refDocRequest.documentId = pimsdocId;
                            refDocRequest.masterModelid = sModel.MasterModelid;
                            refDocRequest.nestdepth = sModel.Nestdepth;
                            refDocRequest.refdocId = sModel.DocId;
                            refDocRequest.refModelid = sModel.RefModelid;
                            refDocRequest.refType = 2;
                            refDocRequest.elementId = (long)sModel.eid;
                            refDocRequest.refModelName = sModel.StrRefModelName;
                            refDocRequest.masterModelName = sModel.StrMasterModelName;
                            refDocRequest.refWay = 0;
                            request.documentrefList.Add(refDocRequest);
                        }
                        // The service returns the saved document, which is mapped into the
                        // caller's model below.
                        DocumentBean detail = documentService.SaveDocAndDetail(request);
                        if (detail != null)
                        {
                            model = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBean, DocModel>(detail);
                            CommonController.SetOtherProp(ref model, detail.newRefVersion, detail.publishStatus, detail.versionSeq, detail.docName, detail.checkoutStatus);
                            // FileName is overwritten with the caller's fileName and FileId with
                            // the uploaded id, replacing whatever the mapping produced.
                            model.FileName = fileName;
                            model.FileId = fileInfo.FileId;
                            model.FolderIndex = folderModel.FolderIndex;
                            model.ProjectId = folderModel.ProjectId;
                            model.ParentFolder = folderModel;
                        }
                        // Returns true even when detail is null; in that case the caller's model
                        // keeps its previous value.
                        return true;
                    }
                }
                catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
                {
                    ServerController.DealWithException(ex, SysMsg.DOC_NEW_FAIL);
                    return false;
                }
                // Reached after a successful upload when the file info lookup returned null: no
                // document is saved.
                return false;
            }
            return false;
        }

        /// <summary>
        /// 文档添加版本
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool AddVersion(DocModel doc)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                DocumentRequest request = new DocumentRequest();
                // Only the id, version and version description are sent; the new version text
                // comes from the caller's model.
                request.documentId = doc.DocumentId;
                request.version = doc.Version;
                request.versionDesc = doc.VersionDesc;
                documentService.AddVersion(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_NEWVERSION_FAIL);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 文档修订
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="folderModel"></param>
        /// <param name="docModel"></param>
        /// <returns></returns>
        public static bool DocPublishRevise(string docId, ProFolTreeModel folderModel, ref DocModel docModel)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // The revise call returns the updated document, and the code below maps it and
                // applies the folder context.
                var result = documentService.DocPublishRevise(docId);
                docModel = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBeanEx, DocModel>(result);
                CommonController.SetOtherProp(ref docModel, result.newRefVersion, result.publishStatus, result.versionSeq, result.docName, result.checkoutStatus);
                // folderModel is used without a check, so it must be non-null for this method.
                docModel.FolderIndex = folderModel.FolderIndex;
                docModel.ProjectId = folderModel.ProjectId;
                docModel.ParentFolder = folderModel;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.DOC_REVISE_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取文档信息
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static bool GetDocInfo(string docId, ProFolTreeModel folderModel, ref DocModel docInfoModel)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentService = new DocumentService();
                // Fetches the document by id; a null result returns false and leaves docInfoModel
                // unchanged.
                var result = documentService.GetDocInfo(docId);
                if (result != null)
                {
                    docInfoModel = ServerController.AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentBeanEx, DocModel>(result);
                    CommonController.SetOtherProp(ref docInfoModel, result.newRefVersion, result.publishStatus, result.versionSeq, result.docName, result.checkoutStatus);
                    // Here folderModel is optional: when it is null, the folder index, project id
                    // and parent folder stay as the mapping left them.
                    if (folderModel != null)
                    {
                        docInfoModel.FolderIndex = folderModel.FolderIndex;
                        docInfoModel.ProjectId = folderModel.ProjectId;
                        docInfoModel.ParentFolder = folderModel;
                    }
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // The exception goes to the handler with DOC_GETINFO_FAIL, and control falls
                // through to return false.
                ServerController.DealWithException(ex, SysMsg.DOC_GETINFO_FAIL);
            }
            return false;

        }

        #endregion
    }
}
