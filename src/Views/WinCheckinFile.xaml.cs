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
        /// Check-in dialog: textBox takes the check-in note; the buttons along the bottom check in, release
        /// the lock (btnFree) or cancel.
        /// </summary>
        public WinCheckinFile()
        {
            // btnFree and textBox are null until this call returns.
            InitializeComponent();
        }
    }
}
