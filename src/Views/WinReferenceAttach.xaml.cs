using Bentley.UI.Controls;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceAttach.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceAttach : Window
    {
        /// <summary>
        /// Left column: tabControl with the folder tree. Right column: dgDocList, the buttons that add
        /// the newest or a history version, then dgSelectedDocList with its delete button.
        /// </summary>
        public WinReferenceAttach()
        {
            // Named buttons and grids are null until this call returns.
            InitializeComponent();
        }
    }
}
