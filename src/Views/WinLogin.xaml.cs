using NorreNex.ViewModel.Login;
using System.Windows;
using System.Windows.Controls;

namespace NorreNex.Views
{
    /// <summary>
    /// WinLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WinLogin : Window
    {
        /// <summary>
        /// Account, password and remember flag; labServerSet shows or hides the server row.
        /// </summary>
        public WinLogin()
        {
            // Loads the markup; it must run before the window is used.
            InitializeComponent();
        }

        /// <summary>
        /// 密码框不能绑定，输入的密码转给视图模型
        /// </summary>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginViewModel vm = DataContext as LoginViewModel;
            if (vm != null)
            {
                vm.Password = pwdPassword.Password;
            }
        }
    }
}
