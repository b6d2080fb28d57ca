/*
 * Loads, for the document id passed to the constructor, its reference entries and master documents
 * through DocumentRefController. It exposes them as RefDocs and MasterDocs for binding. The two
 * loads are independent: one can fail and leave its list empty while the other still fills. Both
 * setters write through to the model and raise the outer property names.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.ReferenceList
{
    internal class ReferenceListViewModel: ViewModel.Base.BaseViewModel
    {
        private ReferenceListModel _default = new ReferenceListModel();

        public ReferenceListViewModel(string docId)
        {
            ObservableCollection<DocRefModel> refDocs = new ObservableCollection<DocRefModel>();
            ObservableCollection<DocModel> masterDocs = new ObservableCollection<DocModel>();
            // A failed call keeps the model's empty collection, so the bound list shows nothing
            // rather than a null source.
            if (WebInterface.DocumentRefController.GetRefInfoList(docId, ref refDocs))
            {
                _default.refDocs = refDocs;
            }
            // Runs whether or not the reference load succeeded.
            if (WebInterface.DocumentRefController.GetMasterInfoList(docId, ref masterDocs))
            {
                _default.masterDocs = masterDocs;
            }
        }
        public ObservableCollection<DocRefModel> RefDocs
        {
            get
            {
                return this._default.refDocs;
            }
            set
            {
                this._default.refDocs = value;
                this.RaisePropertyChanged("RefDocs");
            }
        }

        public ObservableCollection<DocModel> MasterDocs
        {
            get
            {
                return this._default.masterDocs;
            }
            set
            {
                this._default.masterDocs = value;
                this.RaisePropertyChanged("MasterDocs");
            }
        }
    }
}
