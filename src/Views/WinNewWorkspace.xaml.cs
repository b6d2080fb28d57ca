using System.Windows;

namespace NorreNex.Views
{
    /// <summary>
    /// WinNewWorkspace.xaml 的交互逻辑
    /// </summary>
    public partial class WinNewWorkspace : Window
    {
        /// <summary>
        /// New or edited workspace: code, name, software version and sort; OK saves it.
        /// </summary>
        public WinNewWorkspace()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
