using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinNewDocment.xaml 的交互逻辑
    /// </summary>
    public partial class WinNewDocment : Window
    {
        /// <summary>
        /// Its only named part is tabControl, which starts with no tabs.
        /// </summary>
        public WinNewDocment()
        {
            // The tabControl field is null until this call returns.
            InitializeComponent();
        }
    }
}
