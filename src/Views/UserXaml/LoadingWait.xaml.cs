using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views.UserXaml
{
    /// <summary>
    /// LoadingWait.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        /// <summary>
        /// Wait indicator: Text over a running bar over Tip (a LoadingWaitViewModel as data context).
        /// </summary>
        public LoadingWait()
        {
            // Loads the markup; it must run before the control is used.
            InitializeComponent();
        }
    }
}
