/*
 * Dialog view model for choosing one design document to attach as a MicroStation reference.
 * Selecting a folder loads its documents into DocList, and the selected document decides CanSure.
 * Each accepting action handles one document directly. It downloads the document with its
 * references, hands the downloaded file map to ShareMemLib and sends MGDSHOOK key-ins with the
 * workspace directory and file name. It then writes the "PITCMS:" path into the REF expression
 * refFileInfoP->attachName after a 100 ms delay and sets DialogResult to true. Double click
 * applies this to SelectedDoc through SelectRefDoc, the latest-version button first resolves the
 * newest published version or the user's own draft, and the history button uses a version picked
 * in the published-files dialog.
 */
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

namespace NorreNex.ViewModel.ReferenceReattach
{
    internal class ReferenceReattachViewModel : DocumentOperation
    {
        #region 构造函数
        /// <summary>
        /// Empty model; no state of this view model lives in it.
        /// </summary>
        private ReferenceReattachModel _default = new ReferenceReattachModel();
        private Visibility _menuVisibility = Visibility.Hidden;
        private bool _canSure;
        private string _illustration;

        public ReferenceReattachViewModel()
        {
            // Loads the project/folder tree in OnlyExpandedSelProject mode; Win_Loaded later
            // searches it for the selected folder.
            InitProFolTree(ProJShowType.OnlyExpandedSelProject);
        }

        /// <summary>
        /// 选中的参考文件
        /// </summary>
        private bool SelectRefDoc()
        {
            // SelectRefDoc is cleared on every call, so on success it holds SelectedDoc alone;
            // with no selection the method returns false.
            TmpDocument.SelectRefDoc.Clear();
            if (this.SelectedDoc != null && !TmpDocument.SelectRefDoc.Contains(this.SelectedDoc))
            {
                IDictionary<string, string> dicFiles = new Dictionary<string, string>();
                // Downloads SelectedDoc with its references; when that fails, nothing is sent to
                // MicroStation and false is returned.
                if (DownloadHelper.DownloadDocument(this.SelectedDoc, downloadReference: true, false, false, ref dicFiles))
                {
                    ShareMemLib.SetDownloadedFile(dicFiles);

                    TmpDocument.SelectRefDoc.Add(this.SelectedDoc);

                    // The local workspace path is split for the two MGDSHOOK key-ins: first the
                    // directory with a trailing backslash, then the file name. For example,
                    // W:\ws\p1\a.dgn gives W:\ws\p1\ and a.dgn.
                    var path = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, this.SelectedDoc);
                    Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setDirectoryCmd " + Path.GetDirectoryName(path) + "\\");
                    Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setFileNameCmd " + Path.GetFileName(path));

                    string strRelativePath = DocumentUtils.GetCombinePath("PITCMS:", this.SelectedDoc);
                    // The attach name is written from a thread-pool task after 100 ms and is not
                    // awaited, so true is returned before the write is known to have happened.
                    Task.Run(
                        async () =>
                        {
                            await Task.Delay(100);
                            // The REF expression refFileInfoP->attachName gets the
                            // "PITCMS:"-prefixed path, while the key-ins above use the workspace
                            // path.
                            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.SetCExpressionValue("refFileInfoP->attachName", strRelativePath, "REF");
                        });

                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 属性
        [NeedSelectDocCheck]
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
                // Here the qualifying rule drives CanSure directly. Published or own documents
                // enable confirm and clear the prompt, other documents show the prompt and disable
                // confirm, and no selection disables confirm. CanSure in turn gates the double
                // click.
                if (value != null)
                {
                    if (value.HavePublished || value.CreateUserId == CurrUser.UserId)
                    {
                        Illustration = string.Empty;
                        CanSure = true;
                    }
                    else
                    {
                        Illustration = "* 该设计文档没有发布，不能被参考！";
                        CanSure = false;
                    }

                }
                else
                {
                    Illustration = string.Empty;
                    CanSure = false;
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
                // Equal values return early, so reselecting documents that qualify the same way
                // raises no change.
                if (value == this._canSure)
                {
                    return;
                }
                this._canSure = value;
                RaisePropertyChanged("CanSure");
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
                        // A null parameter leaves the folder and list untouched.
                        if (o != null)
                        {
                            // DocList is emptied before the fetch, so a failed GetDocList leaves
                            // no documents of the previous folder on screen.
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
                        // Like the attach buttons, a double click needs a document that may be
                        // referenced.
                        if (CanSure && SelectRefDoc())
                        {
                            // && short-circuits, so nothing is downloaded for a document that does
                            // not qualify, and DialogResult is set only when SelectRefDoc returned
                            // true.
                            DialogResult = true;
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
                        // Without a selected document the button does nothing.
                        if (this.SelectedDoc != null)
                        {
                            string documentId = null;
                            int refWay = 0;
                            if (this.SelectedDoc.CreateUserId == CurrUser.UserId && !this.SelectedDoc.HavePublished)  //文件是本人创建且未发布
                            {
                                // The user's own unpublished document is referenced at its own id
                                // as RefWay.EditingVersion.
                                documentId = this.SelectedDoc.DocumentId;
                                refWay = (int)RefWay.EditingVersion;
                            }
                            else//文件没编辑过未发布或者是别人编辑发布的
                            {
                                ObservableCollection<DocdetailModel> docdetail = new ObservableCollection<DocdetailModel>();
                                // Requests the published version history with argument 2; the
                                // first entry's DocumentId is taken as the latest
                                // published version.
                                if (!DocumentController.DocVersionRecord(this.SelectedDoc.DocumentId, PublishStatus.Published, 2, ref docdetail))
                                {
                                    return;
                                }
                                else
                                {
                                    // A failed request ends silently; an empty history shows an
                                    // information prompt and ends without setting DialogResult.
                                    if (docdetail == null || docdetail.Count <= 0)
                                    {
                                        System.Windows.MessageBox.Show("该文档尚未发布任何版本！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                        return;
                                    }
                                    else
                                    {
                                        // Entry 0 supplies the id, tagged RefWay.CurrentVersion.
                                        documentId = docdetail[0].DocumentId;
                                        refWay = (int)RefWay.CurrentVersion;
                                    }
                                }
                            }
                            DocModel docModel = new DocModel();
                            // The id is resolved under SelectedDoc's parent folder; a failed
                            // lookup or download leaves DialogResult unset and sends no key-in.
                            if (DocumentController.GetDocInfo(documentId, this.SelectedDoc.ParentFolder, ref docModel))
                            {
                                IDictionary<string, string> dicFiles = new Dictionary<string, string>();
                                if (DownloadHelper.DownloadDocument(docModel, downloadReference: true, false, false, ref dicFiles))
                                {
                                    // The downloaded file map is handed to ShareMemLib before any
                                    // key-in is sent.
                                    ShareMemLib.SetDownloadedFile(dicFiles);

                                    // The resolved version is tagged with refWay and appended to
                                    // SelectRefDoc only when both an active document and an active
                                    // reference document exist. The key-ins and the attach-name
                                    // write below run in either case.
                                    if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveRefDoc != null)
                                    {
                                        docModel.RefWay = refWay;
                                        TmpDocument.SelectRefDoc.Add(docModel);
                                    }

                                    // The same key-in and delayed attach-name sequence as in
                                    // SelectRefDoc follows, applied to the resolved docModel
                                    // instead of SelectedDoc.
                                    var path = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, docModel);
                                    Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setDirectoryCmd " + Path.GetDirectoryName(path) + "\\");
                                    Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setFileNameCmd " + Path.GetFileName(path));

                                    string strRelativePath = DocumentUtils.GetCombinePath("PITCMS:", docModel);
                                    Task.Run(
                                        async () =>
                                        {
                                            await Task.Delay(100);
                                            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.SetCExpressionValue("refFileInfoP->attachName", strRelativePath, "REF");
                                        });

                                    // DialogResult is set without waiting for the delayed
                                    // attach-name write.
                                    DialogResult = true;
                                }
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
                        // The published-files dialog lists SelectedDoc's history. After a true
                        // result SelDocModel is the chosen version; false or null ends here.
                        FileRecordingViewModel viewModel = new FileRecordingViewModel(this.SelectedDoc, FileRecordingViewModel.ViewType.HistroyRecord);
                        WindowManager.Register<WinPublishedFiles>("WinPublishedFiles");
                        if (WindowManager.ShowDialog("WinPublishedFiles", viewModel, null, true) == true)
                        {
                            IDictionary<string, string> dicFiles = new Dictionary<string, string>();
                            // The chosen version is downloaded with its references; a failed
                            // download leaves DialogResult unset.
                            if (DownloadHelper.DownloadDocument(viewModel.SelDocModel, downloadReference: true, false, false, ref dicFiles))
                            {
                                ShareMemLib.SetDownloadedFile(dicFiles);

                                // As with the latest-version button, the pick is tagged
                                // HistoryVersion and recorded only when an active document and an
                                // active reference document exist.
                                if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveRefDoc != null)
                                {
                                    var doc = viewModel.SelDocModel;
                                    doc.RefWay = (int)RefWay.HistoryVersion;
                                    TmpDocument.SelectRefDoc.Add(doc);
                                }

                                // The key-ins and the attach name are built from the chosen
                                // version's paths.
                                var path = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, viewModel.SelDocModel);
                                Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setDirectoryCmd " + Path.GetDirectoryName(path) + "\\");
                                Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.CadInputQueue.SendKeyin("MDL COMMAND MGDSHOOK,fileList_setFileNameCmd " + Path.GetFileName(path));

                                string strRelativePath = DocumentUtils.GetCombinePath("PITCMS:", viewModel.SelDocModel);
                                Task.Run(
                                        async () =>
                                        {
                                            await Task.Delay(100);
                                            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.SetCExpressionValue("refFileInfoP->attachName", strRelativePath, "REF");
                                        });

                                // As above, DialogResult is set while the delayed write may still
                                // be pending.
                                DialogResult = true;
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
                        // The folder search runs on a thread-pool task after a 200 ms delay;
                        // isFinded is reset to false before SearchSelFolder walks
                        // _base.FolderTree.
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
                        // Cancel reports false and does not touch SelectRefDoc.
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
