/*
 * Exposes the add-in's key-in commands and intercepts MicroStation's modal dialogs so that file,
 * reference and new-document actions go through the add-in's own windows. Most commands return
 * silently until a user id is set, and the frame commands also need a logged-in PIMS service. Each
 * window is registered with ViewModel.WindowManager under a string key, and then shown under that
 * same key. Model analysis parses the active design file through native code and groups the
 * results by model name before a BIM file is written. The dialog handler keeps one flag between
 * calls, which lets a successful attach or new-document action cancel the Information dialog that
 * follows.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using static Bentley.MstnPlatformNET.InteropServices.Utilities;

namespace NorreNex
{
    internal class CommandManager
    {
        /// <summary>
        /// 打开文档列表
        /// </summary>
        /// <param name="unparsed"></param>
        public static void OpenFolderList(string unparsed)
        {
            if(string.IsNullOrEmpty(CurrUser.UserId))
            {
                return;
            }

            // Register runs before ShowDockable because the window is then looked up by the same
            // "WinFolderList" key, and the view model comes from a shared Instance() rather than a
            // new object.
            ViewModel.WindowManager.Register<Views.WinFolderList>("WinFolderList");
            ViewModel.WindowManager.ShowDockable("WinFolderList", ViewModel.ProFolDocTree.ProFolDocTreeViewModel.Instance());
        }

        /// <summary>
        /// 工作空间管理
        /// </summary>
        /// <param name="unparsed"></param>
        public static void WorkspaceList(string unparsed)
        {
            if (string.IsNullOrEmpty(CurrUser.UserId))
            {
                return;
            }

            ViewModel.WindowManager.Register<Views.WinWorkSpaceList>("WinWorkSpaceList");
            // The dialog gets a new view model on each call, so no list state carries over between
            // openings.
            ViewModel.WindowManager.ShowDialog("WinWorkSpaceList", new ViewModel.WorkSpaceList.WorkSpaceListViewModel());
        }

        /// <summary>
        /// 环境同步
        /// </summary>
        /// <param name="unparsed"></param>
        public static void EnvironmentSync(string unparsed)
        {
            // The active document is checked before the user, so the prompt appears even when no
            // one is logged in.
            if (CurrDocument.ActiveDoc == null)
            {
                System.Windows.MessageBox.Show("当前未检出任何文档！", SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (string.IsNullOrEmpty(CurrUser.UserId))
            {
                return;
            }
            else if (MessageBox.Show("环境同步需要关闭当前文档，是否继续？", SysMsg.TYPE_QUESTION, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Shared settings hold one entry per process, and only the entry whose pid matches
                // this process is used, so workspaces of other running sessions are left alone.
                IList<SharedValue> svs = WorkspaceLocation.SettingManager.GetValue();
                if (svs != null && svs.Count > 0)
                {
                    int curPid = Process.GetCurrentProcess().Id;
                    SharedValue SV = svs.Where(t => t.pid == curPid).FirstOrDefault();
                    if (SV != null)
                    {
                        IList<string> Folders = new List<string>();
                        // For each workspace, GetVersion is called before its directory is
                        // collected, and every collected directory is then deleted in one
                        // DeletePaths call.
                        foreach (string workspaceId in SV.workspaceIds)
                        {
                            WorkspaceLocation.SettingManager.GetVersion(workspaceId, false,"");
                            Folders.Add(WorkspaceLocation.SettingManager.GetWorkspaceDir(workspaceId));
                        }
                        SysUtils.DeletePaths(Folders);
                    }
                }

                // After the workspace folders are removed, the active document is checked out
                // again, and a failed checkout clears the temporary selection.
                if (!ViewModel.Base.DocumentOperation.CheckOutFile(false, false, CurrDocument.ActiveDoc))
                {
                    TmpDocument.SelectDoc = null;
                }
            }
        }

        /// <summary>
        /// 插入图片框
        /// </summary>
        /// <param name="unparsed"></param>
        public static void InsertPicFrame(string unparsed)
        {
            // Unlike the other commands, this one checks the user id only for null and also needs
            // the PIMS service to be logged in.
            if (CurrUser.UserId == null || !PimsWebReference.PimsService.Logined)
            {
                return;
            }
            else
            {
                string indexcode = ComApp.ActiveDesignFile.Name;
                // This drops the last five characters of the file name, so "ABCDE12345" becomes
                // "ABCDE", and a name shorter than five characters makes Remove throw
                // ArgumentOutOfRangeException.
                indexcode = indexcode.Remove(indexcode.Length - 5, 5);
                // The shortened name is used as an index code into the full data set, and a null
                // result means the drawing has no PIMS record.
                PimsWebReference.FileInfoModel model = PimsWebReference.PimsService.GetAllDataXml(false).GetItemFromIndexCode(indexcode);
                if (model == null)
                {
                    System.Windows.MessageBox.Show("当前图纸不属于PIMS系统，操作失败！", PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }


            // Annotation scale is turned off before the placement tool starts, so the frame is
            // placed without annotation scaling.
            ComApp.ActiveSettings.AnnotationScaleEnabled = false;
            ComApp.CommandState.StartPrimitive(new InsertPicFrameTool(), false);
        }

        public static void ModifyFramePropTool(string unparsed)
        {
            if(CurrUser.UserId ==null || !PimsWebReference.PimsService.Logined)
            {
                return;
            }
            else
            {
                // StartLocate is used rather than StartPrimitive, so the tool begins by asking the
                // user to pick an existing element.
                ComApp.CommandState.StartLocate(new NorreNex.ModifyFramePropTool());
            }
        }

        public delegate void AnalysisModelEventHandler();
        /// <summary>
        /// Only CodeTest subscribes a handler to this event, and it picks the handler that matches
        /// the host product.
        /// </summary>
        public static event AnalysisModelEventHandler NewAnalysisModelEvent;


        public static void AnalysisModelABD()
        {
            // The native call returns flat records, and each record names the model it belongs to.
            ABDNativeCode.ADataModel[] models = ABDNativeCode.ABDFunctions.AnalysisModel(ComApp.ActiveDesignFile.FullName, true, true);
            IDictionary<string, IList<ABDNativeCode.ADataModel>> MList = new Dictionary<string, IList<ABDNativeCode.ADataModel>>();
            // Records are grouped by modelName and keep their original order within each group, so
            // records A, B, A give A with the first and third and B with the second.
            foreach (ABDNativeCode.ADataModel adata in models)
            {
                if (!MList.ContainsKey(adata.modelName))
                {
                    MList.Add(adata.modelName, new List<ABDNativeCode.ADataModel>());
                }
                MList[adata.modelName].Add(adata);
            }
            string outputbimname = Path.GetFileNameWithoutExtension(ComApp.ActiveDesignFile.FullName);
              // The output is written to the root of drive D with a ".B" extension, for example
              // D:\plan.B for plan.dgn.
              SQLDBHelper.CreateBimFileABD("D:\\"+outputbimname + ".B", "", MList);
        }
        /// <summary>
        /// 模型解析
        /// </summary>
        public static void AnalysisModel()
        {

            NativeCode.ADataModel[] models = NativeCode.Functions.AnalysisModel(ComApp.ActiveDesignFile.FullName,true);
            IDictionary<string, IList<NativeCode.ADataModel>> MList = new Dictionary<string, IList<NativeCode.ADataModel>>();
            foreach (NativeCode.ADataModel adata in models)
            {
                if (!MList.ContainsKey(adata.modelName))
                {
                    MList.Add(adata.modelName, new List<NativeCode.ADataModel>());
                }
                MList[adata.modelName].Add(adata);
            }
            
            // The BIM file is written next to the design file under the same base name, so
            // C:\p\x.dgn produces C:\p\x.b.
            SQLDBHelper.CreateBimFile(Path.GetDirectoryName(ComApp.ActiveDesignFile.FullName) + "\\" + Path.GetFileNameWithoutExtension(ComApp.ActiveDesignFile.FullName) + ".b", "", MList);
        }

        /// <summary>
        /// 代码测试
        /// </summary>
        public class TestFunc
        {
            /// <summary>
            /// CodeTest compares its argument against these string codes, and ReadSchemaFromXmlFile
            /// and InsertSignPic have no case there, so they fall through to default and do
            /// nothing.
            /// </summary>
            public const string AnalysisModel = "0";
            public const string ImportDatas = "1";
            public const string ReadSchemaFromXmlFile = "2";
            public const string CreateFolderRefers = "3";
            public const string InsertSignPic = "4";
            public const string Informataion = "5";
            public const string ScanEffectModel = "6";
            public const string Test = "7";

        }
        public static void CodeTest(string unparsed)
        {
            switch (unparsed)
            {
                case TestFunc.AnalysisModel:


                        // A handler is added only while the event has none, so repeated calls
                        // never stack handlers, and the product checked on the first call fixes
                        // which analysis runs for the rest of the session.
                        if(NewAnalysisModelEvent==null)
                        {
                            if(Program.IsAECOsimBuildingDesigner)
                            {
                            NewAnalysisModelEvent += AnalysisModelABD;
                            }
                            else
                            {
                                NewAnalysisModelEvent += AnalysisModel;
                            }
                        }
                        NewAnalysisModelEvent();
                   
                   
                    break;
                case TestFunc.ImportDatas:
                    // Multiselect is on, but only FileName is read, so only the first selected
                    // file is imported.
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Multiselect = true;
                    openFileDialog.Title = "请选择文件夹";
                    openFileDialog.Filter = "所有文件(*.*)|*.*";
                    openFileDialog.InitialDirectory = @"D:\BIM";
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string orgfilename = openFileDialog.FileName;
                        // The imported data goes to a .dgn on drive D that has the source file's
                        // base name.
                        NativeCode.Functions.ImportDatas(orgfilename, "D:\\" + Path.GetFileNameWithoutExtension(orgfilename) + ".dgn", "R4tge", true);
                    }

                    break;
                case TestFunc.CreateFolderRefers:
                    NativeCode.APathModel apm = new NativeCode.APathModel();
                    apm.StrOrgFileName = @"D:\BIM - 副本\调度中心建筑12m◎.dgn";
                    apm.StrRefFileName = @"D:\BIM\调度中心建筑12m.dgn";
                    NativeCode.APathModel[] apms = new NativeCode.APathModel[] { apm };
                    NativeCode.ASuccessModel[] successModels = NativeCode.Functions.CreateFolderRefers(apms, @"D:\PITCMSAddIn\PITCMSCE\Seed\pims-abdce-seed.dgn");
                    // Only the first success record is shown, and only when the native call
                    // returned at least one.
                    if (successModels.Length != 0)
                    {
                        MessageBox.Show(successModels[0].MasterModelid.ToString() + '\n'
                + successModels[0].StrMasterModelName.ToString() + '\n'
                + successModels[0].RefModelid.ToString() + '\n'
                + successModels[0].StrRefModelName.ToString() + '\n'
                + successModels[0].eid.ToString() + '\n'
                + successModels[0].Nestdepth.ToString() + '\n'
                + successModels[0].StrRefFileName.ToString() + '\n');
                    }

                    break;
                case TestFunc.Informataion:
                    DataGroupHelper.Informataion();
                    break;
                case TestFunc.ScanEffectModel:

                    // This code is accepted but does nothing.
                    break;
                case TestFunc.Test:
                    ABDNativeCode.ABDFunctions.Test();
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// It is called when MicroStation opens or closes a modal dialog, and it can change the result
    /// that MicroStation receives.
    /// </summary>
    public class ModalDialogEventHandler : IModalDialogEvents
    {
        /// <summary>
        /// This one-shot flag is set after a successful reference attach or new-document action,
        /// and it is cleared when the next Information dialog is cancelled.
        /// </summary>
        private bool ProhibitnNextInformation;
        public void OnDialogClosed(string dialogBoxName, MsdDialogBoxResult dialogResult)
        {

        }

        public void OnDialogOpened(string dialogBoxName, ref MsdDialogBoxResult dialogResult)
        {
            // Dialogs are matched by their exact titles, and each action also lists a second title
            // that covers the localized interface.
            if (dialogBoxName == "Open" || dialogBoxName == "File Open" || dialogBoxName == "打开" || dialogBoxName == "打开的文件")
            {


           

                ViewModel.WindowManager.Register<Views.WinOpenFile>("WinOpenFile");
                // If the user cancels the add-in window, dialogResult stays as it was.
                bool? result = ViewModel.WindowManager.ShowDialog("WinOpenFile", new ViewModel.OpenFile.OpenFileViewModel());

                if (result == true)
                {
                    dialogResult = MsdDialogBoxResult.msdDialogBoxResultOK;
                }

              
            }
            else if (dialogBoxName == "Information" && ProhibitnNextInformation == true)
            {
                ProhibitnNextInformation = false;
                dialogResult = MsdDialogBoxResult.msdDialogBoxResultCancel;
            }
            else if (dialogBoxName == "Attach Reference" || dialogBoxName == "连接参考")
            {
                // Attaching through the add-in window needs a checked-out document unless the host
                // is the substation variant.
                if (Program.IsSubstation || CurrDocument.ActiveDoc != null)
                {
                    ViewModel.WindowManager.Register<Views.WinReferenceAttach>("WinReferenceAttach");
                    bool? result = ViewModel.WindowManager.ShowDialog("WinReferenceAttach", new ViewModel.ReferenceAttach.ReferenceAttachViewModel());
                    if (result == true)
                    {
                        ProhibitnNextInformation = true;
                        dialogResult = MsdDialogBoxResult.msdDialogBoxResultOK;
                    }
                }
            }
            else if (dialogBoxName == "Reattach Reference" || dialogBoxName == "重新连接参考")
            {
                if (Program.IsSubstation || CurrDocument.ActiveDoc != null)
                {
                    ViewModel.WindowManager.Register<Views.WinReferenceReattach>("WinReferenceReattach");
                    bool? result = ViewModel.WindowManager.ShowDialog("WinReferenceReattach", new ViewModel.ReferenceReattach.ReferenceReattachViewModel());
                    if (result == true)
                    {
                        dialogResult = MsdDialogBoxResult.msdDialogBoxResultOK;
                    }
                }
            }
            else if (dialogBoxName == "New" || dialogBoxName == "新建")
            {
                // The view model is kept in a local variable so that its SelectedDoc can be read
                // after the dialog closes.
                ViewModel.NewDocment.NewDocmentViewModel nd = new NorreNex.ViewModel.NewDocment.NewDocmentViewModel(null);
                ViewModel.WindowManager.Register<Views.WinNewDocment>("WinNewDocment");
                bool? result = ViewModel.WindowManager.ShowDialog("WinNewDocment", nd);
                if (result == true)
                {
                    ProhibitnNextInformation = true;
                    dialogResult = MsdDialogBoxResult.msdDialogBoxResultOK;


                    // The new document's selection is checked out at once, and a failed checkout
                    // clears the temporary selection.
                    if (!ViewModel.Base.DocumentOperation.CheckOutFile(false, true, nd.SelectedDoc))
                    {
                        TmpDocument.SelectDoc = null;
                        return;
                    }
                }
            }
            else if (dialogBoxName == "Mismatch Alert" || dialogBoxName == "No WorkSet Alert")
            {
                // Both alerts are answered OK automatically, so the user never has to respond to
                // them.
                dialogResult = MsdDialogBoxResult.msdDialogBoxResultOK;
            }
        }
    }

}
