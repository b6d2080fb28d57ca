/*
 * Backs a project-picking dialog. The constructor loads projects through ProjectController.Page
 * into the model, and the grid binds to ProjectInfos and SelectedProject. Choosing a row turns
 * CanSure on. A double click or the confirm command copies the selected project's id into
 * CurrDocument.SelectedProjectId and then sets DialogResult to true. Cancel only sets DialogResult
 * to false. All three commands are built lazily on first access and reused afterwards.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;
using System.Windows;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.ProjectList
{
    internal class ProjectListViewModel : ViewModel.Base.BaseViewModel
    {
        /// <summary>
        /// Starts with an empty collection, so ProjectInfos is a usable list even when the load in
        /// the constructor fails.
        /// </summary>
        private ProjectListModel _default = new ProjectListModel();
        private ProjectInfoModel _selectedProject;
        private bool _canSure;
        
        public ProjectListViewModel()
        {
            // Page fills this collection through ref and reports success; on false the model's
            // empty list is kept and the dialog shows no rows.
            ObservableCollection<ProjectInfoModel> prjInfos = new ObservableCollection<ProjectInfoModel>();
            if (WebInterface.ProjectController.Page(ref prjInfos))
            {
                _default.ProjectInfos = prjInfos;
            }
        }
        public ObservableCollection<ProjectInfoModel> ProjectInfos
        {
            get
            {
                return this._default.ProjectInfos;
            }
            set
            {
                this._default.ProjectInfos = value;
                // Raised under the outer property name, because bindings watch ProjectInfos here
                // and not the model's property.
                this.RaisePropertyChanged("ProjectInfos");
            }
        }

        public ProjectInfoModel SelectedProject
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                _selectedProject = value;
                this.RaisePropertyChanged("SelectedProject");
                // The confirm button follows the selection: any selected row enables it, and null,
                // as when a row is deselected, disables it.
                CanSure = value == null ? false : true;
            }
        }
        public bool CanSure
        {
            get
            {
                return _canSure;
            }
            set
            {
                // Skips the notification when nothing changed, since SelectedProject assigns
                // CanSure on every selection change.
                if (value == _canSure)
                    return;
                _canSure = value;
                this.RaisePropertyChanged("CanSure");
            }
        }
        /// <summary>
        /// Backing store for the double-click command; it stays null until
        /// dgDocList_MouseDoubleClick is first read.
        /// </summary>
        Common.BaseCommand mouseDoubleClick { set; get; }
        /// <summary>
        /// 鼠标双击事件
        /// </summary>
        public Common.BaseCommand dgDocList_MouseDoubleClick
        {
            get
            {
                if (mouseDoubleClick == null)
                {
                    mouseDoubleClick = new Common.BaseCommand(o =>
                    {
                        // A double click on an empty area leaves SelectedProject null and is
                        // ignored. The chosen project is stored globally before the dialog closes.
                        if (SelectedProject == null)
                        {
                            return;
                        }
                        CurrDocument.SelectedProjectId = SelectedProject.ProjectId;
                        this.DialogResult = true;
                    });
                }

                return mouseDoubleClick;
            }
        }
        /// <summary>
        /// Backing store for the confirm command, created on first read of btnSure_Click.
        /// </summary>
        Common.BaseCommand sureClick { set; get; }
        /// <summary>
        /// 确定
        /// </summary>
        public Common.BaseCommand btnSure_Click
        {
            get
            {
                if (sureClick == null)
                {
                    sureClick = new Common.BaseCommand(o =>
                    {
                        // Same outcome as the double click: the id is stored first and
                        // DialogResult is set after it.
                        CurrDocument.SelectedProjectId = SelectedProject.ProjectId;
                        this.DialogResult = true;
                    });
                }

                return sureClick;
            }
        }
        Common.BaseCommand closeClick { set; get; }

        /// <summary>
        /// 取消
        /// </summary>
        public Common.BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new Common.BaseCommand(o =>
                    {
                        // Cancel leaves CurrDocument.SelectedProjectId untouched and only sets
                        // DialogResult to false.
                        this.DialogResult = false;
                    });
                }

                return closeClick;
            }
        }

    }
}
