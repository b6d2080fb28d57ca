/*
 * Exercises the workspace administration view models against the server. The constructor logs in,
 * and xUnit builds a new instance for each test, so every test starts logged in. The first test
 * creates, edits and deletes a workspace by building the dialog view models directly, then
 * re-queries the list after each step. The other tests check that a fractional sort keeps OK
 * disabled, and that deleting a variable value also removes it from the server.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.NewWorkspace;
using NorreNex.ViewModel.WorkSpaceList;
using NorreNex.ViewModel.WorkspaceVar;
using NorreNex.WebInterface;
using Xunit;

namespace NorreNex.Tests
{
    public class WorkspaceAdminTests
    {
        public WorkspaceAdminTests()
        {
            Install.Login();
        }

        [Fact]
        public void WorkspaceCreatedEditedAndDeletedFromTheListShowsInItsClassification()
        {
            var list = new WorkSpaceListViewModel();
            // The list starts on the "WC01" classification, and the new workspace is created in
            // it.
            Assert.Equal("WC01", list.WorkspaceType.DictionarydataValue);
            // The list's add/edit commands open WPF windows: build their view models as the commands do.
            var software = (ObservableCollection<DictionaryModel>)typeof(WorkSpaceListViewModel)
                .GetField("_softwareversionList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            var create = new NewWorkspaceViewModel(list.WorkspaceType, software) { WorkspaceCode = "TST01", WorkspaceName = "测试空间", Sort = "7" };
            // Code, name and sort are set, but OK stays disabled until a software version is
            // chosen.
            Assert.False(create.CanSure);
            create.Softwareversion = software.First(s => s.DictionarydataValue == "SC02");
            Assert.True(create.CanSure);
            create.btnSure_Click.Execute(null);
            // Executing the OK command saves the workspace and closes the dialog with a true
            // result.
            Assert.True(create.DialogResult);

            // Reassigning the same value runs the setter, which reloads Workspaces.
            list.WorkspaceType = list.WorkspaceType; // the list re-queries after the dialog's OK
            WorkspaceModel saved = Assert.Single(list.Workspaces, w => w.WorkspaceCode == "TST01");
            // The text Sort "7" is stored as OrderId 7.
            Assert.Equal(("测试空间", "SC02", 7), (saved.WorkspaceName, saved.Softwareversion.DictionarydataValue, saved.OrderId.Value));

            var edit = new NewWorkspaceViewModel(saved.WorkspaceId, software);
            // The edit view model picks the matching instance from the passed list instead of
            // creating a new one.
            Assert.Same(software.First(s => s.DictionarydataValue == "SC02"), edit.Softwareversion);
            // OrderId 7 is shown again as the text "7".
            Assert.Equal("7", edit.Sort);
            edit.WorkspaceName = "改名空间";
            edit.btnSure_Click.Execute(null);
            list.WorkspaceType = list.WorkspaceType;
            Assert.Equal("改名空间", Assert.Single(list.Workspaces, w => w.WorkspaceCode == "TST01").WorkspaceName);

            // The delete command asks in a WPF box first, then calls this and re-queries.
            Assert.True(WorkSpaceController.DeleteWorkspace(saved.WorkspaceId));
            list.WorkspaceType = list.WorkspaceType;
            Assert.DoesNotContain(list.Workspaces, w => w.WorkspaceCode == "TST01");
        }

        [Fact]
        public void WorkspaceSortThatIsNoWholeNumberKeepsOkDisabled()
        {
            var software = new ObservableCollection<DictionaryModel> { new DictionaryModel { DictionarydataValue = "SC02" } };
            var create = new NewWorkspaceViewModel(new DictionaryModel { DictionarydataValue = "WC01" }, software) { WorkspaceCode = "TST02", Sort = "1.5" };
            create.Softwareversion = software[0];
            Assert.False(create.CanSure);
        }

        [Fact]
        public void VariableValueDeletedInTheVariablesWindowIsGoneFromTheServer()
        {
            var vars = new WorkspaceVarViewModel("ws003");
            Assert.Equal("MS_CONFIG", vars.VariateType.VariateType);
            vars.SelectedVariate = Assert.Single(vars.Variates, v => v.VariateId == "v001");

            vars.btnDelete_Click.Execute(null);

            // The local list is emptied first; the fresh collection below, filled by the server
            // query, confirms the server-side delete.
            Assert.Empty(vars.Variates);
            var left = new ObservableCollection<VariateValueModel>();
            WorkspacevariatevalueController.GetWorkspaceVariateValues("ws003", "MS_CONFIG", ref left);
            Assert.Empty(left);
        }
    }
}
