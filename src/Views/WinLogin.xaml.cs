using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WinLogin : Window
    {
        /// <summary>
        /// Window with no named parts.
        /// </summary>
        public WinLogin()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
