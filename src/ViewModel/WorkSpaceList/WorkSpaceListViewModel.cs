/*
 * Backs the workspace list window. The constructor loads the category and software-version lists
 * through DictionaryController and selects the first category, whose setter runs QueryWorkspaces
 * to load that category's workspaces. The add, edit, delete, results and variables commands act on
 * the selected category or workspace. To show a dialog, each one registers a window type under a
 * name with WindowManager and then shows it modally. A confirmed add or edit dialog and a
 * successful delete end in QueryWorkspaces, which swaps a fresh collection into Workspaces so
 * bindings get a change notification.
 */
using System.Collections.ObjectModel;
using System.Windows;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.NewWorkspace;
using NorreNex.ViewModel.WorkspaceRes;
using NorreNex.ViewModel.WorkspaceVar;
using NorreNex.Views;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.WorkSpaceList
{
    /// <summary>
    /// 工作空间列表：按分类查询工作空间，新建、修改、删除，打开成果目录和变量
    /// </summary>
    internal class WorkSpaceListViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Filled by ref in the constructor, so the query may replace this instance; WorkspaceTypes
        /// has no setter or notification, so the view gets whatever this field holds once
        /// construction ends.
        /// </summary>
        private ObservableCollection<DictionaryModel> _workspaceTypes = new ObservableCollection<DictionaryModel>();
        /// <summary>
        /// Not exposed to the view; loaded once here and handed to every add or edit dialog model.
        /// </summary>
        private ObservableCollection<DictionaryModel> _softwareversionList = new ObservableCollection<DictionaryModel>();
        private ObservableCollection<WorkspaceModel> _workspaces = new ObservableCollection<WorkspaceModel>();
        private DictionaryModel _workspaceType;
        private WorkspaceModel _selectedWorkspace;

        /// <summary>
        /// 读取工作空间分类和软件版本，显示第一个分类的工作空间
        /// </summary>
        public WorkSpaceListViewModel()
        {
            DictionaryController.QueryDicNameByDicCode(DictionaryController.DicCode.WorkspaceType, ref _workspaceTypes);
            DictionaryController.QueryDicNameByDicCode(DictionaryController.DicCode.Software, ref _softwareversionList);
            // With no categories the setter never runs, so WorkspaceType stays null and Workspaces
            // stays the empty collection from its initializer.
            if (_workspaceTypes.Count > 0)
            {
                // Assigning the property rather than the field is what triggers the first
                // QueryWorkspaces call.
                WorkspaceType = _workspaceTypes[0];
            }
        }

        #region 成员

        /// <summary>
        /// 工作空间分类
        /// </summary>
        public ObservableCollection<DictionaryModel> WorkspaceTypes
        {
            get { return _workspaceTypes; }
        }

        /// <summary>
        /// 所选分类，改变时重新查询
        /// </summary>
        public DictionaryModel WorkspaceType
        {
            get { return _workspaceType; }
            set
            {
                _workspaceType = value;
                RaisePropertyChanged("WorkspaceType");
                // Runs on every assignment, even of the same category, and reloads synchronously;
                // a null category gives an empty list.
                QueryWorkspaces();
            }
        }

        /// <summary>
        /// 所选分类的工作空间
        /// </summary>
        public ObservableCollection<WorkspaceModel> Workspaces
        {
            get { return _workspaces; }
            set
            {
                _workspaces = value;
                RaisePropertyChanged("Workspaces");
            }
        }

        /// <summary>
        /// 所选工作空间
        /// </summary>
        public WorkspaceModel SelectedWorkspace
        {
            get { return _selectedWorkspace; }
            set
            {
                _selectedWorkspace = value;
                RaisePropertyChanged("SelectedWorkspace");
            }
        }

        #endregion

        #region 事件

        Common.BaseCommand addClick;
        /// <summary>
        /// 新建工作空间
        /// </summary>
        public Common.BaseCommand btnAdd_Click
        {
            get
            {
                // Each command is built once on first get and then returned from its cached field.
                if (addClick == null)
                {
                    addClick = new Common.BaseCommand(o =>
                    {
                        // The new workspace goes under the current category, which is still null
                        // if no categories were loaded.
                        ShowNewWorkspace(new NewWorkspaceViewModel(WorkspaceType, _softwareversionList));
                    });
                }
                return addClick;
            }
        }

        Common.BaseCommand editClick;
        /// <summary>
        /// 修改工作空间
        /// </summary>
        public Common.BaseCommand btnEdit_Click
        {
            get
            {
                if (editClick == null)
                {
                    editClick = new Common.BaseCommand(o =>
                    {
                        // Without a selection nothing happens; edit passes the workspace id, not
                        // the model, to the dialog model.
                        if (SelectedWorkspace != null)
                        {
                            ShowNewWorkspace(new NewWorkspaceViewModel(SelectedWorkspace.WorkspaceId, _softwareversionList));
                        }
                    });
                }
                return editClick;
            }
        }

        Common.BaseCommand deleteClick;
        /// <summary>
        /// 删除工作空间
        /// </summary>
        public Common.BaseCommand btnDelete_Click
        {
            get
            {
                if (deleteClick == null)
                {
                    deleteClick = new Common.BaseCommand(o =>
                    {
                        // The && chain short-circuits: no selection skips the prompt, Cancel skips
                        // DeleteWorkspace, and the list reloads only when the delete returns true,
                        // so a failed delete leaves it as it was.
                        if (SelectedWorkspace != null
                            && MessageBox.Show(SysMsg.IF_DELETE_WORKSPACE(SelectedWorkspace.WorkspaceName), SysMsg.TYPE_QUESTION,
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK
                            && WorkSpaceController.DeleteWorkspace(SelectedWorkspace.WorkspaceId))
                        {
                            QueryWorkspaces();
                        }
                    });
                }
                return deleteClick;
            }
        }

        Common.BaseCommand resClick;
        /// <summary>
        /// 成果目录
        /// </summary>
        public Common.BaseCommand btnRes_Click
        {
            get
            {
                if (resClick == null)
                {
                    resClick = new Common.BaseCommand(o =>
                    {
                        if (SelectedWorkspace != null)
                        {
                            WindowManager.Register<WinWorkspaceRes>("WinWorkspaceRes");
                            // The dialog result is ignored, so the list is not reloaded after it
                            // closes.
                            WindowManager.ShowDialog("WinWorkspaceRes", new WorkspaceResViewModel(SelectedWorkspace));
                        }
                    });
                }
                return resClick;
            }
        }

        Common.BaseCommand varClick;
        /// <summary>
        /// 工作空间变量
        /// </summary>
        public Common.BaseCommand btnVar_Click
        {
            get
            {
                if (varClick == null)
                {
                    varClick = new Common.BaseCommand(o =>
                    {
                        if (SelectedWorkspace != null)
                        {
                            WindowManager.Register<WinWorkspaceVar>("WinWorkspaceVar");
                            // Only WorkspaceId is passed here, while the results dialog receives
                            // the whole selected model; this result is ignored too.
                            WindowManager.ShowDialog("WinWorkspaceVar", new WorkspaceVarViewModel(SelectedWorkspace.WorkspaceId));
                        }
                    });
                }
                return varClick;
            }
        }

        #endregion

        #region 函数

        /// <summary>
        /// 查询所选分类的工作空间
        /// </summary>
        private void QueryWorkspaces()
        {
            // A new collection is built rather than clearing the old one, and it is assigned even
            // when the category is null, so the previous workspaces always disappear.
            ObservableCollection<WorkspaceModel> workspaces = new ObservableCollection<WorkspaceModel>();
            if (WorkspaceType != null)
            {
                // The category's DictionarydataValue is the key of the query, which fills the
                // local collection by ref.
                WorkSpaceController.QueryWorkspaceList(WorkspaceType.DictionarydataValue, ref workspaces);
            }
            Workspaces = workspaces;
        }

        /// <summary>
        /// 显示新建/修改窗体，确定后重新查询
        /// </summary>
        private void ShowNewWorkspace(NewWorkspaceViewModel vm)
        {
            WindowManager.Register<WinNewWorkspace>("WinNewWorkspace");
            // Compared with == true, so only a true result reloads; false or null leaves the list
            // unchanged.
            if (WindowManager.ShowDialog("WinNewWorkspace", vm) == true)
            {
                QueryWorkspaces();
            }
        }

        #endregion
    }
}
