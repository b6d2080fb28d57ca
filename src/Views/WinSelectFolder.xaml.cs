using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinSelectFolder.xaml 的交互逻辑
    /// </summary>
    public partial class WinSelectFolder : Window
    { 
        /// <summary>
        /// Folder tree to pick the target folder of a new document, with OK and cancel.
        /// </summary>
        public WinSelectFolder()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
