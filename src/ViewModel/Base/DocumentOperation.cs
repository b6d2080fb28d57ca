/*
 * Shared base for view models that browse server project folders and documents and then act on the
 * chosen document. The bindable properties forward to one DocumentOperationModel instance and
 * raise a change on each set. Setting SelectedFolder records folders that have an ID as the last
 * selection, and RefreshFolder reloads DocList from SelectedFolder. CheckOutFile, Reference and
 * Reconstruction run their steps in order and return false at the first failed step. They pass
 * state to the host through TmpDocument, CurrDocument, CurrUser and the PITCMS configuration
 * variable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;

namespace NorreNex.ViewModel.Base
{
    /// <summary>
    /// 文档操作的数据:项目文件夹树、所选文件夹和文档、文档列表
    /// </summary>
    public class DocumentOperationModel
    {
        public ObservableCollection<ProFolTreeModel> FolderTree { get; set; } = new ObservableCollection<ProFolTreeModel>();

        public ProFolTreeModel SelectedFolder { get; set; }

        public DocModel SelectedDoc { get; set; }

        public ObservableCollection<DocModel> DocList { get; set; }

        public bool IsBusy { get; set; }
    }

    /// <summary>
    /// 带项目文件夹树和文档列表的视图模型基类:加载树和列表,检出并打开、参考、复建文档
    /// </summary>
    public class DocumentOperation : BaseViewModel
    {
        /// <summary>
        /// All bindable properties below read and write this one object, so a derived class can
        /// read _base directly without raising notifications, as SelectSeedViewModel does with
        /// FolderTree.
        /// </summary>
        protected DocumentOperationModel _base = new DocumentOperationModel();

        /// <summary>
        /// SearchSelFolder 找到所选文件夹后置位,停止递归
        /// </summary>
        protected bool isFinded;

        protected DocumentOperation()
        {
        }

        #region 属性
        public ObservableCollection<ProFolTreeModel> FolderTree
        {
            get { return _base.FolderTree; }
            set
            {
                _base.FolderTree = value;
                RaisePropertyChanged("FolderTree");
            }
        }

        /// <summary>
        /// 所选文件夹,记为最后一次选择的文件夹和项目
        /// </summary>
        public virtual ProFolTreeModel SelectedFolder
        {
            get { return _base.SelectedFolder; }
            set
            {
                _base.SelectedFolder = value;
                RaisePropertyChanged("SelectedFolder");
                // A node without a FolderId is still selected and notified, but it is not
                // recorded, so the stored last selection keeps the earlier folder.
                if (value != null && value.FolderId != null)
                {
                    SysCfgXml.Instance().SetLastSelected(value.FolderId, value.ProjectId);
                }
            }
        }

        public virtual DocModel SelectedDoc
        {
            get { return _base.SelectedDoc; }
            set
            {
                _base.SelectedDoc = value;
                RaisePropertyChanged("SelectedDoc");
            }
        }

        public ObservableCollection<DocModel> DocList
        {
            get { return _base.DocList; }
            set
            {
                _base.DocList = value;
                RaisePropertyChanged("DocList");
            }
        }

        public bool IsBusy
        {
            get { return _base.IsBusy; }
            set
            {
                _base.IsBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        #endregion

        #region 项目树和文档列表
        /// <summary>
        /// 加载项目文件夹树,并选中 CurrDocument.SelectedFolderId 的文件夹
        /// </summary>
        protected void InitProFolTree(ProJShowType showType)
        {
            ObservableCollection<ProFolTreeModel> tree = new ObservableCollection<ProFolTreeModel>();
            ProFolTreeModel selectedFolder = null;
            // The query fills both ref arguments; on failure FolderTree keeps its previous value.
            if (FolderController.QueryProFolTree(ref tree, ref selectedFolder, showType))
            {
                FolderTree = tree;
                if (selectedFolder != null)
                {
                    // Going through the property records the folder as the last selection before
                    // its document list is loaded.
                    SelectedFolder = selectedFolder;
                    RefreshFolder();
                }
            }
        }

        /// <summary>
        /// 重新加载所选文件夹的文档列表
        /// </summary>
        protected void RefreshFolder()
        {
            // Cleared first, so a failed or skipped query leaves an empty list rather than the
            // previous folder's documents.
            DocList = null;
            ObservableCollection<DocModel> docs = new ObservableCollection<DocModel>();
            if (SelectedFolder != null && DocumentController.GetDocList(SelectedFolder, ref docs))
            {
                DocList = docs;
            }
        }

        /// <summary>
        /// 在树中找到 CurrDocument.SelectedFolderId 的文件夹,选中并展开其上级;找到后置 isFinded
        /// </summary>
        protected void SearchSelFolder(ObservableCollection<ProFolTreeModel> tree)
        {
            // Callers must reset isFinded to false first; once it is set, every loop still running
            // on the way back up returns at once.
            if (tree == null)
            {
                return;
            }
            foreach (ProFolTreeModel folder in tree)
            {
                if (isFinded)
                {
                    return;
                }
                // On a match, every ancestor in ParentsInHierarch is expanded so the node's branch
                // is opened, and then the node is marked selected. A folder with a null FolderId
                // never matches.
                if (folder.FolderId != null && folder.FolderId == CurrDocument.SelectedFolderId)
                {
                    isFinded = true;
                    foreach (ProFolTreeModel parent in folder.ParentsInHierarch)
                    {
                        parent.IsExpanded = true;
                    }
                    folder.IsSelected = true;
                    return;
                }
                // Depth first: a folder's children are searched before its next sibling.
                SearchSelFolder(folder.FolChildren);
            }
        }
        #endregion

        #region 检出、参考、复建
        /// <summary>
        /// 打开文档:写方式时先在服务端检出;下载文档及其参考到工作空间,加载其工作空间环境,
        /// 定义 PITCMS 变量,记下打开后接管所需的状态,再打开文件。
        /// fromDialog 为 true 时在替代宿主"打开/新建"的对话框中,文件交给宿主对话框打开
        /// </summary>
        /// <param name="readOnly">只读打开,不检出</param>
        /// <param name="fromDialog">在替代宿主对话框的对话框中调用</param>
        /// <param name="doc">文档</param>
        public static bool CheckOutFile(bool readOnly, bool fromDialog, DocModel doc)
        {
            if (doc == null)
            {
                return false;
            }
            // Opening read-only skips the server check-out; a refused check-out stops before
            // anything is downloaded.
            if (!readOnly && !DocumentController.CheckOut(doc.DocumentId))
            {
                return false;
            }

            IDictionary<string, string> downloadedFiles = new Dictionary<string, string>();
            // The map of downloaded files filled here is stored in TmpDocument further down, for
            // use after the file opens.
            if (!DownloadHelper.DownloadDocument(doc, true, true, false, ref downloadedFiles))
            {
                return false;
            }

            // The workspace environment is located for the selected document.
            TmpDocument.SelectDoc = doc;
            if (!new WorkspaceLocation().LocateWorkspace(doc.DocumentId, false, true))
            {
                ShowTip("工作空间加载失败: " + doc.DocName);
                return false;
            }
            // References are attached as "PITCMS:pitcms…\ver…\file", relative to the workspace.
            Utilities.ComApp.ActiveWorkspace.AddConfigurationVariable("PITCMS", CurrUser.UserWksPath, true);

            // Set before the file opens and taken from the same flag as the check-out, so state
            // read after opening matches whether a check-out was made.
            CurrDocument.IsCheckout = !readOnly;
            if (!readOnly)
            {
                // The working copy is kept by later downloads of this document.
                doc.DocStatus = StatusIndex.CheckOut;
            }
            TmpDocument.DownloadedFilesWithOpen = downloadedFiles;

            // The local path is built under the user's workspace, the same root that PITCMS is set
            // to above.
            string filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, doc);
            if (fromDialog)
            {
                // The host's own dialog, answered OK, opens the file set here.
                Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setDirectoryCmd " + Path.GetDirectoryName(filePath) + "\\");
                // Directory and file name go as two key-ins. For C:\wks\p\a.dgn, the first key-in
                // gets C:\wks\p\ with the trailing backslash added, and this one gets a.dgn.
                Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setFileNameCmd " + Path.GetFileName(filePath));
            }
            else
            {
                Utilities.ComApp.OpenDesignFile(filePath, readOnly);
            }
            return true;
        }

        /// <summary>
        /// 参考文档:newest 为 true 时参考最新版本(本人创建未发布的为编辑中的版本,否则为最新发布版本),
        /// 否则参考所给的历史版本
        /// </summary>
        protected bool Reference(DocModel doc, bool newest)
        {
            if (doc == null)
            {
                return false;
            }
            // refDoc starts as the caller's own object, so in the first two cases RefWay is
            // written onto doc itself.
            DocModel refDoc = doc;
            if (!newest)
            {
                refDoc.RefWay = (int)RefWay.HistoryVersion;
            }
            else if (doc.CreateUserId == CurrUser.UserId && !doc.HavePublished)
            {
                refDoc.RefWay = (int)RefWay.EditingVersion;
            }
            else
            {
                ObservableCollection<DocdetailModel> docdetail = new ObservableCollection<DocdetailModel>();
                // Asks for published version records of the document; the first record returned is
                // the one referenced.
                if (!DocumentController.DocVersionRecord(doc.DocumentId, PublishStatus.Published, 2, ref docdetail))
                {
                    return false;
                }
                if (docdetail.Count <= 0)
                {
                    ShowTip("该文档尚未发布任何版本！");
                    return false;
                }
                // A new model is filled for that version within doc's parent folder, so in this
                // case RefWay is set on the new model and not on doc.
                refDoc = new DocModel();
                if (!DocumentController.GetDocInfo(docdetail[0].DocumentId, doc.ParentFolder, ref refDoc))
                {
                    return false;
                }
                refDoc.RefWay = (int)RefWay.CurrentVersion;
            }

            IDictionary<string, string> dicFiles = new Dictionary<string, string>();
            if (!DownloadHelper.DownloadDocument(refDoc, true, false, false, ref dicFiles))
            {
                return false;
            }
            // The downloaded file map is handed to ShareMemLib before the attach key-in runs.
            ShareMemLib.SetDownloadedFile(dicFiles);
            // Contains uses the model's equality, so a document already in the list is not added
            // twice, but it is still attached again below.
            if (!TmpDocument.SelectRefDoc.Contains(refDoc))
            {
                TmpDocument.SelectRefDoc.Add(refDoc);
            }
            // The path is quoted so that spaces survive the key-in, and it depends on the PITCMS
            // variable defined in CheckOutFile.
            Utilities.ComApp.CadInputQueue.SendKeyin("REFERENCE ATTACH \"" + DocumentUtils.GetCombinePath("PITCMS:", refDoc) + "\"");
            return true;
        }

        /// <summary>
        /// 复建:由文档的BIM中间文件重建其设计文件。没有BIM文件的文档不需复建;
        /// 非交互时只复建没有设计文件的文档
        /// </summary>
        public static bool Reconstruction(DocModel doc, bool interactive)
        {
            // Returns true with nothing done when there is no BIM file, or when the call is not
            // interactive and FileName already names a DGN file. An interactive call rebuilds even
            // an existing DGN.
            if (string.IsNullOrEmpty(doc.PfileId) || (!interactive && !string.IsNullOrEmpty(doc.FileName) && SysUtils.IsDgnFile(doc.FileName)))
            {
                return true;
            }
            if (string.IsNullOrEmpty(doc.FileName) || !SysUtils.IsDgnFile(doc.FileName))
            {
                // A missing or non-DGN name is derived from the BIM file name: for PfileName
                // site.bim, the stem site is passed to AppandDgnExt.
                doc.FileName = Path.GetFileNameWithoutExtension(doc.PfileName).AppandDgnExt();
            }
            string dgnPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, doc);
            // The BIM file is downloaded next to the DGN path and keeps its own name.
            string bimPath = Path.Combine(Path.GetDirectoryName(dgnPath), doc.PfileName);
            IDictionary<string, string> downloadedList = new Dictionary<string, string>();
            if (!DownloadHelper.DownloadBimFile(doc.PfileId, bimPath, ref downloadedList))
            {
                return false;
            }
            // This bool is the method's result, whether or not a message is shown.
            bool imported = NativeCode.Functions.ImportDatas(bimPath, dgnPath, doc.DocName, true);
            if (interactive)
            {
                ShowTip((imported ? "复建完成：" : "复建失败：") + dgnPath);
            }
            return imported;
        }

        private static void ShowTip(string message)
        {
            System.Windows.MessageBox.Show(message, SysMsg.TYPE_PROMPT, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        #endregion
    }
}
