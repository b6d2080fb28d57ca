using Bentley.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views.UserXaml
{
    /// <summary>
    /// UsrCtrFolder.xaml 的交互逻辑
    /// </summary>
    public partial class UsrCtrFolder : UserControl
    {
        /// <summary>
        /// The project panel: buttons for the commands the menu leaves out, the search box, the
        /// tvFolder tree with the context menu cm, and the selected document's details.
        /// </summary>
        public UsrCtrFolder()
        {
            // tvFolder and cm are null until this call returns.
            InitializeComponent();
        }
    }
}
