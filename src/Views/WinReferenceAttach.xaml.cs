using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using NorreNex.Views.UserXaml;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceAttach.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceAttach : Window
    {
        /// <summary>
        /// Left column: tabControl. Right column: two grids stacked, dgDocList over
        /// dgSelectedDocList.
        /// </summary>
        public WinReferenceAttach()
        {
            // Named buttons and grids are null until this call returns.
            InitializeComponent();
        }
    }
}
