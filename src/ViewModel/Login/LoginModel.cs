using System;
using System.Windows;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;


namespace NorreNex.ViewModel.Login
{
    /// <summary>
    /// 数据模型
    /// </summary>
    class LoginModel
    {
        /// <summary>
        /// 用户密码
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserAccount
        {
            get;
            set;
        }

        public bool RememberPWD
        {
            get;
            set;
        }
    }

    /// <summary>
    /// LoginViewModel
    /// </summary>
    class LoginViewModel : BaseViewModel
    {
        private LoginModel _default = new LoginModel();
        /// <summary>
        /// Nothing assigns this before the first toggle, so it starts as Visibility.Visible, the
        /// enum's zero value.
        /// </summary>
        private Visibility _serverUrlVisibility;
        private bool _setPasswordFocus;
        private bool _userNameEnab = true;
        private bool _isDomainLogin = false;
        /// <summary>
        /// This is filled from the configuration in the constructor. It is passed to every login
        /// call and saved back after a successful manual login.
        /// </summary>
        private string _strMachineID = null;
        private bool _isValid;

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginViewModel()
        {
            string userName = "";
            // The saved user name, domain flag and machine id are filled by ref. The Trim call
            // below requires userName to come back non-null.
            NorreNex.XmlHelper.SysCfgXml.Instance().GetValue(ref userName, ref this._isDomainLogin, ref this._strMachineID);
            _default.UserAccount = userName;
            // Password has not been set at this point, so this expression is false and IsValid
            // starts false.
            this._isValid = !(string.IsNullOrEmpty(userName.Trim()) || string.IsNullOrEmpty(_default.Password));
            this._setPasswordFocus = false;

            // In domain mode, the saved account is replaced by the Windows user name and the
            // account box is disabled.
            if (this._isDomainLogin)
            {
                _default.UserAccount = System.Environment.UserName;
                this._userNameEnab = false;
                // The domain login sends only the machine id, with no password. If this call or
                // the workspace lookup fails, the constructor ends without setting DialogResult
                // and the dialog stays open.
                if (WebInterface.UserController.DomainLogin(this._strMachineID))
                {
                    //获取空间路径
                    string workspace = "";
                    if (WebInterface.WorkdirectoryController.GetWorkspaceRoot(ref workspace))
                    {
                        CurrUser.UserWksPath = workspace + "\\" + System.Environment.UserName + "\\";
                        try
                        {
                            // 创建工作空间
                            if (!System.IO.Directory.Exists(CurrUser.UserWksPath))
                            {
                                System.IO.Directory.CreateDirectory(CurrUser.UserWksPath);
                            }
                            int rootDirPathLen = System.IO.Path.GetPathRoot(CurrUser.UserWksPath).Length;
                            int firstSlashPos = CurrUser.UserWksPath.IndexOf('\\', rootDirPathLen);
                            string rootDirPath = CurrUser.UserWksPath.Substring(0, firstSlashPos);
                            System.IO.File.SetAttributes(rootDirPath, System.IO.FileAttributes.Hidden);
                        }
                        catch
                        {
                        }

                        // This line is reached even when creating or hiding the folder failed,
                        // because the catch above discards every exception.
                        DialogResult = true;
                    }

                }

            }
        }

        /// <summary>
        /// 登陆
        /// </summary>
        public void Login()
        {
            // The domain flag is passed as well, so one call serves both login modes.
            if (WebInterface.UserController.Login(UserAccount, this._strMachineID, Password, this._isDomainLogin))
            {
                // The settings are saved only after the server accepts the login. The password and
                // RememberPWD are not among the values passed.
                NorreNex.XmlHelper.SysCfgXml.Instance().SetValue(UserAccount, this._strMachineID, this._isDomainLogin);
                // 获取空间路径
                string workspace = "";
                // If the workspace root cannot be read, the login has already succeeded and the
                // settings are saved, but the dialog stays open.
                if (WebInterface.WorkdirectoryController.GetWorkspaceRoot(ref workspace))
                {
                    // This is the same path scheme as the domain path, but built from the typed
                    // account instead of the Windows user name. The folder steps below are
                    // identical.
                    CurrUser.UserWksPath = workspace + "\\" + UserAccount + "\\";
                    try
                    {
                        // 创建工作空间
                        if (!System.IO.Directory.Exists(CurrUser.UserWksPath))
                        {
                            System.IO.Directory.CreateDirectory(CurrUser.UserWksPath);
                        }
                        int rootDirPathLen = System.IO.Path.GetPathRoot(CurrUser.UserWksPath).Length;
                        int firstSlashPos = CurrUser.UserWksPath.IndexOf('\\', rootDirPathLen);
                        string rootDirPath = CurrUser.UserWksPath.Substring(0, firstSlashPos);
                        System.IO.File.SetAttributes(rootDirPath, System.IO.FileAttributes.Hidden);
                        
                    }
                    catch
                    {
                    }
                    // The dialog closes with true even if the folder steps threw, because the
                    // catch above discards every exception.
                    DialogResult = true;
                }
                
            }
            
        }

        #region 属性

        /// <summary>
        /// 用户名
        /// </summary>
        [NotEmptyCheck]
        public string UserAccount
        {
            get
            {
                return _default.UserAccount;
            }
            set
            {
                _default.UserAccount = value;
                RaisePropertyChanged("UserAccount");
                // The value must not be null because it is trimmed, so a whitespace-only account
                // counts as invalid. The password is tested only for being empty.
                IsValid = !(string.IsNullOrEmpty(value.Trim()) || string.IsNullOrEmpty(Password));
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        [NotEmptyCheck]
        public string Password
        {
            get
            {
                return _default.Password;
            }
            set
            {
                _default.Password = value;
                RaisePropertyChanged("Password");
                // The password is trimmed here, so a whitespace-only password counts as invalid.
                // The account is tested only for being empty.
                IsValid = !(string.IsNullOrEmpty(value.Trim()) || string.IsNullOrEmpty(UserAccount));
            }
        }

        /// <summary>
        /// 记住密码
        /// </summary>
        public bool RememberPWD
        {
            get
            {
                return _default.RememberPWD;
            }
            set
            {
                _default.RememberPWD = value;
                RaisePropertyChanged("RememberPWD");
            }
        }

        /// <summary>
        /// 用户名输入框是否可用
        /// </summary>
        public bool UserNameEnab
        {
            get
            {
                return this._userNameEnab;
            }
            set
            {
                this._userNameEnab = value;
                RaisePropertyChanged("UserNameEnab");
            }
        }

        /// <summary>
        /// 设置密码框获取焦点
        /// </summary>
        public bool SetPasswordFocus
        {
            get
            {
                return this._setPasswordFocus;
            }
            set
            {
                this._setPasswordFocus = value;
                RaisePropertyChanged("SetPasswordFocus");
            }
        }

        /// <summary>
        /// 用户名密码是否合法
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return this._isValid;
            }
            set
            {
                // Setting the same value again raises no notification, so bound controls refresh
                // only on a real change.
                if (value == this._isValid)
                {
                    return;
                }

                this._isValid = value;
                RaisePropertyChanged("IsValid");
            }
        }

        public Visibility ServerUrlVisibility
        {
            get
            {
                return this._serverUrlVisibility;
            }
            set
            {
                if (value == this._serverUrlVisibility)
                {
                    return;
                }

                this._serverUrlVisibility = value;
                RaisePropertyChanged("ServerUrlVisibility");
            }
        }

        #endregion
        #region Command

        BaseCommand loginClick;
        public BaseCommand btnSure_Click
        {
            get
            {
                if (loginClick == null)
                {
                    loginClick = new BaseCommand(o =>
                    {
                        Login();
                    });

                }

                return loginClick;
            }
        }

        BaseCommand closeClick;

        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        DialogResult = false;
                    });
                }

                return closeClick;
            }
        }


        BaseCommand winLoaded;

        public BaseCommand WinLogin_Loaded
        {
            get
            {
                if (winLoaded == null)
                {
                    winLoaded = new BaseCommand(o =>
                    {
                        // On window load, focus goes to the password box only when no password is
                        // present.
                        if (string.IsNullOrEmpty(Password))
                        {
                            this.SetPasswordFocus = true;
                        }
                    });
                }

                return winLoaded;
            }
        }

        private BaseCommand labelClick;

        public BaseCommand labServerSet_Click
        {
            get
            {
                if (labelClick == null)
                {
                    labelClick = new BaseCommand(o =>
                    {
                        // The toggle sets ToAddHeight to 30 when the server URL row is shown and
                        // to -30 when it is collapsed. A value of Hidden matches neither branch,
                        // so clicking then changes nothing.
                        if (this.ServerUrlVisibility == Visibility.Collapsed)
                        {
                            this.ToAddHeight = 30;
                            this.ServerUrlVisibility = Visibility.Visible;
                        }
                        else if (this.ServerUrlVisibility == Visibility.Visible)
                        {
                            this.ToAddHeight = -30;
                            this.ServerUrlVisibility = Visibility.Collapsed;
                        }
                    }
                    );
                }

                return labelClick;
            }
        }

        #endregion
    }
}
