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
        /// Name, description and an optional replacement file for the document.
        /// </summary>
        public WinRenameDocument()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
