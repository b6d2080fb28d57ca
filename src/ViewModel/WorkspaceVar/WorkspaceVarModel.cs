/*
 * Holds the variable types and the variable values of a workspace as observable collections. The
 * constructor creates both collections empty, so callers can add items to them straight away.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.WorkspaceVar
{
    /// <summary>
    /// 空间变量数据模型
    /// </summary>
    class WorkspaceVarModel
    {
        /// <summary>
        /// 变量类型集合
        /// </summary>
        public ObservableCollection<VariateTypeModel> VariateTypes
        {
            get;
            set;
        }

        /// <summary>
        /// 变量值集合
        /// </summary>
        public ObservableCollection<VariateValueModel> Variates
        {
            get;
            set;
        }

        public WorkspaceVarModel()
        {
            this.VariateTypes = new ObservableCollection<VariateTypeModel>();
            this.Variates = new ObservableCollection<VariateValueModel>();
        }
    }
}
