/*
 * Checks that double-clicking an empty area of the project list leaves the dialog result unset,
 * after a domain sign-in that fills the list.
 */
using NorreNex.ViewModel.ProjectList;
using Xunit;

namespace NorreNex.Tests
{
    public class DialogTests
    {
        public DialogTests()
        {
            Install.Login();
        }

        [Fact]
        public void DoubleClickOnAnEmptyAreaOfTheProjectListIsIgnored()
        {
            var projects = new ProjectListViewModel();
            Assert.NotEmpty(projects.ProjectInfos);

            projects.dgDocList_MouseDoubleClick.Execute(null);

            Assert.Null(projects.DialogResult);
        }
    }
}
