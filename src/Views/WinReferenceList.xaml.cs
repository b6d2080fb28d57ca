using NorreNex.Models.MsLib;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceList.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceList : Window
    {
        /// <summary>
        /// Holds a single named TabControl, which stays empty until code adds tabs.
        /// </summary>
        public WinReferenceList()
        {
            // The tabControl field is null until this call returns.
            InitializeComponent();
        }
    }
}
