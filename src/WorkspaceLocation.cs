/*
 * Brings the workspaces bound to a document onto local disk and then switches the running
 * application to them. LocateWorkspace drives the flow. It resets the settings manager, gathers
 * the bound packages for the current software and can put a basic package first. UpdateWorkspaces
 * then updates each package in turn: it deletes stale files, creates directories, downloads and
 * unpacks a zip, moves files out of it, downloads changed single files and rewrites the package's
 * cfg, checker and setting files. The arguments for each package collect in workspaceArgs, which
 * UpdateWorkspace hands to the settings manager before changing the workspace. The static
 * _settingManager field is shared state that most private methods read directly, so Init must run
 * before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Service.File;


namespace NorreNex
{    
    // 工作空间定位
    class WorkspaceLocation
    {
        // 工作空间设置管理器
        private static WorkspaceSettingManager _settingManager;
        // 工作空间设置管理器的属性
        public static WorkspaceSettingManager SettingManager
        {
            // Creates a manager only while the field is still null. Init replaces this same field,
            // so after LocateWorkspace has run this returns the instance Init built. The bool that
            // Init returns is not checked on this path.
            get
            {
                if (_settingManager == null)
                {
                    _settingManager = new WorkspaceSettingManager();
                    _settingManager.Init();
                }
                return _settingManager;
            }
        }

        // 工作空间参数集合
        private Dictionary<string, WorkspaceArguments> workspaceArgs = new Dictionary<string, WorkspaceArguments>();
        // 工作空间定位的构造方法
        public WorkspaceLocation()
        {
        }

        // 工作空间定位方法
        public bool LocateWorkspace(string docid, bool bForceUpdated, bool bChangeWorkspace, bool useBasic = true)
        {
            // Init builds a fresh settings manager on every call and fails when the workspace root
            // or the projects directory is missing, so every later step works against that new
            // instance.
            if (!Init())
            {
                return false;
            }

            // 与项目关联的文件获取
            var bindWKItms = GetBindWorkspaces(docid);
            // 寻找或添加资源包文件
            if (useBasic && !AnalysisOrAddBasicWkResource(ref bindWKItms))
            {
                LogHelper.Debug(string.Format("工作空间 -- 没有检测到该软件的基础资源包，加载可能失败"));
            }
            // An empty list after the basic package step means there is nothing to update or load;
            // the call still counts as success and the current workspace stays as it is.
            if (bindWKItms.Count == 0)
            {
                return true;
            }

            // 更新所有绑定的资源:未变的压缩包和文件不再下载,每个资源包的参数都要取得
            if (!UpdateWorkspaces(docid, bindWKItms, bForceUpdated))
            {
                // Fails when every bound package is open in another process, when the resource
                // lookup fails, or when any package throws while it is updated; packages handled
                // before the failure keep their changes.
                return false;
            }

            // 加载默认资源
            if (bChangeWorkspace)
            {
                // 加载资源包
                var orderedWSIds = GetOrderedWorkspaces(bindWKItms);
                // The ids keep the bind order, with the basic package first when it was inserted,
                // and that order is written as the opening workspaces.
                UpdateWorkspace(orderedWSIds);
            }

            return true;
        }

        // 保存Dgn文件的工作集
        public bool SetDgnFileWorkSet(string docId, string wkSpaceName, string wkSetName)
        {
            // The local path below is built from the selected document, not from docId, so the
            // assertion ties the two together; UpdateWorkspace passes the selected document's own
            // id.
            System.Diagnostics.Trace.Assert(docId == TmpDocument.SelectDoc.DocumentId);
            string localDgnPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, TmpDocument.SelectDoc);
            // Returns false without calling native code when the local file is not on disk.
            if (!System.IO.File.Exists(localDgnPath))
                return false;
            return NativeCode.Functions.SetFileWorkSet(localDgnPath, wkSpaceName, wkSetName);
        }

        // 获取资源包的类型
        private IList<string> GetTypedItems(IList<WKBindWorkspaceItem> bindWKItms, int type)
        {
            if (bindWKItms == null)
            {
                return null;
            }

            // 按类型分
            IList<WKBindWorkspaceItem> itms = null;
            // Type is compared as text, so any number other than 2 or 3 selects the items whose
            // type is "1".
            if (type == 3)
            {
                itms = bindWKItms.Where(itm => itm.type == "3" ? true : false).ToList();
            }
            else if (type == 2)
            {
                itms = bindWKItms.Where(itm => itm.type == "2" ? true : false).ToList();
            }
            else
            {
                itms = bindWKItms.Where(itm => itm.type == "1" ? true : false).ToList();
            }

            // 按层次分
            IList<WKBindWorkspaceItem> wkBindItms = new List<WKBindWorkspaceItem>();
            SortedDictionary<int, SortedDictionary<string, WKBindWorkspaceItem>> level_Up2Down = new SortedDictionary<int, SortedDictionary<string, WKBindWorkspaceItem>>();
            foreach (var itm in itms)
            {
                // Levels map to sort keys: a level starting with "project" gives -1, "document"
                // gives 30, and "directoryN" gives the single digit N, so "directory12" gives 1.
                // The test is case sensitive, so the level "Project" goes to the regex. When the
                // regex does not match, Result throws and the catch leaves the key at 0.
                int hierarchy = 0;
                if (itm.level.StartsWith("project"))
                {
                    hierarchy = -1;
                }
                else if (itm.level.StartsWith("document"))
                {
                    hierarchy = 30;
                }
                else
                {
                    try
                    {
                        hierarchy = int.Parse(Regex.Match(itm.level, @"directory(\d)").Result("$1"));
                    }
                    catch { }
                }
                if (!level_Up2Down.ContainsKey(hierarchy))
                {
                    level_Up2Down[hierarchy] = new SortedDictionary<string, WKBindWorkspaceItem>();
                }
                // Within one level, items are keyed by lastUpdateTime, so of two items with the
                // same level and time only the later one stays.
                level_Up2Down[hierarchy][itm.lastUpdateTime] = itm;
            }

            //按层次结构排序，按修改时间早晚排序
            foreach (var dblLevelDatePair in level_Up2Down)
            {
                // SortedDictionary enumerates keys in ascending order. Project items come first,
                // then directories by depth, then documents, and within each level the time
                // strings follow string order. For example, the levels project, directory2 and
                // document give the keys -1, 2 and 30 in that order.
                foreach (var DatePair in dblLevelDatePair.Value)
                {
                    wkBindItms.Add(DatePair.Value);
                }
            }

            return wkBindItms.Select(item => item.workspaceId).ToList();
        }

        // 获取已排序的工作空间
        private IList<string> GetOrderedWorkspaces(IList<WKBindWorkspaceItem> bindWKItms)
        {
            // 工作空间id集合
            List<string> wkIds = bindWKItms.Select(itm => itm.workspaceId).ToList();

            // The incoming order is kept unchanged.
            return wkIds;
        }

        // 获取要更新的工作空间
        private IList<WKBindWorkspaceItem> GetToUpdateWorkspace(IList<WKBindWorkspaceItem> wkItms, bool bForceUpdated)
        {
            // Reads through the _settingManager field, so Init must have run first.
            System.Diagnostics.Trace.Assert(wkItms != null);

            // 标记需要更新的工作空间
            IList<WKBindWorkspaceItem> bindWorkspaceItmsToLocate = new List<WKBindWorkspaceItem>();
            // Without forcing, an item is picked in three cases: its stored version differs, its
            // stored zip version differs from zipMd5, or its cfg or checker file is missing on
            // disk.
            if (!bForceUpdated)
            {
                foreach (var itm in wkItms)
                {
                    // 如果版本号不一致，标记更新
                    if (_settingManager.GetVersion(itm.workspaceId, false, "") != itm.version)
                    {
                        bindWorkspaceItmsToLocate.Add(itm);
                    }
                    // 资源包更新
                    else if (_settingManager.GetZipVersion(itm.workspaceId) != itm.zipMd5)
                    {
                        bindWorkspaceItmsToLocate.Add(itm);
                    }
                    // 如果版本号一致，但是根目录checker文件或者cfg文件不存在
                    else
                    {
                        string cfgPath = _settingManager.GetCfgFile(itm.workspaceId);
                        string checkPath = _settingManager.GetCheckerFile(itm.workspaceId);
                        if (!File.Exists(cfgPath) || !File.Exists(checkPath))
                        {
                            bindWorkspaceItmsToLocate.Add(itm);
                        }
                    }
                }
            }
            else
            {
                // Forcing returns the caller's own list object, so a later change to one list
                // shows in the other.
                bindWorkspaceItmsToLocate = wkItms;
            }

            return bindWorkspaceItmsToLocate;
        }

        // 获取已经在本进程外打开的工作空间
        private IList<string> GetOpeningInOtherProcessWorkspaces(IList<string> wkIds)
        {
            // The result holds only ids found both in the opening list and in wkIds, without
            // duplicates; GetNotOpeningInOtherProcessWorkspaces removes these from wkIds.
            return _settingManager.GetOpeningWorkspaces(false).Intersect(wkIds).ToList();
        }

        // 获取在本进程外没有打开的工作空间
        private IList<string> GetNotOpeningInOtherProcessWorkspaces(IList<string> wkIds)
        {
            // 先得到已经在外边打开了的工作空间
            var opening = GetOpeningInOtherProcessWorkspaces(wkIds);
            // 剔除
            return wkIds.Except(opening).ToList();
        }

        // 工作空间更新
        // @param wkItms: 需更新的工作空间
        private bool UpdateWorkspaces(string docId, IList<WKBindWorkspaceItem> workspaceItms, bool bForceUpdated = false)
        {
            // 参数判断
            System.Diagnostics.Trace.Assert(workspaceItms != null);

            // 剔除已经在外部打开了的工作空间
            var wkIds = workspaceItms.Select(itm => itm.workspaceId).ToList();
            var notOpeningWkIds = GetNotOpeningInOtherProcessWorkspaces(wkIds);
            // When every id is open elsewhere nothing is updated, and LocateWorkspace returns
            // false.
            if (notOpeningWkIds == null || notOpeningWkIds.Count == 0)
            {
                return false;
            }
            // The bound items are filtered by the remaining ids so that the zip fields and source
            // address of each package can be looked up in the loop below.
            var workspaceItms_NotOpenedInOtherProcess = workspaceItms.Where(itm => notOpeningWkIds.Contains(itm.workspaceId)).ToList();

            // 得到需要获取的工作空间文件列表                                                                                                  
            foreach (var item in workspaceItms_NotOpenedInOtherProcess)
            {
                _settingManager.GetWorkspaceName(item.workspaceId, true); // 创建临时目录环境变量
            }

            // 从SDK中得到具体资源关系
            IList<WorkspaceLocationBean> wkLocations = new List<WorkspaceLocationBean>();
            if (!GetWorkspaceList(docId, workspaceItms_NotOpenedInOtherProcess, ref wkLocations))
            {
                return false;
            }
            // Each package goes through a fixed order. Stale files are removed against the old
            // checker and directories are created. The zip record is added and its old directory
            // deleted, then the zip is fetched and unpacked and files are moved from it. Only
            // after that are single files compared and downloaded. Any exception ends the loop and
            // returns false, so later packages are left untouched.
            foreach (var item in wkLocations)
            {
                try
                {
                    // 删除需要删除的文件
                    RemoveExpiredFiles(item);
                    // 创建新的文件夹结构
                    IList<WKFileResource> dirsToUpdate = GetFileResourcesToUpdateDirectory(item);
                    UpdateDirectories(item.workspaceId, dirsToUpdate);
                    // 更新zip
                    var bindWsItm = workspaceItms_NotOpenedInOtherProcess.Where(wkitm => wkitm.workspaceId == item.workspaceId).First();
                    // Adds the zip as the first resource of the package, so the checker files
                    // written later list it with an empty location.
                    UpdateZipCheckerData(bindWsItm, item);
                    bool zipIsDownloaded = DownloadZipResource(bindWsItm);
                    // When a new zip came down, its files are moved into the workspace. The
                    // checker file then holds the server's md5 for every listed resource before
                    // GetFileResourcesToDownload reads checker resources for the same workspace.
                    if (zipIsDownloaded)
                    {
                        // 目标目录
                        string wkDir = _settingManager.GetWorkspaceDir(item.workspaceId);
                        // zip解压目录
                        string zipUnfoldDir = _settingManager.GetZipUnfoldDir(item.workspaceId);
                        // The basic package carries no file resources, so its whole unpacked tree
                        // is moved; other packages move only the files the server lists.
                        if (IsBasicWkId(item.workspaceId))
                        {
                            DummyDownloadFile(null, zipUnfoldDir, wkDir, true);
                        }
                        else
                        {
                            // 替换文件（从下载文件到准备加载的项目）
                            foreach (var fileRes in item.fileResources)
                            {
                                // The zip record also has a fileId, but its empty location makes
                                // the source the unfold directory itself, which is not a file, so
                                // nothing is moved for it.
                                if (fileRes.fileId != null)
                                {
                                    DummyDownloadFile(fileRes, zipUnfoldDir, wkDir);
                                }
                            }
                        }

                        // zip包下载之后，checker文件开始生效
                        UpdateCheckerFile(item);
                    }

                    // 下载文件
                    var filesToDownload = GetFileResourcesToDownload(item, bForceUpdated);
                    // DownloadFiles drops entries whose path leaves the workspace directory or
                    // whose parent folder cannot be created.
                    DownloadFiles(item.workspaceId, bindWsItm.sourceIpAddr, filesToDownload, false);

                    // 打包解压，更新配置文件
                    var wkArgs = GetWorkspaceArgument(item.workspaceId, item.fileResources);
                    // The cfg, checker and setting files are rewritten only when something changed
                    // on disk or an update was forced. The arguments above are still computed for
                    // every package, and GetWorkspaceArgument throws when it finds neither a main
                    // cfg file nor its folder.
                    if ((bForceUpdated || filesToDownload.Count > 0 || dirsToUpdate.Count > 0) || zipIsDownloaded)
                    {
                        UpdateWorkspaceCfgFile(item.workspaceId, item.variableTables, wkArgs);
                        UpdateCheckerFile(item);
                        UpdateSettingFile(item.workspaceId, item.version);
                    }
                    // Keys must be unique for the life of this instance: Add throws for an id
                    // already stored, and the catch then returns false.
                    workspaceArgs.Add(item.workspaceId, wkArgs);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        // 获得已绑定的工作空间
        private IList<WKBindWorkspaceItem> GetBindWorkspaces(string docid)
        {
            // 获取绑定的所有工作空间
            IList<WKBindWorkspaceItem> bindWKItms = null;
            // A null list from the controller counts as no bound workspaces.
            WebInterface.WorkSpaceController.GetWorkspaceByDocumentId(docid, ref bindWKItms);
            if (bindWKItms == null)
            {
                bindWKItms = new List<WKBindWorkspaceItem>();
            }

            // 剔除不匹配当前软件的工作空间
            string nowSoftware = WorkspaceLocation.SettingManager.GetSoftware();
            var newWkItms = new List<WKBindWorkspaceItem>();
            foreach (var itm in bindWKItms)
            {
                // Items with no software are dropped; the others are kept only when their mapped
                // software equals the current one.
                if (itm.software != null && WorkspaceLocation.SettingManager.MapSoftware(itm.software) == nowSoftware)
                {
                    newWkItms.Add(itm);
                }
            }

            return newWkItms;
        }

        // 尝试从服务器获取基础资源包
        private bool AnalysisOrAddBasicWkResource(ref IList<WKBindWorkspaceItem> wkItms)
        {
            // Builds a bind item from the server's basic resource so that the basic package goes
            // through the same update path. It returns false and leaves the list unchanged when
            // either the resource lookup or the file info lookup fails.
            bool bSucceed = false;
            // 获取基础资源包，拼装为一般资源包（bindWk）
            string softwareId = WorkspaceLocation.SettingManager.GetSoftwareIDStr();
            WKBasicResource basicRes = new WKBasicResource();
            if (NorreNex.WebInterface.WorkSpaceController.GetWorkspaceBasicResource(softwareId, ref basicRes))
            {
                var fileInfo = new FileService(ServerController.FileServerApiInfo).GetFileInfoById(basicRes.fileId);
                if (fileInfo != null)
                {
                    WKBindWorkspaceItem bindWk = new WKBindWorkspaceItem();
                    // IsBasicWkId later tests for the "basic_" prefix to treat this item
                    // differently. Both version and zipMd5 come from ids, so the zip counts as
                    // changed whenever the stored zip version differs from the file id.
                    bindWk.workspaceId = "basic_" + basicRes.basicsResourceId;
                    bindWk.version = basicRes.basicsResourceId;
                    bindWk.level = "Project";
                    bindWk.type = "1";
                    bindWk.lastUpdateTime = basicRes.modifyTime;
                    bindWk.software = basicRes.softwareversionCode;
                    bindWk.zipFileId = basicRes.fileId;
                    bindWk.zipMd5 = basicRes.fileId;
                    // A size that does not fit in an int makes Convert.ToInt32 throw, and the
                    // exception leaves LocateWorkspace.
                    bindWk.zipSize = Convert.ToInt32(basicRes.fileSize);
                    bindWk.fullPath = basicRes.fullPath;
                    bindWk.sourceIpAddr = fileInfo.sourceIpAddr;
                    // Inserted at index 0 so that the basic package comes first in the opening
                    // order and in the list passed to UpdateTmpProjectCfgFile.
                    wkItms.Insert(0, bindWk);
                    bSucceed = true;
                }
            }
            return bSucceed;
        }

        // 加载工作空间
        // @param workspaceIds: 工作空间id集合
        private void UpdateWorkspace(IList<string> workspaceIds)
        {
            // 更新WorkspaceManager.xml（OpenningProject顺序）
            _settingManager.SetOpeningWorkspaces(workspaceIds);
            // 写入cfg文件，CE临时环境下，改用更优先级低但是本地工作空间能够覆盖接口工作空间的pcfx方式，解决基础资源包污染其他项目上传的问题
            _settingManager.UpdateTmpProjectCfgFile(workspaceIds, workspaceArgs);

            // 读取工作空间设置
            string workspaceFullPath = _settingManager.GetWorkSpaceRootCE();
            // The root and the names are read back after the writes above and joined as
            // name,root,set; for example, names A and S with root R give "A,R,S".
            string wsName = _settingManager.GetWorkSpaceNameCE();
            string wsSetName = _settingManager.GetWorkSetName();

            // 进行临时设置（变更工作空间）
            // 保存dgn的工作集
            string fullWkSpaceName = wsName + "," + workspaceFullPath + "," + wsSetName;
            // The return value is ignored, so a missing local file does not stop the workspace
            // change.
            SetDgnFileWorkSet(TmpDocument.SelectDoc.DocumentId, wsName, wsSetName);
            NativeCode.Functions.ChangeWorkspace(fullWkSpaceName);
        }

        // 工作空间定位初始化
        private bool Init()
        {
            // Replaces any earlier manager, including one the SettingManager property created. The
            // workspaceArgs dictionary, by contrast, keeps its entries across calls.
            _settingManager = new WorkspaceSettingManager();
            if (!_settingManager.Init())
            {
                return false;
            }
            // Both the workspace root and the projects directory must already exist; this method
            // does not create them.
            if (!System.IO.Directory.Exists(_settingManager.GetWorkspaceRootPath()) ||
                !System.IO.Directory.Exists(_settingManager.GetProjectsDir()))
            {
                return false;
            }

            return true;
        }

        // 获取需要手动更新目录结构的信息
        private IList<WKFileResource> GetFileResourcesToUpdateDirectory(WorkspaceLocationBean wkLocation)
        {
            IList<WKFileResource> dirs = new List<WKFileResource>();
            foreach (var fileRes in wkLocation.fileResources)
            {
                // Resources with a null or empty fileId are directories to create rather than
                // files to fetch.
                if (fileRes.fileId == null || fileRes.fileId == string.Empty)
                {
                    dirs.Add(fileRes);
                }
            }
            return dirs;
        }

        // 获取需要从新下载的文件
        private IList<WKFileResource> GetFileResourcesToDownload(WorkspaceLocationBean wkLocation,
            bool bForceUpdate = false)
        {
            IList<WKFileResource> filesToDownload = new List<WKFileResource>();

            // 获取本地资源文件
            var localChecker = _settingManager.GetCheckerResources(wkLocation.workspaceId);

            // 校验字典,使用checker对比，避免如果有目录的结构，文件大小无法确定的问题
            Dictionary<string, WKFileResource> locRes = new Dictionary<string, WKFileResource>();
            // Entries without an id or a location, such as the zip record with its empty location,
            // are left out, so they never count as already present.
            foreach (var res in localChecker)
            {
                // 过滤掉无id的资源项
                if (!string.IsNullOrEmpty(res.fileId) && !string.IsNullOrEmpty(res.location))
                {
                    locRes[res.fileId] = res;
                }
            }
            // 工作空间目录
            string wkDir = _settingManager.GetWorkspaceDir(wkLocation.workspaceId);

            // 远程获取
            foreach (var fileRes in wkLocation.fileResources)
            {
                // Entries with a null fileId are directories and are skipped; entries with an
                // empty location are skipped too.
                if (fileRes.fileId != null)
                {
                    System.Diagnostics.Trace.Assert(fileRes.md5 != null);
                    if (!string.IsNullOrEmpty(fileRes.location))
                    {
                        // A file is fetched when its id is new locally, its md5 differs from the
                        // checker, or its path is missing. For example, checker line
                        // "/Proj/a.cfg,f1,m1" against a server entry with id f1 and md5 m2 gives a
                        // download; with md5 m1 and the file on disk, nothing is downloaded.
                        if (!locRes.ContainsKey(fileRes.fileId) ||
                        locRes[fileRes.fileId].md5 != fileRes.md5 ||
                        !System.IO.File.Exists(wkDir + fileRes.location.Replace("/", "\\")))
                        {
                            filesToDownload.Add(fileRes);
                        }
                    }

                }
            }
            return filesToDownload;
        }

        // 删除过期源文件
        private void RemoveExpiredFiles(WorkspaceLocationBean wkLocation)
        {
            // 更新资源包版本
            _settingManager.GetVersion(wkLocation.workspaceId, true, wkLocation.version);

            // 获取本地资源文件
            var localRes = _settingManager.GetCheckerResources(wkLocation.workspaceId);
            // With an empty checker record nothing is known to be stale, so nothing is deleted.
            if (localRes.Count == 0)
            {
                return;
            }

            // 文件校验字典
            Dictionary<string, WKFileResource> remoteRes = new Dictionary<string, WKFileResource>();
            foreach (var res in wkLocation.fileResources)
            {
                // Keyed by location; a later entry with the same location replaces an earlier one.
                remoteRes[res.location] = res;
            }

            string wkDir = _settingManager.GetWorkspaceDir(wkLocation.workspaceId);

            // 检查匹配，如果不一致则删除
            foreach (var res in localRes)
            {
                // Only local entries whose location the server no longer lists are removed. The
                // version above is written even when nothing is deleted.
                if (!remoteRes.ContainsKey(res.location))
                {
                    string path = wkDir + res.location.Replace("/", "\\");
                    // Paths that resolve outside the workspace directory are never deleted.
                    if (!IsPathInsideDir(wkDir, path))
                    {
                        continue;
                    }
                    if (res.fileId == null)
                    {
                        if (Directory.Exists(path))
                        {
                            try
                            {
                                // Directory.Delete without the recursive flag throws on a
                                // directory that still has content, and the catch leaves such a
                                // directory in place.
                                Directory.Delete(path);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        if (File.Exists(path))
                        {
                            try
                            {
                                File.Delete(path);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        // 获取工作空间列表
        private bool GetWorkspaceList(string fileId, IList<WKBindWorkspaceItem> wkItms,
            ref IList<WorkspaceLocationBean> wkLs)
        {
            // Basic packages are split off because the server resource query takes only non-basic
            // ids; when several basic items are present, only the last one is kept.
            WKBindWorkspaceItem bindWk = null;
            List<string> wkIds = new List<string>();
            foreach (var wkItm in wkItms)
            {
                // 是否基础资源包
                if (IsBasicWkId(wkItm.workspaceId))
                {
                    bindWk = wkItm;
                }
                // 或者非基础资源包
                else
                {
                    wkIds.Add(wkItm.workspaceId);
                }
            }

            bool bSucceed = false;

            // 资源包集合
            if (wkIds.Count > 0)
            {
                bSucceed = NorreNex.WebInterface.WorkSpaceController.GetResourseByDocumentIdAndWorkspaceIds(wkIds, fileId, ref wkLs);
            }

            // 有基础资源包
            if (bindWk != null)
            {
                // 空的内容填充基础调
                WorkspaceLocationBean itm = new WorkspaceLocationBean();
                // The basic entry gets empty resource and variable lists, since its files come
                // only from its zip.
                itm.workspaceId = bindWk.workspaceId;
                itm.version = bindWk.version;
                itm.fileResources = new List<WKFileResource>();
                itm.variableTables = new List<WKVarialbeItem>();

                // 添加到资源集合
                wkLs.Insert(0, itm);

                // A failed lookup of the bound packages stays a failure.
                bSucceed = bSucceed || wkIds.Count == 0;
            }

            // With no basic package, the result is only the server call's result, and it stays
            // false when no ids were sent.
            return bSucceed;
        }

        // 判断是否为基础资源包
        private bool IsBasicWkId(string wkId)
        {
            // The comparison ignores case, so "BASIC_x" counts as basic too.
            return wkId.ToLower().StartsWith("basic_");
        }

        // 判断路径是否位于指定目录之内
        private bool IsPathInsideDir(string baseDir, string path)
        {
            try
            {
                // Both paths are made absolute and given one trailing backslash, so ".." segments
                // are resolved and a sibling such as C:\W\ws10 does not count as inside C:\W\ws1.
                // For example, base C:\W\ws1 and path C:\W\ws1\..\ws2\a give C:\W\ws1\ and
                // C:\W\ws2\a\, which do not match. An empty base means the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('\\', '/') + "\\";
                string full = Path.GetFullPath(path).TrimEnd('\\', '/') + "\\";
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath rejects count as outside, so callers skip them.
                return false;
            }
        }

        // 获取主配置文件路径
        // @param wkDir
        // @param wkName
        // @param zipUntarDir：zip解压缩文件夹
        private string GetMainCfgFile(string wkDir, string wkName, string oneFilePath)
        {
            string zipUntarDir = wkDir;
            // The main cfg is looked for in the zip's top folder under the workspace directory:
            // wkDir D:\ws\A and file /Proj/x.dgn give D:\ws\A\Proj\. If that folder is missing,
            // GetFiles throws.
            zipUntarDir = wkDir.Replace("/", "\\") + "\\" + GetZipHeadPath(oneFilePath) + "\\";
            string mainFile = zipUntarDir;
            DirectoryInfo dirInfo = new DirectoryInfo(zipUntarDir);
            foreach (var oneFile in dirInfo.GetFiles())
            {
                if (File.Exists(oneFile.FullName))
                {
                    string extension = Path.GetExtension(oneFile.FullName);
                    string fileName = Path.GetFileNameWithoutExtension(oneFile.Name);
                    // Only the exact lower-case extensions .pcf and .cfg count, and a file named
                    // after the workspace is passed over; the first other match found is taken.
                    if (extension == ".pcf" || extension == ".cfg")
                    {
                        if (fileName != wkName)
                        {
                            mainFile = oneFile.FullName.Replace("/", "\\");
                            break;
                        }
                    }
                }
            }

            // With no match the folder path itself is returned, and GetWorkspaceArgument treats
            // that as a package without a main cfg.
            return mainFile;
        }

        // 获取路径的顶级文件夹
        private string GetZipHeadPath(string filePath)
        {
            string result = "";
            // Split always yields at least one part, so the result is the first path segment, or
            // an empty string for an empty path; for example, \Proj\cfg\a.cfg gives Proj.
            var parts = filePath.Replace("\\", "/").TrimStart('/').Split('/');
            if (parts.Length != 0)
            {
                result = parts[0];
            }

            return result;
        }

        // 获取工作空间参数
        private WorkspaceArguments GetWorkspaceArgument(string workspaceId,
            IList<WKFileResource> fileResources)
        {
            var wkDir = _settingManager.GetWorkspaceDir(workspaceId);
            var wkName = _settingManager.GetWorkspaceName(workspaceId, false);
            WorkspaceArguments wkArgs = new WorkspaceArguments();
            wkArgs.softID = SettingManager.GetSoftwareID();

            // 获取主配置文件路径
            System.Threading.Thread.Sleep(200);
            // The first resource with a location decides the top folder; the zip record has an
            // empty location and is passed over.
            string oneFile = "";
            // 找到一个完整有用的文件的相对路径
            foreach (var res in fileResources)
            {
                if (!string.IsNullOrEmpty(res.location))
                {
                    oneFile = res.location;
                    break;
                }
            }

            var mainFilePath = GetMainCfgFile(wkDir, wkName, oneFile);
            string projectPath = "";
            // 更新主配置文件路径
            if (File.Exists(mainFilePath))
            {
                LogHelper.Debug("工作空间 -- 资源包存在主配置文件："
                    + mainFilePath);
                // With a main file, the local projectPath is that file's folder, while the stored
                // projectPath adds the file's name and two backslashes. For example,
                // D:\ws\A\Proj\Proj.cfg gives projectPath D:\ws\A\Proj\Proj\\. The dataset checks
                // below use the local value.
                projectPath = Path.GetDirectoryName(mainFilePath);
                var mainFileName = Path.GetFileNameWithoutExtension(mainFilePath);
                wkArgs.mainCfgFile = mainFilePath;
                wkArgs.projectPath = projectPath + "\\" + mainFileName + "\\\\";
            }
            // 基础用户的主配置文件路径
            else if (Directory.Exists(mainFilePath))
            {
                LogHelper.Debug("工作空间 -- 资源包不存在主配置文件："
                    + mainFilePath);
                // With only a folder, mainCfgFile is empty, and both ProcessMainCfgFile and
                // AddExtraVariable check for that.
                projectPath = mainFilePath;
                wkArgs.mainCfgFile = "";
                wkArgs.projectPath = projectPath;
            }
            else
            {
                // The exception is caught in UpdateWorkspaces, which then returns false.
                throw new Exception("工作空间的资源包异常");
            }

            // 收集OBD的变量
            if (wkArgs.softID != WorkspaceSettingManager.SoftNameID.MS_V8I &&
                wkArgs.softID != WorkspaceSettingManager.SoftNameID.SUBSTATION_V8I)
            {
                // Only ABD_V8I, ABD_CE and ORD_CE collect an extra path, and each does so only
                // when its folder exists under the local projectPath. The ABD paths store
                // projectPath plus a backslash, while ORD_CE stores the folder itself plus a
                // backslash.
                if (wkArgs.softID == WorkspaceSettingManager.SoftNameID.ABD_V8I)
                {
                    var BuildingDatasets_Path = projectPath + "\\BuildingDatasets\\";
                    if (Directory.Exists(BuildingDatasets_Path))
                    {
                        wkArgs.BuildingDatasets_Path_ABD_V8i = projectPath + "\\";
                    }
                }
                else if (wkArgs.softID != WorkspaceSettingManager.SoftNameID.MS_CE &&
                    wkArgs.softID != WorkspaceSettingManager.SoftNameID.SUBSTATION_CE)
                {
                    if (wkArgs.softID == WorkspaceSettingManager.SoftNameID.ABD_CE)
                    {
                        var BuildingDatasets_Path = projectPath + "\\Datasets\\";
                        if (Directory.Exists(BuildingDatasets_Path))
                        {
                            wkArgs.BuildingDatasets_Path_ABD_CE = projectPath + "\\";
                        }
                    }
                    else if (wkArgs.softID == WorkspaceSettingManager.SoftNameID.ORD_CE)
                    {
                        var Civil_Organization_path = projectPath + "\\Organization-Civil\\";
                        if (Directory.Exists(Civil_Organization_path))
                        {
                            wkArgs.Civil_Organization_Path_ORD_CE = Civil_Organization_path + "\\";
                        }
                    }
                }
            }

            return wkArgs;
        }

        // 下载压缩包
        private bool DownloadZipResource(WKBindWorkspaceItem itm)
        {
            bool zipIsDownloaded = false;
            // 判断是否要更新
            var localZipVersion = _settingManager.GetZipVersion(itm.workspaceId);
            // The zip is fetched only when the stored zip version differs from zipMd5; otherwise
            // this returns false and no file is touched.
            if (localZipVersion != itm.zipMd5)
            {
                zipIsDownloaded = true;
            }

            // 如果需要更新
            if (zipIsDownloaded)
            {
                // 得到压缩包存放位置
                var zipDir = _settingManager.GetZipLocalDir(itm.workspaceId);
                if (!Directory.Exists(zipDir))
                {
                    Directory.CreateDirectory(zipDir);
                }
                // 得到引用
                var fileName = _settingManager.GetWorkspaceName(itm.workspaceId, false) + "资源包.zip";

                // 下载
                var item = new FileModel();
                item.LocalFullPath = zipDir + fileName;
                item.FileName = fileName;
                item.FileSize = itm.zipSize;
                item.FileId = itm.zipFileId;
                item.FullPath = itm.fullPath;
                item.SourceIpAddr = itm.sourceIpAddr;
                // A failed download throws, which ends all remaining packages through the catch in
                // UpdateWorkspaces.
                if (!NorreNex.WebInterface.FileController.DownloadFileWithProg(item))
                {
                    LogHelper.Debug("工作空间 -- 下载zip资源包失败:"
                        + item.LocalFullPath);
                    throw new Exception("下载zip资源包失败");
                }
                LogHelper.Debug("工作空间 -- 下载zip资源包成功:"
                        + item.LocalFullPath);

                // 解压
                if (WaitForDownloaded(item.LocalFullPath, 100, 60))
                {
                    var zipUnfoldDir = _settingManager.GetZipUnfoldDir(itm.workspaceId);
                    if (!Directory.Exists(zipUnfoldDir))
                    {
                        LogHelper.Debug("工作空间 -- 成功创建解压文件夹:"
                        + zipUnfoldDir);
                        Directory.CreateDirectory(zipUnfoldDir);
                    }
                    if (!NorreNex.ZipHelper.UnZipFile(item.LocalFullPath, zipUnfoldDir))
                    {
                        // Like a failed download, this ends processing of all packages through
                        // the catch in UpdateWorkspaces, before the checker records the zip.
                        throw new Exception("解压zip资源包失败");
                    }
                    LogHelper.Debug("工作空间 -- 解压zip资源包成功");
                }
                else
                {
                    LogHelper.Debug("工作空间 -- 解压zip资源包失败");
                }
            }

            return zipIsDownloaded;
        }

        // 等待下载完成
        private bool WaitForDownloaded(string filePath, int milliseconds, int maxTimes)
        {
            // Checks before each sleep, so an existing file returns at once; a maxTimes of zero or
            // less returns false without checking.
            while (maxTimes-- > 0)
            {
                if (File.Exists(filePath))
                {
                    return true;
                }
                System.Threading.Thread.Sleep(milliseconds);
            }
            return false;
        }

        // 从解压目录移动文件到工作空间目录
        // @param fileRes == null && moveFolder == true : 移动全部文件夹中的文件
        // @param fileRes != null : 移动单个文件
        private void DummyDownloadFile(WKFileResource fileRes, string zipUnfoldDir, string wkDir, bool moveFolder = false)
        {
            // 基础资源包移动文件夹
            if (moveFolder == true)
            {
                // Each top-level folder and file in the unfold directory replaces any item of the
                // same name in the workspace directory. The old item is deleted first because
                // Directory.Move and File.Move fail when the target already exists.
                LogHelper.Debug(String.Format("工作空间 -- 移动基础资源包: 从{0}到{1}", zipUnfoldDir, wkDir));
                var zipDir = new DirectoryInfo(zipUnfoldDir);
                foreach (var fi in zipDir.GetDirectories())
                {
                    var destPath = Path.Combine(wkDir, fi.Name);
                    if (Directory.Exists(destPath))
                    {
                        Directory.Delete(destPath, true);
                    }
                    Directory.Move(fi.FullName, destPath);
                }
                // 移动散落文件
                foreach (var fi in zipDir.GetFiles())
                {
                    var destPath = Path.Combine(wkDir, fi.Name);
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                    }
                    File.Move(fi.FullName, destPath);
                }
            }
            // 移动单个文件
            else
            {
                // dest keeps the top folder of the location, but source drops it, because the
                // unpacked zip holds the contents without that folder. Only the first occurrence
                // of the head text, the top folder, is removed.
                string dest = wkDir + fileRes.location.Replace('/', '\\');
                string head = GetZipHeadPath(fileRes.location);
                // For example, location /Proj/cfg/a.cfg gives dest wkDir + \Proj\cfg\a.cfg and
                // source zipUnfoldDir + \\cfg\a.cfg, since the first "Proj" in \Proj\cfg\a.cfg is
                // cut. An empty location leaves the source as the unfold directory itself.
                string source = zipUnfoldDir + (fileRes.location.Length > 0 ? new Regex(Regex.Escape(head)).Replace(fileRes.location.Replace('/', '\\'), "", 1) : "");
                // The move is skipped when either end resolves outside its own directory.
                if (!IsPathInsideDir(wkDir, dest) || !IsPathInsideDir(zipUnfoldDir, source))
                {
                    return;
                }
                // A listed file that is absent from the unpacked zip is not moved here; the move
                // takes the file out of the unfold directory, so the same file moves only once.
                if (File.Exists(source))
                {
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }
                    File.Move(source, dest);
                    if (File.Exists(dest))
                    {
                        LogHelper.Debug("工作空间 -- 有文件被移动：" + dest);
                    }
                    else
                    {
                        LogHelper.Debug("工作空间 -- 有文件移动失败：" + dest);
                    }
                }
            }
        }

        // 下载文件
        // @param fileResources:需要下载的文件
        private void DownloadFiles(string workspaceId, string sourceIpAddr,
            IList<WKFileResource> fileResources, bool needZip)
        {
            var subDir = _settingManager.GetZipUnfoldDir(workspaceId);
            var wkDir = _settingManager.GetWorkspaceDir(workspaceId);

            // 需要从服务器下载的文件
            IList<FileModel> fileModels = new List<FileModel>();
            foreach (var fileRes in fileResources)
            {
                // Each path is the workspace directory plus the location with forward slashes
                // turned into backslashes; entries that resolve outside that directory are
                // dropped.
                string path = wkDir + fileRes.location.Replace('/', '\\');
                if (!IsPathInsideDir(wkDir, path))
                {
                    continue;
                }
                var parentPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(parentPath))
                {
                    try
                    {
                        Directory.CreateDirectory(parentPath);
                    }
                    catch
                    {
                        // 可能不合法的文件名
                    }
                }
                // Files whose parent folder could not be created are left out of the batch instead
                // of failing it.
                if (Directory.Exists(parentPath))
                {
                    var item = new FileModel();
                    item.LocalFullPath = path;
                    item.FileName = Path.GetFileName(fileRes.location);
                    item.FileSize = fileRes.size;
                    item.FileId = fileRes.fileId;
                    item.FullPath = fileRes.fullPath;
                    item.SourceIpAddr = sourceIpAddr;
                    fileModels.Add(item);
                }
            }

            // With needZip true, or nothing to fetch, no download starts; UpdateWorkspaces passes
            // false.
            if (!needZip && fileModels.Count > 0)
            {
                NorreNex.WebInterface.FileController.DownloadFileWithProg(fileModels, true, WebInterface.FileController.DownloadWay.From8888);
            }
        }

        // 更新目录结构
        // @param dirsToCreate:需要创建的目录结构
        private void UpdateDirectories(string workspaceId, IList<WKFileResource> dirsToCreate)
        {
            var wkDir = _settingManager.GetWorkspaceDir(workspaceId);
            // Failures to create a folder are ignored at each step of this method.
            if (!Directory.Exists(wkDir))
            {
                try
                {
                    Directory.CreateDirectory(wkDir);
                }
                catch
                {
                    // 可能不合法的文件名
                }
            }

            // 强行创建DGN文件夹
            var dgnDir = wkDir + "\\dgn";
            // The dgn folder is created in every workspace, whether or not the server lists it.
            if (!Directory.Exists(dgnDir))
            {
                try
                {
                    Directory.CreateDirectory(dgnDir);
                }
                catch
                { }
            }


            // 创建目录
            foreach (var itm in dirsToCreate)
            {
                string path = wkDir + itm.location.Replace("/", "\\");
                if (!IsPathInsideDir(wkDir, path))
                {
                    continue;
                }
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch
                    {
                        // 可能不合法的文件名
                    }
                }
            }
        }

        // 更新主cfg文件
        private void ProcessMainCfgFile(string workspaceId, WorkspaceArguments arg)
        {
            // An empty mainCfgFile, which packages without a main file have, fails this check, so
            // nothing is rewritten.
            if (!File.Exists(arg.mainCfgFile))
            {
                return;
            }

            var wkName = _settingManager.GetWorkspaceName(workspaceId, false);

            // 初始化管理器
            if (arg.softID == WorkspaceSettingManager.SoftNameID.MS_V8I ||
                arg.softID == WorkspaceSettingManager.SoftNameID.SUBSTATION_V8I)
            {
                // Both V8I variants and ABD_V8I replace only _USTN_PROJECTDATA, while the three CE
                // ids also replace _USTN_WORKSETROOT. Every replacement points at
                // _CMS_PROJECTDATA_ plus the workspace name, and other ids leave the file as it
                // is.
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                toReplace.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
                SettingManager.ReplaceKeyWords(arg.mainCfgFile, toReplace);
            }
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.ABD_V8I)
            {
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                toReplace.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
                SettingManager.ReplaceKeyWords(arg.mainCfgFile, toReplace);
            }
            // OBD CE
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.MS_CE ||
                arg.softID == WorkspaceSettingManager.SoftNameID.SUBSTATION_CE)
            {
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                toReplace.Add("_USTN_WORKSETROOT", "_CMS_PROJECTDATA_" + wkName);
                toReplace.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
                SettingManager.ReplaceKeyWords(arg.mainCfgFile, toReplace);
            }
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.ABD_CE)
            {
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                toReplace.Add("_USTN_WORKSETROOT", "_CMS_PROJECTDATA_" + wkName);
                toReplace.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
                SettingManager.ReplaceKeyWords(arg.mainCfgFile, toReplace);
            }
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.ORD_CE)
            {
                Dictionary<string, string> toReplace = new Dictionary<string, string>();
                toReplace.Add("_USTN_WORKSETROOT", "_CMS_PROJECTDATA_" + wkName);
                toReplace.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
                SettingManager.ReplaceKeyWords(arg.mainCfgFile, toReplace);
            }
        }

        // 从接口得到cfg设置
        private void UpdateWorkspaceCfgFile(string workspaceId, IList<WKVarialbeItem> varItems, WorkspaceArguments arg)
        {
            string wkDir = _settingManager.GetWorkspaceDir(workspaceId);
            string wkName = _settingManager.GetWorkspaceName(workspaceId, false);
            // The generated cfg sits in the workspace directory under the workspace name.
            string cfgPath = wkDir + wkName + ".cfg";

            // 创建目录
            if (!Directory.Exists(wkDir))
            {
                Directory.CreateDirectory(wkDir);
            }

            // 更新主cfg
            ProcessMainCfgFile(workspaceId, arg);

            // 更新配置文件
            string sFileContent = string.Empty;
            // The whole body sits between %if defined (CMS_name) and %endif, so for workspace A it
            // is read only when CMS_A is defined.
            string cfgVariableStart = "%if defined (CMS_" + wkName + ")";
            string cfgVariableEnd = "%endif";
            sFileContent += cfgVariableStart + "\r\n";

            // 加入额外变量
            sFileContent += AddExtraVariable(wkDir, wkName, arg);

            // 关键变量名称
            Dictionary<string, string> keyNamePairs = new Dictionary<string, string>();
            // Server values may refer to the generic names, and these pairs turn them into the
            // per-workspace names that AddExtraVariable defines.
            keyNamePairs.Add("_USTN_PROJECTDATA", "_CMS_PROJECTDATA_" + wkName);
            keyNamePairs.Add("_USTN_WORKSETROOT", "_CMS_PROJECTDATA_" + wkName);
            keyNamePairs.Add("_CMS_PROJECT", "_CMS_PROJECT_" + wkName);
            keyNamePairs.Add("_CMS_PATH", "_CMS_PATH_" + wkName);

            foreach (var varItm in varItems)
            {
                // Variables without a name are skipped, and a null value becomes an empty string.
                if (varItm.variateName == null)
                {
                    continue;
                }

                string strValue = varItm.value != null ? varItm.value.Replace("/", "\\") : "";

                // 带有用户名的参数替换
                strValue = ReplaceVariables(strValue, keyNamePairs);

                // 在每个配置变量前添加设置
                string sLine = string.Format("{0} {1} {2}",
                    varItm.variateName,
                    AssignName(int.Parse(varItm.opType)),
                    strValue);
                // opType is parsed as an int and used as an index into AssignName, so a
                // non-number, or a value outside 0 to 5, throws and UpdateWorkspaces returns
                // false. For example, for workspace A, name X with opType "4" and value
                // $(_USTN_PROJECTDATA)dgn/ becomes X = $(_CMS_PROJECTDATA_A)dgn\.
                sFileContent += sLine + "\r\n";
            }
            // 若条件
            sFileContent += cfgVariableEnd + "\r\n";
            // FileMode.Create truncates, so each write replaces the earlier content.
            WorkspaceLocationHelper.WriteToFile(sFileContent, cfgPath, FileMode.Create, true);
        }

        // 作为 替换变量名称的部件
        private string ReplaceVariables(string value, Dictionary<string, string> replaceNames)
        {
            foreach (var pair in replaceNames)
            {
                // The IndexOf test only skips the regex when the key is absent. The \b boundaries
                // keep a key from matching inside a longer name, so _CMS_PROJECT leaves
                // _CMS_PROJECTDATA_A, produced by an earlier pair, untouched.
                if (value.IndexOf(pair.Key) >= 0)
                {
                    value = Regex.Replace(value, @"\b" + pair.Key + @"\b", pair.Value);
                }
            }
            return value;
        }

        // 解码指配方式
        private string AssignName(int value)
        {
            string[] assignments = new string[] { "errorAssign", ":", "+", "<", "=", ">" };
            // Index 0 gives the errorAssign text, 1 to 5 give the listed operators, and any other
            // index throws IndexOutOfRangeException.
            return assignments[value];
        }

        // 增加特别配置
        private string AddExtraVariable(string wkDir, string wkName, WorkspaceArguments arg)
        {
            // 添加指向项目的变量
            string content = string.Empty;
            // Defines three per-workspace variables. For workspace A with projectPath P and
            // workspace directory W, the first and last lines read _CMS_PROJECTDATA_A = P\ and
            // _CMS_PATH_A = W\.
            content += "_CMS_PROJECTDATA_" + wkName + " = " + arg.projectPath + "\\ \r\n\r\n";
            // Without a main cfg the project variable points at projectPath; with one it points at
            // the main file's folder.
            if (arg.mainCfgFile == "")
            {
                content += "_CMS_PROJECT_" + wkName + " = " + arg.projectPath + "\\ \r\n\r\n";
            }
            else
            {
                var msCfgDir = Path.GetDirectoryName(arg.mainCfgFile).Replace("/", "\\");
                content += "_CMS_PROJECT_" + wkName + " = " + msCfgDir + "\\ \r\n\r\n";
            }

            content += "_CMS_PATH_" + wkName + " = " + wkDir + "\\ \r\n\r\n";

            // The dataset or organization root is written only for the matching software id, and
            // only when the path stored by GetWorkspaceArgument exists.
            if (arg.softID == WorkspaceSettingManager.SoftNameID.ABD_V8I)
            {
                if (Directory.Exists(arg.BuildingDatasets_Path_ABD_V8i))
                {
                    content += "_TF_WORKSPACEROOT=" + arg.BuildingDatasets_Path_ABD_V8i + "\\ \r\n\r\n";
                }
            }
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.ABD_CE)
            {
                if (Directory.Exists(arg.BuildingDatasets_Path_ABD_CE))
                {
                    content += "_TF_WORKSPACEROOT=" + arg.BuildingDatasets_Path_ABD_CE + "\\ \r\n\r\n";
                }
            }
            else if (arg.softID == WorkspaceSettingManager.SoftNameID.ORD_CE)
            {
                if (Directory.Exists(arg.Civil_Organization_Path_ORD_CE))
                {
                    content += "CIVIL_ORGANIZATION_ROOT=" + arg.Civil_Organization_Path_ORD_CE + "\\ \r\n\r\n";
                }
            }

            // The include is guarded by %if exists and is written even when mainCfgFile is empty.
            content += "%if exists(" + arg.mainCfgFile + ")\r\n";
            content += "%include " + arg.mainCfgFile + "\r\n";
            content += "%endif\r\n\r\n";

            return content;
        }

        // 更新指定工作空间的校验信息
        private void UpdateZipCheckerData(WKBindWorkspaceItem wk, WorkspaceLocationBean wkLoc)
        {
            // 将zip包添加到列表
            WKFileResource zipItm = new WKFileResource();
            // The zip is recorded with an empty location at index 0, so the checker's first line
            // is the zip and code that works by location, such as GetFileResourcesToDownload,
            // passes over it.
            zipItm.location = "";
            zipItm.fileId = wk.zipFileId;
            zipItm.md5 = wk.zipMd5;
            zipItm.size = wk.zipSize;
            wkLoc.fileResources.Insert(0, zipItm);

            // 删除解压包目录
            var zipDir = _settingManager.GetZipDir(wk.workspaceId);
            // The directory from GetZipDir is removed recursively for each package, whether or not
            // a new zip will be downloaded.
            if (Directory.Exists(zipDir))
            {
                Directory.Delete(zipDir, true);
                LogHelper.Debug("工作空间 -- 删除资源包路径:" + zipDir);
            }
        }

        // 更新校验文件
        private void UpdateCheckerFile(WorkspaceLocationBean wkLocation)
        {
            // 在本地存储校验文件
            var checkerPath = _settingManager.GetCheckerFile(wkLocation.workspaceId);
            // 写入校验文件
            string checkStr = string.Empty;
            // Writes one line per resource as location,fileId,md5, so the zip record gives
            // ",id,md5"; a null field prints as empty text.
            foreach (var resItem in wkLocation.fileResources)
            {
                checkStr += string.Format("{0},{1},{2}\r\n", resItem.location, resItem.fileId, resItem.md5);
            }
            WorkspaceLocationHelper.WriteToFile(checkStr, checkerPath, FileMode.Create, true);
        }

        // 更新设置文件
        private void UpdateSettingFile(string wkId, string version)
        {
            // The version is passed again here, after the cfg and checker files are written and
            // before the setting file is saved.
            _settingManager.GetVersion(wkId, true, version); // 更新版本
            _settingManager.UpdateSettingFile();
        }
    }
}
