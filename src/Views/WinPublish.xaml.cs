using System.Windows;

namespace NorreNex.Views
{
    /// <summary>
    /// WinPublish.xaml 的交互逻辑
    /// </summary>
    public partial class WinPublish : Window
    {
        /// <summary>
        /// Publish dialog: purpose, notice number, the unit and building codes (shown only when
        /// the view model asks for them) and the description.
        /// </summary>
        public WinPublish()
        {
            InitializeComponent();
        }
    }
}
