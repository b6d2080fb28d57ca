/*
 * Drives a document-open dialog made of a project folder tree, a document list, buttons and a
 * context menu. Selecting a folder sets SelectedFolder and reloads its documents; selecting a
 * document recomputes which of the Open, read-only and Revise buttons are enabled, from the
 * document status, the active document and Program.IsSubstation. Every open path hides the window,
 * calls CheckOutFile with a read-only flag, _fromDialog and a document, then closes with
 * DialogResult true on success, or shows the window again and clears TmpDocument.SelectDoc on
 * failure. Revise first asks for confirmation, checks modify authority, creates a revision on the
 * server and opens that revision.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using System;
using System.Windows;
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;
using NorreNex.WebInterface;
using NorreNex.ViewModel.NewDocment;
using NorreNex.Views;
using System.Threading.Tasks;

namespace NorreNex.ViewModel.OpenFile
{
    /// <summary>
    /// SelectedFolder, RefreshFolder, CheckOutFile, TmpDocument, IsVisible, DialogResult and _base
    /// are inherited; this class overrides SelectedDoc to add its button-state logic.
    /// </summary>
    class OpenFileViewModel : DocumentOperation
    {
        /// <summary>
        /// 资源文件对象
        /// </summary>
        private OpenFileModel _default = new OpenFileModel();

        /// <summary>
        /// 替代宿主的"打开"对话框时为真,所选文件交给宿主对话框打开;否则直接打开
        /// </summary>
        private readonly bool _fromDialog;

        /// <summary>
        /// Starts as Visibility.Visible, the enum's default value.
        /// </summary>
        private Visibility _dataGridMenuVisibility;

        /// <summary>
        /// 数据视图菜单显示
        /// </summary>
        public ObservableCollection<MenuItemObject> DataGridMenuItems
        {
            // The list lives in _default.MenuItems; the constructor fills it directly, so the
            // first list raises no change notification.
            get { return _default.MenuItems; }
            set { _default.MenuItems = value; RaisePropertyChanged("DataGridMenuItems"); }
        }

        public Visibility DataGridMenuVisibility
        {
            get { return _dataGridMenuVisibility; }
            set
            {
                if (value == _dataGridMenuVisibility)
                {
                    return;
                }
                _dataGridMenuVisibility = value; RaisePropertyChanged("DataGridMenuVisibility");
            }
        }

        private BaseCommand dataViewRightClick;
        /// <summary>
        /// Right-click on the list outside any item: only "New document" is enabled, since there is
        /// no document for the other actions.
        /// </summary>
        public BaseCommand tvFolder_PreviewMouseRightButtonDown
        {
            get
            {
                if (dataViewRightClick == null)
                {
                    dataViewRightClick = new BaseCommand(o =>
                    {
                        // Items are matched by their Content caption, so these strings must stay
                        // identical to the ones set in the constructor; separators have no Content
                        // and match no case.
                        foreach (MenuItemObject mo in DataGridMenuItems)
                        {
                            switch (mo.Content)
                            {
                                case "打开":
                                case "以只读方式打开":
                                case "修订":
                                    mo.IsEnabled = false;
                                    break;
                                case "新建文档":
                                    mo.IsEnabled = true; break;
                            }
                        }
                    }, p =>
                    {
                        // The command can always run, so the menu states are updated on every
                        // right-click.
                        return true;
                    });
                }
                return dataViewRightClick;
            }
        }

        BaseCommand itemRightClick;
        /// <summary>
        /// Right-click on a document row; nothing changes when no document is selected.
        /// </summary>
        public BaseCommand tvFolderItem_PreviewMouseRightButtonDown
        {
            get
            {
                if (itemRightClick == null)
                {
                    itemRightClick = new BaseCommand(o =>
                    {
                        if (SelectedDoc != null)
                        {
                            foreach (MenuItemObject mo in DataGridMenuItems)
                            {
                                switch (mo.Content)
                                {
                                    // Open is disabled in substation mode and enabled for an
                                    // unpublished document that is not the active one; in any
                                    // other case IsEnabled keeps the value the previous
                                    // right-click left.
                                    case "打开":
                                        if (Program.IsSubstation == true)
                                        {
                                            mo.IsEnabled = false;
                                        }
                                        else if ((CurrDocument.ActiveDoc == null || SelectedDoc.DocumentId != CurrDocument.ActiveDoc.DocumentId) && SelectedDoc.DocStatus != StatusIndex.Published)
                                        {
                                            mo.IsEnabled = true;
                                        }
                                        break;
                                    case "以只读方式打开":
                                        mo.IsEnabled = true; break;
                                    case "新建文档":
                                        mo.IsEnabled = true; break;
                                    // Only published documents get Revise enabled; the break that
                                    // follows runs for every status, so Revise is never disabled
                                    // here.
                                    case "修订":
                                        if (SelectedDoc.DocStatus == StatusIndex.Published)
                                            mo.IsEnabled = true; break;
                                }
                            }
                        }
                    }, p =>
                    {
                        return true;
                    });
                }
                return itemRightClick;
            }
        }

        BaseCommand tsmiCreateDocClick;
        /// <summary>
        /// Same flow as btnNew_Click; it serves the "New document" menu item.
        /// </summary>
        public BaseCommand tsmiCreateDoc
        {
            get
            {
                if (tsmiCreateDocClick == null)
                {
                    tsmiCreateDocClick = new BaseCommand(o =>
                    {
                        // The new document is created under the folder currently selected in the
                        // tree.
                        NewDocmentViewModel md = new NewDocmentViewModel(SelectedFolder);
                        WindowManager.Register<WinNewDocment>("WinNewDocment");
                        if (WindowManager.ShowDialog("WinNewDocment", md, null, true) == true)
                        {
                            // DialogResult is set before the check-out, so the dialog reports
                            // success even when CheckOutFile then fails and only
                            // TmpDocument.SelectDoc is cleared.
                            DialogResult = true;
                            if (!CheckOutFile(false, _fromDialog, md.SelectedDoc))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return tsmiCreateDocClick;
            }
        }

        BaseCommand tsmiOpenClick;
        public BaseCommand tsmiOpen
        {
            get
            {
                if (tsmiOpenClick == null)
                {
                    // Opens the selected document for editing.
                    tsmiOpenClick = new BaseCommand(o =>
                    {
                        // The window is hidden while CheckOutFile runs and shown again only if it
                        // fails.
                        IsVisible = false;
                        if (CheckOutFile(false, _fromDialog, _base.SelectedDoc))
                        {
                            DialogResult = true;
                        }
                        else
                        {
                            IsVisible = true;
                            TmpDocument.SelectDoc = null;
                        }
                    });
                }
                return tsmiOpenClick;
            }
        }

        BaseCommand tsmiOpenAsReadOnlyClick;
        public BaseCommand tsmiOpenAsReadOnly
        {
            get
            {
                if (tsmiOpenAsReadOnlyClick == null)
                {
                    // Same flow as tsmiOpen, but passes true as the read-only flag.
                    tsmiOpenAsReadOnlyClick = new BaseCommand(o =>
                    {
                        IsVisible = false;
                        if (CheckOutFile(true, _fromDialog, _base.SelectedDoc))
                        {
                            DialogResult = true;
                        }
                        else
                        {
                            IsVisible = true;
                            TmpDocument.SelectDoc = null;
                        }
                    });
                }
                return tsmiOpenAsReadOnlyClick;
            }
        }

        BaseCommand tsmiReviseClick;
        public BaseCommand tsmiRevise
        {
            get
            {
                if (tsmiReviseClick == null)
                {
                    // Revises a published document and opens the new revision for editing.
                    tsmiReviseClick = new BaseCommand(o =>
                    {
                        if (_base.SelectedDoc != null)
                        {
                            // Cancelling the confirmation ends the command with nothing changed.
                            if (MessageBox.Show(SysMsg.IF_REVISE_DOCUMENT(_base.SelectedDoc.DocName), SysMsg.TYPE_PROMPT, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                            {
                                // Checked against OrigId, so the right is tested on the document
                                // lineage rather than on this one version.
                                if (AuthorityController.CheckLoginUserDocumentAuth(_base.SelectedDoc.OrigId, Authority.Modify))
                                {
                                    // This initial object is replaced by the ref argument below;
                                    // the check-out uses the revision returned by the server.
                                    DocModel revisedDoc = new DocModel();
                                    if (DocumentController.DocPublishRevise(_base.SelectedDoc.DocumentId, _base.SelectedDoc.ParentFolder, ref revisedDoc))
                                    {
                                        // Reloads the folder's documents before opening, so the
                                        // list also holds the revision created by the server.
                                        RefreshFolder();

                                        IsVisible = false;
                                        if (CheckOutFile(false, _fromDialog, revisedDoc))
                                        {
                                            DialogResult = true;
                                        }
                                        else
                                        {
                                            IsVisible = true;
                                            TmpDocument.SelectDoc = null;
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                return tsmiReviseClick;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public OpenFileViewModel(bool fromDialog = true)
        {
            // Stored first so that every open command built below passes the same mode to
            // CheckOutFile.
            _fromDialog = fromDialog;
            // 初始化项目树
            InitProFolTree(ProJShowType.ShowAllProject);

            // 各按钮图标加载
            _illustrationImg1 = ImageIndex.Publish;
            // Written to the fields rather than the properties, so no change notification is
            // raised.
            _illustrationImg2 = ImageIndex.CheckIn;
            _illustrationImg3 = ImageIndex.CheckOut;

            // Reading tsmiCreateDoc, tsmiOpen and the other command properties here creates those
            // commands, so each menu item holds the instance that later reads of the property
            // return.
            _default.MenuItems = new ObservableCollection<MenuItemObject>()
            {
                new MenuItemObject()
                {
                    Command = tsmiCreateDoc, Content = "新建文档"
                },
                new MenuItemObject()
                {
                    IsSeparator = true
                },
                new MenuItemObject()
                {
                    Command = tsmiOpen, Content = "打开"
                }, 
                new MenuItemObject()
                {
                    Command = tsmiOpenAsReadOnly, Content = "以只读方式打开"
                },
                new MenuItemObject()
                {
                    IsSeparator = true
                },
                new MenuItemObject()
                {
                    Command = tsmiRevise, Content = "修订"
                }
            };
        }

        /// <summary>
        /// 所选文档对象
        /// </summary>
        public override DocModel SelectedDoc
        {
            // Stored in _base, so the inherited logic and this override share one selected
            // document.
            get { return _base.SelectedDoc; }
            set
            {
                _base.SelectedDoc = value;

                RaisePropertyChanged("SelectedDoc");

                // 首次值设定为null
                if (value != null)
                {
                    // Read-only opening is allowed for any selected document.
                    RdOlBtnEab = true;

                    if (value.DocStatus != StatusIndex.Published)
                    {
                        // The active document cannot be opened again for editing.
                        if (CurrDocument.ActiveDoc == null || (value.DocumentId != CurrDocument.ActiveDoc.DocumentId))
                        {
                            // Example: an unpublished document that is not active gets Open
                            // enabled, unless Program.IsSubstation is true, which disables it.
                            OpBtnEab = !Program.IsSubstation;
                        }
                        else
                        {
                            OpBtnEab = false;
                        }

                        RevBtnEab = false;
                    }
                    else
                    {
                        // A published document cannot be opened for editing, only opened read-only
                        // or revised.
                        OpBtnEab = false;
                        RevBtnEab = true;
                    }
                }
                else
                {
                    // With no document, every document action is disabled.
                    RdOlBtnEab = false;
                    OpBtnEab = false;
                    RevBtnEab = false;
                }
            }
        }

        /// <summary>
        /// 以只读方式打开文件复选框是否被选中
        /// </summary>
        private bool _openReadOnly;
        /// <summary>
        /// Its value becomes the read-only flag that btnOpen_Click passes to CheckOutFile.
        /// </summary>
        public bool OpenReadOnly
        {
            get { return _openReadOnly; }
            set
            {
                if (value == _openReadOnly)
                {
                    return;
                }
                _openReadOnly = value;

                RaisePropertyChanged("OpenReadOnly");
            }
        }

        /// <summary>
        /// 是否取出复选框能选中
        /// </summary>
        private bool _readOnlyCanCheck;
        public bool ReadOnlyCanCheck
        {
            get { return _readOnlyCanCheck; }
            set
            {
                if (value == _readOnlyCanCheck)
                {
                    return;
                }
                _readOnlyCanCheck = value;

                RaisePropertyChanged("ReadOnlyCanCheck");
            }
        }

        /// <summary>
        /// 按钮能否选中
        /// </summary>
        private bool _canSure;
        public bool CanSure
        {
            get { return _canSure; }
            set
            {
                if (value == _canSure)
                {
                    return;
                }
                _canSure = value;

                RaisePropertyChanged("CanSure");
            }
        }

        /// <summary>
        /// Starts hidden; the setter ignores unchanged values.
        /// </summary>
        private Visibility _menuVisibility = Visibility.Hidden;
        public Visibility MenuVisibility
        {
            get { return _menuVisibility; }
            set
            {
                if (value == _menuVisibility)
                {
                    return;
                }
                _menuVisibility = value; RaisePropertyChanged("MenuVisibility");
            }
        }

        /// <summary>
        /// Nullable, so null can leave an icon empty; the constructor assigns one for each of the
        /// three.
        /// </summary>
        private ImageIndex? _illustrationImg1;
        /// <summary>
        /// 图标1
        /// </summary>
        public ImageIndex? IllustrationImg1
        {
            get { return _illustrationImg1; }
            set
            {
                _illustrationImg1 = value;

                RaisePropertyChanged("IllustrationImg1");
            }
        }

        private ImageIndex? _illustrationImg2;
        /// <summary>
        /// 图标2
        /// </summary>
        public ImageIndex? IllustrationImg2
        {
            get { return _illustrationImg2; }
            set
            {
                _illustrationImg2 = value;

                RaisePropertyChanged("IllustrationImg2");
            }
        }

        private ImageIndex? _illustrationImg3;
        /// <summary>
        /// 图标3
        /// </summary>
        public ImageIndex? IllustrationImg3
        {
            get { return _illustrationImg3; }
            set
            {
                _illustrationImg3 = value;

                RaisePropertyChanged("IllustrationImg3");
            }
        }

        private bool _revBtnEab;
        /// <summary>
        /// 修订按钮是否可用
        /// </summary>
        public bool RevBtnEab
        {
            get { return _revBtnEab; }
            set
            {
                _revBtnEab = value;

                RaisePropertyChanged("RevBtnEab");
            }
        }

        private bool _rdOlBtnEab;
        /// <summary>
        /// 复选框是否可用
        /// </summary>
        public bool RdOlBtnEab
        {
            get { return _rdOlBtnEab; }
            set
            {
                _rdOlBtnEab = value;

                RaisePropertyChanged("RdOlBtnEab");
            }
        }

        private bool _opBtnEab;
        /// <summary>
        /// 打开按钮是否可用
        /// </summary>
        public bool OpBtnEab
        {
            get { return _opBtnEab; }
            set
            {
                _opBtnEab = value;

                RaisePropertyChanged("OpBtnEab");
            }
        }

        /// <summary>
        /// Bound to the New button; set each time a folder is selected in the tree.
        /// </summary>
        private bool _newBtnEab;
        /// <summary>
        /// 新建按钮是否可用
        /// </summary>
        public bool NewBtnEab
        {
            get { return _newBtnEab; }
            set
            {
                _newBtnEab = value;

                RaisePropertyChanged("NewBtnEab");
            }
        }

        BaseCommand winLoaded;

        public BaseCommand WinOpenFile_Loaded
        {
            get
            {
                if (winLoaded == null)
                {
                    winLoaded = new BaseCommand(o =>
                    {
                        // The work runs on a thread-pool thread 200 ms after the window's Loaded
                        // command, which returns at once; isFinded is reset before SearchSelFolder
                        // is called with _base.FolderTree.
                        Task.Run(async () =>
                        {
                            await Task.Delay(200);
                            isFinded = false;
                            SearchSelFolder(_base.FolderTree);
                        });
                    });
                }
                return winLoaded;
            }
        }

        BaseCommand mouseDoubleClick;

        /// <summary>
        /// 文档列表双击事件
        /// </summary>
        public BaseCommand dgDocList_MouseDoubleClick
        {
            get
            {
                if (mouseDoubleClick == null)
                {
                    mouseDoubleClick = new BaseCommand(o =>
                    {
                        // The parameter is the double-clicked row's DocModel; a null parameter
                        // does nothing.
                        if (o != null)
                        {
                            // Goes through the setter, so the button states are updated before the
                            // document is opened.
                            SelectedDoc = (DocModel)o;
                            bool readOnly = false;
                            // In substation mode or for a published document editing is not
                            // offered, so the user may only confirm a read-only open.
                            if (Program.IsSubstation || SelectedDoc.DocStatus == StatusIndex.Published)
                            {
                                if (MessageBox.Show("是否以只读方式打开该文档？", SysMsg.TYPE_QUESTION, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                                {
                                    readOnly = true;
                                }
                                else
                                {
                                    // Cancel leaves the window visible and opens nothing.
                                    return;
                                }
                            }
                            IsVisible = false;
                            if (CheckOutFile(readOnly, _fromDialog, SelectedDoc))
                            {
                                DialogResult = true;
                            }
                            else
                            {
                                IsVisible = true;
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return mouseDoubleClick;
            }
        }

        BaseCommand folderListSelected;

        /// <summary>
        /// 项目树选择专业文件夹更改事件
        /// </summary>
        public BaseCommand tlvFolderList_Selected
        {
            get
            {
                if (folderListSelected == null)
                {
                    folderListSelected = new BaseCommand(o =>
                    {
                        if (o != null)
                        {
                            // The parameter is the selected tree node; a null parameter leaves the
                            // current folder and list unchanged.
                            SelectedFolder = (ProFolTreeModel)o;

                            // New is enabled only for a folder whose ModelVolumeCode is null or
                            // empty.
                            NewBtnEab = string.IsNullOrEmpty(SelectedFolder.ModelVolumeCode);

                            // 文件列表的加载
                            RefreshFolder();
                        }
                    });
                }
                return folderListSelected;
            }
        }

        BaseCommand openClick;
        /// <summary>
        /// 打开按钮事件
        /// </summary>
        public BaseCommand btnOpen_Click
        {
            get
            {
                if (openClick == null)
                {
                    openClick = new BaseCommand(o =>
                    {
                        IsVisible = false;
                        // Uses the "open read-only" checkbox value held in _openReadOnly.
                        if (CheckOutFile(_openReadOnly, _fromDialog, SelectedDoc))
                        {

                            DialogResult = true;
                        }
                        else
                        {
                            IsVisible = true;
                            TmpDocument.SelectDoc = null;
                        }
                    });
                }
                return openClick;
            }
        }

        BaseCommand rdOlOpClick;
        /// <summary>
        /// 以只读方式打开复选框命令
        /// </summary>
        public BaseCommand btnRdOlOp_Click
        {
            get
            {
                if (rdOlOpClick == null)
                {
                    rdOlOpClick = new BaseCommand(o =>
                    {
                    });
                }
                return rdOlOpClick;
            }
        }

        BaseCommand reviseClick;

        /// <summary>
        /// 修订按钮事件
        /// </summary>
        public BaseCommand btnRevise_Click
        {
            get
            {
                if (reviseClick == null)
                {
                    reviseClick = new BaseCommand(o =>
                    {
                    });
                }
                return reviseClick;
            }
        }

        BaseCommand newClick;
        /// <summary>
        /// 新建文档命令
        /// </summary>
        public BaseCommand btnNew_Click
        {
            get
            {
                if (newClick == null)
                {
                    newClick = new BaseCommand(o =>
                    {
                        NewDocmentViewModel md = new NewDocmentViewModel(SelectedFolder);
                        WindowManager.Register<WinNewDocment>("WinNewDocment");
                        // Shown modally; only a true result opens the new document.
                        if (WindowManager.ShowDialog("WinNewDocment", md, null, true) == true)
                        {
                            // Set before the check-out, as in tsmiCreateDoc, so a failed
                            // CheckOutFile still closes the dialog with success.
                            DialogResult = true;
                            if (!CheckOutFile(false, _fromDialog, md.SelectedDoc))
                            {
                                TmpDocument.SelectDoc = null;
                            }
                        }
                    });
                }
                return newClick;
            }
        }

        BaseCommand closeClick;
        /// <summary>
        /// 取消按钮事件
        /// </summary>
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // Closes without opening any document.
                        DialogResult = false;
                    });
                }
                return closeClick;
            }
        }
    }
}
