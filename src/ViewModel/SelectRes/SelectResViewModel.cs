/*
 * Backs a dialog for picking a file from a workspace's folder tree. The constructor loads the tree
 * for the given workspace, selects the first folder and loads its files. Choosing another tree
 * node through tvWkDir_Selected replaces the file list, which also clears the selected file. The
 * confirm command only sets DialogResult to true and leaves the choice in SelectedWorkDir and
 * SelectedWorkDirFile; cancel sets it to false.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.WorkspaceRes;
using NorreNex.WebInterface;
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.SelectRes
{
    internal class SelectResViewModel : ViewModel.Base.BaseViewModel
    {
        #region 私有变量

        /// <summary>
        /// Reuses the WorkspaceResModel type to hold the folder tree and the current folder's files
        /// behind the bound properties.
        /// </summary>
        private WorkspaceResModel _default = new WorkspaceResModel();
        /// <summary>
        /// Replaced by the constructor argument; only its WorkspaceId is read, to query the folder
        /// tree.
        /// </summary>
        private WorkspaceModel _workspace = new WorkspaceModel();
        private WorkDirModel _selectedWorkDir;
        private WorkDirFileModel _selectedWorkDirFile;
        #endregion
        /// <summary>
        /// 类构造方法
        /// </summary>
        public SelectResViewModel(WorkspaceModel wsModel)
        {
            _workspace = wsModel;
            ObservableCollection<WorkDirModel> wkDirs = new ObservableCollection<WorkDirModel>();
            // If the tree query fails, no folder is preselected and no files are loaded, so
            // SelectedWorkDir stays null.
            if (WorkspacedirController.QueryTree(_workspace.WorkspaceId, ref wkDirs, null))
            {
                _default.WorkDirs = wkDirs;
                // QueryTree returns false for an empty tree, so there is a first folder here.
                _selectedWorkDir = _default.WorkDirs[0];
                ObservableCollection<WorkDirFileModel> wkDirFiles = new ObservableCollection<WorkDirFileModel>();
                // Loads the files of the preselected folder. If this call fails, the constructor
                // leaves WorkDirFiles unassigned.
                if (WorkspacedirfileController.GetWorkDirFiles(this._selectedWorkDir.WorkdirId, ref wkDirFiles))
                {
                    // Writes the model directly, so no change is raised and SelectedWorkDirFile is
                    // not touched; it is still null at this point anyway.
                    _default.WorkDirFiles = wkDirFiles;
                }
            }
        }

        #region 成员
        public ObservableCollection<WorkDirModel> WorkDirs
        {
            get
            {
                return this._default.WorkDirs;
            }
            set
            {
                this._default.WorkDirs = value;
                this.RaisePropertyChanged("WorkDirs");
            }
        }
        public ObservableCollection<WorkDirFileModel> WorkDirFiles
        {
            get
            {
                return this._default.WorkDirFiles;
            }
            set
            {
                this._default.WorkDirFiles = value;
                this.RaisePropertyChanged("WorkDirFiles");
                // A new file list makes the earlier file choice meaningless, so each replacement,
                // including one with null, clears the selected file.
                SelectedWorkDirFile = null;
            }
        }

        public WorkDirModel SelectedWorkDir
        {
            get
            {
                return _selectedWorkDir;
            }
            set
            {
                _selectedWorkDir = value;
                this.RaisePropertyChanged("SelectedWorkDir");
            }
        }

        public WorkDirFileModel SelectedWorkDirFile
        {
            get
            {
                return _selectedWorkDirFile;
            }
            set
            {
                _selectedWorkDirFile = value;
                this.RaisePropertyChanged("SelectedWorkDirFile");
            }
        }
        private bool _canSure;
        public bool CanSure
        {
            get
            {
                return _canSure;
            }
            set
            {
                _canSure = value;
                this.RaisePropertyChanged("CanSure");
            }
        }
        
        #endregion

        #region 事件
        
        /// <summary>
        /// Backing store for the tree selection command; it and the other commands below are built
        /// on first read and reused.
        /// </summary>
        Common.BaseCommand tvSelected { set; get; }
        /// <summary>
        /// 选择目录
        /// </summary>
        public Common.BaseCommand tvWkDir_Selected
        {
            get
            {
                if (tvSelected == null)
                {
                    tvSelected = new Common.BaseCommand(o =>
                    {
                        // A null parameter is ignored, keeping the current folder and its files.
                        if (o != null)
                        {
                            // Clearing first also clears SelectedWorkDirFile. If the load below
                            // fails, no list is left in place of the previous folder's files.
                            WorkDirFiles = null;
                            SelectedWorkDir = (WorkDirModel)o;
                            ObservableCollection<WorkDirFileModel> wkDirFiles = new ObservableCollection<WorkDirFileModel>();
                            // Reads the folder through the property just set, so the query uses
                            // the newly chosen node's id.
                            if (WorkspacedirfileController.GetWorkDirFiles(this.SelectedWorkDir.WorkdirId, ref wkDirFiles))
                            {
                                WorkDirFiles = wkDirFiles;
                            }

                        }
                    }, p => { return true; });
                }
                return tvSelected;
            }
        }
        Common.BaseCommand sureClick { set; get; }
        /// <summary>
        /// 选择 并返回中
        /// </summary>
        public Common.BaseCommand btnSure_Click
        {
            get
            {
                if (sureClick == null)
                {
                    sureClick = new Common.BaseCommand(o =>
                    {
                        // Closes with a positive result. The chosen folder and file stay in
                        // SelectedWorkDir and SelectedWorkDirFile, and the file may be null if no
                        // file row was picked.
                        this.DialogResult = true;
                    });
                }

                return sureClick;
            }
        }
        Common.BaseCommand cancelClick { set; get; }
        /// <summary>
        /// 取消
        /// </summary>
        public Common.BaseCommand btnCancel_Click
        {
            get
            {
                if (cancelClick == null)
                {
                    cancelClick = new Common.BaseCommand(o =>
                    {
                        // Cancel sets DialogResult to false and leaves the current selections as
                        // they are.
                        this.DialogResult = false;
                    });
                }

                return cancelClick;
            }
        }
        #endregion
    }
}
