using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinSelectRes.xaml 的交互逻辑
    /// </summary>
    public partial class WinSelectRes : Window
    {
        /// <summary>
        /// Window with no named parts.
        /// </summary>
        public WinSelectRes()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
