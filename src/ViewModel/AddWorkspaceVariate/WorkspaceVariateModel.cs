/*
 * Plain data holder with no change notification: one selected software version, observable lists
 * of variate types, variates, operation types, editing modes and display values, and a single
 * variate value string.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.AddWorkspaceVariate
{
    public class WorkspaceVariateModel
    {
        public DictionaryModel Softwareversion { get; set; }

        public ObservableCollection<VariateTypeModel> VariateTypes { get; set; }

        public ObservableCollection<VariateModel> Variates { set; get; }

        public ObservableCollection<DictionaryModel> OperationTypes { get; set; }

        public ObservableCollection<DictionaryModel> EditingModes { get; set; }

        public string VariateValue { get; set; }

        public ObservableCollection<string> DisplayVatiateValue { get; set; }
    }
}
