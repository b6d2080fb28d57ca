using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinWorkspaceRes.xaml 的交互逻辑
    /// </summary>
    public partial class WinWorkspaceRes : Window
    {
        /// <summary>
        /// Result folders of a workspace (UsrCtrWorkDir) and the files of the selected folder; files
        /// dropped on either are uploaded.
        /// </summary>
        public WinWorkspaceRes()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
