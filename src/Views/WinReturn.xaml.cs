using System.Windows;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReturn.xaml 的交互逻辑
    /// </summary>
    public partial class WinReturn : Window
    {
        /// <summary>
        /// Restore dialog: the reason for restoring a version.
        /// </summary>
        public WinReturn()
        {
            InitializeComponent();
        }
    }
}
