/*
 * Signs the user in to the server and, on success, stores the session in ServerController's static
 * fields (token, server and file server URLs, and the ApiInfo objects) and the user's details in
 * CurrUser; other controllers treat a null ServerApiInfo as not signed in. ValidateDomainUser
 * checks a name and password through the Win32 LogonUser call. DomainLogin signs in as the current
 * Windows account with a machine id and no password, while Login either confirms the account by a
 * directory search before a domain sign-in or sends the account and password. Both sign-in paths
 * then build a second UserService with the token-bearing ApiInfo to fetch the user's base info.
 */
using NorreNex.ViewModel.Model;
using NorreNex.XmlHelper;
using PitServer.SDK.Bean.Request.Base;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.Base;
using System.DirectoryServices;
using System;
using System.Text;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class UserController : ServerController
    {
        /// <summary>
        /// Interactive logon type and default logon provider, passed to LogonUser.
        /// </summary>
        private const Int32 LOGON32_LOGON_INTERACTIVE = 2;
        private const Int32 LOGON32_PROVIDER_DEFAULT = 0;

        [System.Runtime.InteropServices.DllImport("advapi32.dll")]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref System.IntPtr phToken);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool CloseHandle(System.IntPtr hObject);

        /// <summary>
        /// Checks a user name and password against the domain of the current Windows session; the
        /// logon token is closed once the check has passed.
        /// </summary>
        public static bool ValidateDomainUser(string UserName, string Password)
        {
            try
            {
                // The handle starts as zero and LogonUser writes the token into it through the ref
                // argument.
                System.IntPtr tokenHandle = new System.IntPtr(0);
                tokenHandle = System.IntPtr.Zero;
                if (UserController.LogonUser(UserName, Environment.UserDomainName, Password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref tokenHandle))
                {
                    CloseHandle(tokenHandle);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the check is logged and shown as a login failure, and the
                // method returns false.
                LogHelper.Debug(ex.Message.ToString(), ex);
                System.Windows.MessageBox.Show(SysMsg.LOGIN_FAIL + ex.Message, SysMsg.TYPE_WARNING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            return false;
        }

        /// <summary>
        /// Signs in as Environment.UserName with strMachineID as the sign and the domain flag; no
        /// password is sent. Any exception is swallowed without a message and gives false.
        /// </summary>
        public static bool DomainLogin(string strMachineID)
        {
            try
            {
                string userName = Environment.UserName;
                string serverAddress = SysCfgXml.Instance().GetServerAddress();
                // No session exists yet, so this first service is created with an empty token.
                UserService server = new UserService(new ApiInfo(serverAddress, string.Empty));
                UserRequest userReq = new UserRequest();
                userReq.sign = strMachineID;
                userReq.account = userName;
                userReq.flag = (int)LoginFlag.DominLogin;
                LoginBean loginUser = server.UserLogin(userReq);
                if (null != loginUser)
                {
                    // Here the sign is updated after a successful login; Login does the same two
                    // calls in the opposite order.
                    server.UpdateSign(userReq);

                    ServerController.Token = loginUser.token;
                    ServerController.ServerUrl = serverAddress;
                    ServerController.FileServerUrl = SysCfgXml.Instance().GetFileServerAddress();
                    ServerController.UserName = userName;
                    ServerController.StrMachineID = strMachineID;
                    ServerController.ServerApiInfo = new ApiInfo(serverAddress, loginUser.token);
                    ServerController.FileServerApiInfo = new ApiInfo(ServerController.FileServerUrl, string.Empty);

                    // Creates a new service with the token-bearing ApiInfo so CurrentBaseInfo runs
                    // as the signed-in user.
                    server = new UserService(ServerController.ServerApiInfo);
                    UserBean user = server.CurrentBaseInfo();
                    CurrUser.UserId = user.id;
                    CurrUser.UserName = user.realName;
                    CurrUser.UserAccount = userName;
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the server returns a login and the user's base info can be read;
        /// in the domain branch the password is used only to bind to the directory and is not sent
        /// to the server.
        /// </summary>
        public static bool Login(string strUserName, string strSign, string strPassword, bool isDomainLogin)
        {
            try
            {
                string serverAddress = SysCfgXml.Instance().GetServerAddress();
                UserService server = new UserService(new ApiInfo(serverAddress, string.Empty));
                UserRequest userReq = new UserRequest();
                LoginBean loginUser = null;
                if (isDomainLogin)
                {
                    SearchResult result = null;
                    try
                    {
                        // Binds to the configured directory path with the user's own credentials;
                        // a failed bind or search is logged and shown, leaves result null, and so
                        // ends in a false result.
                        using (DirectoryEntry entry = new DirectoryEntry(SysCfgXml.Instance().GetDominPath(), strUserName, strPassword))
                        {
                            using (DirectorySearcher searcher = new DirectorySearcher(entry))
                            {
                                //设置查询字符串
                                searcher.Filter = "(&(&(objectCategory=person)(objectClass=user))" + "(samaccountname=" + EscapeLdapFilterValue(strUserName) + "))";

                                //设置查询的属性列，“CN”为用户名属性（也是目录对象的显示名）
                                searcher.PropertiesToLoad.Add("cn");

                                // The search starts at the bound entry and covers the whole
                                // subtree below it.
                                searcher.SearchRoot = entry;
                                searcher.SearchScope = SearchScope.Subtree;

                                result = searcher.FindOne();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Debug(ex.Message.ToString(), ex);
                        System.Windows.MessageBox.Show(SysMsg.DOMAINLOGIN_FAIL + ex.Message, SysMsg.TYPE_WARNING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }

                    // The server sign-in is attempted only when the directory search found the
                    // account.
                    if (null != result)
                    {
                        userReq.sign = strSign;
                        userReq.account = strUserName;
                        userReq.flag = (int)LoginFlag.DominLogin;
                        server.UpdateSign(userReq);
                        loginUser = server.UserLogin(userReq);
                    }
                }
                else
                {
                    userReq.account = strUserName;
                    userReq.password = strPassword;
                    userReq.flag = (int)LoginFlag.Login;
                    loginUser = server.UserLogin(userReq);
                }

                if (null != loginUser)
                {
                    ServerController.Token = loginUser.token;
                    ServerController.ServerUrl = serverAddress;
                    ServerController.FileServerUrl = SysCfgXml.Instance().GetFileServerAddress();
                    // Only this path stores the password and the IsDomainLogin choice in
                    // ServerController.
                    ServerController.Password = strPassword;
                    ServerController.UserName = strUserName;
                    ServerController.IsDomainLogin = isDomainLogin;
                    ServerController.ServerApiInfo = new ApiInfo(serverAddress, loginUser.token);
                    ServerController.FileServerApiInfo = new ApiInfo(ServerController.FileServerUrl, string.Empty);

                    server = new UserService(ServerController.ServerApiInfo);
                    UserBean user = server.CurrentBaseInfo();
                    // When the base info is null the session fields above are already set, but the
                    // method shows a message and returns false.
                    if (null != user)
                    {
                        CurrUser.UserId = user.id;
                        CurrUser.UserName = user.realName;
                        CurrUser.UserAccount = strUserName;
                        return true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(SysMsg.LOGIN_FAIL + "未获取到用户信息。", SysMsg.TYPE_WARNING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (PitServerSDKException ex)
            {
                // Only server SDK exceptions are handled here; any other exception reaches the
                // caller.
                LogHelper.Debug(ex.Message.ToString(), ex);
                System.Windows.MessageBox.Show(SysMsg.LOGIN_FAIL2 + ex.Message, SysMsg.TYPE_WARNING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }

            return false;
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter: a backslash, '*', '(', ')' or NUL
        /// becomes a backslash followed by its two-digit hex code, and other characters pass
        /// through. Example: "a*b" becomes "a\2ab". A null or empty value is returned as it is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Values sent in UserRequest.flag to select the server's domain sign-in or password
        /// sign-in.
        /// </summary>
        private class LoginFlag
        {
            public const Int32 DominLogin = 2;
            public const Int32 Login = 3;
        }
    }
}
