/*
 * Dialog view model for picking design documents and attaching them as references in the active
 * MicroStation design. Selecting a folder in the tree loads its documents into DocList. A document
 * reaches the SelectedDocList queue in one of three ways: by double click (published documents
 * only), by the latest-version button, or by the history-version button, which opens the
 * published-files dialog. The two buttons tag the entry with a RefWay value, and every path
 * enables confirm. Confirm downloads each queued document, records it in TmpDocument.SelectRefDoc
 * and sends a REFERENCE ATTACH key-in for it; delete and cancel manage the queue and close the
 * dialog.
 */
using Bentley.Building.Api.DataManager.Element;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Microsoft.Win32;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.FileRecording;
using NorreNex.ViewModel.Model;
using NorreNex.Views;
using NorreNex.WebInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace NorreNex.ViewModel.ReferenceAttach
{
    internal class ReferenceAttachViewModel : DocumentOperation
    {
        #region 构造函数
        /// <summary>
        /// Backing model whose SelectedDocList is the queue of documents that confirm will attach.
        /// </summary>
        private ReferenceAttachModel _default = new ReferenceAttachModel();
        private Visibility _menuVisibility = Visibility.Hidden;
        private DocModel _selectedSelDoc;
        private bool _canSure;
        private bool _canAdd;
        private bool _canDelete;
        private string _illustration;

        public ReferenceAttachViewModel()
        {
            // Loads the project/folder tree through the base class in the OnlyExpandedSelProject
            // display mode; Win_Loaded later searches this tree for the selected folder.
            InitProFolTree(ProJShowType.OnlyExpandedSelProject);
        }
        #endregion

        #region 属性
        public ObservableCollection<DocModel> SelectedDocList
        {
            get
            {
                return _default.SelectedDocList;
            }
            set
            {
                _default.SelectedDocList = value;
                RaisePropertyChanged("SelectedDocList");
                // A replaced list no longer holds the old row, so the row selection is cleared,
                // which also sets CanDelete to false.
                SelectedSelDoc = null;
            }
        }

        public override DocModel SelectedDoc
        {
            get
            {
                return _base.SelectedDoc;
            }
            set
            {
                _base.SelectedDoc = value;
                RaisePropertyChanged("SelectedDoc");
                if (value != null)
                {
                    // A document qualifies if it is published or was created by the current user;
                    // any other document shows the prompt in Illustration and disables CanAdd. For
                    // example, the current user's unpublished draft enables CanAdd. Double
                    // clicking it still adds nothing, because that path requires HavePublished,
                    // while the latest-version button takes it as EditingVersion.
                    if (value.HavePublished || value.CreateUserId == CurrUser.UserId)
                    {
                        Illustration = string.Empty;
                        CanAdd = true;
                    }
                    else
                    {
                        Illustration = "* 该设计文档没有发布，不能被参考！";
                        CanAdd = false;
                    }

                }
                else
                {
                    // With nothing selected, the prompt is cleared and adding is disabled.
                    Illustration = string.Empty;
                    CanAdd = false;
                }
            }
        }

        public DocModel SelectedSelDoc
        {
            get
            {
                return _selectedSelDoc;
            }
            set
            {
                _selectedSelDoc = value;
                RaisePropertyChanged("SelectedSelDoc");
                // CanDelete follows whether a row of the queued list is selected.
                if (_selectedSelDoc != null)
                {
                    CanDelete = true;
                }
                else
                {
                    CanDelete = false;
                }
            }
        }

        public bool CanSure
        {
            get
            {
                return this._canSure;
            }
            set
            {
                if (value == this._canSure)
                {
                    return;
                }
                this._canSure = value;
                RaisePropertyChanged("CanSure");
            }
        }

        public bool CanAdd
        {
            get
            {
                return this._canAdd;
            }
            set
            {
                if (value == this._canAdd)
                {
                    return;
                }
                this._canAdd = value;
                RaisePropertyChanged("CanAdd");
            }
        }

        public bool CanDelete
        {
            get
            {
                return this._canDelete;
            }
            set
            {
                if (value == this._canDelete)
                {
                    return;
                }
                this._canDelete = value;
                RaisePropertyChanged("CanDelete");
            }
        }

        public Visibility MenuVisibility
        {
            get
            {
                return this._menuVisibility;
            }
            set
            {
                if (value == this._menuVisibility)
                {
                    return;
                }
                this._menuVisibility = value;
                RaisePropertyChanged("MenuVisibility");
            }
        }

        public string Illustration
        {
            get
            {
                return this._illustration;
            }
            set
            {
                this._illustration = value;
                RaisePropertyChanged("Illustration");
            }
        }
        #endregion

        #region 事件绑定
        #region 文件夹列表选中
        private BaseCommand folderListSelected;
        public BaseCommand tlvFolderList_Selected
        {
            get
            {
                if (this.folderListSelected == null)
                {
                    this.folderListSelected = new BaseCommand(delegate (object o)
                    {
                        // A null parameter leaves DocList and SelectedFolder as they were.
                        if (o != null)
                        {
                            // DocList is cleared before the fetch, so when GetDocList fails the
                            // grid is empty instead of showing the previous folder's documents.
                            DocList = null;
                            SelectedFolder = (ProFolTreeModel)o;

                            ObservableCollection<DocModel> docModels = new ObservableCollection<DocModel>();
                            if (DocumentController.GetDocList(SelectedFolder, ref docModels))
                            {
                                DocList = docModels;
                            }
                        }
                    });
                }
                return this.folderListSelected;
            }
        }
        #endregion



        #region 文档列表中MouseDoubleClick
        private BaseCommand mouseDoubleClick;
        public BaseCommand dgDocList_MouseDoubleClick
        {
            get
            {
                if (this.mouseDoubleClick == null)
                {
                    this.mouseDoubleClick = new BaseCommand(delegate (object o)
                    {
                        if (o != null)
                        {
                            // Assigning SelectedDoc reruns the qualifying logic in its setter
                            // before the add check.
                            SelectedDoc = (DocModel)o;
                            // Only published documents that are not already queued are added;
                            // others are ignored without a message.
                            if (SelectedDoc.HavePublished && !SelectedDocList.Contains(SelectedDoc))
                            {
                                FileModel fileModel = new FileModel();
                                // The document's file record is fetched and stored on it first;
                                // when the lookup fails, the document is not queued and CanSure
                                // keeps its value.
                                if (FileController.GetFileInfoById(SelectedDoc.FileId, ref fileModel))
                                {
                                    SelectedDoc.File = fileModel;
                                    SelectedDocList.Add(SelectedDoc);
                                    CanSure = true;
                                }
                            }
                        }
                    });
                }
                return this.mouseDoubleClick;
            }
        }
        #endregion


        #region 附参最新版文件
        private BaseCommand atchNwstClick;
        public BaseCommand btnAtchNwst_Click
        {
            get
            {
                if (this.atchNwstClick == null)
                {
                    this.atchNwstClick = new BaseCommand(delegate (object o)
                    {
                        // documentId and refWay are chosen from ownership and publish state; the
                        // document info is then fetched for that id and queued with the chosen
                        // RefWay.
                        string documentId = null;
                        int refWay = 0;
                        if (this.SelectedDoc.CreateUserId == CurrUser.UserId && !this.SelectedDoc.HavePublished)  //文件是本人创建且未发布
                        {
                            // The document's own id is referenced as RefWay.EditingVersion.
                            documentId = this.SelectedDoc.DocumentId;
                            refWay = (int)RefWay.EditingVersion;
                        }
                        else//文件没编辑过未发布或者是别人编辑发布的
                        {
                            ObservableCollection<DocdetailModel> docdetail = new ObservableCollection<DocdetailModel>();
                            // Other documents use their published history, requested with argument
                            // 2. A failed request ends silently and an empty result shows an
                            // information prompt; otherwise entry 0 supplies the id, tagged
                            // CurrentVersion.
                            if (!DocumentController.DocVersionRecord(this.SelectedDoc.DocumentId, PublishStatus.Published, 2, ref docdetail))
                            {
                                return;
                            }
                            else
                            {
                                if (docdetail==null || docdetail.Count<=0)
                                {
                                    System.Windows.MessageBox.Show("该文档尚未发布任何版本！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                                else
                                {
                                    documentId = docdetail[0].DocumentId;
                                    refWay = (int)RefWay.CurrentVersion;
                                }
                            }
                        }
                        DocModel docModel = new DocModel();
                        // The id is resolved within SelectedDoc's parent folder, and the fetched
                        // model is queued only if the list does not already contain it.
                        if (DocumentController.GetDocInfo(documentId,this.SelectedDoc.ParentFolder, ref docModel) && !SelectedDocList.Contains(docModel))
                        {
                            docModel.RefWay = refWay;
                            SelectedDocList.Add(docModel);
                            if (SelectedDocList!=null && SelectedDocList.Count >= 0)
                            {
                                CanSure = true;
                            }
                        }
                    });
                }
                return this.atchNwstClick;
            }
        }
        #endregion


        #region 附参历史版文件
        private BaseCommand atchHstyClick;
        public BaseCommand btnAtchHsty_Click
        {
            get
            {
                if (this.atchHstyClick == null)
                {
                    this.atchHstyClick = new BaseCommand(delegate (object o) 
                    {
                        // The published-files dialog is built over SelectedDoc's history;
                        // SelDocModel is the version picked there.
                        FileRecordingViewModel viewModel = new FileRecordingViewModel(this.SelectedDoc,FileRecordingViewModel.ViewType.HistroyRecord);
                        WindowManager.Register<WinPublishedFiles>("WinPublishedFiles");
                        // Only an explicit true result continues; false or null leaves the queue
                        // unchanged.
                        if (WindowManager.ShowDialog("WinPublishedFiles", viewModel, null, true) == true)
                        {
                            if (!SelectedDocList.Contains(viewModel.SelDocModel))
                            {
                                // The pick is tagged HistoryVersion before it is queued; a pick
                                // already in the list is skipped.
                                viewModel.SelDocModel.RefWay = (int)RefWay.HistoryVersion;
                                SelectedDocList.Add(viewModel.SelDocModel);
                                if (SelectedDocList != null && SelectedDocList.Count >= 0)
                                {
                                    CanSure = true;
                                }
                            } 
                        }
                        
                    });
                }
                return this.atchHstyClick;
            }
        }
        #endregion


        #region 窗口加载完成
        private BaseCommand winLoaded;
        public BaseCommand Win_Loaded
        {
            get
            {
                if (this.winLoaded == null)
                {
                    this.winLoaded = new BaseCommand(delegate (object o) 
                    {
                        // The search runs on a thread-pool task after a 200 ms delay, so the
                        // Loaded handler returns at once. isFinded is reset to false before
                        // SearchSelFolder walks _base.FolderTree.
                        Task.Run(async () =>
                        {
                            await Task.Delay(200);
                            isFinded = false;
                            SearchSelFolder(_base.FolderTree);
                        });

                    });
                }
                return this.winLoaded;
            }
        }
        #endregion


        #region 删除已选择文件
        private BaseCommand deleteClick;
        public BaseCommand btnDelete_Click
        {
            get
            {
                if (this.deleteClick == null)
                {
                    this.deleteClick = new BaseCommand(delegate (object o)
                    {
                        // Removing a null or absent row leaves the list as it is. Confirm is
                        // disabled once the last entry is gone, which matches the count check in
                        // confirm.
                        SelectedDocList.Remove(this.SelectedSelDoc);
                        if (SelectedDocList.Count<=0)
                        {
                            CanSure = false;
                        }
                    });
                }
                return this.deleteClick;
            }
        }
        #endregion

         
        #region 确定
        private BaseCommand sureClick;
        public BaseCommand btnSure_Click
        {
            get
            {
                if (this.sureClick == null)
                {
                    this.sureClick = new BaseCommand(delegate (object o)
                    {
                        // With an empty queue, confirm does nothing and DialogResult stays unset.
                        if (SelectedDocList.Count >= 1)
                        {
                            string relativePath = "";
                            // SelectRefDoc is cleared first, so after the loop it lists only the
                            // documents recorded by this confirm.
                            TmpDocument.SelectRefDoc.Clear();
                            IDictionary<string, string> dicFiles = null;

                            //采用先激活，再附参的方法后，会弹出一个 ■。。 这样是保证附参完成后回到默认激活状态
                            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setDirectoryCmd \\");
                            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setFileNameCmd ");

                            foreach (DocModel doc in SelectedDocList)
                            {
                                // Each queued document goes through
                                // DocumentOperation.Reconstruction first; a document for which it
                                // returns false is skipped.
                                if (DocumentOperation.Reconstruction(doc, false))
                                {
                                    dicFiles = new Dictionary<string, string>();
                                    // With no active document in substation mode, the file is
                                    // downloaded without references or tips into the folder of the
                                    // active design file, and this branch neither attaches nor
                                    // records a reference. For example, an active design
                                    // D:\work\site.dgn and a FileName of pipe.dgn give the route
                                    // D:\work\pipe.dgn.
                                    if (CurrDocument.ActiveDoc == null && Program.IsSubstation)
                                    {
                                        string downLoadRoute = Path.Combine(Path.GetDirectoryName(Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveDesignFile.FullName), doc.FileName);
                                        dicFiles = new Dictionary<string, string>();
                                        if (!DownloadHelper.DownloadDocument(doc, downloadReference: false, showTips: false, false, ref dicFiles, downLoadRoute))
                                        {
                                        }
                                    }
                                    else if (DownloadHelper.DownloadDocument(doc, downloadReference: true, false, false, ref dicFiles))
                                    {
                                        // In every other case the document is downloaded with its
                                        // references, and the downloaded file map is handed to
                                        // ShareMemLib before the attach key-in.
                                        ShareMemLib.SetDownloadedFile(dicFiles);

                                        // The Contains check records each document at most once in
                                        // SelectRefDoc.
                                        if (!TmpDocument.SelectRefDoc.Contains(doc))
                                        {
                                            TmpDocument.SelectRefDoc.Add(doc);
                                        }

                                        // The attach path is the document's path combined with the
                                        // "PITCMS:" prefix; it is quoted in the key-in so spaces
                                        // stay inside one argument.
                                        relativePath = DocumentUtils.GetCombinePath("PITCMS:", doc);
                                        Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("REFERENCE ATTACH \"" + relativePath + "\"");
                                    }
                                }
                            }

                            // DialogResult becomes true after the loop, whatever each document's
                            // download result was.
                            DialogResult = true;
                        }
                    });
                }
                return this.sureClick;
            }
        }
        #endregion


        #region 取消
        private BaseCommand closeClick;
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (this.closeClick == null)
                {
                    this.closeClick = new BaseCommand(delegate (object o)
                    {
                        DialogResult = false;
                    });
                }
                return this.closeClick;
            }
        }
        #endregion
        #endregion
    }
}
