using Bentley.UI.Controls;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinNewDocment.xaml 的交互逻辑
    /// </summary>
    public partial class WinNewDocment : Window
    {
        /// <summary>
        /// tabControl holds one tab with the new-document form: folder, seed, name, description and
        /// version.
        /// </summary>
        public WinNewDocment()
        {
            // The tabControl field is null until this call returns.
            InitializeComponent();
        }
    }
}
