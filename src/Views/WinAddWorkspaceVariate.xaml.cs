/*
 * Code-behind for a WPF window; its constructor only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinAddWorkspaceVariate.xaml 的交互逻辑
    /// </summary>
    public partial class WinAddWorkspaceVariate : Window
    {
        public WinAddWorkspaceVariate()
        {
            InitializeComponent();
        }
    }
}
