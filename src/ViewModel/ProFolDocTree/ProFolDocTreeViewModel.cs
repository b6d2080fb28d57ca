/*
 * Serves as the single view model behind a project, folder and document tree. It loads the tree
 * through FolderController.QueryProFolDocTree into a one-root FolderTree and builds a context menu
 * whose entries are bound to the tsmi* commands. The two right-click commands turn entries on or
 * off by matching each MenuItemObject's Content text against the current SelectedDoc or
 * SelectedFolder, so the label strings also act as keys. Most commands either open a dialog
 * through WindowManager or call a controller, then reload the whole tree with UpdateDocList; the
 * PIMS-DGN commands run an upload, PDF or signing manager and then summarise
 * DrawingOperation.OperationResults in DealWithResult. Selection comes from
 * tlvFolderList_Selected, and several commands compare it with CurrDocument.ActiveDoc before
 * opening, checking in or publishing.
 */
using Bentley.MstnPlatformNET.InteropServices;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using NorreNex.PimsOperation;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.CheckinFile;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.DocumentInfo;
using NorreNex.ViewModel.FileRecording;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.NewDocment;
using NorreNex.ViewModel.NewVersion;
using NorreNex.ViewModel.OpenFile;
using NorreNex.ViewModel.Publish;
using NorreNex.ViewModel.ReferenceList;
using NorreNex.ViewModel.RenameDocument;
using NorreNex.Views;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static NorreNex.ViewModel.Model.ProFolTreeModel;

namespace NorreNex.ViewModel.ProFolDocTree
{
    /// <summary>
    /// Overrides SelectedDoc from DocumentOperation and calls the inherited file helpers
    /// (CheckOutFile, Reference, Reconstruction). The private constructor means Instance() is the
    /// only way to get an object.
    /// </summary>
    internal class ProFolDocTreeViewModel : DocumentOperation
    {

        #region 属性
        /// <summary>
        /// Created lazily by Instance() with no locking, so the first caller's thread runs the
        /// constructor, including its blocking server query for the tree.
        /// </summary>
        private static ProFolDocTreeViewModel _instance = null;
        /// <summary>
        /// Copied from CurrUser.UserName once, in the constructor; later changes to CurrUser are
        /// not picked up unless the UserName property is set.
        /// </summary>
        private string _userName;
        /// <summary>
        /// Builds the initial tree and the context menu. The _default field initializer has already
        /// run at this point, so _default.ProjectInfo and _default.MenuItems can be assigned here.
        /// </summary>
        private ProFolDocTreeViewModel():base()
        {
            // Read once here. The view reads UserName afterwards, not CurrUser.
            _userName = CurrUser.UserName;
            ProFolTreeModel proFolDocTree = new ProFolTreeModel();
            ProjectInfoModel projectInfo = new ProjectInfoModel();
            // Uses the project and folder remembered in CurrDocument. On success the query fills
            // both ref arguments: the root tree node and the project it belongs to.
            if (FolderController.QueryProFolDocTree(CurrDocument.SelectedProjectId,
                CurrDocument.SelectedFolderId, ref proFolDocTree, ref projectInfo))
            {
                // Writes the backing model directly rather than through the ProjectInfo property.
                // No PropertyChanged is raised, and CurrDocument.SelectedProjectId is only
                // overwritten by the empty check below, not unconditionally as the property setter
                // would do.
                _default.ProjectInfo = projectInfo;
                // The tree always holds one root node. Child folders and documents hang below it.
                _base.FolderTree = new ObservableCollection<ProFolTreeModel> { proFolDocTree };
                // When no project was preselected, the project the query chose becomes the current
                // one, so later UpdateDocList calls query that project again.
                if (string.IsNullOrEmpty(CurrDocument.SelectedProjectId))
                {
                    CurrDocument.SelectedProjectId = _default.ProjectInfo.ProjectId;
                }
            }
            else
            {
                // On failure the view starts on tab 0 with the no-project grid showing.
                // UpdateDocList switches back to tab 1 and hides the grid once a query succeeds.
                SelTabItemIndex = 0;
                NoProjGrid = Visibility.Visible;
            }

            // The menu is built once, in this order. The right-click handlers find entries by
            // their exact Content text, so renaming a label means updating their switch statements
            // too. Separators all share the Content "Sep", which matches no case. The PIMS-DGN
            // group starts collapsed and becomes visible only when a node with PimsDgnInfo is
            // right-clicked. The publish entry is bound to tsmiPublishForABD when
            // Program.IsAECOsimBuildingDesigner is true, and to tsmiPublish otherwise.
            _default.MenuItems = new ObservableCollection<MenuItemObject>()
            {
                new MenuItemObject(){ IsVisible = Visibility.Collapsed, Content="PIMS-DGN",
                    ChildItems = new ObservableCollection<MenuItemObject>()
                    {
                        new MenuItemObject(){Command = tsmiNewSheet, Content="新建图纸"},
                        new MenuItemObject(){IsSeparator = true, Content="Sep"},
                        new MenuItemObject(){Command = tsmiUpload, Content="上传"},
                        new MenuItemObject(){Command = tsmiToPDF, Content="生成PDF"},
                        new MenuItemObject(){Command = tsmiToSign, Content="电子签名"},

                        new MenuItemObject(){IsSeparator = true, Content="Sep"},
                        new MenuItemObject(){Command = tsmiBatchNew, Content="批量新建"},
                        new MenuItemObject(){Command = tsmiBatchUpload, Content="批量上传"},
                        new MenuItemObject(){Command = tsmiBatchPDF, Content="批量生成PDF"},
                        new MenuItemObject(){Command = tsmiBatchSign, Content="批量电子签名"},

                        new MenuItemObject(){IsSeparator = true, Content="Sep"},
                        new MenuItemObject(){Command = tsmiLink, Content="Pims链接"},
                    }
                },
                new MenuItemObject(){Command = tsmiCreateDoc, Content="新建文档"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Command = tsmiRefresh, Content="刷新"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Command = tsmiOpen, Content="打开"},
                new MenuItemObject(){Command = tsmiOpenAsReadOnly, Content="以只读方式打开"},
                new MenuItemObject(){Command = tsmiCheckIn, Content="检入"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Content="参考",
                    ChildItems = new ObservableCollection<MenuItemObject>()
                    {
                        new MenuItemObject(){Command = tsmiRefNewest, Content="参考最新版本"},
                        new MenuItemObject(){Command = tsmiRefHistory, Content="参考历史版本"},
                    }
                },
                new MenuItemObject(){Command = tsmiReconstruction, Content="复建"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Command = tsmiRename, Content="修改"},
                new MenuItemObject(){Command = tsmiDelete, Content="删除"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Command = tsmiRevise, Content="修订"},
                new MenuItemObject(){Command = Program.IsAECOsimBuildingDesigner?tsmiPublishForABD:tsmiPublish, Content="发布"},
                new MenuItemObject(){IsSeparator=true,Content="Sep"},
                new MenuItemObject(){Command = tsmiPublishedVer, Content="已发布版本"},
                new MenuItemObject(){Command = tsmiRecording, Content="检入记录"},
                new MenuItemObject(){Command = tsmiRefList, Content="查看参考关系"},
                new MenuItemObject(){Command = tsmiProperty, Content="属性"},
            };

            // These icons are kept in fields so the view can bind the document status images
            // through CheckInImg, CheckOutImg and PublishedImg.
            _checkInImg = ImageIndex.CheckIn;
            _checkOutImg = ImageIndex.CheckOut;
            _publishedImg = ImageIndex.Publish;
        }

        /// <summary>
        /// Returns the shared instance. The first call constructs it, which queries the server and
        /// builds the menu.
        /// </summary>
        public static ProFolDocTreeViewModel Instance()
        {
            if (_instance == null)
            {
                _instance = new ProFolDocTreeViewModel();
            }
            return _instance;
        }

        /// <summary>
        /// Reloads the whole tree from the server and reopens it at the folder that is currently
        /// selected. refreshPimsData is passed straight to QueryProFolDocTree; the PIMS-DGN
        /// commands pass true after they create drawings, and every other caller uses the default
        /// false.
        /// </summary>
        public void UpdateDocList(bool refreshPimsData = false)
        {
            // IsBusy and ShowLoading are set and cleared inside this one synchronous call, around
            // the server query.
            IsBusy = true;
            ShowLoading = Visibility.Visible;

            // Prefers the folder selected in the tree. Before anything has been selected, it falls
            // back to the folder id remembered in CurrDocument.
            var curFolderId = SelectedFolder == null ? CurrDocument.SelectedFolderId : SelectedFolder.FolderId;
            // The old tree is cleared before the query runs, so the tree stays empty if the query
            // fails.
            FolderTree.Clear();
            ProFolTreeModel proFolDocTree = new ProFolTreeModel();
            ProjectInfoModel projectInfo = new ProjectInfoModel();
            // Same query as the constructor, but it carries the refresh flag and starts from the
            // folder chosen above.
            if (FolderController.QueryProFolDocTree(CurrDocument.SelectedProjectId, curFolderId, ref proFolDocTree, ref projectInfo, refreshPimsData))
            {
                NoProjGrid = Visibility.Collapsed;
                SelTabItemIndex = 1;
                // Goes through the ProjectInfo property, which raises PropertyChanged and also
                // copies projectInfo.ProjectId into CurrDocument.SelectedProjectId.
                ProjectInfo = projectInfo;
                // Assigns a new one-element collection with the fresh root node, rather than
                // refilling the cleared one.
                FolderTree = new ObservableCollection<ProFolTreeModel> { proFolDocTree };
                if (string.IsNullOrEmpty(CurrDocument.SelectedProjectId))
                {
                    CurrDocument.SelectedProjectId = projectInfo.ProjectId;
                }
            }
            else
            {
                // The failure path mirrors the constructor: the no-project grid shows on tab 0.
                NoProjGrid = Visibility.Visible;
                SelTabItemIndex = 0;
            }
            ShowLoading = Visibility.Collapsed;
            IsBusy = false;
        }

        /// <summary>
        /// tvFolder鼠标右键
        /// </summary>
        /// 
        private BaseCommand treeViewRightClick;
        /// <summary>
        /// Right-click on the tree itself. It disables every entry that needs a selected document,
        /// matched by Content text. Entries not listed, such as 新建文档 and 刷新, keep whatever state
        /// they had. Only IsEnabled changes here; PIMS-DGN visibility is left as it was.
        /// </summary>
        public BaseCommand tvFolder_PreviewMouseRightButtonDown
        {
            get
            {
                if (treeViewRightClick == null)
                {
                    // The command is created once and cached in treeViewRightClick. Its CanExecute
                    // always returns true.
                    treeViewRightClick = new BaseCommand(o =>
                    {
                        #region 隐藏菜单项
                       
                        // Entries are only turned off here. They stay off until
                        // tvFolderItem_PreviewMouseRightButtonDown enables them again for a
                        // selected document.
                        foreach (MenuItemObject menuItem in MenuItems)
                        {
                            switch (menuItem.Content)
                            {
                                case "PIMS-DGN":
                                case "打开":
                                case "以只读方式打开":
                                case "修改":
                                case "参考":
                                case "发布":
                                case "修订":
                                case "删除":
                                case "查看参考关系":
                                case "检入":
                                case "属性":
                                case "检入记录":
                                case "复建":
                                case "已发布版本":
                                    menuItem.IsEnabled = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                        #endregion

                    }, p => true);
                }
                return treeViewRightClick;
            }
        }


        /// <summary>
        /// Backed by _default.MenuItems, which the constructor fills. Replacing the collection
        /// raises PropertyChanged so the bound menu rebuilds.
        /// </summary>
        public ObservableCollection<MenuItemObject> MenuItems
        {
            get => _default.MenuItems;
            set
            {
                _default.MenuItems = value;
                RaisePropertyChanged("MenuItems");
            }
        }

        /// <summary>
        /// Backed by _default.ProjectInfo. The setter reads value.ProjectId, so it must not be
        /// given null; every assignment also changes CurrDocument.SelectedProjectId.
        /// </summary>
        public ProjectInfoModel ProjectInfo
        {
            get => _default.ProjectInfo;
            set
            {
                _default.ProjectInfo = value;
                RaisePropertyChanged("ProjectInfo");
                // This assignment is what makes a project shown in the view become the current
                // project for later queries.
                CurrDocument.SelectedProjectId = value.ProjectId;
            }
        }

        /// <summary>
        /// tvFolderItem 鼠标右键
        /// </summary>
        private BaseCommand itemRightClick;
        /// <summary>
        /// Right-click on a tree item. It recomputes which entries are enabled from the current
        /// selection. A selected document takes precedence over a selected folder; with neither,
        /// nothing changes. Entries a branch does not match keep their previous state.
        /// </summary>
        public BaseCommand tvFolderItem_PreviewMouseRightButtonDown
        {
            get
            {
                if (itemRightClick == null)
                {
                    // Cached like the other commands, with CanExecute always true. It reads
                    // SelectedDoc and SelectedFolder as tlvFolderList_Selected last set them.
                    itemRightClick = new BaseCommand(o =>
                    {
                        #region 控制菜单显示
                        bool isPimsDgn = false;
                        bool hasPFileId = false;

                        // With a document selected, nearly every top-level entry is decided. The
                        // exception is 刷新, which no case matches.
                        if (SelectedDoc != null)
                        {
                            // A document counts as a PIMS drawing when it has PimsDgnInfo. For
                            // such drawings the PIMS-DGN group is shown and the publish, revise,
                            // modify and reference entries are disabled.
                            isPimsDgn = SelectedDoc.PimsDgnInfo != null;
                            // A non-empty PfileId disables publish, revise, delete, modify and
                            // check-in. It is the only condition that enables 复建.
                            hasPFileId = !string.IsNullOrEmpty(SelectedDoc.PfileId);
                            foreach (MenuItemObject menuItem in MenuItems)
                            {
                                switch (menuItem.Content)
                                {
                                    case "PIMS-DGN":
                                        // For a single document the per-drawing actions (upload,
                                        // PDF, sign) are enabled and the folder-level ones (new
                                        // sheet and the batch actions) are disabled. The folder
                                        // branch below does the reverse.
                                        foreach (MenuItemObject childItem in menuItem.ChildItems)
                                        {
                                            switch (childItem.Content)
                                            {
                                                case "新建图纸":
                                                case "批量新建":
                                                case "批量上传":
                                                case "批量生成PDF":
                                                case "批量电子签名":
                                                    childItem.IsEnabled = false;
                                                    break;
                                                case "上传":
                                                case "生成PDF":
                                                case "电子签名":
                                                    childItem.IsEnabled = true;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        // The group is shown and enabled only for PIMS drawings.
                                        // Its children keep the enabled states set just above even
                                        // while it is collapsed.
                                        menuItem.IsVisible = isPimsDgn ? Visibility.Visible : Visibility.Collapsed;
                                        menuItem.IsEnabled = isPimsDgn;
                                        break;
                                    // Read-only entries are always enabled for any selected
                                    // document.
                                    case "查看参考关系":
                                    case "以只读方式打开":
                                    case "检入记录":
                                    case "属性":
                                        menuItem.IsEnabled = true;
                                        break;
                                    case "已发布版本":
                                    case "新建文档":
                                        menuItem.IsEnabled = true;
                                        break;
                                    // Open is disabled in substation mode, for the document that
                                    // is already active, and for published documents. Example: a
                                    // checked-in document that is not active gives enabled; the
                                    // same document once its DocStatus is Published gives
                                    // disabled.
                                    case "打开":
                                        if (Program.IsSubstation)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }

                                        // Active means the same DocumentId as
                                        // CurrDocument.ActiveDoc. A null ActiveDoc counts as not
                                        // active.
                                        if (CurrDocument.ActiveDoc == null || SelectedDoc.DocumentId != CurrDocument.ActiveDoc.DocumentId)
                                        {
                                            menuItem.IsEnabled = SelectedDoc.DocStatus != StatusIndex.Published;
                                        }
                                        else
                                        {
                                            menuItem.IsEnabled = false;
                                        }
                                        break;
                                    // An inactive document can be published only when it is
                                    // checked in and not a PIMS drawing. The active document only
                                    // needs to be non-PIMS, because the publish commands check the
                                    // active document in before publishing.
                                    case "发布":
                                        if (hasPFileId)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                        // Like the open case, a null ActiveDoc is treated as a
                                        // different document.
                                        if (CurrDocument.ActiveDoc == null || CurrDocument.ActiveDoc.DocumentId != SelectedDoc.DocumentId)
                                        {
                                            menuItem.IsEnabled = SelectedDoc.DocStatus == StatusIndex.CheckIn && !isPimsDgn;
                                        }
                                        else
                                        {
                                            menuItem.IsEnabled = !isPimsDgn;
                                        }
                                        break;
                                    // Revise applies only to published, non-PIMS documents, since
                                    // DocPublishRevise starts a new revision from a published one.
                                    case "修订":
                                        if (hasPFileId)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                        menuItem.IsEnabled = SelectedDoc.DocStatus == StatusIndex.Published && !isPimsDgn;
                                        break;
                                    // Delete needs a checked-in document. PIMS drawings are
                                    // allowed here because DeleteDocument removes them from PIMS
                                    // first.
                                    case "删除":
                                        if (hasPFileId)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                        menuItem.IsEnabled = SelectedDoc.DocStatus == StatusIndex.CheckIn;
                                        break;
                                    // Modify, which opens the rename dialog, follows the same rule
                                    // as publishing an inactive document: checked in and not a
                                    // PIMS drawing.
                                    case "修改":
                                        if (hasPFileId)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                        menuItem.IsEnabled = SelectedDoc.DocStatus == StatusIndex.CheckIn && !isPimsDgn;
                                        break;
                                    // Both reference sub-entries and the parent entry share one
                                    // rule: available only for non-PIMS documents.
                                    case "参考":
                                        foreach (MenuItemObject childItem in menuItem.ChildItems)
                                        {
                                            switch (childItem.Content)
                                            {
                                                case "参考最新版本":
                                                    childItem.IsEnabled = !isPimsDgn;
                                                    break;
                                                case "参考历史版本":
                                                    childItem.IsEnabled = !isPimsDgn;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        menuItem.IsEnabled = !isPimsDgn;
                                        break;
                                    // The only entry whose availability depends on hasPFileId
                                    // being true.
                                    case "复建":
                                        menuItem.IsEnabled = hasPFileId;
                                        break;
                                    // Check-in is offered only for the active document.
                                    // tsmiCheckIn reads CurrDocument.ActiveDoc.DocName and relies
                                    // on that.
                                    case "检入":
                                        if (hasPFileId)
                                        {
                                            menuItem.IsEnabled = false;
                                            break;
                                        }
                                        // Requires a non-null ActiveDoc whose DocumentId equals
                                        // the selection's.
                                        if (CurrDocument.ActiveDoc != null && SelectedDoc.DocumentId == CurrDocument.ActiveDoc.DocumentId)
                                        {
                                            menuItem.IsEnabled = true;
                                        }
                                        else
                                        {
                                            menuItem.IsEnabled = false;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else if (SelectedFolder != null)
                        {
                            // With only a folder selected, just the PIMS-DGN group is updated. The
                            // other entries keep the state from the last document or tree
                            // right-click.
                            isPimsDgn = SelectedFolder.PimsDgnInfo != null;
                            foreach (MenuItemObject menuItem in MenuItems)
                            {
                                switch (menuItem.Content)
                                {
                                    case "PIMS-DGN":
                                        // For a PIMS folder the folder-level actions (new sheet,
                                        // batch new, batch upload, batch PDF, batch sign) are
                                        // enabled. These are the commands that read
                                        // SelectedFolder.DocChildren.
                                        foreach (MenuItemObject childItem in menuItem.ChildItems)
                                        {
                                            switch (childItem.Content)
                                            {
                                                case "新建图纸":
                                                case "批量新建":
                                                case "批量上传":
                                                case "批量生成PDF":
                                                case "批量电子签名":
                                                    childItem.IsEnabled = true;
                                                    break;
                                                case "上传":
                                                case "生成PDF":
                                                case "电子签名":
                                                    childItem.IsEnabled = false;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        // The group is shown only when the folder itself carries
                                        // PimsDgnInfo.
                                        menuItem.IsVisible = isPimsDgn ? Visibility.Visible : Visibility.Collapsed;
                                        menuItem.IsEnabled = isPimsDgn;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        #endregion

                    }, p => true);
                }
                return itemRightClick;
            }
        }
        /// <summary>
        /// Stores the selection in the shared _base state and raises PropertyChanged. The menu
        /// commands in this class read it at click time.
        /// </summary>
        public override DocModel SelectedDoc
        {
            get => _base.SelectedDoc;
            set
            {
                _base.SelectedDoc = value;
                RaisePropertyChanged("SelectedDoc");
            }
        }

        /// <summary>
        /// Initialised from CurrUser in the constructor and exposed for binding.
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        private BaseCommand tsmiOpenClick;
        /// <summary>
        /// 打开
        /// </summary>
        public BaseCommand tsmiOpen
        {
            get
            {
                if (tsmiOpenClick == null)
                {
                    // Published documents are opened with the same first argument (true) that the
                    // read-only command always passes; all others are opened with false. A
                    // successful open reloads the tree so status icons update.
                    tsmiOpenClick = new BaseCommand(o =>
                    {
                        // No null check on SelectedDoc here. The entry is enabled only by the
                        // document branch of the item right-click handler.
                        if (CheckOutFile(SelectedDoc.DocStatus == StatusIndex.Published, false, SelectedDoc))
                        {
                            UpdateDocList();
                        }
                        else
                        {
                            // A failed open clears TmpDocument.SelectDoc. Every failing
                            // CheckOutFile call in this class does the same, except the read-only
                            // open.
                            TmpDocument.SelectDoc = null;
                        }
                    });
                }
                return tsmiOpenClick;
            }
        }

        private BaseCommand tsmiOpenAsReadOnlyClick;
        /// <summary>
        /// 以只读方式打开
        /// </summary>
        public BaseCommand tsmiOpenAsReadOnly
        {
            get
            {
                if (tsmiOpenAsReadOnlyClick == null)
                {
                    tsmiOpenAsReadOnlyClick = new BaseCommand(o =>
                    {
                        // Always passes true as the first argument, whatever the document status.
                        // It does nothing when no document is selected.
                        if (SelectedDoc != null && CheckOutFile(true, false, SelectedDoc))
                        {
                            UpdateDocList();
                        }
                    });
                }
                return tsmiOpenAsReadOnlyClick;
            }
        }

        private BaseCommand tsmiOpenFloderClick;
        /// <summary>
        /// 打开文件目录
        /// </summary>
        public BaseCommand tsmiOpenFloder
        {
            get
            {
                if (tsmiOpenFloderClick == null)
                {
                    tsmiOpenFloderClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            // The local path is built from the user's workspace and the document,
                            // the same way the publish and copy-out commands build it.
                            string filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, SelectedDoc);
                            // If there is no local copy yet, nothing happens and no message is
                            // shown.
                            if (File.Exists(filePath))
                            {
                                SysUtils.ExplorerFile(filePath);
                            }
                        }
                    });
                }
                return tsmiOpenFloderClick;
            }
        }

        private BaseCommand tsmiCheckOutClick;
        public BaseCommand tsmiCheckOut
        {
            get
            {
                if (tsmiCheckOutClick == null)
                {
                    tsmiCheckOutClick = new BaseCommand(o => { });
                }
                return tsmiCheckOutClick;
            }
        }

        private BaseCommand tsmiRefNewestClick;
        /// <summary>
        /// 参考最新版本
        /// </summary>
        public BaseCommand tsmiRefNewest
        {
            get
            {
                if (tsmiRefNewestClick == null)
                {
                    tsmiRefNewestClick = new BaseCommand(o =>
                    {
                        // Passes true for the newest version. The tree is reloaded only when
                        // Reference reports success.
                        if (Reference(SelectedDoc, true))
                        {
                            UpdateDocList();
                        }
                    });
                }
                return tsmiRefNewestClick;
            }
        }

        private BaseCommand tsmiRefHistoryClick;
        /// <summary>
        /// 参考历史版本
        /// </summary>
        public BaseCommand tsmiRefHistory
        {
            get
            {
                if (tsmiRefHistoryClick == null)
                {
                    tsmiRefHistoryClick = new BaseCommand(o =>
                    {
                        // Requires a selected document and either an active document to reference
                        // into or substation mode.
                        if (SelectedDoc != null && (CurrDocument.ActiveDoc != null || Program.IsSubstation))
                        {
                            // The dialog lists the document's history. The version the user picks
                            // comes back in recordingVm.SelDocModel and is referenced with false
                            // instead of true.
                            FileRecordingViewModel recordingVm = new FileRecordingViewModel(SelectedDoc, FileRecordingViewModel.ViewType.HistroyRecord);
                            WindowManager.Register<WinPublishedFiles>("WinPublishedFiles");
                            // The && short-circuits: Reference runs only after the dialog returns
                            // true.
                            if (WindowManager.ShowDialog("WinPublishedFiles", recordingVm, null, true) == true && Reference(recordingVm.SelDocModel, false))
                            {
                                UpdateDocList();
                            }
                        }
                    });
                }
                return tsmiRefHistoryClick;
            }
        }

        private BaseCommand tsmiReconstructionClick;
        /// <summary>
        /// 复建
        /// </summary>
        public BaseCommand tsmiReconstruction
        {
            get
            {
                if (tsmiReconstructionClick == null)
                {
                    tsmiReconstructionClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            // Passes true. There is no tree reload afterwards, unlike most
                            // document commands.
                            Reconstruction(SelectedDoc, true);
                        }
                    });
                }
                return tsmiReconstructionClick;
            }
        }

        private BaseCommand tsmiCheckInClick;
        /// <summary>
        /// 检入
        /// </summary>
        public BaseCommand tsmiCheckIn
        {
            get
            {
                if (tsmiCheckInClick == null)
                {
                    tsmiCheckInClick = new BaseCommand(o =>
                    {
                        // Registered under its own key, WinCheckinFile2, and shown with a
                        // CheckInNotUpdateStatus view model.
                        WindowManager.Register<WinCheckinFile>("WinCheckinFile2");
                        // The title uses CurrDocument.ActiveDoc.DocName, so an active document
                        // must exist when this runs. The menu only enables check-in when the
                        // selection is that document.
                        if (WindowManager.ShowDialog("WinCheckinFile2",
                            new CheckinFileViewModel(CheckinFileViewModel.CheckInType.CheckInNotUpdateStatus),
                            "检入 - " + CurrDocument.ActiveDoc.DocName, false) == true)
                        {
                            UpdateDocList();
                            // The success message appears after the tree reload, so the refreshed
                            // status is already visible behind it.
                            MessageBox.Show(SysMsg.DOC_CHECKIN_SUCCESS, SysMsg.TYPE_PROMPT,
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    });
                }
                return tsmiCheckInClick;
            }
        }

        private BaseCommand tsmiFreeClick;
        public BaseCommand tsmiFree
        {
            get
            {
                if (tsmiFreeClick == null)
                {
                    tsmiFreeClick = new BaseCommand(o => { });
                }
                return tsmiFreeClick;
            }
        }

        private BaseCommand tsmiCopyOutClick;
        /// <summary>
        /// 另存为
        /// </summary>
        public BaseCommand tsmiCopyOut
        {
            get
            {
                if (tsmiCopyOutClick == null)
                {
                    tsmiCopyOutClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            // DownloadDocument fills this map with the files it fetched. This
                            // command discards it, unlike publishing, which passes it to
                            // ShareMemLib.
                            IDictionary<string, string> downloadedFiles = new Dictionary<string, string>();
                            // Downloads with the second flag true, whereas publishing passes
                            // false. On success the local file is revealed in Explorer if it
                            // exists.
                            if (DownloadHelper.DownloadDocument(SelectedDoc, true, false, false, ref downloadedFiles, null))
                            {
                                string filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, SelectedDoc);
                                if (File.Exists(filePath))
                                {
                                    SysUtils.ExplorerFile(filePath);
                                }
                            }
                        }
                    });
                }
                return tsmiCopyOutClick;
            }
        }

        private BaseCommand tsmiRefreshClick;
        /// <summary>
        /// 刷新
        /// </summary>
        public BaseCommand tsmiRefresh
        {
            get
            {
                if (tsmiRefreshClick == null)
                {
                    tsmiRefreshClick = new BaseCommand(o =>
                    {
                        UpdateDocList();
                    });
                }
                return tsmiRefreshClick;
            }
        }

        private BaseCommand tsmiCreateDocClick;
        /// <summary>
        /// 新建文档
        /// </summary>
        public BaseCommand tsmiCreateDoc
        {
            get
            {
                if (tsmiCreateDocClick == null)
                {
                    tsmiCreateDocClick = new BaseCommand(o =>
                    {
                        NewDocmentViewModel newDocVm;
                        // The dialog is pre-filled only for a real folder node: Type Folder with a
                        // FolderIndex value. The project root or any other node opens it with
                        // null.
                        if (SelectedFolder != null && SelectedFolder.Type == ImageIndex.Folder && SelectedFolder.FolderIndex.HasValue)
                        {
                            newDocVm = new NewDocmentViewModel(SelectedFolder);
                        }
                        else
                        {
                            newDocVm = new NewDocmentViewModel(null);
                        }
                        WindowManager.Register<WinNewDocment>("WinNewDocment");
                        if (WindowManager.ShowDialog("WinNewDocment", newDocVm, null, true) == true)
                        {
                            // Tree selection follows the folder picked in the dialog. The new
                            // document is then opened with the same flags tsmiOpen uses for
                            // unpublished documents.
                            SelectedFolder = newDocVm.SelectedFolder;
                            // This path does not call UpdateDocList.
                            if (!CheckOutFile(false, false, newDocVm.SelectedDoc))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return tsmiCreateDocClick;
            }
        }

        private BaseCommand tsmiNewVersionClick;
        /// <summary>
        /// 新版本
        /// </summary>
        public BaseCommand tsmiNewVersion
        {
            get
            {
                if (tsmiNewVersionClick == null)
                {
                    tsmiNewVersionClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            WindowManager.Register<WinNewVersion>("WinNewVersion");
                            // Reloads the tree only when the dialog returns true.
                            if (WindowManager.ShowDialog("WinNewVersion", new NewVersionViewModel(SelectedDoc), null, true) == true)
                            {
                                UpdateDocList();
                            }
                        }
                    });
                }
                return tsmiNewVersionClick;
            }
        }

        private BaseCommand tsmiCatClick;
        public BaseCommand tsmiCat
        {
            get
            {
                if (tsmiCatClick == null)
                {
                    tsmiCatClick = new BaseCommand(o => { });
                }
                return tsmiCatClick;
            }
        }

        private BaseCommand tsmiCopyClick;
        public BaseCommand tsmiCopy
        {
            get
            {
                if (tsmiCopyClick == null)
                {
                    tsmiCopyClick = new BaseCommand(o => { });
                }
                return tsmiCopyClick;
            }
        }

        private BaseCommand tsmiPasteClick;
        public BaseCommand tsmiPaste
        {
            get
            {
                if (tsmiPasteClick == null)
                {
                    tsmiPasteClick = new BaseCommand(o => { });
                }
                return tsmiPasteClick;
            }
        }

        private BaseCommand tsmiRenameClick;
        /// <summary>
        /// 修改
        /// </summary>
        public BaseCommand tsmiRename
        {
            get
            {
                if (tsmiRenameClick == null)
                {
                    tsmiRenameClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            WindowManager.Register<WinRenameDocument>("WinRenameDocument");
                            // Modify opens the rename dialog for the selected document and reloads
                            // the tree if it is confirmed.
                            if (WindowManager.ShowDialog("WinRenameDocument", new RenameDocumentViewModel(SelectedDoc), null, true) == true)
                            {
                                UpdateDocList();
                            }
                        }
                    });
                }
                return tsmiRenameClick;
            }
        }

        private BaseCommand tsmiDeleteClick;
        /// <summary>
        /// 删除
        /// </summary>
        public BaseCommand tsmiDelete
        {
            get
            {
                if (tsmiDeleteClick == null)
                {
                    // Bound to a named method rather than a lambda. The command parameter is
                    // ignored.
                    tsmiDeleteClick = new BaseCommand(DeleteDocument);
                }
                return tsmiDeleteClick;
            }
        }

        /// <summary>
        /// Deletes the selected document after confirmation. For PIMS drawings it first asks PIMS
        /// whether deletion is allowed and removes the drawing node there; the local document is
        /// deleted only when both calls succeed. The order matters: a PIMS refusal or failure
        /// leaves the local document in place.
        /// </summary>
        private void DeleteDocument(object o)
        {
            if (SelectedDoc != null && MessageBox.Show(SysMsg.IF_DELETE_DOCUMENT(SelectedDoc.DocName), SysMsg.TYPE_PROMPT,
                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                bool canDelete = true;
                // canDelete starts false for PIMS drawings and turns true only after both PIMS
                // calls succeed. Documents without PimsDgnInfo go straight to the local delete.
                if (SelectedDoc.PimsDgnInfo != null)
                {
                    canDelete = false;
                    // Asks PIMS whether the node identified by FullNodeID may be deleted, passing
                    // the file and delete check constants.
                    EnableDealXml enableResult = PimsService.EnableDealXml(SelectedDoc.PimsDgnInfo.FullNodeID, PIMSApp.CHECK_File, PIMSApp.CHECK_Delete);
                    string errMsg = null;
                    // ShowIsSuccess reports through errMsg, which is then shown as a warning. The
                    // two failure branches differ only in which call failed.
                    if (enableResult.ShowIsSuccess(ref errMsg))
                    {
                        // Removes the drawing from PIMS by FullNodeID before the local delete
                        // below.
                        if (PimsService.DelDrawingXml(SelectedDoc.PimsDgnInfo.FullNodeID).ShowIsSuccess(ref errMsg))
                        {
                            canDelete = true;
                        }
                        else
                        {
                            MessageBox.Show(errMsg, PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show(errMsg, PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                // The tree reloads only after a successful local delete.
                if (canDelete && DocumentController.Delete(SelectedDoc.DocumentId))
                {
                    UpdateDocList();
                }
            }
        }

        private BaseCommand tsmiLockedClick;
        /// <summary>
        /// 锁定
        /// </summary>
        public BaseCommand tsmiLocked
        {
            get
            {
                if (tsmiLockedClick == null)
                {
                    tsmiLockedClick = new BaseCommand(o =>
                    {
                        // Locks the selected document on the server and reloads the tree on
                        // success.
                        if (SelectedDoc != null && DocumentController.LockDoc(SelectedDoc))
                        {
                            UpdateDocList();
                        }
                    });
                }
                return tsmiLockedClick;
            }
        }

        private BaseCommand tsmiUnlockClick;
        /// <summary>
        /// 解锁
        /// </summary>
        public BaseCommand tsmiUnlock
        {
            get
            {
                if (tsmiUnlockClick == null)
                {
                    tsmiUnlockClick = new BaseCommand(o =>
                    {
                        // Unlocks through DocumentController and reloads the tree on success.
                        if (DocumentController.UnLockDoc(SelectedDoc))
                        {
                            UpdateDocList();
                        }
                    });
                }
                return tsmiUnlockClick;
            }
        }

        private BaseCommand tsmiReviseClick;
        /// <summary>
        /// 修订
        /// </summary>
        public BaseCommand tsmiRevise
        {
            get
            {
                if (tsmiReviseClick == null)
                {
                    tsmiReviseClick = new BaseCommand(o =>
                    {
                        // The conditions short-circuit in order: selection, then confirmation,
                        // then the Modify authority check. Cancelling the prompt skips the server
                        // check.
                        if (SelectedDoc != null
                            && MessageBox.Show(SysMsg.IF_REVISE_DOCUMENT(SelectedDoc.DocName), SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK
                            && AuthorityController.CheckLoginUserDocumentAuth(SelectedDoc.OrigId, Authority.Modify))
                        {
                            // Filled by DocPublishRevise with the new revision, created under the
                            // selected document's parent folder.
                            DocModel revisedDoc = new DocModel();
                            // On success the new revision, not the published original, is opened;
                            // the tree reloads only if that open succeeds.
                            if (DocumentController.DocPublishRevise(SelectedDoc.DocumentId, SelectedDoc.ParentFolder, ref revisedDoc))
                            {
                                if (CheckOutFile(false, false, revisedDoc))
                                {
                                    UpdateDocList();
                                }
                                else
                                {
                                    TmpDocument.SelectDoc = null;
                                }
                            }
                        }
                    });
                }
                return tsmiReviseClick;
            }
        }

        private BaseCommand tsmiPublishClick;
        /// <summary>
        /// 发布
        /// </summary>
        public BaseCommand tsmiPublish
        {
            get
            {
                if (tsmiPublishClick == null)
                {
                    // Publishes the selected document in four stages: authority check; a stop if
                    // any reference has a pending update; the publish dialog; then either the BIM
                    // path or the plain path, followed by a tree reload. Every early return skips
                    // that final reload.
                    tsmiPublishClick = new BaseCommand(o =>
                    {
                        // Without Modify authority on the document's OrigId, nothing happens.
                        if (SelectedDoc == null || !AuthorityController.CheckLoginUserDocumentAuth(SelectedDoc.OrigId, Authority.Modify))
                        {
                            return;
                        }

                        bool hasRefUpdate = false;
                        ObservableCollection<DocRefModel> refList = new ObservableCollection<DocRefModel>();
                        // If the reference list cannot be read, the pending-update check is
                        // skipped and publishing carries on.
                        if (DocumentRefController.GetRefInfoList(SelectedDoc.DocumentId, ref refList))
                        {
                            foreach (DocRefModel docRef in refList)
                            {
                                // A null IsConfirmversion counts as false. The first true value
                                // ends the scan.
                                if (docRef.IsConfirmversion.GetValueOrDefault())
                                {
                                    hasRefUpdate = true;
                                    break;
                                }
                            }
                        }
                        // Publishing is abandoned whenever a pending reference update is found,
                        // whether or not the user chooses to look at it.
                        if (hasRefUpdate)
                        {
                            if (MessageBox.Show("检测到正在发布的文档参考有更新，是否打开查看更新内容？", SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                            {
                                // If the document being published is the active one, ActiveDoc is
                                // cleared first and the document is reopened through CheckOutFile.
                                if (CurrDocument.ActiveDoc != null && SelectedDoc.DocumentId == CurrDocument.ActiveDoc.DocumentId)
                                {
                                    CurrDocument.ActiveDoc = null;
                                }
                                // Reopens the document for editing so the user can review the
                                // reference updates.
                                if (!CheckOutFile(false, false, SelectedDoc))
                                {
                                    TmpDocument.SelectDoc = null;
                                }
                            }
                            // Returns without reloading the tree.
                            return;
                        }

                        // The dialog collects Describe, NoticeNum and PublishPurpose. These go to
                        // DocumentController.Publish on both paths.
                        PublishViewModel publishVm = new PublishViewModel(SelectedDoc.DocName, SelectedDoc.ProjectId, true);
                        WindowManager.Register<WinPublish>("WinPublish");
                        if (WindowManager.ShowDialog("WinPublish", publishVm, null, true) != true)
                        {
                            return;
                        }

                        // When configuration asks for BIM files, a companion file is built beside
                        // the local DGN with the same base name and extension .b. For example,
                        // dir\plan.dgn gives dir\plan.b.
                        if (SysCfgXml.Instance().IsPublishBIMFile())
                        {
                            string filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, SelectedDoc);
                            // A plain string comparison with the path of the file open in
                            // MicroStation. The result tells the native analysis whether it is
                            // reading the open file.
                            bool isActiveFile = filePath == Utilities.ComApp.ActiveDesignFile.FullName;
                            string fileNameNoExt = Path.GetFileNameWithoutExtension(filePath);
                            // Joined with a literal backslash rather than Path.Combine.
                            string bimFilePath = Path.GetDirectoryName(filePath) + "\\" + fileNameNoExt + ".b";
                            IDictionary<string, string> downloadedFiles = new Dictionary<string, string>();
                            // Fetches the document into the workspace first. If the download
                            // fails, nothing else on this path runs and no message is shown, but
                            // the tree still reloads.
                            if (DownloadHelper.DownloadDocument(SelectedDoc, false, false, false, ref downloadedFiles, null))
                            {
                                // The map of downloaded files is handed to ShareMemLib before the
                                // native analysis runs.
                                ShareMemLib.SetDownloadedFile(downloadedFiles);
                                // Blocks the calling thread for one second between handing over
                                // the file list and the analysis.
                                Thread.Sleep(1000);
                                // The native analysis returns a flat array of model entries for
                                // the DGN at filePath.
                                NativeCode.ADataModel[] models = NativeCode.Functions.AnalysisModel(filePath, isActiveFile);
                                // Groups the entries by modelName, keeping their order. For
                                // example, entries named A, B, A give A: first and third, B:
                                // second.
                                IDictionary<string, IList<NativeCode.ADataModel>> modelGroups = new Dictionary<string, IList<NativeCode.ADataModel>>();
                                foreach (NativeCode.ADataModel model in models)
                                {
                                    if (!modelGroups.ContainsKey(model.modelName))
                                    {
                                        modelGroups.Add(model.modelName, new List<NativeCode.ADataModel>());
                                    }
                                    modelGroups[model.modelName].Add(model);
                                }
                                // The parent folder's SpecialtyCode is passed with the grouped
                                // models, so SelectedDoc.ParentFolder must be set.
                                bool bimCreated = SQLDBHelper.CreateBimFile(bimFilePath, SelectedDoc.ParentFolder.SpecialtyCode, modelGroups);
                                // CreateBimFile must succeed and leave the file at bimFilePath.
                                if (bimCreated && File.Exists(bimFilePath))
                                {
                                    UploadModel upload = new UploadModel();
                                    // Uploads the .b file with a progress display. On success
                                    // upload holds FileId, Md5, FileName and Size, which are sent
                                    // with Publish below. A failed upload shows no message here.
                                    if (FileController.UploadFileWithProg(bimFilePath, ref upload))
                                    {
                                        // The active document is matched by OrigId, not
                                        // DocumentId, so any version of the same document counts.
                                        // If it matches, it is checked in and released; otherwise
                                        // the server copy is replaced by the local file, under its
                                        // unchanged name, before publishing.
                                        if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelectedDoc.OrigId)
                                        {
                                            if (!DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, DocDesc, true))
                                            {
                                                return;
                                            }
                                            CurrDocument.ActiveDoc = null;
                                        }
                                        else if (!DocumentController.ReplaceDoc(SelectedDoc.DocumentId, SelectedDoc.FolderId, SelectedDoc.DocName, filePath, true))
                                        {
                                            return;
                                        }

                                        // Size is sent as a string. Both the check-in or replace
                                        // step and the publish act on SelectedDoc.DocumentId.
                                        if (DocumentController.Publish(SelectedDoc.DocumentId, publishVm.Describe, publishVm.NoticeNum,
                                            publishVm.PublishPurpose.DictionarydataValue, upload.FileId, upload.Md5, upload.FileName, upload.Size.ToString()))
                                        {
                                            MessageBox.Show("发布成功！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                        else
                                        {
                                            // If publishing fails, the BIM file just
                                            // uploaded is deleted from the file server.
                                            FileController.Delete(upload.FileId);
                                        }
                                    }
                                }
                                else
                                {
                                    // Shown when CreateBimFile returns false or the .b file is
                                    // missing afterwards.
                                    MessageBox.Show("PDMS中间文件生成失败！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                        else
                        {
                            // Same OrigId check as the BIM path, but with no ReplaceDoc step: a
                            // document that is not active is published as it already is on the
                            // server.
                            if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelectedDoc.OrigId)
                            {
                                if (!DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, DocDesc, true))
                                {
                                    return;
                                }
                                CurrDocument.ActiveDoc = null;
                            }
                            // No BIM file is attached, so the four file fields are empty strings.
                            if (DocumentController.Publish(SelectedDoc.DocumentId, publishVm.Describe, publishVm.NoticeNum,
                                publishVm.PublishPurpose.DictionarydataValue, "", "", "", ""))
                            {
                                MessageBox.Show("发布成功！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        // Reached after both paths unless an earlier step returned. It runs even
                        // when publishing failed.
                        UpdateDocList();
                    });
                }
                return tsmiPublishClick;
            }
        }

        /// <summary>
        /// 发布（ABD）
        /// </summary>
        public BaseCommand tsmiPublishForABD
        {
            get
            {
                if (tsmiPublishClick == null)
                {
                    // Same flow as tsmiPublish with two additions. In BIM mode a document without
                    // ModelVolumeCode is refused before anything else. The DGN is also run through
                    // ABDEncodingTool.DoEncoding with the JiZuCode and JianZuWuCode chosen in the
                    // dialog, before the ABD analysis and CreateBimFileABD.
                    tsmiPublishClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc == null || !AuthorityController.CheckLoginUserDocumentAuth(SelectedDoc.OrigId, Authority.Modify))
                        {
                            return;
                        }

                        // Read once and used both for the volume-code check and to choose the BIM
                        // path.
                        bool isPublishBim = SysCfgXml.Instance().IsPublishBIMFile();
                        // The volume code is checked before the reference and dialog steps, so the
                        // user is stopped before entering any publish details.
                        if (isPublishBim && string.IsNullOrEmpty(SelectedDoc.ModelVolumeCode))
                        {
                            MessageBox.Show("该文档没有卷册码，不能发布!", SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        bool hasRefUpdate = false;
                        ObservableCollection<DocRefModel> refList = new ObservableCollection<DocRefModel>();
                        if (DocumentRefController.GetRefInfoList(SelectedDoc.DocumentId, ref refList))
                        {
                            foreach (DocRefModel docRef in refList)
                            {
                                if (docRef.IsConfirmversion.GetValueOrDefault())
                                {
                                    hasRefUpdate = true;
                                    break;
                                }
                            }
                        }
                        if (hasRefUpdate)
                        {
                            if (MessageBox.Show("检测到正在发布的文档参考有更新，是否打开查看更新内容？", SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                            {
                                if (CurrDocument.ActiveDoc != null && SelectedDoc.DocumentId == CurrDocument.ActiveDoc.DocumentId)
                                {
                                    CurrDocument.ActiveDoc = null;
                                }
                                if (!CheckOutFile(false, false, SelectedDoc))
                                {
                                    TmpDocument.SelectDoc = null;
                                }
                            }
                            return;
                        }

                        PublishViewModel publishVm = new PublishViewModel(SelectedDoc.DocName, SelectedDoc.ProjectId, true);
                        WindowManager.Register<WinPublish>("WinPublish");
                        if (WindowManager.ShowDialog("WinPublish", publishVm, null, true) != true)
                        {
                            return;
                        }

                        if (isPublishBim)
                        {
                            string filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, SelectedDoc);
                            bool isActiveFile = filePath == Utilities.ComApp.ActiveDesignFile.FullName;
                            string fileNameNoExt = Path.GetFileNameWithoutExtension(filePath);
                            string bimFilePath = Path.GetDirectoryName(filePath) + "\\" + fileNameNoExt + ".b";
                            IDictionary<string, string> downloadedFiles = new Dictionary<string, string>();
                            if (DownloadHelper.DownloadDocument(SelectedDoc, false, false, false, ref downloadedFiles, null))
                            {
                                ShareMemLib.SetDownloadedFile(downloadedFiles);
                                Thread.Sleep(1000);
                                // Encoding must succeed before analysis. A false result returns
                                // without a message or a tree reload.
                                if (!ABDEncodingTool.DoEncoding(SelectedDoc, filePath, publishVm.JiZuCode.IdentifycodeCode,
                                    publishVm.JianZuWuCode.IdentifycodeCode, isActiveFile))
                                {
                                    return;
                                }
                                // The ABD analysis takes a third argument, passed as true here.
                                // Its entries are grouped by modelName exactly as in the generic
                                // command.
                                ABDNativeCode.ADataModel[] models = ABDNativeCode.ABDFunctions.AnalysisModel(filePath, isActiveFile, true);
                                IDictionary<string, IList<ABDNativeCode.ADataModel>> modelGroups = new Dictionary<string, IList<ABDNativeCode.ADataModel>>();
                                foreach (ABDNativeCode.ADataModel model in models)
                                {
                                    if (!modelGroups.ContainsKey(model.modelName))
                                    {
                                        modelGroups.Add(model.modelName, new List<ABDNativeCode.ADataModel>());
                                    }
                                    modelGroups[model.modelName].Add(model);
                                }
                                // The ABD variant of the BIM writer receives the same specialty
                                // code and grouped models.
                                bool bimCreated = SQLDBHelper.CreateBimFileABD(bimFilePath, SelectedDoc.ParentFolder.SpecialtyCode, modelGroups);
                                if (bimCreated && File.Exists(bimFilePath))
                                {
                                    UploadModel upload = new UploadModel();
                                    if (FileController.UploadFileWithProg(bimFilePath, ref upload))
                                    {
                                        if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelectedDoc.OrigId)
                                        {
                                            if (!DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, DocDesc, true))
                                            {
                                                return;
                                            }
                                            CurrDocument.ActiveDoc = null;
                                        }
                                        else if (!DocumentController.ReplaceDoc(SelectedDoc.DocumentId, SelectedDoc.FolderId, SelectedDoc.DocName, filePath, true))
                                        {
                                            return;
                                        }

                                        if (DocumentController.Publish(SelectedDoc.DocumentId, publishVm.Describe, publishVm.NoticeNum,
                                            publishVm.PublishPurpose.DictionarydataValue, upload.FileId, upload.Md5, upload.FileName, upload.Size.ToString()))
                                        {
                                            MessageBox.Show("发布成功！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                        else
                                        {
                                            FileController.Delete(upload.FileId);
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("PDMS中间文件生成失败！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                        else
                        {
                            // The plain path is identical to the generic command: check in the
                            // active version if OrigId matches, then publish with no file fields.
                            if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.OrigId == SelectedDoc.OrigId)
                            {
                                if (!DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, DocDesc, true))
                                {
                                    return;
                                }
                                CurrDocument.ActiveDoc = null;
                            }
                            if (DocumentController.Publish(SelectedDoc.DocumentId, publishVm.Describe, publishVm.NoticeNum,
                                publishVm.PublishPurpose.DictionarydataValue, "", "", "", ""))
                            {
                                MessageBox.Show("发布成功！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        // As in the generic command, the reload is skipped by any early return.
                        UpdateDocList();
                    });
                }
                return tsmiPublishClick;
            }
        }

        private BaseCommand tsmiExportClick;
        public BaseCommand tsmiExport
        {
            get
            {
                if (tsmiExportClick == null)
                {
                    tsmiExportClick = new BaseCommand(o => { });
                }
                return tsmiExportClick;
            }
        }

        private BaseCommand tsmiImportClick;
        public BaseCommand tsmiImport
        {
            get
            {
                if (tsmiImportClick == null)
                {
                    tsmiImportClick = new BaseCommand(o => { });
                }
                return tsmiImportClick;
            }
        }

        private BaseCommand tsmiPublishedVerClick;
        /// <summary>
        /// 已发布版本
        /// </summary>
        public BaseCommand tsmiPublishedVer
        {
            get
            {
                if (tsmiPublishedVerClick == null)
                {
                    tsmiPublishedVerClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc == null)
                        {
                            return;
                        }
                        // Opens the published-versions view. The dialog returns the chosen version
                        // in SelDocModel and sets IsAskOpen when a restore happened.
                        FileRecordingViewModel recordingVm = new FileRecordingViewModel(SelectedDoc, FileRecordingViewModel.ViewType.PublishRecord);
                        WindowManager.Register<WinPublishedFiles>("WinPublishedFiles");
                        if (WindowManager.ShowDialog("WinPublishedFiles", recordingVm, null, true) == true)
                        {
                            // If a restore asks to open and the user declines, only the tree
                            // reloads. Otherwise the chosen version is opened: this covers both
                            // IsAskOpen being false and the user accepting. Example: IsAskOpen
                            // true and Cancel gives a reload; IsAskOpen false gives an open with
                            // no prompt.
                            if (recordingVm.IsAskOpen && MessageBox.Show("还原成功，是否打开该文档?", SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                            {
                                UpdateDocList();
                            }
                            else if (!CheckOutFile(false, false, recordingVm.SelDocModel))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return tsmiPublishedVerClick;
            }
        }

        private BaseCommand tsmiRecordingClick;
        /// <summary>
        /// 检入记录
        /// </summary>
        public BaseCommand tsmiRecording
        {
            get
            {
                if (tsmiRecordingClick == null)
                {
                    tsmiRecordingClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc == null)
                        {
                            return;
                        }
                        // Same logic as tsmiPublishedVer, but with the CheckInRecord view type.
                        FileRecordingViewModel recordingVm = new FileRecordingViewModel(SelectedDoc, FileRecordingViewModel.ViewType.CheckInRecord);
                        // Registers the same WinPublishedFiles window under a second key,
                        // WinFileRocording. The ShowDialog call below must use that exact key.
                        WindowManager.Register<WinPublishedFiles>("WinFileRocording");
                        if (WindowManager.ShowDialog("WinFileRocording", recordingVm, null, true) == true)
                        {
                            if (recordingVm.IsAskOpen && MessageBox.Show("还原成功，是否打开该文档?", SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                            {
                                UpdateDocList();
                            }
                            else if (!CheckOutFile(false, false, recordingVm.SelDocModel))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return tsmiRecordingClick;
            }
        }

        private BaseCommand tsmiRefListClick;
        /// <summary>
        /// 查看参考关系
        /// </summary>
        public BaseCommand tsmiRefList
        {
            get
            {
                if (tsmiRefListClick == null)
                {
                    tsmiRefListClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            WindowManager.Register<WinReferenceList>("WinReferenceList");
                            // The dialog result is ignored. The view only shows the reference
                            // relations of the selected document.
                            WindowManager.ShowDialog("WinReferenceList", new ReferenceListViewModel(SelectedDoc.DocumentId), null, true);
                        }
                    });
                }
                return tsmiRefListClick;
            }
        }

        private BaseCommand tsmiPropertyClick;
        /// <summary>
        /// 属性
        /// </summary>
        public BaseCommand tsmiProperty
        {
            get
            {
                if (tsmiPropertyClick == null)
                {
                    tsmiPropertyClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            WindowManager.Register<WinDocumentInfo>("WinDocumentInfo");
                            // Shows the document properties. Nothing is reloaded afterwards.
                            WindowManager.ShowDialog("WinDocumentInfo", new DocumentInfoViewModel(SelectedDoc), null, true);
                        }
                    });
                }
                return tsmiPropertyClick;
            }
        }

        /// <summary>
        /// 汇总图纸操作结果
        /// </summary>
        private void DealWithResult()
        {
            // Summarises the last PIMS-DGN batch from DrawingOperation.OperationResults. A drawing
            // counts as successful only when it has no ErrFrames, no FailOperations and an empty
            // StatusMsg. If ThisOneOperation is false, only a warning with ThisOneOperationMsg is
            // shown, and the summary, reopen and check-in steps are skipped.
            IList<OperationResult> failResults = new List<OperationResult>();
            IList<string> successIds = new List<string>();
            // Keys are the drawings' document ids. successIds is used later to decide whether the
            // active document gets checked in.
            foreach (KeyValuePair<string, OperationResult> item in DrawingOperation.OperationResults)
            {
                // Any one of the three failure signs moves the drawing into failResults.
                if (item.Value.ErrFrames.Count <= 0 && item.Value.FailOperations.Count <= 0 && string.IsNullOrEmpty(item.Value.StatusMsg))
                {
                    successIds.Add(item.Key);
                }
                else
                {
                    failResults.Add(item.Value);
                }
            }

            // Checked after sorting results, so the sorting is discarded when this guard returns.
            if (!DrawingOperation.ThisOneOperation)
            {
                MessageBox.Show("数据可能出错，请联系管理员！\n" + DrawingOperation.ThisOneOperationMsg, PIMSApp.MESSAGE_TYPE_WARNING,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Example: with 3 successes and 1 failure, the message starts "3 张图纸操作成功！" followed by
            // a blank line and "1 张图纸操作失败，其中：".
            string message = string.Format("{0} 张图纸操作成功！", successIds.Count);
            int failCount = failResults.Count;
            if (failCount > 0)
            {
                // Each failed drawing then gets a bullet line with its FileName and StatusMsg,
                // followed by indented detail lines.
                message += string.Format("\n\n{0} 张图纸操作失败，其中：\n", failCount);
                foreach (OperationResult failResult in failResults)
                {
                    message = message + "●图纸 [" + failResult.FileName + "] ：" + failResult.StatusMsg + "\n";
                    // FailOperations take priority. Frame errors are listed only for drawings with
                    // no failed file operations.
                    if (failResult.FailOperations.Count > 0)
                    {
                        foreach (FailOperation failOperation in failResult.FailOperations)
                        {
                            message = message + "\u3000＊文件 [" + failOperation.FileName + "] -> " + failOperation.StatusMsg + "\n";
                        }
                    }
                    else if (failResult.ErrFrames.Count > 0)
                    {
                        // One line per error tag, so a frame with two bad tags on sheet 2 adds two
                        // lines that both name that frame and sheet.
                        foreach (ErrorFrame errFrame in failResult.ErrFrames)
                        {
                            foreach (string errTag in errFrame.ErrTags)
                            {
                                message = message + "\u3000＊图框 [" + errFrame.FrameName + "] 第" + errFrame.Sheet + "页 -> " + errTag + "不正确.\n";
                            }
                        }
                    }
                }
            }

            // After a batch, MicroStation is switched back to the active document if another file
            // is now open. The active document is then checked in if it was among the successes.
            if (CurrDocument.ActiveDoc != null)
            {
                string activePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, CurrDocument.ActiveDoc);
                // A plain path comparison between the open design file and the workspace path of
                // the active document.
                if (Utilities.ComApp.ActiveDesignFile.FullName != activePath)
                {
                    // The flag is set before OpenDesignFile, so anything reading TmpDocument
                    // during the open already sees it.
                    TmpDocument.IsPimsDgnOpr = true;
                    Utilities.ComApp.OpenDesignFile(activePath, false, Bentley.Interop.MicroStationDGN.MsdV7Action.msdV7ActionAsk);
                }
                // The check-in uses an empty description and false for the last argument, unlike
                // the publish commands, which pass DocDesc and true.
                if (successIds.Contains(CurrDocument.ActiveDoc.DocumentId))
                {
                    DocumentController.CheckIn(CurrDocument.ActiveDoc.DocumentId, "", false);
                }
            }
            // The title and icon switch to warning when any drawing failed. Otherwise information
            // is shown.
            MessageBox.Show(message, failCount > 0 ? PIMSApp.MESSAGE_TYPE_WARNING : PIMSApp.MESSAGE_TYPE_INFORMATION,
                MessageBoxButton.OK, failCount > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }

        private BaseCommand tsmiNewSheetClick;
        /// <summary>
        /// 新建图纸
        /// </summary>
        public BaseCommand tsmiNewSheet
        {
            get
            {
                if (tsmiNewSheetClick == null)
                {
                    tsmiNewSheetClick = new BaseCommand(o =>
                    {
                        // Requires a PIMS login and a selected folder that carries PimsDgnInfo.
                        // Otherwise it does nothing.
                        if (!PimsService.Logined || SelectedFolder == null || SelectedFolder.PimsDgnInfo == null)
                        {
                            return;
                        }
                        DocModel newDoc = null;
                        // On success newDoc holds the created drawing, which is opened right away.
                        if (NewDrawingManager.NewDrawingSingle(SelectedFolder, ref newDoc))
                        {
                            if (!CheckOutFile(false, false, newDoc))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                            // Reloads with refreshPimsData true, even when opening the new drawing
                            // failed.
                            UpdateDocList(true);
                        }
                    });
                }
                return tsmiNewSheetClick;
            }
        }

        private BaseCommand tsmiBatchNewClick;
        /// <summary>
        /// 批量新建
        /// </summary>
        public BaseCommand tsmiBatchNew
        {
            get
            {
                if (tsmiBatchNewClick == null)
                {
                    tsmiBatchNewClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedFolder == null || SelectedFolder.PimsDgnInfo == null)
                        {
                            return;
                        }
                        // The tree reloads with PIMS data only if batch creation reports success.
                        // There is no result summary here.
                        if (NewDrawingManager.NewDrawingMultiple(SelectedFolder))
                        {
                            UpdateDocList(true);
                        }
                    });
                }
                return tsmiBatchNewClick;
            }
        }

        private BaseCommand tsmiUploadClick;
        /// <summary>
        /// 上传
        /// </summary>
        public BaseCommand tsmiUpload
        {
            get
            {
                if (tsmiUploadClick == null)
                {
                    tsmiUploadClick = new BaseCommand(o =>
                    {
                        // Per-document PIMS commands need a login and a selected document with
                        // PimsDgnInfo.
                        if (!PimsService.Logined || SelectedDoc == null || SelectedDoc.PimsDgnInfo == null)
                        {
                            return;
                        }
                        // ShowProgress returns before DealWithResult reads the results, so the
                        // summary covers this run.
                        UploadFileManager.ShowProgress(SelectedDoc);
                        DealWithResult();
                    });
                }
                return tsmiUploadClick;
            }
        }

        private BaseCommand tsmiBatchUploadClick;
        /// <summary>
        /// 批量上传
        /// </summary>
        public BaseCommand tsmiBatchUpload
        {
            get
            {
                if (tsmiBatchUploadClick == null)
                {
                    tsmiBatchUploadClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedFolder == null || SelectedFolder.PimsDgnInfo == null)
                        {
                            return;
                        }
                        // Batch commands collect only the checked documents directly under the
                        // selected folder, not those in subfolders. If none are checked, an empty
                        // list is still passed to the manager.
                        IList<DocModel> checkedDocs = new List<DocModel>();
                        // Reads the IsChecked flags set in the tree.
                        foreach (DocModel doc in SelectedFolder.DocChildren)
                        {
                            if (doc.IsChecked)
                            {
                                checkedDocs.Add(doc);
                            }
                        }
                        // Same upload manager as the single-document command, given a list instead
                        // of one document.
                        UploadFileManager.ShowProgress(checkedDocs);
                        DealWithResult();
                    });
                }
                return tsmiBatchUploadClick;
            }
        }

        private BaseCommand tsmiToPDFClick;
        /// <summary>
        /// 生成PDF
        /// </summary>
        public BaseCommand tsmiToPDF
        {
            get
            {
                if (tsmiToPDFClick == null)
                {
                    tsmiToPDFClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedDoc == null || SelectedDoc.PimsDgnInfo == null)
                        {
                            return;
                        }
                        PDFManager.ShowProgress(SelectedDoc);
                        DealWithResult();
                    });
                }
                return tsmiToPDFClick;
            }
        }

        private BaseCommand tsmiBatchPDFClick;
        /// <summary>
        /// 批量生成PDF
        /// </summary>
        public BaseCommand tsmiBatchPDF
        {
            get
            {
                if (tsmiBatchPDFClick == null)
                {
                    tsmiBatchPDFClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedFolder == null || SelectedFolder.PimsDgnInfo == null)
                        {
                            return;
                        }
                        IList<DocModel> checkedDocs = new List<DocModel>();
                        // Same selection rule as batch upload: checked documents directly under
                        // the selected folder.
                        foreach (DocModel doc in SelectedFolder.DocChildren)
                        {
                            if (doc.IsChecked)
                            {
                                checkedDocs.Add(doc);
                            }
                        }
                        PDFManager.ShowProgress(checkedDocs);
                        DealWithResult();
                    });
                }
                return tsmiBatchPDFClick;
            }
        }

        private BaseCommand tsmiToSignClick;
        /// <summary>
        /// 电子签名
        /// </summary>
        public BaseCommand tsmiToSign
        {
            get
            {
                if (tsmiToSignClick == null)
                {
                    tsmiToSignClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedDoc == null || SelectedDoc.PimsDgnInfo == null)
                        {
                            return;
                        }
                        SignManager.ShowProgress(SelectedDoc);
                        DealWithResult();
                    });
                }
                return tsmiToSignClick;
            }
        }

        private BaseCommand tsmiBatchSignClick;
        /// <summary>
        /// 批量电子签名
        /// </summary>
        public BaseCommand tsmiBatchSign
        {
            get
            {
                if (tsmiBatchSignClick == null)
                {
                    tsmiBatchSignClick = new BaseCommand(o =>
                    {
                        if (!PimsService.Logined || SelectedFolder == null || SelectedFolder.PimsDgnInfo == null)
                        {
                            return;
                        }
                        // Batch signing skips checked-out drawings. The user is told once, even if
                        // several were skipped.
                        bool hasSkipped = false;
                        IList<DocModel> checkedDocs = new List<DocModel>();
                        foreach (DocModel doc in SelectedFolder.DocChildren)
                        {
                            if (doc.IsChecked)
                            {
                                // Only CheckOut status is skipped. Every other status goes to the
                                // signing manager.
                                if (doc.DocStatus == StatusIndex.CheckOut)
                                {
                                    hasSkipped = true;
                                }
                                else
                                {
                                    checkedDocs.Add(doc);
                                }
                            }
                        }
                        // The message appears before signing starts. It does not name the skipped
                        // drawings.
                        if (hasSkipped)
                        {
                            MessageBox.Show("已跳过未检入的图纸！", PIMSApp.MESSAGE_TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        SignManager.ShowProgress(checkedDocs);
                        DealWithResult();
                    });
                }
                return tsmiBatchSignClick;
            }
        }

        private BaseCommand tsmiLinkClick;
        /// <summary>
        /// Pims链接
        /// </summary>
        public BaseCommand tsmiLink
        {
            get
            {
                if (tsmiLinkClick == null)
                {
                    tsmiLinkClick = new BaseCommand(o =>
                    {
                        // A selected document's PIMS info takes precedence. If that document has
                        // none, the command stops rather than falling back to the folder.
                        PimsXmlModel pimsInfo;
                        // Checked in the same order as the right-click handler: document first,
                        // then folder.
                        if (SelectedDoc != null)
                        {
                            pimsInfo = SelectedDoc.PimsDgnInfo;
                        }
                        else if (SelectedFolder != null)
                        {
                            pimsInfo = SelectedFolder.PimsDgnInfo;
                        }
                        else
                        {
                            return;
                        }
                        // Nodes outside PIMS have no link target, so nothing is opened.
                        if (pimsInfo == null)
                        {
                            return;
                        }

                        string fullId = pimsInfo.FullNodeID;
                        string connectionType = "";
                        // Items whose ItemName is "TYPE_Volume" get the volume link type. All
                        // others get the volume-DGN type.
                        if (pimsInfo.ItemName == "TYPE_Volume")
                        {
                            connectionType = PIMSApp.LINK_TYPE_VOLUME;
                        }
                        else
                        {
                            connectionType = PIMSApp.LINK_VOLUME_DGN;
                        }
                        string serviceAddr = SysCfgXml.Instance().GetServiceAddr();
                        // The query string is joined as is: the service address from
                        // configuration, then PimsService.UrlPre, then ConnectionType and FullId.
                        // The values are not encoded.
                        string url = serviceAddr + PimsService.UrlPre + "&ConnectionType=" + connectionType + "&FullId=" + fullId;
                        // Starts iexplore.exe with the URL as its argument. The Process object is
                        // not kept.
                        new Process() { StartInfo = { FileName = "iexplore.exe", Arguments = url } }.Start();
                    });
                }
                return tsmiLinkClick;
            }
        }

        /// <summary>
        /// The status icon fields are filled once by the constructor from ImageIndex. Their setters
        /// only notify.
        /// </summary>
        private ImageIndex? _publishedImg;
        public ImageIndex? PublishedImg
        {
            get => _publishedImg;
            set
            {
                _publishedImg = value;
                RaisePropertyChanged("PublishedImg");
            }
        }

        private ImageIndex? _checkInImg;
        public ImageIndex? CheckInImg
        {
            get => _checkInImg;
            set
            {
                _checkInImg = value;
                RaisePropertyChanged("CheckInImg");
            }
        }

        private ImageIndex? _checkOutImg;
        public ImageIndex? CheckOutImg
        {
            get => _checkOutImg;
            set
            {
                _checkOutImg = value;
                RaisePropertyChanged("CheckOutImg");
            }
        }

        private BaseCommand folderListSelected;
        /// <summary>
        /// 文件夹被选中
        /// </summary>
        public BaseCommand tlvFolderList_Selected
        {
            get
            {
                if (folderListSelected == null)
                {
                    // Updates the shared selection from the clicked tree item. A null argument
                    // leaves the selection unchanged.
                    folderListSelected = new BaseCommand(o => {
                        // Both branches assign SelectedDoc and SelectedFolder, so the right-click
                        // handlers always see a consistent pair.
                        if (o != null)
                        {
                            // Selecting a document also selects its parent folder, so
                            // UpdateDocList reopens the tree there.
                            if (o is DocModel)
                            {
                                SelectedDoc = o as DocModel;
                                SelectedFolder = SelectedDoc.ParentFolder;
                            }
                            else
                            {
                                // Any other item is cast with as. An object that is not a
                                // ProFolTreeModel sets SelectedFolder to null.
                                SelectedFolder = o as ProFolTreeModel;
                                SelectedDoc = null;
                            }
                        }

                    }, p => true);
                }
                return folderListSelected;
            }
        }

        /// <summary>
        /// Holds the menu items and project info. As a field initializer it runs before the
        /// constructor body, which fills it.
        /// </summary>
        private ProFolDocTreeModel _default = new ProFolDocTreeModel();
        #endregion

        #region 控件
        private ImageIndex _refreshImage = ImageIndex.Refresh;
        public ImageIndex RefreshImage
        {
            get => _refreshImage;
            set
            {
                _refreshImage = value;
                RaisePropertyChanged("RefreshImage");
            }
        }

        private BaseCommand refreshClick;
        /// <summary>
        /// 刷新
        /// </summary>
        public BaseCommand btnRefresh_Click
        {
            get
            {
                if (refreshClick == null)
                {
                    // Same action as the 刷新 menu entry: a full tree reload from the server.
                    refreshClick = new BaseCommand(o => {
                        UpdateDocList();
                    }, p => true);
                }
                return refreshClick;
            }
        }

        private ImageIndex _searchImage = ImageIndex.Search;
        public ImageIndex SearchImage
        {
            get => _searchImage;
            set
            {
                _searchImage = value;
                RaisePropertyChanged("SearchImage");
            }
        }

        private ImageIndex _workDirectory = ImageIndex.SetWorkDirectory;
        public ImageIndex WorkDirectory
        {
            get => _workDirectory;
            set
            {
                _workDirectory = value;
                RaisePropertyChanged("WorkDirectory");
            }
        }

        private ImageIndex _projectList = ImageIndex.ProjectList;
        public ImageIndex ProjectList
        {
            get => _projectList;
            set
            {
                _projectList = value;
                RaisePropertyChanged("ProjectList");
            }
        }

        private BaseCommand projectListClick;
        /// <summary>
        /// 切换项目
        /// </summary>
        public BaseCommand btnProjectList_Click
        {
            get
            {
                if (projectListClick == null)
                {
                    projectListClick = new BaseCommand(o =>
                    {
                        WindowManager.Register<WinOpenFile>("WinOpenFile");
                        // Opens the project chooser with false. Confirming reloads the tree with
                        // whatever project and folder CurrDocument then holds.
                        if (WindowManager.ShowDialog("WinOpenFile", new OpenFileViewModel(false), null, true) == true)
                        {
                            UpdateDocList();//刷新列表
                        }
                    }, p => true);
                }
                return projectListClick;
            }
        }

        /// <summary>
        /// 文件目录
        /// </summary>
        private string _docFolderPath;
        public string DocFolderPath
        {
            get => _docFolderPath;
            set
            {
                _docFolderPath = value;
                RaisePropertyChanged("DocFolderPath");
            }
        }
        /// <summary>
        /// 文档描述
        /// </summary>
        private string _docDesc;
        /// <summary>
        /// Passed as the check-in description when a publish command checks in the active document.
        /// It is null if never set.
        /// </summary>
        public string DocDesc
        {
            get => _docDesc;
            set
            {
                _docDesc = value;
                RaisePropertyChanged("DocDesc");
            }
        }
        /// <summary>
        /// 文件名
        /// </summary>
        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }
        /// <summary>
        /// 版本
        /// </summary>
        private string _version;
        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }
        /// <summary>
        /// 检出者
        /// </summary>
        private string _checkoutUserName;
        public string CheckoutUserName
        {
            get => _checkoutUserName;
            set
            {
                _checkoutUserName = value;
                RaisePropertyChanged("CheckoutUserName");
            }
        }
        #endregion

        #region 属性

        private Visibility _menuVisibility;
        public Visibility MenuVisibility
        {
            get { return _menuVisibility; }
            set
            {
                // Unlike the other setters here, it skips the assignment and notification when the
                // value does not change.
                if (value == _menuVisibility) return;
                _menuVisibility = value;
                RaisePropertyChanged("MenuVisibility");
            }
        }

        /// <summary>
        /// 搜索关键词
        /// </summary>
        private string _keyString;
        /// <summary>
        /// Read by btnSearch_Click and SearchRec. Leading and trailing spaces are trimmed at match
        /// time.
        /// </summary>
        public string KeyString
        {
            get => _keyString;
            set
            {
                _keyString = value;
                RaisePropertyChanged("KeyString");
            }
        }

        /// <summary>
        /// 递归查找并高亮匹配的文件夹和文档
        /// </summary>
        private void SearchRec(ObservableCollection<ProFolTreeModel> folders)
        {
            // A null collection ends that branch of the recursion, which covers folders with no
            // FolChildren.
            if (folders == null)
            {
                return;
            }
            // Pre-order walk: a folder is reset and collapsed before its documents and subfolders
            // are checked, so a match further down can expand it again. Example: for Root > A > a
            // document containing the keyword, Root and A are collapsed, then the document's match
            // expands A and Root.
            foreach (ProFolTreeModel folder in folders)
            {
                // Every folder is reset, so highlights from an earlier search do not remain.
                folder.Highlight = false;
                folder.IsExpanded = false;
                // A culture-sensitive, case-sensitive IndexOf on the trimmed keyword. A match
                // expands the folder and every ancestor in ParentsInHierarch.
                if (folder.FolderName != null && folder.FolderName.IndexOf(KeyString.Trim()) >= 0)
                {
                    folder.Highlight = true;
                    folder.IsExpanded = true;
                    foreach (ProFolTreeModel parent in folder.ParentsInHierarch)
                    {
                        parent.IsExpanded = true;
                    }
                }
                // Documents are matched on DisplayDocName, and each is un-highlighted first like
                // the folders.
                foreach (DocModel doc in folder.DocChildren)
                {
                    doc.Highlight = false;
                    if (doc.DisplayDocName != null && doc.DisplayDocName.IndexOf(KeyString.Trim()) >= 0)
                    {
                        doc.Highlight = true;
                        // Expands the document's parent folder and all of that folder's ancestors,
                        // so every matching document is visible.
                        doc.ParentFolder.IsExpanded = true;
                        foreach (ProFolTreeModel parent in doc.ParentFolder.ParentsInHierarch)
                        {
                            parent.IsExpanded = true;
                        }
                    }
                }
                // Recurses into subfolders after this folder's own documents are handled.
                SearchRec(folder.FolChildren);
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private BaseCommand searchClick;
        public BaseCommand btnSearch_Click
        {
            get
            {
                if (searchClick == null)
                {
                    searchClick = new BaseCommand(o => {
                        // An empty or whitespace-only keyword does nothing, so the previous
                        // highlights and expansions stay.
                        if (!string.IsNullOrEmpty(KeyString) && KeyString.Trim() != "")
                        {
                            SearchRec(FolderTree);
                        }
                    }, p => true);
                }

                return searchClick;
            }
        }

        /// <summary>
        /// 没有可用项目
        /// </summary>
        private Visibility _noProjGrid = Visibility.Collapsed;
        /// <summary>
        /// Shown when the tree query fails. The constructor and UpdateDocList set it together with
        /// SelTabItemIndex.
        /// </summary>
        public Visibility NoProjGrid
        {
            get => _noProjGrid;
            set
            {
                _noProjGrid = value;
                RaisePropertyChanged("NoProjGrid");
            }
        }
        /// <summary>
        /// 选中的TabItem索引
        /// </summary>
        private int _selTabItemIndex = 1;
        /// <summary>
        /// Defaults to 1, the tree tab. Failed queries switch to 0 and successful reloads switch
        /// back to 1.
        /// </summary>
        public int SelTabItemIndex
        {
            get => _selTabItemIndex;
            set
            {
                _selTabItemIndex = value;
                RaisePropertyChanged("SelTabItemIndex");
            }
        }

        /// <summary>
        /// 加载进度条
        /// </summary>
        private Visibility _showLoading = Visibility.Collapsed;
        /// <summary>
        /// Shown only while UpdateDocList runs its query.
        /// </summary>
        public Visibility ShowLoading
        {
            get => _showLoading;
            set
            {
                _showLoading = value;
                RaisePropertyChanged("ShowLoading");
            }
        }
        #endregion
    }
}
