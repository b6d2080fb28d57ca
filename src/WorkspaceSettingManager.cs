/*
 * Keeps per-user workspace settings in setting.xml under CurrUser.UserWksPath\CE\ and builds the
 * folders and configuration files that point the running MicroStation-family host at downloaded
 * workspaces. Init takes a cross-process lock through MutilProcessor, loads the XML into the
 * shared xml field and creates the host workspace and workset. The getters read values from the
 * WorkspaceRoot element whose Type is the engine name without "_CE". When a value is missing they
 * write a default into the in-memory document, and that default reaches disk only when
 * UpdateSettingFile saves it. The MutilProcessor also holds a JSON list of SharedValue entries
 * (pid, project name, workspace ids), through which running instances pick distinct project names
 * and publish the workspaces they have open. Every XML-based method needs Init to have run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

using log4net;

using PitServer.SDK.Utils;

namespace NorreNex
{
    internal class WorkspaceSettingManager
    {
        /// <summary>
        /// Set by Init and ending in a backslash; relative directories stored in the XML are
        /// appended to it.
        /// </summary>
        private string workspacesInstalledDir;
        /// <summary>
        /// Loaded in Init; every getter below reads this document and may add default nodes to it
        /// in memory.
        /// </summary>
        private XmlDocument xml;
        /// <summary>
        /// Relative default stored as WKDownloadDir in the XML; GetWKDownloadDir resolves it
        /// against workspacesInstalledDir.
        /// </summary>
        private string WKDownloadDir = "\\workspaces\\";
        /// <summary>
        /// Cache for GetProjectName: once filled, later calls return it without reading the XML or
        /// the shared process list again.
        /// </summary>
        private string ProjectName = string.Empty;
        public enum SoftNameID
        {
            MS_V8I,

            ABD_V8I,

            SUBSTATION_V8I,

            MS_CE,

            ABD_CE,

            SUBSTATION_CE,

            ORD_CE,

            /// <summary>
            /// Returned by GetSoftNameID when the name to map is empty.
            /// </summary>
            SOFT_NONE = -1
        }
        /// <summary>
        /// Server software codes mapped to engine names; filled on the first MapSoftware call.
        /// </summary>
        private Dictionary<string, string> softNames = new Dictionary<string, string>();
        /// <summary>
        /// Engine names, with "_CE" for the newer hosts, mapped to SoftNameID; filled together with
        /// softNames.
        /// </summary>
        private Dictionary<string, SoftNameID> softNameIDs = new Dictionary<string, SoftNameID>();
        /// <summary>
        /// Created in Init with a lock file and a size of 1024. It serves both as the lock
        /// (Enter/Exit) and as the store for the shared JSON string read by GetValue and written by
        /// SetValue.
        /// </summary>
        public MutilProcessor mprocessor;

        private string _USTN_USERNAME = "neo";
        private string _USTN_PROJECTNAME = "matrix";
        /// <summary>
        /// Default ProjectsDir; GetWorkSpaceRootCE copies _USTN_WORKSPACEROOT into it before
        /// calling GetProjectsDir.
        /// </summary>
        private string _USTN_PROJECT = "\\projects\\";
        private string _USTN_WORKSPACEROOT = "\\projects\\";
        /// <summary>
        /// Copied into _USTN_PROJECTNAME by GetWorkSetName, so it becomes the default project-name
        /// prefix.
        /// </summary>
        private string _USTN_WORKSETNAME = "matrix";

        public WorkspaceSettingManager()
        {
        }

        /// <summary>
        /// Returns true only when the directory, load, workset step and save all succeed; any
        /// exception, including the ones UpdateWorkSet throws for failed creation, yields false.
        /// The lock is held across the whole sequence so that two instances do not read and rewrite
        /// setting.xml at the same time.
        /// </summary>
        public bool Init()
        {
            var bRet = false;
            workspacesInstalledDir = CurrUser.UserWksPath + "\\CE\\";
            try
            {
                var lockFileName = workspacesInstalledDir + "\\1.lock";
                mprocessor = new MutilProcessor(lockFileName, 1024);
                mprocessor.Enter();

                if (!Directory.Exists(workspacesInstalledDir))
                {
                    Directory.CreateDirectory(workspacesInstalledDir);
                }

                // GetSettingFile writes a skeleton document when the file is absent, so Load has a
                // file to read.
                var settingFile = GetSettingFile();
                xml = new XmlDocument();
                xml.Load(settingFile);
                // The save runs only when UpdateWorkSet returns true; otherwise defaults added to
                // xml during this call stay in memory only.
                if (UpdateWorkSet())
                {
                    UpdateSettingFile();
                }
                bRet = true;
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                mprocessor.Exit();
            }
            return bRet;
        }

        /// <summary>
        /// Writes the .ucf only when it does not exist yet; an existing file gives false, and
        /// otherwise the result is that of WriteToFile.
        /// </summary>
        private bool UpdateUserFile()
        {
            bool bRet = false;
            var projectsDir = GetWorkspaceRootPath();
            var userName = GetUserName();

            var userFile = projectsDir + "users\\"+ userName +".ucf";
            if (!File.Exists(userFile))
            {
                // The file lands in the users folder under the workspace root and is named after
                // GetUserName, "neo" unless the XML holds another name.
                bRet = WorkspaceLocationHelper.WriteToFile(string.Format("\r\n" +
                        "_USTN_USERDESCR = my name is neo\r\n" +
                        "_USTN_USERINTNAME = default\r\n" +
                        "\r\n"), userFile, FileMode.Create);
            }
            return bRet;
        }

        /// <summary>
        /// Creates the .pcf only when it is absent. It returns true only if that write succeeded
        /// and the download directory exists, so a .pcf that is already there gives false.
        /// </summary>
        private bool UpdateProjectFile()
        {
            bool bRet = false;
            string projectsDir = GetProjectsDir();
            string projectName = GetProjectName();

            // The project name carries the two-digit suffix that GetAvailableProjectName chose,
            // e.g. matrix01.pcf.
            var projFile = projectsDir + projectName + ".pcf";
            if (!File.Exists(projFile))
            {
                bRet = WorkspaceLocationHelper.WriteToFile("\r\n" +
                        "CMS_ProjectsDir = " + projectsDir + "\r\n" +
                        "%include ${CMS_ProjectsDir}\\" + projectName + ".tmp" + "\r\n" +
                        "\r\n", projFile, FileMode.Create);

            }

            if (bRet)
            {
                // GetWKDownloadDir creates the directory when it is missing before it returns, and
                // it may add a default to xml.
                if (Directory.Exists(GetWKDownloadDir()))
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Rewrites the file line by line through a sibling ".t" file. Each line gets every pair
        /// applied in the dictionary's enumeration order, so a replacement can produce text that a
        /// later key then matches: with A→B followed by B→C, "A" ends up as "C". WriteLine uses
        /// Environment.NewLine, so line endings are normalised and the file ends with a newline.
        /// </summary>
        public void ReplaceKeyWords(string filePath, Dictionary<string,string> keyWords)
        {
            try
            {
                string tmpFilePath = filePath + ".t";
                using (StreamWriter sw = new StreamWriter(tmpFilePath))
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string oneLine = "";

                    while ((oneLine = sr.ReadLine()) != null)
                    {
                        foreach (var pair in keyWords)
                        {
                            oneLine = oneLine.Replace(pair.Key, pair.Value);
                        }
                        sw.WriteLine(oneLine);
                    }
                    sr.Close();
                    sw.Close();
                }

                // The original is deleted before the move because File.Move does not overwrite an
                // existing target. If the original vanished meanwhile, the temporary file stays in
                // place.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    File.Move(tmpFilePath, filePath);
                }
            }
            catch (Exception)
            {
                // The failure reaches the caller (UpdateWorkspaces then reports the package as
                // failed). A temporary file left behind is overwritten by the next run.
                throw;
            }
        }

        /// <summary>
        /// Creates or reuses a host workspace named after the user account under the workspace
        /// root, then a workset named after the project name. Any creation status other than
        /// SUCCESS or ALREADY_EXISTS posts a status message and throws. The return value feeds
        /// Init's decision to save: true for a new workspace, or the result of appending to the new
        /// workset's cfg.
        /// </summary>
        public bool UpdateWorkSet()
        {
            string WKName = GetWorkSpaceNameCE();
            string WKRoot = GetWorkSpaceRootCE();
            string WKSetName = GetWorkSetName();
            string WKFilePath =  GetWorkSetsDir();

            bool bRet = false;

            Bentley.DgnPlatformNET.DgnWorkSpace pWk = null;
            // Outcome when both already exist: bRet stays false, so Init does not save the XML.
            var wkCreateStatus = Bentley.MstnPlatformNET.Internal.WorkSpaceManager.CreateWorkSpace(ref pWk, WKName, "", WKRoot, null, null, null);
            switch (wkCreateStatus)
            {
                case Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.SUCCESS:
                case Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.ALREADY_EXISTS:
                    {
                        if (wkCreateStatus == Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.ALREADY_EXISTS)
                        {
                            try
                            {
                                // The first workspace with the matching name is used; when none
                                // matches, indexing the empty list throws, the catch swallows it
                                // and pWk stays null, which skips the workset step.
                                pWk = Bentley.MstnPlatformNET.Internal.WorkSpaceManager.FetchWorkSpaces().Where(wk => wk.Name == WKName).ToList()[0];
                            }
                            catch 
                            {
                                // Skip Log
                            }
                        }
                        else
                        {
                              Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.MessageCenter.StatusMessage = ("工作空间创建成功 " + wkCreateStatus+ ":" + WKName + ":" +  WKRoot);
                            bRet = true;
                        }

                        if (pWk != null)
                        {
                            Bentley.DgnPlatformNET.DgnWorkSet wkSet = null;
                            // The workset is created inside the workspace pWk refers to, whether
                            // that workspace is new or existing.
                            var wkSetCreateStatus = Bentley.MstnPlatformNET.Internal.WorkSpaceManager.CreateWorkSet(ref wkSet
                                , pWk, WKSetName, "", null, null, null, null);

                            

                            switch (wkSetCreateStatus)
                            {
                                case Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.SUCCESS:
                                case Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.ALREADY_EXISTS:
                                    break;
                                default:
                                    Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.MessageCenter.StatusMessage = ("工作集创建失败 " + wkSetCreateStatus + ":" +  WKSetName);
                                    bRet = false;
                                    // Init's catch turns this into a false result after the status
                                    // message is shown.
                                    throw new Exception();
                            }

                            // The cfg is appended to only when the workset was new in this call,
                            // so rerunning against an existing workset does not append the same
                            // lines again.
                            if (wkSetCreateStatus == Bentley.MstnPlatformNET.Internal.CreateWorkItemStatus.SUCCESS)
                            {
                                Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.MessageCenter.StatusMessage = ("工作集创建成功 " + wkSetCreateStatus + ":" +  WKSetName);

                                // WKFilePath is GetWorkSetsDir() and WKSetName comes from the
                                // cached GetProjectName. The included .tmp is therefore the same
                                // file that UpdateTmpProjectCfgFile writes, e.g.
                                // WorkSets\matrix01.tmp.
                                string cfgFile = WKFilePath + WKSetName + ".cfg";
                                if (File.Exists(cfgFile))
                                {
                                    // Appends only when the host already wrote the cfg; a missing
                                    // cfg leaves bRet as it was.
                                    bRet = WorkspaceLocationHelper.WriteToFile("\r\n" +
                                      "\r\n" +
                                      "CMS_ProjectsDir = " + WKFilePath + "\r\n" +
                                      "%include ${CMS_ProjectsDir}\\" + WKSetName + ".tmp" + "\r\n" +
                                      "\r\n", cfgFile, FileMode.Append);
                                }
                            }
                        }
                        if (bRet)
                        {
                            if (Directory.Exists(GetWKDownloadDir()))
                            {
                                bRet = true;
                            }
                            else
                            {
                                bRet = false;
                            }
                        }
                        return bRet;
                    }
            }
            // Reached for every workspace status other than the two handled above.
            Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.MessageCenter.StatusMessage = ("工作空间创建失败 " + wkCreateStatus + ":" + WKName + ":" +  WKRoot);
            throw new Exception();
        }

        /// <summary>
        /// Persists the in-memory document, including any defaults the getters added since it was
        /// loaded.
        /// </summary>
        public void UpdateSettingFile()
        {
            xml.Save(GetSettingFile());
        }

        /// <summary>
        /// Returns the same path as GetZipDir.
        /// </summary>
        public string GetZipLocalDir(string workspaceId)
        {
            return GetWorkspaceDir(workspaceId) + "\\ziptmp\\";
        }

        public string GetZipUnfoldDir(string workspaceId)
        {
            return GetWorkspaceDir(workspaceId) + "\\ziptmp\\files\\";
        }

        public string GetZipDir(string workspaceId)
        {
            return GetWorkspaceDir(workspaceId) + "\\ziptmp\\";
        }

        /// <summary>
        /// Writes WorkSets\&lt;project&gt;.tmp from scratch. The file defines CMS_WorkspacesDir and
        /// then, for each workspace id that has an alias, a CMS_&lt;alias&gt;=1 flag plus a
        /// conditional include of its cfg. The root variable is written once, from the first list
        /// entry: _USTN_WORKSETROOT for CE hosts or _USTN_PROJECTDATA for V8i hosts, and nothing
        /// when the software is SOFT_NONE. args must contain the first id, or the dictionary lookup
        /// throws.
        /// </summary>
        public void UpdateTmpProjectCfgFile(IList<string> workspaceIds, Dictionary<string, WorkspaceArguments> args)
        {
            string projectName = GetProjectName();

            string cfgFilePath = string.Empty;
            cfgFilePath = GetWorkSetsDir() + projectName + ".tmp";

            string WKDir = GetWKDownloadDir();

            string toWrite = string.Empty;
            toWrite += ("CMS_WorkspacesDir = " + WKDir + "\\ ") + "\r\n\r\n";

            var softID = GetSoftwareID();

            string workspaceId = "";
            string wkname = "";
            for (int i = 0; i < workspaceIds.Count; i++)
            {
                workspaceId = workspaceIds[i];
                wkname = GetWorkspaceName(workspaceId);
                // An id without an alias trips the assertion and is skipped; if it is the first
                // id, the continue also skips the root-variable block, so no root line is written.
                if (wkname == null || wkname == string.Empty)
                {
                    Trace.Assert(false);
                    continue;
                }
                // The doubled braces give a literal ${CMS_WorkspacesDir}. For alias Proj0001 this
                // yields ${CMS_WorkspacesDir}Proj0001\Proj0001.cfg, the same layout GetCfgFile
                // builds from the download directory.
                string cfgFile = string.Format("${{CMS_WorkspacesDir}}{0}\\{1}.cfg", wkname, wkname);

                // Only the first list entry gets the root-variable block, so the order of
                // workspaceIds decides which projectPath is used.
                if (i == 0)
                {
                    switch (softID)
                    {
                        case SoftNameID.MS_CE:
                        case SoftNameID.SUBSTATION_CE:
                        case SoftNameID.ABD_CE:
                        case SoftNameID.ORD_CE:
                            toWrite += (string.Format("_USTN_WORKSETROOT=" + args[workspaceId].projectPath + " \r\n\r\n", wkname));
                            break;
                        case SoftNameID.MS_V8I:
                        case SoftNameID.SUBSTATION_V8I:
                        case SoftNameID.ABD_V8I:
                            toWrite += (string.Format("_USTN_PROJECTDATA=" + args[workspaceId].projectPath + " \r\n\r\n"));
                            break;
                    }
                }

                toWrite += ("CMS_" + wkname + "=1" + "\r\n");
                toWrite += ("%if exists(" + cfgFile + ")" + "\r\n");
                toWrite += ("%include " + cfgFile + "\r\n");
                toWrite += ("%endif" + "\r\n\r\n");
            }
            WorkspaceLocationHelper.WriteToFile(toWrite, cfgFilePath, FileMode.Create, true);
        }

        #region public method

        /// <summary>
        /// Creates a skeleton with empty WorkspaceRoots and Workspaces elements when the file is
        /// absent, and returns the path either way.
        /// </summary>
        public string GetSettingFile()
        {
            string settingFileName = "setting.xml";
            string settingFile = workspacesInstalledDir + settingFileName;
            if (!File.Exists(settingFile))
            {
                WorkspaceLocationHelper.WriteToFile(string.Format("\r\n" +
                        "<Main>\r\n" +
                        "    <WorkspaceRoots />\r\n" +
                        "    <Workspaces />\r\n" +
                        "</Main>"), settingFile, FileMode.Create);
            }
            return settingFile;
        }

        /// <summary>
        /// Reads the Version child of the WKItem with this Id. When it is empty and bCreate is set,
        /// the WKItem is ensured, defVersion is stored and returned. Without bCreate, the helper's
        /// result is passed back unchanged.
        /// </summary>
        public string GetVersion(string workspaceId, bool bCreate = false, string defVersion = "")
        {
            string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]/Version", workspaceId));
            if ((ret == string.Empty || ret == null) && bCreate)
            {
                HasWorkspace(workspaceId, true);
                ret = defVersion;
                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]/Version", workspaceId), null, ret, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]", workspaceId), "Version");
            }
            return ret;
        }

        /// <summary>
        /// Scans every alias for a four-digit number after "Proj" and returns one past the highest,
        /// so gaps are not reused: aliases Proj0001 and Proj0003 give Proj0004, and no aliases give
        /// Proj0001. Aliases whose number cannot be read are skipped by the catch.
        /// </summary>
        public string GetWKAvailableName()
        {
            XmlNodeList wkItems = xml.SelectNodes("/Main/Workspaces/WKItem/Alias");

            int maxIdx = 0;
            foreach (XmlNode aliasSet in wkItems)
            {
                try
                {
                    int number = int.Parse(System.Text.RegularExpressions.Regex.Match(aliasSet.InnerText, @"Proj(\d{4})").Result("$1"));
                    if (maxIdx < number)
                        maxIdx = number;
                }
                catch 
                {
                    // Skip
                }
            }
            maxIdx += 1;

            return string.Format("Proj{0:D4}", maxIdx);
        }

        /// <summary>
        /// Returns the Alias of the WKItem. With bCreate and no alias, the WKItem is ensured first
        /// and then given the next free Proj name. The new item has no Alias yet, so it does not
        /// affect the number GetWKAvailableName picks.
        /// </summary>
        public string GetWorkspaceName(string workspaceId, bool bCreate = false)
        {
            string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]/Alias", workspaceId));
            if ((ret == string.Empty || ret == null) && bCreate)
            {
                HasWorkspace(workspaceId, true);
                ret = GetWKAvailableName();
                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]/Alias", workspaceId), null, ret, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]", workspaceId), "Alias");
            }
            return ret;
        }
        /// <summary>
        /// A null from the helper counts as a missing item. With bCreate, an empty WKItem carrying
        /// only the Id attribute is appended under /Main/Workspaces and true is returned.
        /// </summary>
        public bool HasWorkspace(string workspaceId, bool bCreate = false)
        {
            string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]", workspaceId));
            if (ret == null && bCreate)
            {
                IList<KeyValuePair<string, string>> attrs = new List<KeyValuePair<string, string>>();
                KeyValuePair<string, string> attr = new KeyValuePair<string, string>("Id", workspaceId);
                attrs.Add(attr);
                WorkspaceLocationHelper.UpdateValue(xml,  string.Format("/Main/Workspaces/WKItem[@Id=\"{0}\"]", workspaceId), attrs, "",  "/Main/Workspaces", "WKItem");
                return true;
            }
            else if (ret == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the download directory for the current software type. A stored value without
        /// ":" is treated as relative to workspacesInstalledDir, and a value with a drive letter is
        /// used as is. The directory is created when missing.
        /// </summary>
        public string GetWKDownloadDir()
        {
            string soft = GetSoftware().Replace("_CE", "");
            string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/WKDownloadDir", soft));

            if (ret == string.Empty || ret == null)
            {
                // Called only so that the WorkspaceRoot element for this Type exists (possibly
                // after a registry lookup) before a child is added under it; the return value is
                // ignored.
                GetWorkspaceRootPath();// default dir
                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/WKDownloadDir", soft), null, WKDownloadDir, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), "WKDownloadDir");
                // The in-memory XML keeps the relative default, while the caller gets the resolved
                // absolute path.
                ret = workspacesInstalledDir + WKDownloadDir;
            }
            else if (ret.IndexOf(":") == -1)
            {
                ret = workspacesInstalledDir + ret;
            }
            if (!Directory.Exists(ret))
                Directory.CreateDirectory(ret);
            return ret;
        }

        /// <summary>
        /// The download directory plus the workspace alias. The alias is not created here, so an id
        /// without one yields the download directory followed by a backslash.
        /// </summary>
        public string GetWorkspaceDir(string workspaceId)
        {
            var WKRoot = GetWKDownloadDir();
            string WKName = GetWorkspaceName(workspaceId);
            return (WKRoot + WKName + "\\");
        }

        /// <summary>
        /// Same resolution rule as GetWKDownloadDir, with _USTN_PROJECT as the default. Forward
        /// slashes become backslashes and a trailing backslash is appended.
        /// </summary>
        public string GetProjectsDir()
        {
            string soft = GetSoftware().Replace("_CE", "");
            string projectsDir = WorkspaceLocationHelper.GetValue(xml, 
                string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/ProjectsDir", soft));

            if (projectsDir == string.Empty || projectsDir == null)
            {
                GetWorkspaceRootPath();// default dir
                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/ProjectsDir", soft), null, _USTN_PROJECT,
                    string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), "ProjectsDir");
                projectsDir = workspacesInstalledDir + _USTN_PROJECT;
            } else if (projectsDir.IndexOf(":") == -1)
            {
                projectsDir = workspacesInstalledDir + projectsDir;
            }
            if (!Directory.Exists(projectsDir))
                Directory.CreateDirectory(projectsDir);
            return projectsDir.Replace("/", "\\") + "\\";
        }

        /// <summary>
        /// _USTN_PROJECT matters only while the XML lacks ProjectsDir; once that value is stored,
        /// this returns the same directory as GetProjectsDir.
        /// </summary>
        public string GetWorkSpaceRootCE()
        {
            _USTN_PROJECT = _USTN_WORKSPACEROOT;
            return GetProjectsDir();
        }

        /// <summary>
        /// Once GetProjectName has cached ProjectName, the field copy no longer changes the result.
        /// </summary>
        public string GetWorkSetName()
        {
            _USTN_PROJECTNAME = _USTN_WORKSETNAME;
            return GetProjectName();
        }
        public string GetWorkSpaceNameCE()
        {
            return CurrUser.UserAccount;
        }

        public string GetWorkSetsDir()
        {
            return GetWorkSpaceRootCE() + "\\WorkSets\\";
        }

        /// <summary>
        /// Defaults to _USTN_USERNAME, which is written into the XML the first time the value is
        /// missing.
        /// </summary>
        public string GetUserName()
        {
            string soft = GetSoftware().Replace("_CE", "");
            string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/UserName", soft));
            if (ret == string.Empty || ret == null)
            {
                GetWorkspaceRootPath();// default dir

                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/UserName", soft), null, _USTN_USERNAME,
                    string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), "UserName");
                ret = _USTN_USERNAME;
            }
            return ret;
        }

        /// <summary>
        /// The first call takes the prefix from the XML ("matrix" by default) and lets
        /// GetAvailableProjectName add a two-digit suffix that is unique among running instances,
        /// e.g. matrix01. The cached result is then reused for the life of this object.
        /// </summary>
        public string GetProjectName()
        {
            if (ProjectName == string.Empty)
            {
                string soft = GetSoftware().Replace("_CE", "");
                string ret = WorkspaceLocationHelper.GetValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/ProjectName", soft));
                if (ret == string.Empty || ret == null)
                {
                    GetWorkspaceRootPath();// default dir

                    WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]/ProjectName", soft), null, _USTN_PROJECTNAME,
                        string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), "ProjectName");
                    ret = _USTN_PROJECTNAME;
                }
                ProjectName = GetAvailableProjectName(ret);;
            }
            return ProjectName;
        }

        /// <summary>
        /// Both tables are filled on the first call whatever the argument, which is why other
        /// methods call it with "" first. An unknown code maps to "".
        /// </summary>
        public string MapSoftware(string softNameFromServer)
        {
            if (softNames.Count == 0)
            {
                softNames.Add("SC01", "MicroStation");
                softNames.Add("SC02", "MicroStation_CE");
                softNames.Add("SC03", "OpenBuildingsDesigner_CE");
                softNames.Add("SC04", "AECOsimBuildingDesigner");
                softNames.Add("SC05", "Substation_CE");
                softNames.Add("SC06", "Substation");
                softNames.Add("SC07", "OpenRoadsDesigner_CE");

                softNameIDs.Add("MicroStation", SoftNameID.MS_V8I);
                softNameIDs.Add("AECOsimBuildingDesigner", SoftNameID.ABD_V8I);
                softNameIDs.Add("MicroStation_CE", SoftNameID.MS_CE);
                softNameIDs.Add("OpenBuildingsDesigner_CE", SoftNameID.ABD_CE);
                softNameIDs.Add("OpenRoadsDesigner_CE", SoftNameID.ORD_CE);
                softNameIDs.Add("Substation", SoftNameID.SUBSTATION_V8I);
                softNameIDs.Add("Substation_CE", SoftNameID.SUBSTATION_CE);
            }
            string ret = "";
            if (softNames.ContainsKey(softNameFromServer))
            {
                ret = softNames[softNameFromServer];
            }
            return ret;
        }

        /// <summary>
        /// The name table is filled inside MapSoftware, which runs on both branches. A non-empty
        /// name that is not in it throws KeyNotFoundException.
        /// </summary>
        public SoftNameID GetSoftNameID(string softName_, bool isFromServer)
        {
            SoftNameID ret = SoftNameID.SOFT_NONE;
            string soft = "";
            if (isFromServer)
            {
                soft = MapSoftware(softName_);
            }
            else
            {
                // A local name is looked up in the same table, so the table is filled first.
                MapSoftware("");
                soft = softName_;
            }
            if (soft != "")
            {
                ret = softNameIDs[soft];
            }
            return ret;
        }

        /// <summary>
        /// Reads the host's _ENGINENAME variable and appends "_CE" unless the executable path
        /// contains "x86": MicroStation in such a path stays "MicroStation", otherwise it becomes
        /// "MicroStation_CE". Callers that key the XML strip "_CE" again, so both host generations
        /// share one WorkspaceRoot element.
        /// </summary>
        public string GetSoftware()
        {
            string softStr = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveWorkspace.ConfigurationVariableValue(
                 "_ENGINENAME", false);
            if (System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.IndexOf(@"x86") >= 0)
            {

            }
            else
            {
                softStr += "_CE";
            }

            return softStr;
        }


        public SoftNameID GetSoftwareID()
        {
            return GetSoftNameID(GetSoftware(), false);
        }

        /// <summary>
        /// Reverse lookup of the server code for the running host, e.g. "MicroStation_CE" gives
        /// "SC02"; "" when the name is not in the table.
        /// </summary>
        public string GetSoftwareIDStr()
        {
            string soft = GetSoftware();
            MapSoftware("");

            string ret = "";
            foreach (var pair in softNames)
            {
                if (pair.Value == soft)
                {
                    ret = pair.Key;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Opens HKLM\SOFTWARE\Bentley\&lt;engine&gt; and walks its version subkeys in enumeration
        /// order. The first value named WorkspacePath or ConfigurationPath wins. If no subkey has
        /// one, the result is "".
        /// </summary>
        public string GetDefaultWorkspaceRootPath()
        {
            string retStr = string.Empty;

            var soft = GetSoftware().Replace("_CE", "");
            string regPath = string.Empty;
            regPath = @"SOFTWARE\Bentley\"+ soft ;

            Microsoft.Win32.RegistryKey softwareKey = null;
            try
            {
                softwareKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
                // A missing key makes OpenSubKey return null, so this call throws and the catch
                // rethrows it as the registry-read exception.
                var versions = softwareKey.GetSubKeyNames();
                foreach (var version in versions)
                {
                    Microsoft.Win32.RegistryKey versionKey = softwareKey.OpenSubKey(version);
                    var valueNames = versionKey.GetValueNames();
                    bool bFind = false;
                    foreach (var valueName in valueNames)
                    {
                        if (valueName == "WorkspacePath" || valueName == "ConfigurationPath")
                        {
                            retStr = versionKey.GetValue(valueName) as string;
                            bFind = true;
                            break;
                        }
                    }
                    versionKey.Close();
                    if (bFind)
                        break;
                }
            }
            catch
            {
                throw new Exception("不能从注册表读取到工作空间默认的位置");
            }
            finally
            {
                if (softwareKey != null)
                    softwareKey.Close();
            }

            return retStr;
        }

        /// <summary>
        /// Returns the Dir attribute of the WorkspaceRoot element with a trailing backslash. When
        /// it is absent, the registry default is used and a WorkspaceRoot carrying Dir and Type is
        /// added under /Main/WorkspaceRoots.
        /// </summary>
        public string GetWorkspaceRootPath()
        {
            string soft = GetSoftware().Replace("_CE", "");
            string dir = WorkspaceLocationHelper.GetAttribute(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), "Dir");
            if (dir == string.Empty || dir == null)
            {
                dir = GetDefaultWorkspaceRootPath();
                List<KeyValuePair<string, string>> attrs = new List<KeyValuePair<string, string>>();
                KeyValuePair<string, string> attr = new KeyValuePair<string, string>("Dir", dir);
                KeyValuePair<string, string> attr2 = new KeyValuePair<string, string>("Type", soft);
                attrs.Add(attr);
                attrs.Add(attr2);
                WorkspaceLocationHelper.UpdateValue(xml, string.Format("/Main/WorkspaceRoots/WorkspaceRoot[@Type=\"{0}\"]", soft), attrs, "", string.Format("/Main/WorkspaceRoots"), "WorkspaceRoot");
            }
            return dir.Replace("/", "\\") + "\\";
        }

        public string GetCheckerFile(string workspaceId)
        {
            string WKDir = GetWorkspaceDir(workspaceId);
            string checkerFile = "checker_file.txt";
            return (WKDir + checkerFile);
        }

        /// <summary>
        /// Returns "" unless the workspace directory and checker file exist and the first parsed
        /// entry has an empty location; then that entry's md5 is returned, e.g. the line ",id7,abc"
        /// gives "abc".
        /// </summary>
        public string GetZipVersion(string workspaceId)
        {
            string WKDir = GetWorkspaceDir(workspaceId);
            string checkerFile = GetCheckerFile(workspaceId);
            string retZip = string.Empty;
            if (Directory.Exists(WKDir) && File.Exists(checkerFile))
            {
                var resources = GetCheckerResources(workspaceId);
                if (resources.Count > 0)
                {
                    var first = resources.First();
                    if (first.location == "")
                    {
                        retZip = first.md5;
                    }
                }
            }
            return retZip;
        }

        /// <summary>
        /// Each line is split on commas and kept only when it has exactly three fields (location,
        /// file id, md5). A location that itself contains a comma gives four fields and the line is
        /// dropped.
        /// </summary>
        public IList<PitServer.SDK.Bean.Response.DDC.WKFileResource> GetCheckerResources(string workspaceId)
        {
            IList<PitServer.SDK.Bean.Response.DDC.WKFileResource> files = new List<PitServer.SDK.Bean.Response.DDC.WKFileResource>();
            string checkerFile = GetCheckerFile(workspaceId);

            IList<string> checkerRawData = new List<string>();
            WorkspaceLocationHelper.ReadFromFile(ref checkerRawData, checkerFile, true,int.MaxValue);

            foreach (string line in checkerRawData)
            {
                var rets = line.Split(new string[] { "," }, StringSplitOptions.None);
                if (rets.Length == 3)
                {
                    PitServer.SDK.Bean.Response.DDC.WKFileResource file = new PitServer.SDK.Bean.Response.DDC.WKFileResource();
                    file.location = rets[0];
                    file.fileId = rets[1];
                    file.md5 = rets[2];

                    files.Add(file);
                }
            }

            return files;
        }

        /// <summary>
        /// Same directory as GetWorkspaceDir, with the file named &lt;alias&gt;.cfg.
        /// </summary>
        public string GetCfgFile(string workspaceId)
        {
            string WKDir = GetWorkspaceDir(workspaceId);
            string WKName = GetWorkspaceName(workspaceId) + ".cfg";
            return (WKDir + WKName);
        }

        /// <summary>
        /// Serialises the whole list and overwrites the shared value, so callers must pass every
        /// entry they want kept.
        /// </summary>
        public void SetValue(ref IList<SharedValue> data)
        {
            Trace.Assert(data != null);
            mprocessor.SetValue(JsonUtils.SerializeObject(data));
        }
        /// <summary>
        /// A value that deserialises to null, such as before any instance has written, becomes an
        /// empty list.
        /// </summary>
        public IList<SharedValue> GetValue()
        {
            IList<SharedValue> PidProjNames = null;
            string str = mprocessor.GetValue();
            PidProjNames = JsonUtils.DeserializeJsonToObject<IList<SharedValue>>(str);
            if (PidProjNames == null)
            {
                PidProjNames = new List<SharedValue>();
            }

            return PidProjNames;
        }

        /// <summary>
        /// Collects the workspace ids of every other instance's entry, plus this process's own ids
        /// when bIncludeSelf is set. Duplicates across instances are kept.
        /// </summary>
        public IList<string> GetOpeningWorkspaces(bool bIncludeSelf = false)
        {
            string str = mprocessor.GetValue();
            // An empty or unreadable shared value means no instance has stored entries yet.
            IList<SharedValue> PidProjNames = JsonUtils.DeserializeJsonToObject<IList<SharedValue>>(str) ?? new List<SharedValue>();
            int curPid = System.Diagnostics.Process.GetCurrentProcess().Id;

            IList<string> idStr = new List<string>();
            foreach (var item in PidProjNames)
            {
                if (item.pid != curPid || bIncludeSelf)
                {
                    foreach (var itmid in item.workspaceIds)
                    {
                        idStr.Add(itmid);
                    }
                }
            }
            return idStr;
        }

        /// <summary>
        /// Reads the shared list, replaces the workspace ids of this process's entry and writes the
        /// whole list back. It expects exactly one entry for the current pid, the one
        /// GetAvailableProjectName registers.
        /// </summary>
        public void SetOpeningWorkspaces(IList<string> wkIds)
        {
            IList<SharedValue> PidProjNames = GetValue();
            int curPid = System.Diagnostics.Process.GetCurrentProcess().Id;

            IList<SharedValue> PidProjNamesToUpdate = PidProjNames.Where(itm => itm.pid == curPid).ToList();

            if (PidProjNamesToUpdate != null)
            {
                Trace.Assert(PidProjNamesToUpdate.Count == 1);
                PidProjNamesToUpdate[0].workspaceIds = wkIds;

                SetValue(ref PidProjNames);

            }
            else
            {
                Trace.Assert(false);
            }
        }

        /// <summary>
        /// Picks a project name unique among running host instances and records it in the shared
        /// list. Entries are first merged by pid, keeping the first one for each pid. Then only
        /// pids whose process is still running count as live. This process keeps its existing name
        /// if it has one, and otherwise gets a free number after the prefix.
        /// </summary>
        private string GetAvailableProjectName(string prefixName)
        {
            int curPid = System.Diagnostics.Process.GetCurrentProcess().Id;
            IList<SharedValue> PidProjNames = GetValue();

            IDictionary<int, SharedValue> dictPids = new Dictionary<int, SharedValue>();

            // 1. 合并进程
            foreach (var pp in PidProjNames)
            {
                if (!dictPids.ContainsKey(pp.pid))
                {
                    dictPids.Add(pp.pid, pp);
                }
            }

            if ( dictPids == null)
            {
                dictPids = new Dictionary<int, SharedValue>();
            }

            // 2. 校验pid是否存在
            IList<int> GoodPids = new List<int>();
            foreach (var pp in dictPids)
            {
                Process p = null;
                try
                {
                    p = Process.GetProcessById(pp.Key);
                }
                catch
                {
                    p = null;
                }
                if (p != null)
                {
                    if (!p.HasExited)
                    {
                        // The name check is case-insensitive. Entries from other or exited
                        // processes are dropped the next time the list is written.
                        if (p.ProcessName.ToLower() == "ustation" || p.ProcessName.ToLower() == "aecosimbuildingdesigner")
                        {
                            GoodPids.Add(pp.Key);
                        }
                    }
                }
            }

            string pattern = prefixName + @"(\d{2})";
            string strFormat = prefixName + "{0:D2}";
            string projName = string.Empty;
            // 3. 取出可用的，获取项目名称并规避冲突
            if (dictPids.ContainsKey(curPid))
            {
                // Reuses this process's name, so repeated calls within one process do not allocate
                // a new number.
                projName = dictPids[curPid].projName;
            }
            else
            {
                // The live entries are walked in ascending order of their numbers. maxIdx starts
                // at one past the lowest number and moves up while the numbers follow on. The walk
                // stops at the first number above maxIdx, which reuses a gap. With no live entries
                // the name ends in 01.
                GoodPids = GoodPids.OrderBy(pid => dictPids[pid].projName).ToList();
                int maxIdx = 1;
                for (int idx = 0; idx < GoodPids.Count; idx++)
                {
                    // Example: live names matrix01, matrix02 and matrix04 give maxIdx 2, then 3,
                    // then a break at 04, so matrix03 is chosen. A single live matrix03 gives
                    // matrix04, so numbers below the lowest are not reused.
                    int ProjIdx = int.Parse(System.Text.RegularExpressions.Regex.Match(dictPids[GoodPids[idx]].projName, pattern).Result("$1"));

                    if (idx == 0)
                    {
                        maxIdx = ProjIdx + 1;
                    }
                    else
                    {
                        if (ProjIdx > maxIdx)
                        {
                            break;
                        }
                        else
                        {
                            maxIdx = ProjIdx + 1;
                        }
                    }
                }

                projName = string.Format(strFormat, maxIdx);
            }

            // 4. 设置合并
            if (GoodPids.Count < dictPids.Count || !dictPids.ContainsKey(curPid))
            {
                IList<SharedValue> activePps = new List<SharedValue>();
                foreach(int pid in GoodPids)
                {
                    activePps.Add(dictPids[pid]);
                }
                SharedValue curPP = new SharedValue();
                curPP.pid = curPid;
                curPP.projName = projName;
                curPP.workspaceIds = new List<string>();
                activePps.Add(curPP);

                SetValue(ref activePps);
            }
            return projName;
        }
        #endregion public method

    }

    /// <summary>
    /// Per-workspace inputs keyed by workspace id; UpdateTmpProjectCfgFile reads projectPath from
    /// the first workspace's entry.
    /// </summary>
    internal class WorkspaceArguments
    {
        public WorkspaceSettingManager.SoftNameID softID;
        public string mainCfgFile;
        public string projectPath;
        public string BuildingDatasets_Path_ABD_V8i;
        public string BuildingDatasets_Path_ABD_CE;
        public string Civil_Organization_Path_ORD_CE;
    }
}
