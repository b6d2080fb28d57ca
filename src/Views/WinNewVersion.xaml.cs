/*
 * Code-behind for a WPF window; its constructor only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinNewVersion.xaml 的交互逻辑
    /// </summary>
    public partial class WinNewVersion : Window
    {
        public WinNewVersion()
        {
            InitializeComponent();
        }
    }
}
