using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinCheckinFile.xaml 的交互逻辑
    /// </summary>
    public partial class WinCheckinFile : Window
    {
        /// <summary>
        /// Check-in dialog: btnFree is docked along the bottom edge and textBox fills the rest.
        /// </summary>
        public WinCheckinFile()
        {
            // btnFree and textBox are null until this call returns.
            InitializeComponent();
        }
    }
}
