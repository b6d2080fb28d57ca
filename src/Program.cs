/*
 * Acts as the MicroStation add-in: Run shows a login dialog, and only a successful login attaches
 * the handlers for design file open and close, reference attach, detach and modify, unload, and
 * read-only open. It may also sign in to PIMS and start watching selection changes. Static state
 * in TmpDocument (the document chosen to open and the references waiting to be attached) and
 * CurrDocument (the active document and its reference list) carries data between user actions and
 * these events. On open, the chosen document becomes active and its attachments are matched
 * against reference data from the server. The attach, modify and detach events keep
 * CurrDocument.ActiveRefDoc in step with the file, and closing offers a check-in and clears the
 * file lists kept in ShareMemLib.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using NativeCode;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET.Elements;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using log4net;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using NorreNex.ViewModel;
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.CheckinFile;
using NorreNex.ViewModel.Login;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.NewDocment;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using NorreNex.Views;

namespace NorreNex
{
    [Bentley.MstnPlatformNET.AddInAttribute(MdlTaskID = "NorreNex")]
    internal sealed class Program : Bentley.MstnPlatformNET.AddIn
    {
        /// <summary>
        /// Null means the engine has not been queried yet. The first read stores the answer, and
        /// later reads return that stored value for the rest of the process.
        /// </summary>
        private static bool? _isAECOsimBuildingDesigner;
        /// <summary>
        /// True only when the _ENGINENAME configuration variable equals "OpenBuildingsDesigner"
        /// exactly, compared case-sensitively.
        /// </summary>
        public static bool IsAECOsimBuildingDesigner
        {
            get
            {
                if (_isAECOsimBuildingDesigner == null)
                    _isAECOsimBuildingDesigner = Utilities.ComApp.ActiveWorkspace.ConfigurationVariableValue("_ENGINENAME", false) == "OpenBuildingsDesigner";
                return _isAECOsimBuildingDesigner ?? false;
            }
        }

        private static bool? _isSubstation;
        /// <summary>
        /// Cached the same way as above, but true only when _ENGINENAME equals "Substation".
        /// </summary>
        public static bool IsSubstation
        {
            get
            {
                if (_isSubstation == null)
                    _isSubstation = Utilities.ComApp.ActiveWorkspace.ConfigurationVariableValue("_ENGINENAME", false) == "Substation";
                return _isSubstation ?? false;
            }
        }

        /// <summary>
        /// Copies the chosen document's project and folder ids before the refresh, so the document
        /// list is rebuilt for that location. The refresh runs even when no document is chosen.
        /// </summary>
        private void PitCMS_BeforeNewDesignFileEvent(Bentley.MstnPlatformNET.AddIn sender,
                                                     Bentley.MstnPlatformNET.AddIn.BeforeNewDesignFileEventArgs eventArgs)
        {
            if (TmpDocument.SelectDoc != null)
            {
                CurrDocument.SelectedProjectId = TmpDocument.SelectDoc.ProjectId;
                CurrDocument.SelectedFolderId = TmpDocument.SelectDoc.FolderId;
            }
            ViewModel.ProFolDocTree.ProFolDocTreeViewModel.Instance().UpdateDocList(false); // 更新文档列表
        }

        /// <summary>
        /// Handles two phases of the same event: after a file opens it makes the chosen document
        /// active and fixes its references, and before a file closes it offers a check-in.
        /// </summary>
        private void PitCMS_NewDesignFileEvent(Bentley.MstnPlatformNET.AddIn sender,
                                               Bentley.MstnPlatformNET.AddIn.NewDesignFileEventArgs eventArgs)
        {
            var when = eventArgs.WhenCode;
            if (when == Bentley.MstnPlatformNET.AddIn.NewDesignFileEventArgs.When.AfterDesignFileOpen)
            {
                // Clears the pending references on every open, so references chosen for an earlier
                // file cannot be matched by ReferenceAttached for this one.
                TmpDocument.SelectRefDoc = new List<DocModel>();

                // A file opened through the add-in arrives with SelectDoc set. If a document is
                // already active, the branch below just drops SelectDoc.
                if (CurrDocument.ActiveDoc == null)
                {
                    if (TmpDocument.SelectDoc != null)
                    {
                        #region 参考关系重连

                        // A new dictionary is assigned instead of clearing the old one, so the
                        // dictionary just passed to ShareMemLib is not emptied and the next open
                        // starts from an empty map.
                        ShareMemLib.SetDownloadedFile(TmpDocument.DownloadedFilesWithOpen);
                        TmpDocument.DownloadedFilesWithOpen = new Dictionary<string, string>();

                        // Only a checked-out file opened writable becomes the active document.
                        // Read-only opens leave ActiveDoc null, so the reference and close
                        // handlers ignore them.
                        if (CurrDocument.IsCheckout && !Utilities.ComApp.ActiveModelReference.IsReadOnly)
                        {
                            CurrDocument.IsCheckout = false;
                            CurrDocument.ActiveDoc = TmpDocument.SelectDoc;
                            TmpDocument.SelectDoc = null;
                            CurrDocument.ActiveRefDoc = new List<DocRefModel>();
                            var refInfoList = new ObservableCollection<DocRefModel>();
                            // If the server lookup fails, the method returns with ActiveDoc set
                            // but ActiveRefDoc left as an empty list.
                            if (!DocumentRefController.GetRefInfoList(CurrDocument.ActiveDoc.DocumentId,
                                                                      ref refInfoList)) return;

                            // 参考关系附着纠正
                            foreach (Bentley.Interop.MicroStationDGN.ModelReference m in Utilities.ComApp.ActiveDesignFile.Models)
                            {
                                foreach (Bentley.Interop.MicroStationDGN.Attachment attach in m.Attachments)
                                {
                                    foreach (var item in refInfoList)
                                    {
                                        // Builds the name with the "PITCMS:" prefix, the same
                                        // prefix ReferenceModified checks for when deciding
                                        // whether to keep an entry.
                                        var attName = DocumentUtils.GetCombinePath(@"PITCMS:", item);
                                        if (File.Exists(DocumentUtils.GetCombinePath(CurrUser.UserWksPath, item)) &&
                                            item.ElementId == attach.ElementID)
                                        {
                                            if (attach.AttachName != attName)
                                            {
                                                attach.Reattach(attName, item.RefModelName);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            CurrDocument.ActiveRefDoc = refInfoList;
                        }

                        #endregion
                    }
                }
                else
                {
                    TmpDocument.SelectDoc = null;
                }
            }
            else if (when == Bentley.MstnPlatformNET.AddIn.NewDesignFileEventArgs.When.BeforeDesignFileClose)
            {
                // Close phase: decides whether to prompt for check-in and what happens to the
                // files listed for deletion.
                if (CurrDocument.ActiveDoc != null)
                {
                    // A set IsPimsDgnOpr skips the prompt for one close only, because the flag is
                    // reset right here.
                    if (!TmpDocument.IsPimsDgnOpr)
                    {
                        // No prompt when the document queued in SelectDoc has the same id as the
                        // active one.
                        if (TmpDocument.SelectDoc == null || (TmpDocument.SelectDoc.DocumentId != CurrDocument.ActiveDoc.DocumentId))
                        {
                            #region 检入文件
                            var checkinFileVM = new CheckinFileViewModel(CheckinFileViewModel.CheckInType.CheckIn);
                            WindowManager.Register<WinCheckinFile>("WinCheckinFile");
                            // The dialog result is a nullable bool, and only true deletes the
                            // listed files. Cancel or close still calls GetNeedDeleteFiles,
                            // discarding its result, and signals SysInfo.FileOptWaitH.
                            if (WindowManager.ShowDialog("WinCheckinFile", checkinFileVM, "检入 - " + CurrDocument.ActiveDoc.DocName, false) == true)
                            {
                                SysUtils.DeleteFiles(ShareMemLib.GetNeedDeleteFiles(), true);
                            }
                            else
                            {
                                ShareMemLib.GetNeedDeleteFiles();
                                SysInfo.FileOptWaitH.Set();
                            }
                            // The active document is cleared whatever the dialog returned.
                            CurrDocument.ActiveDoc = null;
                            #endregion
                        }
                        else
                        {
                            ShareMemLib.GetNeedDeleteFiles();
                            SysInfo.FileOptWaitH.Set();
                        }

                    }
                    else
                    {
                        TmpDocument.IsPimsDgnOpr = false;
                    }
                }
                else
                {
                    // With no active document there is no prompt, so the listed files are deleted
                    // straight away.
                    SysUtils.DeleteFiles(ShareMemLib.GetNeedDeleteFiles(), true);
                }
                // The added-file map is reset after every close, whichever branch ran.
                ShareMemLib.AddedList = new Dictionary<string, string>();
            }
        }

        private void PitCMS_UnloadedEvent(Bentley.MstnPlatformNET.AddIn sender, EventArgs eventArgs)
        {
            // On unload, removes the PITCMS configuration variable from the active workspace.
            Utilities.ComApp.ActiveWorkspace.RemoveConfigurationVariable("PITCMS");
        }

        private void PitCMS_ReferenceAttachedEvent(Bentley.MstnPlatformNET.AddIn senderIn,
                              Bentley.MstnPlatformNET.AddIn.ReferenceAttachedEventArgs eventArgsIn)
        {
            // Records only attachments made by the user (cause Attach) while a document is active.
            if (CurrDocument.ActiveDoc != null && eventArgsIn.Cause == Bentley.MstnPlatformNET.AddIn.ReferenceAttachedEventArgs.AttachCause.Attach)
            {
                DocModel temp = null;
                // Compares the attached file's full name with each pending reference's local path.
                // The first match becomes a DocRefModel holding the master and reference model ids
                // and names, the element id, and a RefType taken from NestDepth.
                foreach (DocModel item in TmpDocument.SelectRefDoc)
                {
                    var path = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, item);
                    if (eventArgsIn.DgnAttachment.GetDgnFile().GetFileName() == path)
                    {
                        var model = new DocRefModel
                        {
                            FolderIndex = item.FolderIndex,
                            FileName = item.FileName,
                            DocumentId = CurrDocument.ActiveDoc.DocumentId,
                            MasterModelid = (int)Session.Instance.GetActiveDgnModel().GetModelId(),
                            MasterModelName = Session.Instance.GetActiveDgnModel().ModelName,
                            RefModelid = (int)eventArgsIn.DgnAttachment.GetDgnModel().GetModelId(),
                            RefModelName = eventArgsIn.DgnAttachment.GetDgnModel().ModelName,
                            ElementId = (long)eventArgsIn.DgnAttachment.GetElementId(),
                            RefType = eventArgsIn.DgnAttachment.NestDepth == 0 ? RefType.WuQianTao : RefType.ShiShiQianTao,
                            Nestdepth = eventArgsIn.DgnAttachment.NestDepth,
                            RefdocId = item.DocumentId,
                            RefWay = item.RefWay
                        };
                        CurrDocument.ActiveRefDoc.Add(model);
                        temp = item;
                        break;
                    }
                }
                // Removal happens after the loop, because changing a list while foreach walks it
                // throws InvalidOperationException. Removing the match keeps each pending
                // reference from being recorded twice.
                if (temp != null) TmpDocument.SelectRefDoc.Remove(temp);
            }
        }

        private void PitCMS_ReferenceDetachedEvent(Bentley.MstnPlatformNET.AddIn senderIn,
                              Bentley.MstnPlatformNET.AddIn.ReferenceDetachedEventArgs eventArgsIn)
        {
            // Drops the first recorded reference with the detached element's id. When the
            // attachment's file is missing, no id is compared, so that entry stays recorded.
            if (CurrDocument.ActiveDoc != null && CurrDocument.ActiveRefDoc != null && eventArgsIn.Cause == Bentley.MstnPlatformNET.AddIn.ReferenceDetachedEventArgs.DetachCause.Detach)
            {
                DocRefModel temp = null;
                foreach (DocRefModel item in CurrDocument.ActiveRefDoc)
                {
                    if (!eventArgsIn.DgnAttachment.IsMissingFile && (long)eventArgsIn.DgnAttachment.GetElementId() == item.ElementId)
                    {
                        temp = item;
                        break;
                    }
                }
                if (temp != null) CurrDocument.ActiveRefDoc.Remove(temp);
            }
        }

        private void PitCMS_ReferenceModifiedEvent(Bentley.MstnPlatformNET.AddIn senderIn,
                              Bentley.MstnPlatformNET.AddIn.ReferenceModifiedEventArgs eventArgsIn)
        {
            // Acts only when the modification was written and a document is active.
            if (CurrDocument.ActiveDoc != null && eventArgsIn.ChangesWritten)
            {
                var ok = false;
                foreach (DocRefModel item in CurrDocument.ActiveRefDoc)
                {
                    if (!eventArgsIn.DgnAttachment.IsMissingFile && (long)eventArgsIn.DgnAttachment.GetElementId() == item.ElementId)
                    {
                        // When the attachment name starts with PITCMS or references are pending,
                        // the entry is overwritten from each pending reference in turn, so with
                        // several pending the last one wins. With the prefix but nothing pending,
                        // the entry stays unchanged. Otherwise it is removed, and the break right
                        // after stops foreach before the changed list is walked again.
                        if (eventArgsIn.DgnAttachment.AttachFileName.StartsWith("PITCMS") || TmpDocument.SelectRefDoc.Count > 0)
                        {
                            foreach (var docModel in TmpDocument.SelectRefDoc)
                            {
                                item.FolderIndex = docModel.FolderIndex;
                                item.FileName = docModel.FileName;
                                item.RefModelid = (int)eventArgsIn.DgnAttachment.GetDgnModel().GetModelId();
                                item.RefModelName = eventArgsIn.DgnAttachment.GetDgnModel().ModelName;
                                item.RefType = eventArgsIn.DgnAttachment.NestDepth == 0 ? RefType.WuQianTao : RefType.ShiShiQianTao;
                                item.Nestdepth = eventArgsIn.DgnAttachment.NestDepth;
                                item.RefdocId = docModel.DocumentId;
                                item.RefWay = docModel.RefWay;
                            }
                        }
                        else
                        {
                            CurrDocument.ActiveRefDoc.Remove(item);
                        }
                        ok = true;
                        break;
                    }
                }
                // If no recorded entry had this element id, one new record is added for each
                // pending reference, and all of them carry this attachment's ids. The pending list
                // is not emptied here.
                if (!ok && TmpDocument.SelectRefDoc.Count > 0)
                {
                    foreach (var docModel in TmpDocument.SelectRefDoc)
                    {
                        var model = new DocRefModel
                        {
                            FolderIndex = docModel.FolderIndex,
                            FileName = docModel.FileName,
                            DocumentId = CurrDocument.ActiveDoc.DocumentId,
                            MasterModelid = (int)Session.Instance.GetActiveDgnModel().GetModelId(),
                            MasterModelName = Session.Instance.GetActiveDgnModel().ModelName,
                            RefModelid = (int)eventArgsIn.DgnAttachment.GetDgnModel().GetModelId(),
                            RefModelName = eventArgsIn.DgnAttachment.GetDgnModel().ModelName,
                            ElementId = (long)eventArgsIn.DgnAttachment.GetElementId(),
                            RefType = eventArgsIn.DgnAttachment.NestDepth == 0 ? RefType.WuQianTao : RefType.ShiShiQianTao,
                            Nestdepth = eventArgsIn.DgnAttachment.NestDepth,
                            RefdocId = docModel.DocumentId
                        };
                        CurrDocument.ActiveRefDoc.Add(model);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a selection Modify action once a user id is set. It handles only the first
        /// selected cell element that has tags: it looks up the PIMS record for the file name and
        /// opens the property dialog for it, and it returns after that element, so any later ones
        /// are ignored.
        /// </summary>
        private static void CellEle_DoubleClick(object sender, Bentley.MstnPlatformNET.AddIn.SelectionChangedEventArgs e)
        {
            if (e.Action == Bentley.MstnPlatformNET.AddIn.SelectionChangedEventArgs.ActionKind.Modify && CurrUser.UserId != null)
            {
                Bentley.Interop.MicroStationDGN.Application mstnApp = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
                Bentley.Interop.MicroStationDGN.ElementEnumerator enumerator = mstnApp.ActiveModelReference.GetSelectedElements();
                while (enumerator.MoveNext())
                {
                    Bentley.Interop.MicroStationDGN.Element ele = enumerator.Current;
                    if (ele.IsCellElement() && ele.HasAnyTags)
                    {
                        string fileName = mstnApp.ActiveDesignFile.Name;
                        // Drops the last 5 characters of the file name, for example "A1-001◎.dgn"
                        // becomes "A1-001", to get the index code used for the lookup.
                        fileName = fileName.Remove(fileName.Length - 5, 5);

                        PimsXmlModel docModel = PimsWebReference.PimsService.GetAllDataXml(false).GetItemFromIndexCode(fileName);
                        if (docModel != null)
                        {
                            // Starts the default command before the dialog is shown modally.
                            mstnApp.CommandState.StartDefaultCommand();
                            Dialog.DlgModifyProperty dlg = new Dialog.DlgModifyProperty(ele, docModel);
                            dlg.ShowDialog();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("未找到当前图纸对应的节点！", SysMsg.TYPE_WARNING, MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Set by the constructor, so that static code such as PIMSManagerInit can attach events to
        /// the running add-in instance.
        /// </summary>
        public static Program Addin { get; private set; }
        Program(IntPtr mdlDesc) : base(mdlDesc)
        {
            Addin = this;
        }

        /// <summary>
        /// The platform calls this on load. It returns 0 whether or not the login succeeded.
        /// </summary>
        protected override int Run(string[] commandLine)
        {
            InitProgram();

            return 0;
        }

        /// <summary>
        /// Shows the login dialog and continues only when it returns true. Otherwise it returns
        /// false without attaching any handler or restoring any selection.
        /// </summary>
        public bool InitProgram()
        {
            WindowManager.Register<WinLogin>("WinLogin");
            var result = WindowManager.ShowDialog("WinLogin", new LoginViewModel());
            if (result == true)
            {
                // Restores the last selected folder and project from SysCfgXml, so the tree
                // reopens where the user left it.
                CurrDocument.SelectedFolderId = SysCfgXml.Instance().GetLastSelectedFolder();
                CurrDocument.SelectedProjectId = SysCfgXml.Instance().GetLastSelectedProject();

                Utilities.ComApp.AddModalDialogEventsHandler(new ModalDialogEventHandler());

                // Handlers are added with +=, so each successful call adds one more subscription
                // of each handler.
                UnloadedEvent += PitCMS_UnloadedEvent;
                ReferenceModifiedEvent += PitCMS_ReferenceModifiedEvent;
                ReferenceDetachedEvent += PitCMS_ReferenceDetachedEvent;
                ReferenceAttachedEvent += PitCMS_ReferenceAttachedEvent;
                BeforeNewDesignFileEvent += PitCMS_BeforeNewDesignFileEvent;
                NewDesignFileEvent += PitCMS_NewDesignFileEvent;
                // Stores the engine name separately from the cached properties above, reading it
                // once at login.
                SysInfo._ENGINENAME = Utilities.ComApp.ActiveWorkspace.ConfigurationVariableValue("_ENGINENAME", false);

                NativeCode.Functions.ActiveInputMonitor();
                CallBack.OpenAsReadonlyEvent += OpenAsReadonly;

                // The result is ignored, so a failed PIMS sign-in still leaves InitProgram
                // returning true.
                PIMSManagerInit();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens with the read-only flag, so the open handler does not make the file the active
        /// document.
        /// </summary>
        private void OpenAsReadonly(string fileName)
        {
            Utilities.ComApp.OpenDesignFile(fileName, true);
        }

        /// <summary>
        /// On OK, checks out the selected document and sends a NEWFILE key-in with its quoted local
        /// path, so paths with spaces stay one argument. A failed checkout clears SelectDoc and
        /// sends nothing. On cancel, calls SetRejectCreate and sends the "CREATE DRAWING " key-in.
        /// </summary>
        private void CreateFileDialog()
        {
            var model = new NewDocmentViewModel(null);
            WindowManager.Register<WinNewDocment>("WinNewDocment");
            var result = WindowManager.ShowDialog("WinNewDocment", model);
            if (result == true)
            {
                if (!DocumentOperation.CheckOutFile(false, true, model.SelectedDoc))
                {
                    TmpDocument.SelectDoc = null;
                    return;
                }
                var filePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, model.SelectedDoc);
                Utilities.ComApp.CadInputQueue.SendKeyin(String.Format("NEWFILE \"{0}\"", filePath));
            }
            else
            {
                NativeCode.Functions.SetRejectCreate();
                Utilities.ComApp.CadInputQueue.SendKeyin("CREATE DRAWING ");
            }
        }

        /// <summary>
        /// Does nothing and returns false unless the configuration enables PIMS-DGN. A failed PIMS
        /// sign-in shows a warning and returns false before the selection handler is attached. On
        /// success it adds the MS_RESOLVESCNAMECONFLICTS variable with value "0" and attaches
        /// CellEle_DoubleClick through Program.Addin, which the constructor must already have set.
        /// </summary>
        private static bool PIMSManagerInit()
        {

            if (SysCfgXml.Instance().IsOpenPimsDgn())
            {
                string errMessage = "";
                if (!PimsService.Init(SysCfgXml.Instance().GetAuthservice(),
                                      SysCfgXml.Instance().GetDataservice(),
                                      SysCfgXml.Instance().GetMachineID(),
                                      "2937",
                                      ref errMessage))
                {
                    System.Windows.MessageBox.Show("Pims系统登录失败，Pims-DGN相关功能不可用，请联系管理员！\n" + "原因：" + errMessage,
                                SysMsg.TYPE_WARNING,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                    return false;
                }
                Utilities.ComApp.ActiveWorkspace.AddConfigurationVariable("MS_RESOLVESCNAMECONFLICTS", "0", true);

                Program.Addin.SelectionChangedEvent += new Bentley.MstnPlatformNET.AddIn.SelectionChangedEventHandler(CellEle_DoubleClick);
                return true;
            }
            return false;
        }
    }
}
