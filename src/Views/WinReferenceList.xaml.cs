using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinReferenceList.xaml 的交互逻辑
    /// </summary>
    public partial class WinReferenceList : Window
    {
        /// <summary>
        /// tabControl has two tabs: the documents this one references (a tree) and the documents that
        /// reference it.
        /// </summary>
        public WinReferenceList()
        {
            // The tabControl field is null until this call returns.
            InitializeComponent();
        }
    }
}
