/*
 * Holds the list of projects offered for picking; the constructor creates it as an empty
 * observable collection.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.ProjectList
{
    internal class ProjectListModel
    {
        public ObservableCollection<ProjectInfoModel> ProjectInfos{ get; set; }

        public ProjectListModel()
        {
            ProjectInfos = new ObservableCollection<ProjectInfoModel>();
        }

    }
}
