using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinRenameDocument.xaml 的交互逻辑
    /// </summary>
    public partial class WinRenameDocument : Window
    {
        /// <summary>
        /// Window with no named parts.
        /// </summary>
        public WinRenameDocument()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
