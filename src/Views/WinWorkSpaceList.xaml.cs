using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views
{
    /// <summary>
    /// WinWorkSpaceList.xaml 的交互逻辑
    /// </summary>
    public partial class WinWorkSpaceList : Window
    {
        /// <summary>
        /// Its only named part is dgDocList, which fills the whole window.
        /// </summary>
        public WinWorkSpaceList()
        {
            // The dgDocList field is null until this call returns.
            InitializeComponent();
        }
    }
}
