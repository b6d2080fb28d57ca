using Bentley.UI.Controls;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinPublishedFiles.xaml 的交互逻辑
    /// </summary>
    public partial class WinPublishedFiles : Window
    {
        /// <summary>
        /// Version list of a document (check-in, publish or history records) with restore, read-only
        /// view, references and close; the view model sets the title.
        /// </summary>
        public WinPublishedFiles()
        {
            // Loads the markup; it must run before anything else touches the window.
            InitializeComponent();
        }
    }
}
