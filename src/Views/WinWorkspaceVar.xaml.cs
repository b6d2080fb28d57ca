using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinWorkspaceVar.xaml 的交互逻辑
    /// </summary>
    public partial class WinWorkspaceVar : Window
    {
        /// <summary>
        /// The variable types of a workspace and the values of the chosen type; a value can be deleted.
        /// </summary>
        public WinWorkspaceVar()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
