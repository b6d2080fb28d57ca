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
        /// Result folders of a workspace (UsrCtrWorkDir) and the files of the selected folder; OK
        /// returns the selected file.
        /// </summary>
        public WinSelectRes()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
