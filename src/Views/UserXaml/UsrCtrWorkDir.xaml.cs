using Bentley.MicroStation.InteropServices;
using NorreNex.Helpers;
using PitCMSMSTool.Managers;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views.UserXaml
{
    /// <summary>
    /// UsrCtrWorkDir.xaml 的交互逻辑
    /// </summary>
    public partial class UsrCtrWorkDir : UserControl
    {
        public UsrCtrWorkDir()
        {
            // Loads the XAML and assigns tvDirs; any use of tvDirs must come after this call.
            InitializeComponent();
        }
    }
}
