using Bentley.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinWorkSpaceList.xaml 的交互逻辑
    /// </summary>
    public partial class WinWorkSpaceList : Window
    {
        /// <summary>
        /// The workspaces of the chosen classification (dgDocList) and the buttons that create, edit,
        /// delete one or open its result folders and variables.
        /// </summary>
        public WinWorkSpaceList()
        {
            // The dgDocList field is null until this call returns.
            InitializeComponent();
        }
    }
}
