using Bentley.MicroStation.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views.UserXaml
{
    /// <summary>
    /// UsrCtrWorkDir.xaml 的交互逻辑
    /// </summary>
    public partial class UsrCtrWorkDir : UserControl
    {
        /// <summary>
        /// The tvDirs tree of a workspace's result folders (WorkDirs of the host window's view
        /// model); selecting a folder runs tvWkDir_Selected.
        /// </summary>
        public UsrCtrWorkDir()
        {
            // Loads the XAML and assigns tvDirs; any use of tvDirs must come after this call.
            InitializeComponent();
        }
    }
}
