/*
 * Holds the menu items that OpenFileViewModel exposes as DataGridMenuItems.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.OpenFile
{
    class OpenFileModel
    {
        public ObservableCollection<MenuItemObject> MenuItems { get; set; }
    }
}
