using Bentley.UI.Controls;
using NorreNex.Models.MsLib;
using System.Windows;
using System.Windows.Controls;
using BadRequestException = NorreNex.Models.MsLib.BadRequestException;

namespace NorreNex.Views.UserXaml
{
    /// <summary>
    /// UsrCtrFolder.xaml 的交互逻辑
    /// </summary>
    public partial class UsrCtrFolder : UserControl
    {
        /// <summary>
        /// The tvFolder tree carries the context menu cm.
        /// </summary>
        public UsrCtrFolder()
        {
            // tvFolder and cm are null until this call returns.
            InitializeComponent();
        }
    }
}
