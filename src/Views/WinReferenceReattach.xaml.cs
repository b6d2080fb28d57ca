using Bentley.UI.Controls;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceReattach.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceReattach : Window
    {
        /// <summary>
        /// Left column: tabControl with the folder tree. Right column: the single dgDocList inside
        /// groupBox; the buttons below reference the newest or a history version. Also shown as the
        /// seed picker (key "WinSelectSeed").
        /// </summary>
        public WinReferenceReattach()
        {
            // Named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
