/*
 * Creates drawings in a PIMS volume folder, either one at a time through a dialog or in a batch
 * built from existing source drawings. Both public entry points first ask the PIMS service whether
 * adding to the volume is allowed, and they show the service's message when it is not. For a
 * batch, the upload path configuration decides where the source files come from: a ProjectWise
 * folder resolved to a local path through a native DLL, a file-server directory found by project
 * and volume code, or a sibling folder named with "切图" whose published documents are downloaded.
 * The collected files or documents go to the private overload. That overload has native code
 * create the new files from the seed file, then registers and saves each one, reporting through
 * the progress window opened before the call and closed after it.
 */
using NativeCode;
using PimsWebReference;
using NorreNex.Dialog;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using BF = Bentley.Building.Api;
using Bentley.MicroStation;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;


namespace NorreNex.PimsOperation
{
    /// <summary>
    /// Holds only static helpers; the progress members _prog, ShowProgress and CloseProgress come
    /// from the DrawingOperation base.
    /// </summary>
    class NewDrawingManager : DrawingOperation
    {
        /// <summary>
        /// 功能：新建单个图纸
        /// </summary>
        /// <param name="folModel"></param>
        /// <param name="newDoc"></param>
        /// <returns></returns>
        public static bool NewDrawingSingle(ProFolTreeModel folModel, ref DocModel newDoc)
        {
            try
            {
                // Asks the PIMS service whether a new drawing may be added under this volume node;
                // on refusal ShowIsSuccess fills msg and the warning in the else branch shows it.
                ServiceXml.EnableDealXml xml = PimsService.EnableDealXml(folModel.PimsDgnInfo.FullNodeID, PIMSApp.CHECK_Volume, PIMSApp.CHECK_AddNew);
                string msg = null;
                if (xml.ShowIsSuccess(ref msg))
                {
                    // The dialog does the creation itself; only an OK result hands its NewDoc back
                    // through the ref parameter, and any other result leaves newDoc unchanged and
                    // falls through to return false.
                    DlgNewDrawing wnd = new DlgNewDrawing(folModel);
                    wnd.ShowDialog();
                    if (wnd.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        newDoc = wnd.NewDoc;
                        return true;
                    }
                }
                else
                    System.Windows.Forms.MessageBox.Show(msg, PIMSApp.MESSAGE_TYPE_WARNING, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // An exception from the service call or the dialog is shown with its message, and
                // the method then returns false.
                System.Windows.Forms.MessageBox.Show("数据可能出错，请联系管理员！" + "\n" + ex.Message, PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// 功能：新建多个图纸
        /// </summary>
        /// <param name="folModel"></param>
        /// <returns></returns>
        public static bool NewDrawingMultiple(ProFolTreeModel folModel)
        {
            try
            {
                // Filled only by the ProjectWise and file-server branches; the sibling-folder
                // branch passes refDoc instead and leaves this list empty.
                IList<string> strOutputList = new List<string>();
                String strSpeTial = folModel.PimsDgnInfo.SpecialtyName;
                string strPrjType = folModel.PimsDgnInfo.ProjectType;
                ServiceXml.EnableDealXml xml = PimsService.EnableDealXml(folModel.PimsDgnInfo.FullNodeID, PIMSApp.CHECK_Volume, PIMSApp.CHECK_AddNew);
                string msg = null;
                if (xml.ShowIsSuccess(ref msg))
                {
                    // The software name picks the upload path entry: project type "PROJECT_DW"
                    // takes precedence, and otherwise the engine name decides between the other
                    // two names.
                    string strSoftName = "";
                    if (strPrjType == "PROJECT_DW")
                    {
                        strSoftName = "电网PW";
                    }
                    else
                    {
                        if (SysInfo._ENGINENAME == "Substation")
                        {
                            strSoftName = "电气项目管理平台";
                        }
                        else
                        {
                            strSoftName = "工程技术中心PW";
                        }
                    }
                    // PathFromSoftName gives the storage root configured for that software; an
                    // empty root after trimming stops with an error that names the engine.
                    ServiceXml.UploadPathXml uploadPathXml = PimsService.GetUploadPathXml();
                    string strTargetPath = uploadPathXml.PathFromSoftName(strSoftName);
                    strTargetPath = strTargetPath.Trim();
                    if (string.IsNullOrEmpty(strTargetPath))
                    {
                        System.Windows.Forms.MessageBox.Show("PIMS系统中未配置" + SysInfo._ENGINENAME + "软件的文件服务器路径！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }
                    string strPrjName = folModel.PimsDgnInfo.ProjectInfo.Name;
                    // Slashes are removed because the project name is used as a folder-name prefix
                    // and, for one software, inside the ProjectWise path.
                    strPrjName = strPrjName.Replace("/", string.Empty);
                    string strPrjCode = folModel.PimsDgnInfo.ProjectInfo.Code;
                    string strVolCode = folModel.PimsDgnInfo.Code;
                    // Files of this volume are recognised by this prefix; project code "P1" and
                    // volume code "V2" give "P1-V2". It is built before strPrjCode can be extended
                    // below, so it keeps the bare code.
                    string strHeader = strPrjCode + "-" + strVolCode;
                    // Set only by the sibling-folder branch and passed on as the reference folder
                    // index when each new document is saved; it stays 0 otherwise.
                    int ReferFolderIndex = 0;
                    // Stays null unless the sibling-folder branch runs; the private overload uses
                    // strOutputList whenever this is null.
                    IList<DocModel> refDoc = null;
                    // A root that starts with "pw:" in any letter case means the source files are
                    // in ProjectWise.
                    if (strTargetPath.ToLower().StartsWith("pw:"))
                    {
                        string subpath = uploadPathXml.SubPathFromSoftName(strSoftName);
                        if (strSoftName == "电网PW")
                        {
                            // For this software the ProjectWise project folder is named with the
                            // code, a space and the name.
                            strPrjCode = strPrjCode + " " + strPrjName;
                        }
                        string pwPath;
                        // The backslash before the volume code is added only when subpath lacks
                        // one; "P1", specialty "EL", subpath "sub" and volume "V2" give
                        // "P1\EL专业\sub\V2".
                        if (subpath.EndsWith("\\"))
                            pwPath = strPrjCode + "\\" + strSpeTial + "专业\\" + subpath + strVolCode;
                        else
                            pwPath = strPrjCode + "\\" + strSpeTial + "专业\\" + subpath + "\\" + strVolCode;
                        // The sheets subfolder is tried first and the volume folder only as a
                        // fallback.
                        string sheetPath = pwPath + "\\sheets";
                        string _strOutputPath = "";
                        // The helper DLL is loaded from the bin folder under the install path read
                        // from the 64-bit registry view; a zero handle means it could not be
                        // loaded.
                        DllInvoke locDll = new DllInvoke(Reg32To64.Get64BitRegistryKey("HKEY_LOCAL_MACHINE", @"SOFTWARE\Bentley\ProjectWise\08.11", "Path")
                            + @"bin\" + PIMSApp.PW_DLL_NAME);
                        if (locDll.hLib != IntPtr.Zero)
                        {
                            GetLocalFilePath getLocalFilePath = (GetLocalFilePath)locDll.Invoke("GetLocalFilePath", typeof(GetLocalFilePath));
                            // When the sheets lookup returns false or leaves the path empty, the
                            // volume folder is tried; if the path is still empty after both, the
                            // batch stops with an error.
                            if (!getLocalFilePath(sheetPath, ref _strOutputPath) || _strOutputPath.Length == 0)
                                getLocalFilePath(pwPath, ref _strOutputPath);
                            if (_strOutputPath.Length == 0)
                            {
                                System.Windows.Forms.MessageBox.Show("PW服务器上没有对应的图册目录，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                return false;
                            }
                            // Only top-level .dgn files whose names start with the volume prefix
                            // are collected; subfolders are not searched.
                            foreach (FileInfo fileInfo in new DirectoryInfo(_strOutputPath).GetFiles("*.dgn"))
                            {
                                if (fileInfo.Name.StartsWith(strHeader))
                                {
                                    strOutputList.Add(fileInfo.FullName);
                                }
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("插件中关于PW服务器的DLL缺失，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    else
                    {
                        // Any other combination of engine and software takes the sibling-folder
                        // branch further down.
                        if (SysInfo._ENGINENAME == "Substation" && strSoftName != "电网PW")//如果是直接到服务器，则要进行判断
                        {
                            string _strOutputPath = strTargetPath;
                            // A trailing backslash is added so that folder names can be appended
                            // directly.
                            if (!_strOutputPath.EndsWith(@"\"))
                                _strOutputPath = _strOutputPath + @"\";
                            if (!Directory.Exists(_strOutputPath))
                            {
                                System.Windows.Forms.MessageBox.Show("没有找到对应的文件存储目录，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                return false;
                            }
                            string currPath = "";
                            IList<string> existFolders = new List<string>();
                            DirectoryInfo[] subfouders = new DirectoryInfo(_strOutputPath).GetDirectories();

                            // Project folders are matched by name prefix, so a project "Plant"
                            // also matches a folder "Plant 2".
                            currPath = strPrjName;
                            existFolders.Clear();
                            foreach (DirectoryInfo dirInfo in subfouders)
                            {
                                if (dirInfo.Name.StartsWith(currPath))
                                {
                                    existFolders.Add(dirInfo.Name);
                                }
                            }
                            bool isFound = false;
                            // Several matches let the user choose one. A cancelled choice or no
                            // match leaves the path at the storage root, and the volume search
                            // below then runs in the root.
                            if (existFolders.Count > 1)//存在多个
                            {
                                DlgChooseFolder dlgChoose = new DlgChooseFolder(existFolders);
                                dlgChoose.AttachAsTopLevelForm(Program.Addin, false);

                                dlgChoose.ShowDialog();
                                if (dlgChoose.DialogResult == System.Windows.Forms.DialogResult.OK)
                                    _strOutputPath = _strOutputPath + dlgChoose.SelectedFolderPath;
                            }
                            else if (existFolders.Count == 1)
                            {
                                _strOutputPath = _strOutputPath + existFolders[0];
                            }

                            // Takes the first subfolder whose name starts with the volume code, in
                            // the order GetDirectories returns; the loop then stops.
                            foreach (DirectoryInfo dirInfo in new DirectoryInfo(_strOutputPath).GetDirectories())
                            {
                                if (dirInfo.Name.StartsWith(strVolCode))
                                {
                                    _strOutputPath = _strOutputPath + @"\" + dirInfo.Name;
                                    isFound = true;
                                    break;
                                }
                            }

                            if (!isFound)
                            {
                                System.Windows.Forms.MessageBox.Show("没有找到对应的文件存储目录，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                return false;
                            }

                            // A sheets subfolder is preferred when it exists, as in the
                            // ProjectWise branch.
                            if (Directory.Exists(_strOutputPath + @"\sheets"))
                                _strOutputPath = _strOutputPath + @"\sheets";

                            // The user picks files from the resolved folder, with the volume
                            // prefix passed to the dialog; cancel or a null selection ends the
                            // batch without creating anything.
                            DlgNewBatchFiles dlg = new DlgNewBatchFiles(_strOutputPath, strHeader);
                            dlg.ShowDialog();
                            if (dlg.DialogResult == DialogResult.Cancel || dlg.OutputPaths == null)
                                return false;
                            strOutputList = dlg.OutputPaths;
                        }
                        else
                        {
                            // Searches the sibling folders of this volume for the first one whose
                            // name contains "切图"; the break after processing stops at that folder.
                            foreach (ProFolTreeModel item in folModel.Parent.FolChildren)
                            {
                                if (item.FolderName.Contains("切图"))
                                {
                                    // A folder without an index gives 0.
                                    ReferFolderIndex = item.FolderIndex.GetValueOrDefault();
                                    ObservableCollection<DocModel> docs = new ObservableCollection<DocModel>();
                                    // Documents from that folder are compared with those already
                                    // in the current folder by file name without extension, so a
                                    // drawing already created here is not created again.
                                    if (DocumentController.GetDocList(item, ref docs))
                                    {
                                        ObservableCollection<DocModel> currDocs = new ObservableCollection<DocModel>();
                                        DocumentController.GetDocList(folModel, ref currDocs);
                                        refDoc = new List<DocModel>();
                                        foreach (DocModel cutdoc in docs)
                                        {
                                            bool bFind = false;
                                            if (currDocs.Count > 0)
                                            {
                                                foreach (DocModel doc in currDocs)
                                                {
                                                    if (System.IO.Path.GetFileNameWithoutExtension(doc.FileName) == System.IO.Path.GetFileNameWithoutExtension(cutdoc.FileName))
                                                    {
                                                        bFind = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            // A candidate must be absent from this folder,
                                            // published, and named with the volume prefix.
                                            if (!bFind && cutdoc.HavePublished && cutdoc.FileName.StartsWith(strHeader))
                                            {
                                                ObservableCollection<DocdetailModel> docdetails = new ObservableCollection<DocdetailModel>();
                                                if (DocumentController.DocVersionRecord(cutdoc.DocumentId, PublishStatus.Published, 2, ref docdetails)
                                                    && null != docdetails && docdetails.Count > 0)
                                                {
                                                    DocModel refFile = cutdoc;
                                                    // When the first published version record carries a
                                                    // different document id, that document's info is
                                                    // loaded into refFile, so the download uses the
                                                    // record's document.
                                                    if (docdetails[0].DocumentId != cutdoc.DocumentId)
                                                    {
                                                        DocumentController.GetDocInfo(docdetails[0].DocumentId, refFile.ParentFolder, ref refFile);
                                                    }
                                                    IDictionary<string, string> downloadFileInfo = new Dictionary<string, string>();
                                                    // Only documents that download successfully are
                                                    // recorded in shared memory and added to refDoc;
                                                    // failed downloads are skipped without a message.
                                                    if (DownloadHelper.DownloadDocument(refFile, true, false, false, ref downloadFileInfo))
                                                    {
                                                        ShareMemLib.SetDownloadedFile(downloadFileInfo);
                                                        refDoc.Add(refFile);
                                                    }
                                                }
                                            };
                                        }
                                    }
                                    // A matching folder with no usable published document is an
                                    // error; otherwise break ends the folder search here.
                                    if (refDoc == null || refDoc.Count == 0)
                                    {
                                        System.Windows.Forms.MessageBox.Show("切图目录下没有发布过的文档，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                        return false;
                                    }
                                    break;
                                }
                            }
                            // refDoc stays null only when no sibling folder name contains "切图".
                            if (refDoc == null)
                            {
                                System.Windows.Forms.MessageBox.Show("没有找到对应的切图目录，处理失败！", PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }

                    // The progress window is opened with one step; the catch block also closes it,
                    // which covers an exception thrown inside the overload.
                    ShowProgress(1);
                    bool bRtn = NewDrawingMultiple(folModel, strOutputList, refDoc, ReferFolderIndex);
                    CloseProgress();
                    return bRtn;
                }
            }
            catch (Exception ex)
            {
                CloseProgress();
                System.Windows.Forms.MessageBox.Show("数据可能出错，请联系管理员！" + "\n" + ex.Message, PIMSApp.MESSAGE_TYPE_ERROR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Pairs each source with a local target path, has native code create all targets in one
        /// call, then registers and saves each result; it returns false when the native call
        /// returns null or an empty array.
        /// </summary>
        private static bool NewDrawingMultiple(ProFolTreeModel folModel, IList<string> strOutputList, IList<DocModel> refDocs, int refFolderIndex)
        {
            _prog.ReportProgress(0, "正在执行批量新建...");
            //模板文件参照
            string strSeedFileFullPath = PIMSApp.GetSeedFileFullPath();
            IList<APathModel> aPathModels = new List<APathModel>();
            // refDocs takes precedence, so strOutputList is ignored whenever it is set.
            if (refDocs != null)
            {
                foreach (DocModel doc in refDocs)
                {
                    APathModel aPathModel = new APathModel();
                    // The source is the document's downloaded copy in the user workspace. The
                    // target goes in this folder's workspace directory, named after the source
                    // with "◎" before ".dgn", so "P1-V2-01.dgn" gives "P1-V2-01◎.dgn".
                    aPathModel.StrRefFileName = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, doc);
                    aPathModel.StrOrgFileName = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, folModel.FolderIndex, 0, Path.GetFileNameWithoutExtension(doc.FileName) + "◎.dgn");
                    string localDir = Path.GetDirectoryName(aPathModel.StrOrgFileName);
                    if (!Directory.Exists(localDir))
                    {
                        Directory.CreateDirectory(localDir);
                    }
                    // Only this branch records the document id; targets built from file paths
                    // leave DocId unset.
                    aPathModel.DocId = doc.DocumentId;
                    aPathModels.Add(aPathModel);
                }
            }
            else
            {
                foreach (string strRefFile in strOutputList)
                {
                    APathModel aPathModel = new APathModel();
                    // Here the source is the full path of a file found on ProjectWise or on the
                    // file server.
                    aPathModel.StrRefFileName = strRefFile;
                    aPathModel.StrOrgFileName = DocumentUtils.GetCombinePath(
                        CurrUser.UserWksPath,
                        folModel.FolderIndex,
                        0,
                        Path.GetFileNameWithoutExtension(strRefFile) + "◎.dgn");
                    string localDir = Path.GetDirectoryName(aPathModel.StrOrgFileName);
                    if (!Directory.Exists(localDir))
                    {
                        Directory.CreateDirectory(localDir);
                    }
                    aPathModels.Add(aPathModel);
                }
            }
            // Only the models returned by this call are registered below, not the input list.
            ASuccessModel[] aSuccessModels = NativeCode.Functions.CreateFolderRefers(aPathModels.ToArray(), strSeedFileFullPath);
            // Progress marks are 10% after creation and 60% before registration, and the remaining
            // 40% is spread evenly over the created files.
            _prog.ReportProgress(SysInfo.ScheduleValue(0.1), "正在执行批量新建...");
            if (aSuccessModels != null && aSuccessModels.Length != 0)
            {
                _prog.ReportProgress(SysInfo.ScheduleValue(0.6), "正在上传图纸信息...");
                string strPrjId = folModel.PimsDgnInfo.ID;

                string strPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, folModel.FolderIndex, 0, null);
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                System.IO.Directory.GetFiles(strPath, "*.dgn", System.IO.SearchOption.TopDirectoryOnly);

                int allNum = aSuccessModels.Length;
                int currNum = 0;
                foreach (ASuccessModel cur in aSuccessModels)
                {
                    currNum++;
                    bool bConflict = false;
                    // A created file is skipped only if it exists and its source path contains the
                    // index code of a drawing already in this volume; skipped files are neither
                    // registered nor deleted.
                    if (File.Exists(cur.StrOrgFileName))
                    {
                        foreach (ServiceXml.PimsXmlModel v in folModel.PimsDgnInfo.ChildInfos)
                        {
                            if (cur.StrRefFileName.Contains(v.IndexCode))
                            {
                                bConflict = true;
                                break;
                            }
                        }
                    }
                    // The double cast avoids integer division, which would give 0 until the last
                    // file; with 4 files the third reports 0.6 + 3/4 × 0.4 = 0.9.
                    _prog.ReportProgress(SysInfo.ScheduleValue(0.6 + ((double)currNum / allNum) * 0.4));

                    if (!bConflict)
                    {
                        string volNum = "";
                        string specCode = "";
                        string[] strNames = Path.GetFileNameWithoutExtension(cur.StrRefFileName).Split('-');
                        // File names split on "-" give the specialty code at index 3 and, with
                        // five or more parts, the volume number as the last part. For example,
                        // "P-V-X-EL-07" gives "EL" and "07". Names with fewer than four parts
                        // are registered with an empty specialty code.
                        if (strNames.Length >= 5)
                            volNum = strNames[strNames.Length - 1];
                        if (strNames.Length >= 4)
                            specCode = strNames[3];  //专业代码
                        // Registers a new drawing under the volume id with only the specialty code
                        // and volume number; the drawing id it returns is stored with the saved
                        // document.
                        ServiceXml.SaveDrawingAttrXml xml = PimsService.SaveDrawingAttrXml("", "", strPrjId, "", "", specCode, volNum);
                        string msg = "";
                        if (xml.ShowIsSuccess(ref msg))
                        {
                            string strId = xml.GetDrawingID();
                            DocModel newDoc = new DocModel();
                            // Saves the file and its details into this folder, linked to the
                            // drawing id and the reference folder index; the local target is
                            // deleted only on success, so failed files stay in the workspace.
                            if (DocumentController.SaveDocAndDetail(cur.StrOrgFileName, folModel, Path.GetFileName(cur.StrOrgFileName), "", Path.GetFileName(cur.StrOrgFileName), ref newDoc, strId, cur, refFolderIndex))
                            {
                                SysUtils.DeleteFile(cur.StrOrgFileName);
                            }
                        }
                    }
                }
                _prog.ReportProgress(SysInfo.ScheduleValue(1));
                return true;
            }
            return false;
        }
    }
}
