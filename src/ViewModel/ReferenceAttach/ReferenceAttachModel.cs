/*
 * Holds the list of documents chosen for reference attachment; the constructor starts the list
 * empty so callers can add to it at once.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;

namespace NorreNex.ViewModel.ReferenceAttach
{
    class ReferenceAttachModel
    {
        public ObservableCollection<DocModel> SelectedDocList { get; set; }

        public ReferenceAttachModel()
        {
            SelectedDocList = new ObservableCollection<DocModel>();
        }
    }
}
