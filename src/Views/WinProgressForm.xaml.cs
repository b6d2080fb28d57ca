using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinProgressForm.xaml 的交互逻辑
    /// </summary>
    public partial class WinProgressForm : Window
    {
        /// <summary>
        /// Progress message over a progress bar; the view model closes it when the job ends.
        /// </summary>
        public WinProgressForm()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }
    }
}
