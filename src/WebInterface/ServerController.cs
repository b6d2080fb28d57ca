/*
 * Base class for the server controllers: it holds the login session as static state and supplies
 * shared helpers. Derived controllers check ServerApiInfo for a live session, create SDK services,
 * and hand SDK exceptions to DealWithException, which logs and optionally shows a box. AutoMapping
 * copies same-named properties between SDK beans and view models. ReLogin rebuilds the session
 * from the stored credentials. Because all of this state is static, every controller in the
 * process shares one session.
 */
using log4net;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.Base;
using PitServer.SDK.SysConfig;
using System;
using System.Reflection;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class ServerController
    {
        /// <summary>
        /// Credentials and server address kept for ReLogin. Derived classes can only write them,
        /// through the setters below.
        /// </summary>
        private static string _token;
        private static string _serverUrl;
        private static string _password;
        private static string _userName;
        private static bool _isDomainLogin;
        private static string _strMachineID;

        protected static string DownloadPort { get { return _downloadPort; } }

        private const string _downloadPort = "8888";

        protected static string FileServerPort { get { return _fileServerPort; } }
        private const string _fileServerPort = "8988";

        protected static string ServerUrl { set { _serverUrl = value; } }

        protected static string FileServerUrl { get; set; }
        protected static string Token { set { _token = value; } }

        protected static string Password { set { _password = value; } }

        protected static string UserName { set { _userName = value; } }

        protected static string StrMachineID { set { _strMachineID = value; } }

        /// <summary>
        /// Null until a login sets it. Every request method shown in the derived controllers
        /// returns false while it is null.
        /// </summary>
        protected static PitServer.SDK.Configuation.ApiInfo ServerApiInfo { get; set; }

        public static PitServer.SDK.Configuation.ApiInfo FileServerApiInfo { get; set; }

        protected static bool IsDomainLogin { set { _isDomainLogin = value; } }

        /// <summary>
        /// Logs in again with the stored account. On success it replaces the token and
        /// ServerApiInfo, then refreshes the current-user fields. SDK failures are only logged and
        /// yield false. If the user-info call fails after a successful login, the new token and
        /// ServerApiInfo are already in place.
        /// </summary>
        private static bool ReLogin()
        {
            try
            {
                // The login call runs without a token, hence the empty second argument.
                UserService service = new UserService(new PitServer.SDK.Configuation.ApiInfo(_serverUrl, string.Empty));

                PitServer.SDK.Bean.Request.Base.UserRequest userRequest = new PitServer.SDK.Bean.Request.Base.UserRequest();
                userRequest.account = _userName;
                //如果当前为域登录 则登录类型为用户名和机器码的验证方式
                PitServer.SDK.Bean.Response.Base.LoginBean loginBean = null;
                if (_isDomainLogin)
                {
                    userRequest.sign = _strMachineID;
                    // Domain login sends the machine id as the sign with flag 2. Form login sends
                    // the password with flag 3.
                    userRequest.flag = 2;
                    loginBean = service.UserLogin(userRequest);
                }
                //如果为界面登录 则登录类型为用户名和密码的验证方式
                else
                {
                    userRequest.password = _password;
                    userRequest.flag = 3;
                    loginBean = service.UserLogin(userRequest);
                }

                if (loginBean != null)
                {
                    _token = loginBean.token;
                    ServerApiInfo = new PitServer.SDK.Configuation.ApiInfo(_serverUrl, loginBean.token);
                    // A second service carrying the new token is needed to read the current user's
                    // details.
                    service = new UserService(ServerApiInfo);
                    var user = service.CurrentBaseInfo();
                    CurrUser.UserId = user.id;
                    CurrUser.UserName = user.realName;
                    CurrUser.UserAccount = _userName;
                    return true;
                }
            }
            catch (PitServerSDKException e)
            {
                LogHelper.Debug(e.Message.ToString(), e);
            }
            return false;
        }

        protected enum ShowMsgType
        {
            /// <summary>
            /// 显示PitServer.SDK的异常信息
            /// </summary>
            Show,
            /// <summary>
            /// 不弹框
            /// </summary>
            NotShow,
            /// <summary>
            /// 暂时不显示ExMessage
            /// </summary>
            NotShowExmsg
        }

        /// <summary>
        /// Every mode logs first. Show puts the message before the SDK text, and a null message
        /// leaves just the SDK text. NotShowExmsg shows only the message, and NotShow shows
        /// nothing.
        /// </summary>
        protected static void DealWithException(PitServerSDKException ex, string message = null, ShowMsgType showMessage = ShowMsgType.Show)
        {
            LogHelper.Debug(ex.Message.ToString(), ex);
            //显示异常
            if (showMessage == ShowMsgType.Show)
            {
                MessageBox.Show(message + ex.Message, SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            //显示异常
            else if (showMessage == ShowMsgType.NotShowExmsg)
            {
                MessageBox.Show(message, SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Logs only and never shows a box.
        /// </summary>
        protected static void DealWithException(Exception ex)
        {
            LogHelper.Debug(ex.Message.ToString(), ex);

        }
        /// <summary>
        /// Creates T through its parameterless constructor. For each public property of T it looks
        /// up the public instance property of S with the same name, ignoring case, and copies the
        /// value when it is non-null and the types match exactly. Example: a string Name of "A"
        /// lands in a string name, while an int source onto a long target, or a null value, leaves
        /// the target's default.
        /// </summary>
        protected static T AutoMapping<S, T>(S source)
        {
            //获取T对应的类型
            Type t = typeof(T);
            //创建T类型对象 
            object obj = Activator.CreateInstance(t);
            //获取T类型的所有属性 
            PropertyInfo[] propertys = t.GetProperties();
            //获取S的类型 
            Type type = typeof(S);
            foreach (PropertyInfo pi in propertys)
            {
                //根据类型和属性名获取S对应的属性，这就是我为什么要求两个类的属性名称一致的原因 
                PropertyInfo profinfo = type.GetProperty(pi.Name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (profinfo != null)
                {
                    var val = profinfo.GetValue(source, null);
                    if (val != null&& profinfo.PropertyType == pi.PropertyType)
                    {
                        pi.SetValue(obj, val, null);
                    }
                }
            }
            return (T)obj;
        }
    }
}
