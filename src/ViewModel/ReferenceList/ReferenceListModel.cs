/*
 * Holds the two lists shown for one document, refDocs and masterDocs. The constructor creates both
 * empty, so neither is null after construction.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.ReferenceList
{
    internal class ReferenceListModel
    {
        public ObservableCollection<DocRefModel> refDocs { get; set; }
        public ObservableCollection<DocModel> masterDocs { get; set; }

        public ReferenceListModel()
        {
            refDocs = new ObservableCollection<DocRefModel>();
            masterDocs = new ObservableCollection<DocModel>();
        }
    }
}
