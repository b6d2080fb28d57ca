/*
 * Backs the variables dialog of one workspace. The constructor asks WorkSpaceController for that
 * workspace's variable types and selects the first, and the VariateType setter loads that type's
 * values through QueryVariates. Both lists live in the WorkspaceVarModel held in _default and are
 * exposed through VariateTypes and Variates. The delete command removes the selected value by
 * workspace id and variable id, then reloads.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.WorkspaceVar
{
    /// <summary>
    /// 工作空间变量：变量类型，所选类型的变量值，删除变量值
    /// </summary>
    internal class WorkspaceVarViewModel : Base.BaseViewModel
    {
        private WorkspaceVarModel _default = new WorkspaceVarModel();
        private string _workspaceId;
        private VariateTypeModel _variateType;
        private VariateValueModel _selectedVariate;

        /// <summary>
        /// 读取工作空间的变量类型，显示第一个类型的变量值
        /// </summary>
        public WorkspaceVarViewModel(string workspaceId)
        {
            _workspaceId = workspaceId;
            // Passed by ref through a local: if the controller assigns a new collection, only the
            // local changes, so VariateTypes keeps returning the model's collection while the
            // first type is read from the local.
            ObservableCollection<VariateTypeModel> variateTypes = _default.VariateTypes;
            // On false, VariateType stays null and no query runs; a true result needs at least one
            // type, since [0] is read with no count check.
            if (WorkSpaceController.GetVariateTypeByWorkspaceId(workspaceId, ref variateTypes))
            {
                VariateType = variateTypes[0];
            }
        }

        #region 成员

        /// <summary>
        /// 变量类型
        /// </summary>
        public ObservableCollection<VariateTypeModel> VariateTypes
        {
            get { return _default.VariateTypes; }
        }

        /// <summary>
        /// 所选变量类型，改变时重新查询变量值
        /// </summary>
        public VariateTypeModel VariateType
        {
            get { return _variateType; }
            set
            {
                _variateType = value;
                RaisePropertyChanged("VariateType");
                // Every assignment reloads, including setting the same type again.
                QueryVariates();
            }
        }

        /// <summary>
        /// 所选类型的变量值
        /// </summary>
        public ObservableCollection<VariateValueModel> Variates
        {
            get { return _default.Variates; }
            set
            {
                _default.Variates = value;
                RaisePropertyChanged("Variates");
            }
        }

        /// <summary>
        /// 所选变量值
        /// </summary>
        public VariateValueModel SelectedVariate
        {
            get { return _selectedVariate; }
            set
            {
                _selectedVariate = value;
                RaisePropertyChanged("SelectedVariate");
            }
        }

        #endregion

        #region 事件

        Common.BaseCommand deleteClick;
        /// <summary>
        /// 删除变量值
        /// </summary>
        public Common.BaseCommand btnDelete_Click
        {
            get
            {
                if (deleteClick == null)
                {
                    deleteClick = new Common.BaseCommand(o =>
                    {
                        // Short-circuits: without a selection the controller is not called, and
                        // the list reloads only when the delete returns true; unlike the workspace
                        // list, there is no confirmation prompt.
                        if (SelectedVariate != null
                            && WorkspacevariatevalueController.DeleteWorkspaceVariateValue(_workspaceId, SelectedVariate.VariateId))
                        {
                            QueryVariates();
                        }
                    });
                }
                return deleteClick;
            }
        }

        #endregion

        /// <summary>
        /// 查询所选类型的变量值
        /// </summary>
        private void QueryVariates()
        {
            // Assigning through Variates replaces the model's list and raises the notification; a
            // null type leaves the new list empty.
            ObservableCollection<VariateValueModel> variates = new ObservableCollection<VariateValueModel>();
            if (VariateType != null)
            {
                // Keyed by the workspace id kept from the constructor and the selected type's
                // VariateType value.
                WorkspacevariatevalueController.GetWorkspaceVariateValues(_workspaceId, VariateType.VariateType, ref variates);
            }
            Variates = variates;
        }
    }
}
