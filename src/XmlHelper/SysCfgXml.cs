/*
 * Keeps one shared in-memory copy of an XML settings file, kept in a folder derived from the
 * assembly's location, and reads or writes single settings in it. Instance creates the object
 * once. The constructor and Refresh both load the file and, when it is missing, build a default
 * document with a Config root and save it. Each getter finds a node by name anywhere in the
 * document and falls back to an empty string, false or a failure result when the node or the root
 * is missing. Each setter edits nodes in the shared document and then saves the whole document to
 * CfgFullName.
 */
using System;
using System.Xml;
using System.IO;
using PitServer.SDK.Utils;

namespace NorreNex.XmlHelper
{
    /// <summary>
    /// Uses _xmlDoc, _xmlRoot and CreateNode from XmlHelper, and every member below works on those
    /// two shared fields.
    /// </summary>
    class SysCfgXml: XmlHelper
    {
        /// <summary>
        /// Keeps the path up to and including the first backslash found at index 4 or later. For
        /// example, "C:\Apps\Tool\bin" finds the backslash at index 7 and gives "C:\Apps\".
        /// </summary>
        private static string CfgPath = SysUtils.AssemblyDirectory.Substring(0, SysUtils.AssemblyDirectory.IndexOf("\\", 4) + 1);
        /// <summary>
        /// Every load and save in this class uses this full path.
        /// </summary>
        public static string CfgFullName = Path.Combine(CfgPath, "SysConfig.xml");

        /// <summary>
        /// Set by the first call to Instance and reused by every later call.
        /// </summary>
        private static SysCfgXml _instance;

        /// <summary>
        /// A missing file and malformed XML both reach the catch. The catch builds and saves a
        /// default document only when the file is missing, so an unreadable file keeps its contents.
        /// </summary>
        private SysCfgXml()
        {
            _xmlDoc = new XmlDocument(); ;

            try
            {
                // The folder is created first so that, when only the file is missing, the catch
                // can save a default file into it.
                if (!Directory.Exists(CfgPath))
                    Directory.CreateDirectory(CfgPath);

                _xmlDoc.Load(CfgFullName);
            }
            catch
            {
                // If the directory still does not exist, or the file is there but could not be
                // loaded, no default is built or saved, so the file keeps its contents.
                if (Directory.Exists(CfgPath) && !File.Exists(CfgFullName))
                {
                    XmlNode xmlNode = _xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "no");
                    _xmlDoc.AppendChild(xmlNode);

                    //config
                    XmlNode configNode = _xmlDoc.CreateElement("Config");
                    // Config becomes the document element and the entries below become its
                    // children. Only IsRememberPWD gets a starting value.
                    _xmlDoc.AppendChild(configNode);

                    //ServerAddr
                    CreateNode(_xmlDoc, configNode, "ServerAddr", null, null);

                    //FileServerAddr
                    CreateNode(_xmlDoc, configNode, "FileServerAddr", null, null);

                    //DomainPath
                    CreateNode(_xmlDoc, configNode, "DomainPath", null, null);

                    //IsDomainLogin
                    CreateNode(_xmlDoc, configNode, "IsDomainLogin", null, null);

                    //LastLoginUser
                    CreateNode(_xmlDoc, configNode, "LastLoginUser", null, null);

                    //Password
                    CreateNode(_xmlDoc, configNode, "Password", null, null);

                    //IsRememberPWD
                    CreateNode(_xmlDoc, configNode, "IsRememberPWD", "true", null);

                    //MachineID
                    CreateNode(_xmlDoc, configNode, "MachineID", null, null);

                    CreateNode(_xmlDoc, configNode, "Version", null, null);


                    CreateNode(_xmlDoc, configNode, "HashCode", null, null);
               

                    // This Save is not inside a try, so a failure here leaves the constructor and
                    // also Instance.
                    _xmlDoc.Save(CfgFullName);
                }
            }

            // When no root was loaded or built, this is null. Every getter then returns its
            // default, and every setter returns true without saving.
            _xmlRoot = _xmlDoc.DocumentElement;
        }


        public static SysCfgXml Instance()
        {
            // The file is read only on this first call. To pick up later edits made on disk, call
            // Refresh.
            if (_instance == null)
                _instance = new SysCfgXml();

            return _instance;
        }

        public void Refresh()
        {
            // The old document is replaced before loading. A failed load therefore starts from a
            // new document and does not keep the earlier contents.
            _xmlDoc = new XmlDocument(); ;

            try
            {
                if (!Directory.Exists(CfgPath))
                    Directory.CreateDirectory(CfgPath);

                _xmlDoc.Load(CfgFullName);
            }
            catch
            {
                // Same rule as the constructor: a default is built and saved only when the folder
                // exists and the file does not. The layout built here must match the
                // constructor's.
                if (Directory.Exists(CfgPath) && !File.Exists(CfgFullName))
                {
                    XmlNode xmlNode = _xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "no");
                    _xmlDoc.AppendChild(xmlNode);

                    //config
                    XmlNode configNode = _xmlDoc.CreateElement("Config");
                    _xmlDoc.AppendChild(configNode);

                    //ServerAddr
                    CreateNode(_xmlDoc, configNode, "ServerAddr", null, null);

                    //FileServerAddr
                    CreateNode(_xmlDoc, configNode, "FileServerAddr", null, null);

                    //DomainPath
                    CreateNode(_xmlDoc, configNode, "DomainPath", null, null);

                    //IsDomainLogin
                    CreateNode(_xmlDoc, configNode, "IsDomainLogin", null, null);

                    //LastLoginUser
                    CreateNode(_xmlDoc, configNode, "LastLoginUser", null, null);

                    //Password
                    CreateNode(_xmlDoc, configNode, "Password", null, null);

                    //IsRememberPWD
                    CreateNode(_xmlDoc, configNode, "IsRememberPWD", "true", null);

                    //MachineID
                    CreateNode(_xmlDoc, configNode, "MachineID", null, null);

                    CreateNode(_xmlDoc, configNode, "Version", null, null);

                    CreateNode(_xmlDoc, configNode, "HashCode", null, null);


                    _xmlDoc.Save(CfgFullName);
                }
            }

            // Replaces the root that the getters and setters use, so they see the reloaded or
            // newly built document from here on.
            _xmlRoot = _xmlDoc.DocumentElement;
        }

        /// <summary>
        /// 获取上次选择的工作目录
        /// </summary>
        /// <returns></returns>
        public string GetLastSelectedFolder()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                   // "//" searches the whole document and takes the first match in document order.
                   // The default document has no LastSelectedFolder node, so SelectSingleNode
                   // returns null. The resulting exception is swallowed and the empty string is
                   // returned.
                   strRst= _xmlRoot.SelectSingleNode("//LastSelectedFolder").InnerText;
                }
                catch { }
            }
            return strRst;
        }

        /// <summary>
        /// 获取上次选择的工作工程
        /// </summary>
        /// <returns></returns>
        public string GetLastSelectedProject()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    strRst = _xmlRoot.SelectSingleNode("//LastSelectedProject").InnerText;
                }
                catch { }
            }
            return strRst;
        }

       
        /// <summary>
        /// 设置最后一次选择的工作目录和工程名称
        /// </summary>
        /// <param name="strLastSelectedFolder"></param>
        /// <param name="strLastSelectedProject"></param>
        /// <returns></returns>
        public bool SetLastSelected(string strLastSelectedFolder,string strLastSelectedProject)
        {
            bool bRet = true;
            if (_xmlRoot != null)
            {
                try
                {
                    // If LastSelectedFolder exists but LastSelectedProject does not, the first
                    // value is already changed in memory. Save is then skipped, and the method
                    // returns false.
                    _xmlRoot.SelectSingleNode("//LastSelectedFolder").InnerText = strLastSelectedFolder;
                    _xmlRoot.SelectSingleNode("//LastSelectedProject").InnerText =strLastSelectedProject;

                    // Writes the whole document, so any other in-memory edits are saved along with
                    // these two values.
                    _xmlDoc.Save(CfgFullName);
                    
                }
                catch
                {
                    bRet = false;
                }
            }
            return bRet;
        }
        
      
        #region  //域路径
        public string GetDominPath()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                     // DomainPath is part of the default document, so on a new file this returns
                     // its empty text.
                     strRst = _xmlRoot.SelectSingleNode("//DomainPath").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region  //Pims连接地址 
        public string GetPimsLinkAddr()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                     // Reads the same ServiceAddr node as GetServiceAddr. The default document
                     // writes ServerAddr, not ServiceAddr, so this stays empty until the file is
                     // edited by hand.
                     strRst = _xmlRoot.SelectSingleNode("//ServiceAddr").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region  //当前Hash
        public string GetCurrHashCode()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    strRst = _xmlRoot.SelectSingleNode("//HashCode").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region  //服务地址
        public string GetServiceAddr()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    strRst = _xmlRoot.SelectSingleNode("//ServiceAddr").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region 权限服务
        public string GetAuthservice()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    // Authservice, OpenPimsDgn, PublishBIMFile, ReBuildFromBIMFile and Dataservice
                    // are not in the default document. For them, the caught null lookup gives the
                    // default result.
                    strRst = _xmlRoot.SelectSingleNode("//Authservice").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region 是否自动打开Pims建立的Dgn文件
        public bool  IsOpenPimsDgn()
        {
            bool bRst = false;
            if (_xmlRoot != null)
            {
                try
                {
                    // The comparison is exact and case-sensitive, so "True" or " true" gives
                    // false.
                    bRst = _xmlRoot.SelectSingleNode("//OpenPimsDgn").InnerText=="true";
                }
                catch { }
            }
            return bRst;
        }
        #endregion

        #region 是否发布Pims建立的BIM数据包
        public bool IsPublishBIMFile()
        {
            bool bRst = false;
            if (_xmlRoot != null)
            {
                try
                {
                    bRst = _xmlRoot.SelectSingleNode("//PublishBIMFile").InnerText == "true";
                }
                catch { }
            }
            return bRst;
        }
        #endregion
        #region 是否通过BIM数据包来重建模型
        public bool IsReBuildFromBIMFile()
        {
            bool bRst = false;
            if (_xmlRoot != null)
            {
                try
                {
                    bRst = _xmlRoot.SelectSingleNode("//ReBuildFromBIMFile").InnerText == "true";
                }
                catch { }
            }
            return bRst;
        }
        #endregion
        #region 获取机器码

        public string GetMachineID()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    // Returns the stored text as it is. Unlike GetValue, it does not replace an
                    // empty value with a hash of the machine name.
                    strRst = _xmlRoot.SelectSingleNode("//MachineID").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region  //数据地址
        public string GetDataservice()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    strRst = _xmlRoot.SelectSingleNode("//Dataservice").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion



        #region  //IP

        public string GetServerAddress()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    // ServerAddr is in the default document. GetServiceAddr reads a different
                    // node.
                    strRst = _xmlRoot.SelectSingleNode("//ServerAddr").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion

        #region 获取文件服务器的IP

        public string GetFileServerAddress()
        {
            string strRst = string.Empty;
            if (_xmlRoot != null)
            {
                try
                {
                    strRst = _xmlRoot.SelectSingleNode("//FileServerAddr").InnerText;
                }
                catch { }
            }
            return strRst;
        }
        #endregion
        #region //获取存储的登录信息
        /// <summary>
        /// 获取用户名
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public bool GetValue(ref string strUserName, ref bool isDomainLogin, ref string strMachineID)
        {
            bool bRst = false;
            if (_xmlRoot != null)
            {
                try
                {
                    //用户名
                    string strIsDomainLogin= _xmlRoot.SelectSingleNode("//IsDomainLogin").InnerText;
                   
                    // isDomainLogin is assigned before the other ref arguments. If a later lookup
                    // throws, it and possibly strUserName are already changed while the method
                    // returns false.
                    isDomainLogin = (strIsDomainLogin == "true");
                    strUserName = _xmlRoot.SelectSingleNode("//LastLoginUser").InnerText;
                    strMachineID= _xmlRoot.SelectSingleNode("//MachineID").InnerText;

                    if (string.IsNullOrEmpty(strMachineID))
                    {
                        // The fallback only fills the ref argument and is not written back to the
                        // file. An empty MachineID therefore yields the same derived value on
                        // every call.
                        strMachineID = MD5Util.MD5(Environment.MachineName);
                    }
                    // Reaching this line means all three nodes were found, including when the
                    // machine ID came from the fallback.
                    bRst = true;
                }
                catch
                { bRst = false; }
            }
            return bRst;
        }
        #endregion
        #region  //设置存储的登录信息
        /// <summary>
        /// 设置用户名
        /// </summary>
        /// <param name="strUserName"></param>
        /// <returns></returns>
        public bool SetValue(string strUserName, string strMachineID,bool _isDomainLogin)
        {
            bool bRet = true;
            if (_xmlRoot != null)
            {
                try
                {
                    // For a domain login the stored user name is left as it was, but the file is
                    // still saved.
                    if (!_isDomainLogin)
                    {
                        //用户名
                        _xmlRoot.SelectSingleNode("//LastLoginUser").InnerText = strUserName;
                    }
                    // An empty or null machine ID keeps the stored value instead of clearing it.
                    if (!string.IsNullOrEmpty(strMachineID))
                    {
                        //机器码
                        _xmlRoot.SelectSingleNode("//MachineID").InnerText = strMachineID;
                    }
                    // Saved when the root exists, even when neither node was changed above.
                    _xmlDoc.Save(CfgFullName);
                }
                catch { bRet = true; }
            }
            // Both the normal path and the catch leave bRet true. The result is therefore true
            // even when a lookup or Save fails.
            return bRet;
        }
        public bool SetVersion(string version, string hashcode)
        {
            bool bRet = true;
            if (_xmlRoot != null)
            {
                try
                {
                    // Version and HashCode are both in the default document. A missing one makes
                    // this return false before saving, and Version may already be changed in
                    // memory at that point.
                    _xmlRoot.SelectSingleNode("//Version").InnerText = version;
                    _xmlRoot.SelectSingleNode("//HashCode").InnerText = hashcode;

                    _xmlDoc.Save(CfgFullName);
                }
                catch { bRet = false; }
            }
            return bRet;
        }
        #endregion
    }
}
