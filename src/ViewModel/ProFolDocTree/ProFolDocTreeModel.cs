/*
 * Holds menu items and a ProjectInfo; the constructor sets ProjectInfo to a new ProjectInfoModel,
 * while MenuItems starts null.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.ProFolDocTree
{
    class ProFolDocTreeModel
    {
        public ObservableCollection<MenuItemObject> MenuItems { get; set; }

        public ProjectInfoModel ProjectInfo { get; set; }

        public ProFolDocTreeModel()
        {
            ProjectInfo = new ProjectInfoModel();
        }
    }
}
