/*
 * Runs the new-document dialog. The user picks a target folder, which is fixed when one is passed
 * in. The user also picks a seed file, either a server document or a local DGN file, and enters a
 * name and description. The setters of SelectedFolder, DocName and SeedFullName recompute CanSure,
 * which enables confirmation once a folder, a seed and a file name are present. Picking a seed
 * overwrites DocName with the seed's file name, which in turn sets FileName. On confirmation, the
 * code checks create rights, downloads a server seed, copies the seed into a new design file under
 * the user's workspace, and saves that file to the server. It then deletes the local copies and
 * closes with true.
 */
using System;
using System.Collections.Generic;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex;
using NorreNex.WebInterface;
using NorreNex.Views;
using NorreNex.ViewModel.SelectFolder;
using NorreNex.ViewModel.SelectSeed;
using System.IO;
using Bentley.MstnPlatformNET.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace NorreNex.ViewModel.NewDocment
{
    /// <summary>
    /// 数据模型
    /// </summary>
    class NewDocmentModel
    {
        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocName
        {
            get;
            set;
        }

        /// <summary>
        /// 文档描述
        /// </summary>
        public string DocDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 文档文件名
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// 版本描述
        /// </summary>
        public string VersionDescribe
        {
            get;
            set;
        }

        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SeedFullName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// ViewModel
    /// </summary>
    class NewDocmentViewModel : DocumentOperation
    {
        private NewDocmentModel _default = new NewDocmentModel();

        /// <summary>
        /// This is kept so that the folder chosen in the folder dialog can be read after that
        /// dialog returns.
        /// </summary>
        private SelectFolderViewModel _selectFolderVm;

        /// <summary>
        /// This is non-null only when the seed came from the server. Sure uses it to decide whether
        /// to download the seed first and whether to delete the seed file afterwards.
        /// </summary>
        private DocModel _selectedSeedDoc;

        /// <summary>
        /// 是否可以点击Sure按钮
        /// </summary>
        private bool _canSure = false;

        /// <summary>
        /// 是否可以改变目录
        /// </summary>
        private bool _canChange = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public NewDocmentViewModel(ProFolTreeModel folder = null)
        {
            // A folder passed in is fixed, so CanChange stays false. It is assigned through
            // base.SelectedFolder, which skips this class's override, so no notification is raised
            // and CanSure is not touched.
            if (folder != null)
            {
                this._canChange = false;
                base.SelectedFolder = folder;
            }
            else
            {
                this._canChange = true;
            }
        }

        public override ProFolTreeModel SelectedFolder
        {
            get
            {
                return base.SelectedFolder;
            }
            set
            {
                base.SelectedFolder = value;
                RaisePropertyChanged("SelectedFolder");
                // Clearing the folder always disables confirmation. With a folder set,
                // confirmation is enabled only when a seed and a file name are both present;
                // otherwise CanSure keeps its current value.
                if (value == null) {
                    this.CanSure = false;
                    return;
                }
                if (!string.IsNullOrEmpty(this.SeedFullName) && !string.IsNullOrEmpty(this.FileName))
                {
                    this.CanSure = true;
                }
            }
        }
        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocName
        {
            get
            {
                return _default.DocName;
            }
            set
            {
                _default.DocName = value;
                RaisePropertyChanged("DocName");

                // An empty name clears FileName as well and disables confirmation.
                if (string.IsNullOrEmpty(value))
                {
                    FileName = value;
                    CanSure = false;
                }
                else
                {
                    // FileName is always derived from DocName through SysUtils.AppandDgnExt.
                    // Confirmation is enabled only when a seed and a folder are also present.
                    FileName = SysUtils.AppandDgnExt(value);
                    if (!string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(SeedFullName) && SelectedFolder != null)
                    {
                        CanSure = true;
                    }
                    else
                    {
                        CanSure = false;
                    }
                }
            }
        }

        /// <summary>
        /// 文档描述
        /// </summary>
        public string DocDesc
        {
            get
            {
                return _default.DocDesc;
            }
            set
            {
                _default.DocDesc = value;
                RaisePropertyChanged("DocDesc");
            }
        }

        /// <summary>
        /// 文档文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return _default.FileName;
            }
            set
            {
                _default.FileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            get
            {
                return _default.Version;
            }
            set
            {
                _default.Version = value;
                RaisePropertyChanged("Version");
            }
        }

        /// <summary>
        /// 版本描述
        /// </summary>
        public string VersionDescribe
        {
            get
            {
                return _default.VersionDescribe;
            }
            set
            {
                _default.VersionDescribe = value;
                RaisePropertyChanged("VersionDescribe");
            }
        }

        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SeedFullName
        {
            get
            {
                return _default.SeedFullName;
            }
            set
            {
                _default.SeedFullName = value;
                RaisePropertyChanged("SeedFullName");

                // An empty seed path disables confirmation but leaves the current name untouched.
                if (string.IsNullOrEmpty(value))
                {
                    CanSure = false;
                }
                else
                {
                    // The seed's file name overwrites any typed name, for example C:\ws\a\b.dgn
                    // gives b.dgn. Through the DocName setter this also updates FileName and
                    // CanSure.
                    DocName = Path.GetFileName(value);
                    if (SelectedFolder != null)
                    {
                        CanSure = true;
                    }
                }
            }
        }

        public bool CanSure
        {
            get
            {
                return _canSure;
            }
            set
            {
                // Setting the same value again raises no notification.
                if (value == _canSure)
                {
                    return;
                }

                _canSure = value;
                RaisePropertyChanged("CanSure");
            }
        }

        public bool CanChange
        {
            get
            {
                return _canChange;
            }
            set
            {
                if (value == _canChange)
                {
                    return;
                }

                _canChange = value;
                RaisePropertyChanged("CanChange");
            }
        }

        #region Command

        /// <summary>
        /// 选择位置
        /// </summary>
        BaseCommand changeClick;
        public BaseCommand btnChange_Click
        {
            get
            {
                if (changeClick == null)
                {
                    changeClick = new BaseCommand(o =>
                    {
                        // A new folder view model is created on each click. SelectedFolder changes
                        // only when that dialog returns true, and it changes through the override,
                        // so CanSure is recomputed.
                        _selectFolderVm = new SelectFolderViewModel();
                        WindowManager.Register<WinSelectFolder>("WinSelectFolder");
                        if (WindowManager.ShowDialog("WinSelectFolder", _selectFolderVm) == true)
                        {
                            SelectedFolder = _selectFolderVm.SelectedFolder;
                        }
                    });
                }

                return changeClick;
            }
        }

        /// <summary>
        /// 选择源文件
        /// </summary>
        BaseCommand seedClick;
        public BaseCommand btnSeed_Click
        {
            get
            {
                if (seedClick == null)
                {
                    seedClick = new BaseCommand(o =>
                    {
                        SelectSeedViewModel seedSelectedViewModel = new SelectSeedViewModel();
                        // The window type WinReferenceReattach is registered under the key
                        // WinSelectSeed, which the next line opens with its own title.
                        WindowManager.Register<WinReferenceReattach>("WinSelectSeed");
                        if (WindowManager.ShowDialog("WinSelectSeed", seedSelectedViewModel, "选择源文件") == true)
                        {
                            this._selectedSeedDoc = seedSelectedViewModel.SelectedDoc;
                            // The path is where DocumentUtils.GetCombinePath places the seed
                            // document under the user's workspace. The download call itself
                            // happens only when Sure runs.
                            SeedFullName = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, seedSelectedViewModel.SelectedDoc);
                        }
                    });
                }

                return seedClick;
            }
        }

        /// <summary>
        /// 本地导入源文件
        /// </summary>
        BaseCommand importClick;
        public BaseCommand btnImport_Click
        {
            get
            {
                if (importClick == null)
                {
                    importClick = new BaseCommand(o =>
                    {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Title = "选择源文件";
                        fileDialog.Filter = "Dgn文件|*.Dgn";
                        fileDialog.FileName = string.Empty;
                        fileDialog.FilterIndex = 1;
                        fileDialog.Multiselect = false;
                        fileDialog.RestoreDirectory = true;
                        fileDialog.DefaultExt = "Dgn";
                        if (fileDialog.ShowDialog() == true)
                        {
                            // Clearing the server seed means Sure neither downloads anything nor
                            // deletes the user's own local file afterwards.
                            this._selectedSeedDoc = null;
                            SeedFullName = fileDialog.FileName;
                        }
                    });
                }

                return importClick;
            }
        }

        /// <summary>
        /// Sure点击事件
        /// </summary>
        BaseCommand sureClick;
        public BaseCommand btnSure_Click
        {
            get
            {
                if (sureClick == null)
                {
                    sureClick = new BaseCommand(o =>
                    {
                        // The command stops silently when the user lacks create rights on the
                        // selected folder.
                        if(!AuthorityController.CheckLoginUserFoldetAuth(SelectedFolder.FolderId,Authority.CreateDoc))
                        {
                            return;
                        }
                        // 拼接文件全路径
                        string fileName = FileName;
                        // The target path is built from the workspace root, the folder's
                        // FolderIndex, the value 0 and the current FileName.
                        string fileFullName = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, SelectedFolder.FolderIndex, 0, fileName);

                        // A seed that already sits at the target path is rejected before any
                        // directory or file is written.
                        if (SeedFullName == fileFullName)
                        {
                            MessageBox.Show("不能在相同目录下创建源文件同名文档！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        try
                        {
                            // 拼接新建文档名
                            fileName = SysUtils.AppandDgnExt(fileName);

                            // 检查文件夹是否已创建
                            string dir = Path.GetDirectoryName(fileFullName);
                            // The target folder under the workspace is created when it is missing.
                            // The next check confirms it exists before any file work begins.
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            if (Directory.Exists(dir))
                            {
                                // 下载种子文件
                                IDictionary<string, string> attUrlLocalFullPath = new Dictionary<string, string>();
                                // Only a server seed is downloaded. A locally imported seed is
                                // used from where the user picked it.
                                if (_selectedSeedDoc != null)
                                {
                                    DownloadHelper.DownloadDocument(_selectedSeedDoc, false, false, false, ref attUrlLocalFullPath);
                                }

                                // 复制源文件并命名为目标设计文件
                                Utilities.ComApp.CreateDesignFile(SeedFullName, fileFullName, false);

                                // 获取并确认目标设计文件是否创建成功
                                if (File.Exists(fileFullName))
                                {
                                    // 文档入库
                                    DocModel docModel = new DocModel();
                                    // The file name stored on the server is FileName passed once
                                    // more through AppandDgnExt. If the save fails, the dialog
                                    // stays open with no message, and the new local file is not
                                    // deleted.
                                    if (DocumentController.SaveDocAndDetail(fileFullName, SelectedFolder, DocName, DocDesc, fileName, ref docModel))
                                    {
                                        // 选中文档
                                        SelectedDoc = docModel;

                                        // 删除下载的种子文件和新建的本地文档
                                        if (this._selectedSeedDoc != null)
                                        {
                                            // For a server seed, both the new local file and the
                                            // downloaded seed are removed. For a local import,
                                            // only the new file is removed and the user's seed is
                                            // kept.
                                            SysUtils.DeleteFiles(new List<string> { fileFullName, SeedFullName });
                                        }
                                        else
                                        {
                                            SysUtils.DeleteFile(fileFullName);
                                        }

                                        // 返回成功
                                        DialogResult = true;
                                    }

                                }
                                else
                                {
                                    // A missing target file after the copy is raised as an
                                    // exception, so the catch below reports it with the same
                                    // warning as every other failure.
                                    throw (new Exception());
                                }
                            }
                        }
                        catch
                        {
                            // Any failure in the try block lands here, including directory
                            // creation, download and copy. The warning joins the new-document
                            // failure text with the in-use message for the target path.
                            MessageBox.Show(SysMsg.DOC_NEW_FAIL + SysMsg.DOC_INUSE(fileFullName), SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    );
                }

                return sureClick;
            }
        }

        /// <summary>
        /// Cancel点击事件
        /// </summary>
        BaseCommand closeClick;
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // Cancelling closes with a false result and creates nothing.
                        DialogResult = false;
                    }
                    );
                }

                return closeClick;
            }
        }

        #endregion
    }
}
