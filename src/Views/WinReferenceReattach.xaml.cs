using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceReattach.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceReattach : Window
    {
        /// <summary>
        /// Left column: tabControl. Right column: the single dgDocList inside groupBox.
        /// </summary>
        public WinReferenceReattach()
        {
            // Named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
