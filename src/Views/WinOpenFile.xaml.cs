using Bentley.UI.Controls;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinOpenFile.xaml 的交互逻辑
    /// </summary>
    public partial class WinOpenFile : Window
    {
        /// <summary>
        /// Folder tree on the left; dgDocList sits inside one tab and carries the context menu cm; the
        /// buttons below create, open, open read-only or revise a document.
        /// </summary>
        public WinOpenFile()
        {
            // Named parts are null until this call returns.
            InitializeComponent();
        }
    }
}
