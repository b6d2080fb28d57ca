/*
 * Manages a workspace's result folder tree and uploads dropped files and folders into it. The
 * constructor loads only the tree; selecting a folder node loads that folder's files. Both drop
 * commands turn the dropped paths and a subfolder choice into one call to UploadWorkDirRes. That
 * method uploads the collected files through FileController and builds maps of relative folder
 * paths, file ids with their MD5 values, and relative file paths. It posts them with the selected
 * folder to WorkSpaceController.UploadResources and reloads the tree on success.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.WorkspaceRes
{
    internal class WorkspaceResViewModel : ViewModel.Base.BaseViewModel
    {
        #region 私有变量

        /// <summary>
        /// Holds the folder tree and the current folder's file list behind the bound properties.
        /// </summary>
        private WorkspaceResModel _default = new WorkspaceResModel();
        /// <summary>
        /// Replaced by the constructor argument; its WorkspaceId is used for every tree query and
        /// for the upload call.
        /// </summary>
        private WorkspaceModel _workspace = new WorkspaceModel();
        private WorkDirModel _selectedWorkDir;
        private WorkDirFileModel _selectedWorkDirFile;

        #endregion
        /// <summary>
        /// 类构造方法
        /// </summary>
        public WorkspaceResViewModel(WorkspaceModel wsModel)
        {

            _workspace = wsModel;

            ObservableCollection<WorkDirModel> wkDirs = new ObservableCollection<WorkDirModel>();
            // Passes null as the third argument, where UpdateWorkDirs passes the selected folder
            // id. No folder is preselected and no files are loaded here, so files appear only
            // after a tree node is selected.
            if (WebInterface.WorkspacedirController.QueryTree(_workspace.WorkspaceId, ref wkDirs, null))
            {
                _default.WorkDirs = wkDirs;
            }

        }

        #region 成员
        public ObservableCollection<WorkDirModel> WorkDirs
        {
            get
            {
                return this._default.WorkDirs;
            }
            set
            {
                this._default.WorkDirs = value;
                this.RaisePropertyChanged("WorkDirs");
            }
        }
        public ObservableCollection<WorkDirFileModel> WorkDirFiles
        {
            get
            {
                return this._default.WorkDirFiles;
            }
            set
            {
                this._default.WorkDirFiles = value;
                this.RaisePropertyChanged("WorkDirFiles");
                // Replacing the file list always drops the selected file, since that file may not
                // belong to the new list.
                SelectedWorkDirFile = null;
            }
        }

        public WorkDirModel SelectedWorkDir
        {
            get
            {
                return _selectedWorkDir;
            }
            set
            {
                _selectedWorkDir = value;
                this.RaisePropertyChanged("SelectedWorkDir");
            }
        }

        public WorkDirFileModel SelectedWorkDirFile
        {
            get
            {
                return _selectedWorkDirFile;
            }
            set
            {
                _selectedWorkDirFile = value;
                this.RaisePropertyChanged("SelectedWorkDirFile");
            }
        }

        #endregion

        #region 事件
        /// <summary>
        /// Backing store for the tree selection command. It and each command below are built once
        /// on first read and reused.
        /// </summary>
        Common.BaseCommand tvSelected { set; get; }
        /// <summary>
        /// 成果目录树选中
        /// </summary>
        public Common.BaseCommand tvWkDir_Selected
        {
            get
            {
                if (tvSelected == null)
                {
                    tvSelected = new Common.BaseCommand(o =>
                    {
                        if (o != null)
                        {
                            // Clearing first removes the old folder's files and selected file, so
                            // a failed load shows no files instead of stale ones.
                            WorkDirFiles = null;
                            SelectedWorkDir = (WorkDirModel)o;
                            ObservableCollection<WorkDirFileModel> wkDirFiles = new ObservableCollection<WorkDirFileModel>();
                            if (WebInterface.WorkspacedirfileController.GetWorkDirFiles(this.SelectedWorkDir.WorkdirId, ref wkDirFiles))
                            {
                                WorkDirFiles = wkDirFiles;
                            }

                        }
                    }, p => { return true; });
                }
                return tvSelected;
            }
        }
        Common.BaseCommand tvDrop { set; get; }
        /// <summary>
        /// 成果目录树拖拽
        /// </summary>
        public Common.BaseCommand tvDir_Drop
        {
            get
            {
                if (tvDrop == null)
                {
                    tvDrop = new Common.BaseCommand(o =>
                    {
                        // The command parameter carries the dropped paths as a string array; an
                        // empty array does nothing.
                        string[] objs = o as string[];
                        if (objs.Length > 0)
                        {
                            bool isDir = false;
                            // Stops at the first existing directory, because a single folder among
                            // the dropped paths is enough to ask about subfolders.
                            for (int j = 0; j < objs.Length; j++)
                            {
                                if (System.IO.Directory.Exists(objs[j]))
                                {
                                    isDir = true;
                                    break;
                                }
                            }
                            // By default only the direct contents of dropped folders are taken. A
                            // drop of plain files never asks and keeps this default, which is used
                            // only when listing folders.
                            System.IO.SearchOption searchOpt = System.IO.SearchOption.TopDirectoryOnly;
                            if (isDir)
                            {
                                // Yes keeps top-level contents only, No switches to
                                // AllDirectories, and Cancel aborts the whole drop. For example,
                                // dropping a.txt with folder D and pressing No uploads a.txt and
                                // every file under D at any depth.
                                MessageBoxResult rlt = MessageBox.Show("您上传了文件夹，您是想?\n是：仅上传当前文件夹所有内容\n否:上传当前文件夹及子文件夹所有内容", SysMsg.TYPE_QUESTION, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                if (rlt == MessageBoxResult.No)
                                {
                                    searchOpt = System.IO.SearchOption.AllDirectories;
                                }
                                else if (rlt == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }

                            UploadWorkDirRes(objs, searchOpt);
                        }

                    });
                }

                return tvDrop;
            }
        }

        Common.BaseCommand dgDrop { set; get; }
        /// <summary>
        /// 成果文件拖拽上传事件
        /// </summary>
        public Common.BaseCommand dgFile_Drop
        {
            get
            {
                if (dgDrop == null)
                {
                    // Same flow as the tree drop except for the message box caption; the upload
                    // still targets SelectedWorkDir, not a file row.
                    dgDrop = new Common.BaseCommand(o =>
                    {
                        string[] objs = o as string[];
                        if (objs.Length > 0)
                        {
                            bool isDir = false;
                            for (int j = 0; j < objs.Length; j++)
                            {
                                if (System.IO.Directory.Exists(objs[j]))
                                {
                                    isDir = true;
                                    break;
                                }
                            }
                            System.IO.SearchOption searchOpt = System.IO.SearchOption.TopDirectoryOnly;
                            if (isDir)
                            {
                                MessageBoxResult rlt = MessageBox.Show("您上传了文件夹，您是想?\n是：仅上传当前文件夹所有内容\n否：上传当前文件夹及子文件夹所有内容", "上传文件夹", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                if (rlt == MessageBoxResult.No)
                                {
                                    searchOpt = System.IO.SearchOption.AllDirectories;
                                }
                                else if (rlt == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }
                            UploadWorkDirRes(objs, searchOpt);
                        }
                    });
                }

                return dgDrop;
            }
        }
        Common.BaseCommand closeClick { set; get; }
        /// <summary>
        /// 关闭
        /// </summary>
        public Common.BaseCommand btnClose_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new Common.BaseCommand(o =>
                    {
                        // Closing only sets DialogResult to false; each drop has already sent its
                        // upload by then.
                        this.DialogResult = false;
                    });
                }

                return closeClick;
            }
        }

        #endregion

        #region 函数

        /// <summary>
        /// 更新成果目录树
        /// </summary>
        private void UpdateWorkDirs()
        {
            // Passes the current folder id, or empty text when none is selected, as QueryTree's
            // third argument.
            string selWorkDir = SelectedWorkDir == null ? "" : SelectedWorkDir.WorkdirId;
            ObservableCollection<WorkDirModel> wkDirs = new ObservableCollection<WorkDirModel>();
            if (WebInterface.WorkspacedirController.QueryTree(_workspace.WorkspaceId, ref wkDirs, selWorkDir))
            {
                // The reloaded tree replaces WorkDirs only when the query succeeds; otherwise the
                // old tree stays bound.
                WorkDirs = wkDirs;
            }
        }

        /// <summary>
        /// 添加成果目录或文件
        /// </summary>
        /// <param name="Objs">上传的文件集合</param>
        /// <param name="SearchOption">上传选择当前文件夹（还是）或子文件夹</param>
        private void UploadWorkDirRes(string[] Objs, System.IO.SearchOption SearchOption)
        {
            // fileMd5Map maps an uploaded file id to its MD5. filePathMap maps a relative path
            // with forward slashes to its file id. folderPathMap lists relative folder paths with
            // null values. Each map adds a key only once.
            IDictionary<string, string> fileMd5Map = new Dictionary<string, string>();
            IDictionary<string, string> filePathMap = new Dictionary<string, string>();
            IDictionary<string, string> folderPathMap = new Dictionary<string, string>();
            IDictionary<string, IDictionary<string, string>> workDirFileParam
                = new Dictionary<string, IDictionary<string, string>>();
            // Prefix, ending in a backslash, that is removed from every local path to form the
            // relative paths sent to the service.
            string rootPath = "";
            //获取拖拽进来的对象只有1个时，获取获取该对象的父级目录，如果为多个，获取第一个目录道德父级目录
            if (System.IO.File.Exists(Objs[0]))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(Objs[0]);
                // Example: a dropped C:\work\a.dwg gives the root C:\work\, so the file is sent as
                // a.dwg.
                rootPath = fi.DirectoryName.TrimEnd('\\') + "\\";
            }
            else if (System.IO.Directory.Exists(Objs[0]))
            {
                // Example: dropping the folder C:\work\D gives the root C:\work\, so D and its
                // contents keep the D/ prefix in their relative paths.
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Objs[0]);
                // A drive root has no Parent and is its own root.
                rootPath = (di.Parent ?? di).FullName.TrimEnd('\\') + "\\";
            }
            /** ********************遍历获取文件相对目录************************ **/
            System.Collections.Generic.IList<string> uploadPaths = new System.Collections.Generic.List<string>();
            //获取文件列表
            for (int i = 0; i < Objs.Length; i++)
            {
                string objpath = Objs[i];
                //存储文件地址集合传入到service进行批量上传
                if (System.IO.File.Exists(objpath))
                {
                    // A dropped file is uploaded directly, and its parent folder is not added to
                    // folderPathMap.
                    uploadPaths.Add(objpath);
                }
                else if (System.IO.Directory.Exists(objpath))
                {
                    // Relative folder path with the root removed and backslashes turned into
                    // slashes, so C:\work\D becomes D.
                    if (!folderPathMap.ContainsKey(objpath.Replace(rootPath, string.Empty).Replace("\\", "/")))
                    {
                        folderPathMap.Add(objpath.Replace(rootPath, string.Empty).Replace("\\", "/"), null);
                    }
                    //获取文件
                    string[] files = System.IO.Directory.GetFiles(objpath, "*", SearchOption);
                    string[] dirPaths = System.IO.Directory.GetDirectories(objpath, "*", SearchOption);
                    foreach (string fi in files)
                    {
                        uploadPaths.Add(fi);
                    }
                    //获取目录
                    foreach (string dir in dirPaths)
                    {
                        if (!folderPathMap.ContainsKey(dir.Replace(rootPath, string.Empty).Replace("\\", "/")))
                        {
                            folderPathMap.Add(dir.Replace(rootPath, string.Empty).Replace("\\", "/"), null);
                        }
                    }
                }
            }

            /** ********************************上传文件************************************ **/
            System.Collections.Generic.IList<UploadModel> uploadMds = new List<UploadModel>();
            // Uploads all collected files in one call. If it fails, the file maps stay empty but
            // the folder paths are still submitted below.
            if (WebInterface.FileController.UploadFileWithProg(uploadPaths, ref uploadMds))
            {
                foreach (UploadModel mds in uploadMds)
                {
                    // Duplicate file ids and duplicate relative paths are kept once, and the first
                    // entry wins.
                    if (!fileMd5Map.ContainsKey(mds.FileId))
                    {
                        fileMd5Map.Add(mds.FileId, mds.Md5);
                    }

                    // LocalFullPath is reduced the same way as the folder paths, so
                    // C:\work\D\x\y.dwg becomes D/x/y.dwg and lines up with the D/x folder entry.
                    if (!filePathMap.ContainsKey(mds.LocalFullPath.Replace(rootPath, string.Empty).Replace("\\", "/")))
                    {
                        filePathMap.Add(mds.LocalFullPath.Replace(rootPath, string.Empty).Replace("\\", "/"), mds.FileId);
                    }
                }
            }
            //组合添加文件夹参数
            workDirFileParam.Add("folderPathMap", folderPathMap);
            workDirFileParam.Add("fileMd5Map", fileMd5Map);
            workDirFileParam.Add("filePathMap", filePathMap);
            // Sends the selected folder's id and relative path; with nothing selected it sends an
            // empty id and "/".
            if (WebInterface.WorkSpaceController.UploadResources(_workspace.WorkspaceId, SelectedWorkDir == null ? "" : SelectedWorkDir.WorkdirId, SelectedWorkDir == null ? "/" : SelectedWorkDir.RelativePath, workDirFileParam))
            {
                // The tree is reloaded only after a successful call, with the selected folder id
                // passed into the query.
                UpdateWorkDirs();
            }
        }
        #endregion
    }
}
