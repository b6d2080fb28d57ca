/*
 * Backs a create-or-edit workspace dialog: the first constructor starts from a new WorkspaceModel,
 * the second loads an existing one, and the _saveOrUpdate flag set there decides whether OK saves
 * or updates. Type, software version, code and name are read and written straight through
 * _default, while sort stays a string in _sort until OK parses it into OrderId. Each of the four
 * required setters re-evaluates CanSure: it clears CanSure when its own value becomes invalid, and
 * sets it only when the other three are valid as well. Both commands end the dialog by setting
 * DialogResult.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Base;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.NewWorkspace
{
    /// <summary>
    /// Dialog for creating a workspace, or editing one when built from a workspace id. OK is
    /// enabled only when type, software version and code are set and sort is a whole number.
    /// </summary>
    class NewWorkspaceViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds every edited value except sort; in edit mode the load call replaces this instance
        /// through its ref argument.
        /// </summary>
        private WorkspaceModel _default = new WorkspaceModel();

        private ObservableCollection<DictionaryModel> _softwareversionList = new ObservableCollection<DictionaryModel>();

        /// <summary>
        /// True for a new workspace (OK calls SaveWorkspace), false when editing (OK calls
        /// UpdateWorkspace).
        /// </summary>
        private bool _saveOrUpdate;
        /// <summary>
        /// Starts as "0", which parses, so in create mode sort never blocks OK unless the user
        /// changes it.
        /// </summary>
        private string _sort = "0";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="workspaceTypeModel"></param>
        public NewWorkspaceViewModel(DictionaryModel workspaceTypeModel,
            ObservableCollection<DictionaryModel> softwareversionList)
        {
            _softwareversionList = softwareversionList;

            _default.WorkspaceType = workspaceTypeModel;

            // Clearing the version keeps the first required check false, so OK starts disabled
            // even though type and sort are already valid.
            _default.Softwareversion = null;

            _saveOrUpdate = true;

            // Written to the field, not the property, so no CanSure notification is raised here.
            _canSure = false;
        }

        public NewWorkspaceViewModel(string workspaceId,
            ObservableCollection<DictionaryModel> softwareversionList)
        {
            _softwareversionList = softwareversionList;
            // Loads the workspace into _default, replacing the new instance. If loading fails, the
            // fields stay unset and OK stays disabled.
            if (WorkSpaceController.WorkspaceInfo(workspaceId, ref _default))
            {
                // Copies the loaded order into the text field; for example OrderId 12 shows as
                // "12".
                _sort = _default.OrderId.ToString();

                // Swaps the loaded version for the list entry with the same DictionarydataValue,
                // so Softwareversion refers to an object held in SoftwareversionList; with no
                // match the loaded object stays.
                foreach (DictionaryModel dm in _softwareversionList)
                {
                    if (dm.DictionarydataValue == _default.Softwareversion.DictionarydataValue)
                    {
                        _default.Softwareversion = dm;
                        break;
                    }
                }

                // A loaded workspace is taken to be complete, so OK starts enabled without running
                // the setter checks.
                _canSure = true;
            }
            // Set whether or not loading succeeded, so OK always updates in this mode.
            _saveOrUpdate = false;
        }

        /// <summary>
        /// 工作空间类型
        /// </summary>
        public DictionaryModel WorkspaceType
        {
            get { return _default.WorkspaceType; }
            set
            {
                _default.WorkspaceType = value;

                RaisePropertyChanged("WorkspaceType");

                if (value == null)
                {
                    CanSure = false;
                }
                else
                {
                    // Setting a valid value never clears CanSure; it only turns it on once all
                    // four checks pass. Example: type given, version picked, code still empty,
                    // CanSure stays false; typing code "A1" with sort "0" then sets it true in the
                    // WorkspaceCode setter.
                    if (Softwareversion != null && !string.IsNullOrEmpty(WorkspaceCode) && int.TryParse(Sort, out _))
                    {
                        CanSure = true;
                    }
                }
            }
        }

        /// <summary>
        /// 工作空间代码
        /// </summary>
        public string WorkspaceCode
        {
            get { return _default.WorkspaceCode; }
            set
            {
                _default.WorkspaceCode = value;

                RaisePropertyChanged("WorkspaceCode");

                // Both null and "" count as missing.
                if (string.IsNullOrEmpty(value))
                {
                    CanSure = false;
                }
                else
                {
                    if (WorkspaceType != null && Softwareversion != null && int.TryParse(Sort, out _))
                    {
                        CanSure = true;
                    }
                }
            }
        }

        /// <summary>
        /// 软件版本列表
        /// </summary>
        public ObservableCollection<DictionaryModel> SoftwareversionList
        {
            get { return _softwareversionList; }
            set
            {
                _softwareversionList = value;

                RaisePropertyChanged("SoftwareversionList");
            }
        }

        /// <summary>
        /// 所选软件版本
        /// </summary>
        public DictionaryModel Softwareversion
        {
            get { return _default.Softwareversion; }
            set
            {
                _default.Softwareversion = value;

                RaisePropertyChanged("Softwareversion");

                if (value == null)
                {
                    CanSure = false;
                }
                else
                {
                    if (WorkspaceType != null && !string.IsNullOrEmpty(WorkspaceCode) && int.TryParse(Sort, out _))
                    {
                        CanSure = true;
                    }
                }
            }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public string Sort
        {
            get { return _sort; }
            set
            {
                _sort = value;

                RaisePropertyChanged("Sort");

                // Any text that int.TryParse rejects disables OK, such as "", "1.5" or a number
                // beyond the int range.
                if (!int.TryParse(value, out _))
                {
                    CanSure = false;
                }
                else
                {
                    if (WorkspaceType != null && !string.IsNullOrEmpty(WorkspaceCode) && Softwareversion != null)
                    {
                        CanSure = true;
                    }
                }
            }
        }

        /// <summary>
        /// 工作空间名称
        /// </summary>
        public string WorkspaceName
        {
            get { return _default.WorkspaceName; }
            set
            {
                _default.WorkspaceName = value;

                RaisePropertyChanged("WorkspaceName");
            }
        }

        /// <summary>
        /// 确定按钮能否点击
        /// </summary>
        private bool _canSure;
        /// <summary>
        /// The setter ignores unchanged values, so the repeated true and false writes from the four
        /// setters raise a notification only when the value really flips.
        /// </summary>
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

        BaseCommand sureClick;

        /// <summary>
        /// 确定按钮命令
        /// </summary>
        public BaseCommand btnSure_Click
        {
            get
            {
                if (sureClick == null)
                {
                    // Created on the first read of btnSure_Click and reused afterwards.
                    sureClick = new BaseCommand(o =>
                    {
                        // Sort is parsed as a whole number; OK is enabled only when it parses.
                        // Example: "12" gives OrderId 12.
                        _default.OrderId = int.Parse(Sort);
                        if (_saveOrUpdate)
                        {
                            // If the save or update returns false, DialogResult is left unset and
                            // the dialog stays open for another try.
                            if (WorkSpaceController.SaveWorkspace(_default))
                            {
                                DialogResult = true;
                            }
                        }
                        else
                        {
                            if (WorkSpaceController.UpdateWorkspace(_default))
                            {
                                DialogResult = true;
                            }
                        }
                    });

                }
                return sureClick;
            }
        }

        BaseCommand closeClick;

        /// <summary>
        /// 取消按钮命令
        /// </summary>
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // Closes the dialog without calling the controller, so edits made to
                        // _default are not sent.
                        DialogResult = false;
                    });

                }
                return closeClick;
            }
        }
    }
}
