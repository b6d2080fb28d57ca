using System.Windows;
using System.Windows.Controls;


namespace NorreNex.Views
{
    /// <summary>
    /// WinDocumentInfo.xaml 的交互逻辑
    /// </summary>
    public partial class WinDocumentInfo : Window
    {
        /// <summary>
        /// Window with no named parts.
        /// </summary>
        public WinDocumentInfo()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
