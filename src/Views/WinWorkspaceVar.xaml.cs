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
        /// Window with no named parts.
        /// </summary>
        public WinWorkspaceVar()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
