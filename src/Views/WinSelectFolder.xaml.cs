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
        /// Window with no named parts.
        /// </summary>
        public WinSelectFolder()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
