/*
 * Dialog view model for choosing a source document on the server. The tree loads at construction,
 * and choosing a folder reloads its document list. SelectedDoc is marked for the IsValid check, so
 * OK stays invalid until a document is chosen. When the window loads, a background task searches
 * the tree for the folder in CurrDocument.SelectedFolderId. OK and Cancel set DialogResult, which
 * WindowManager uses to close the window.
 */
using System.Threading.Tasks;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.SelectSeed
{
    /// <summary>
    /// 从服务器选择新建文档的源文件,显示在 WinReferenceReattach 窗体中,绑定与 ReferenceReattachViewModel 相同
    /// </summary>
    class SelectSeedViewModel : DocumentOperation
    {
        public SelectSeedViewModel()
        {
            InitProFolTree(ProJShowType.OnlyExpandedSelProject);
        }

        /// <summary>
        /// 所选源文件
        /// </summary>
        [NeedSelectDocCheck]
        public override DocModel SelectedDoc
        {
            get { return base.SelectedDoc; }
            set
            {
                base.SelectedDoc = value;
                // The base setter already raises SelectedDoc and, through BaseViewModel, IsValid;
                // CanSure is a separate name, so it is raised here.
                RaisePropertyChanged("CanSure");
            }
        }

        public bool CanSure
        {
            get { return IsValid; }
        }

        private BaseCommand folderListSelected;
        /// <summary>
        /// 项目树选择文件夹,加载其文档列表
        /// </summary>
        public BaseCommand tlvFolderList_Selected
        {
            get
            {
                if (folderListSelected == null)
                {
                    folderListSelected = new BaseCommand(o =>
                    {
                        // A null parameter is ignored, which keeps the current folder and list.
                        if (o != null)
                        {
                            SelectedFolder = (ProFolTreeModel)o;
                            RefreshFolder();
                        }
                    });
                }
                return folderListSelected;
            }
        }

        private BaseCommand sureClick;
        /// <summary>
        /// 双击文档或确定:选中的文档作为源文件
        /// </summary>
        public BaseCommand dgDocList_MouseDoubleClick
        {
            get
            {
                if (sureClick == null)
                {
                    sureClick = new BaseCommand(o =>
                    {
                        // With no document selected, a double-click or OK does nothing.
                        if (IsValid)
                        {
                            DialogResult = true;
                        }
                    });
                }
                return sureClick;
            }
        }

        public BaseCommand btnAtchNwst_Click
        {
            // Returns the same command instance, so the OK button and a double-click share one
            // action.
            get { return dgDocList_MouseDoubleClick; }
        }

        private BaseCommand winLoaded;
        public BaseCommand Win_Loaded
        {
            get
            {
                if (winLoaded == null)
                {
                    winLoaded = new BaseCommand(o =>
                    {
                        // Runs on a thread-pool thread after a 200 ms wait. isFinded is reset
                        // first so that an earlier finished search does not stop this one at once.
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

        private BaseCommand closeClick;
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        DialogResult = false;
                    });
                }
                return closeClick;
            }
        }
    }
}
