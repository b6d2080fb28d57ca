using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinOpenFile.xaml 的交互逻辑
    /// </summary>
    public partial class WinOpenFile : Window
    {
        /// <summary>
        /// dgDocList sits inside one tab and carries the context menu cm.
        /// </summary>
        public WinOpenFile()
        {
            // btnCancel, tabControl, dgDocList and cm are null until this call returns.
            InitializeComponent();
        }
    }
}
