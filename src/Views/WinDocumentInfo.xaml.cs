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
        /// Read-only list of the document's properties with a close button.
        /// </summary>
        public WinDocumentInfo()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
