using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinPublishedFiles.xaml 的交互逻辑
    /// </summary>
    public partial class WinPublishedFiles : Window
    {
        /// <summary>
        /// Window with no named parts; InitializeComponent is its only setup.
        /// </summary>
        public WinPublishedFiles()
        {
            // Loads the markup; it must run before anything else touches the window.
            InitializeComponent();
        }
    }
}
