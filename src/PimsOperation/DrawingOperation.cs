/*
 * Checks drawing files against their PIMS record, merges a drawing's references into a temporary
 * copy, prints frames to PDF through Print Organizer key-ins, and moves files to and from the PIMS
 * file store. All methods share static state. ShowProgress must run first because it creates
 * OperationResults and _prog. CurrOperationResult must point at the current drawing's result
 * before ValidityCheck, MergeIntoMaster, UploadFile or UploadPDF run, since their failures are
 * written into it. ValidityCheck relies on ScanFrameElements for the frame list, and
 * ProduceAndUploadPDF relies on UploadPDF and UploadFile for the store IDs it saves.
 */
using System.IO;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.Manager;
using NorreNex.Models;
using NorreNex.ViewModel;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.ProgressFrom;
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Windows;
using System.Linq;
using System.Windows.Documents;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using NorreNex.Views;
using ustation;
using ustation.Model;

namespace NorreNex.PimsOperation
{
    internal class DrawingOperation
    {
        /// <summary>
        /// Results keyed by drawing ID. ProduceAndUploadPDF indexes it by PDFInfo.DrawingID, so
        /// every drawing passed there needs an entry here, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static IDictionary<string, OperationResult> OperationResults = null;
        /// <summary>
        /// Reset to true by ShowProgress at the start of each run, together with
        /// ThisOneOperationMsg.
        /// </summary>
        public static bool ThisOneOperation = true;
        /// <summary>
        /// Result record that the check, merge and upload methods write StatusMsg, ErrFrames and
        /// FailOperations into. Callers set it per drawing, and ProduceAndUploadPDF reassigns it
        /// for each PDFInfo.
        /// </summary>
        protected static OperationResult CurrOperationResult = null;
        /// <summary>
        /// Progress view model. CloseProgress checks it for null, but ProduceAndUploadPDF reports
        /// to it directly, so ShowProgress must run before any PDF output.
        /// </summary>
        protected static ProgressFromViewModel _prog = null;

        public static string ThisOneOperationMsg;
        /// <summary>
        /// Starts a run. It discards the results of any earlier run by replacing OperationResults
        /// with an empty dictionary, then shows the progress window bound to a new view model with
        /// total steps.
        /// </summary>
        protected static void ShowProgress(int total = 1)
        {
            ThisOneOperation = true;
            ThisOneOperationMsg = null;
            OperationResults = new Dictionary<string, OperationResult>();
            _prog = new ProgressFromViewModel(total);
            WindowManager.Register<WinProgressForm>("WinProgressForm");
            WindowManager.Show("WinProgressForm", _prog);
        }
        /// <summary>
        /// Finishes the bar at ScheduleValue(1) with a completion message before closing it. It
        /// does nothing if ShowProgress never ran, and it leaves _prog set.
        /// </summary>
        protected static void CloseProgress()
        {
            if (_prog != null)
            {
                _prog.ReportProgress(SysInfo.ScheduleValue(1), "操作完成！");
                _prog.Close();
            }
        }

        /// <summary>
        /// Checks one drawing in a fixed order. It asks PIMS whether the record may be handled for
        /// strDealType, downloads the file and gets a DesignFile for it. Next it scans the frames,
        /// runs the frame-check macro, and compares each frame's tag values with the record. It
        /// returns true and replaces frames only when every frame passes. On false, frames is
        /// untouched and StatusMsg holds the reason.
        /// </summary>
        protected static bool ValidityCheck(String fullName, DocModel selectedDoc, String strDealType, ref IList<FrameModel> frames)
        {
            string strOriginalName = Path.GetFileName(fullName);
            //检查图纸文件是否走审批流程，如果没有走流程是否允许修改
            EnableDealXml aXml = PimsService.EnableDealXml(selectedDoc.PimsDgnInfo.FullNodeID, PIMSApp.CHECK_File, strDealType);
            String msg = "";
            // On failure ShowIsSuccess leaves its text in msg, which becomes StatusMsg at the end
            // of the method.
            if (aXml.ShowIsSuccess(ref msg))
            {
                DesignFile df = null;
                IDictionary<string, string> dicDoucument = new Dictionary<string, string>();
                // If the download fails, the entries it did fill in are still handed to shared
                // memory before returning.
                if (!DownloadHelper.DownloadDocument(selectedDoc, true,false,false,ref dicDoucument))
                {
                    ShareMemLib.SetDownloadedFile(dicDoucument);
                    CurrOperationResult.StatusMsg = "图纸文件下载失败！";
                    return false;
                }
                //图框检查
                if (File.Exists(fullName))
                {
                    // A file in use is accepted only when it is the active design file, which is
                    // then reused instead of opened. In use anywhere else stops the check.
                    if (SysUtils.IsFileInUse(fullName))
                    {
                        if (FormatOperation.MstNet.ActiveDesignFile.FullName.CompareTo(fullName) == 0)
                        {
                            df = FormatOperation.MstNet.ActiveDesignFile;
                        }

                        else if (SysUtils.IsFileInUse(fullName) && FormatOperation.MstNet.ActiveDesignFile.FullName.CompareTo(fullName) != 0)
                        {
                            CurrOperationResult.StatusMsg = "图纸文件已被打开！" + CommonManager.AddHookExePath(strOriginalName);
                            return false;
                        }
                    }
                    else
                    {
                        df = FormatOperation.OpenDesignFileForProgram(fullName, false);
                    }
                }
                else
                {
                    CurrOperationResult.StatusMsg = "找不到图纸文件！";
                    return false;
                }
                // Frames are read from df before the macro runs.
                IList<FrameModel> lstFrame = ScanFrameElements(df);
                FormatOperation.CallMacro("Dgnfilecheck.DgnFileCheckerFrameCheck.igc");
                // df is closed only when it is not the active design file, so a drawing the user
                // has open stays open.
                if (!FormatOperation.MstNet.ActiveDesignFile.FullName.Equals(df.FullName))
                {
                    df.Close();
                }

                string strIndexCode = selectedDoc.PimsDgnInfo.IndexCode;
                string strVersion = selectedDoc.PimsDgnInfo.Version;
                string strMiniCode = selectedDoc.PimsDgnInfo.MiniCode;

                int intSheetCount = lstFrame.Count;
                // A drawing needs at least one frame, and exactly one when a small number
                // (MiniCode) was entered.
                if (intSheetCount == 0)
                {
                    CurrOperationResult.StatusMsg = "图纸文件中无图框！";
                    return false;
                }
                if (intSheetCount > 1 && !string.IsNullOrEmpty(strMiniCode))
                {
                    CurrOperationResult.StatusMsg = "新建时填写了小号的情况下，只允许有一个图框！";
                    return false;
                }

                // With a small number, the last "-" segment is cut first, and then the first three
                // characters are dropped. For example, "ABC12-3-05" becomes "ABC12-3" and then
                // "12-3", which the drawing number tag must equal.
                if (!string.IsNullOrEmpty(strMiniCode))
                {
                    strIndexCode = strIndexCode.Remove(strIndexCode.LastIndexOf('-'));
                }
                //解析序号、图号、版本
                strIndexCode = strIndexCode.Substring(3, strIndexCode.Length - 3);

                // Total pages are padded to two digits and compared as text: 3 frames give "03"
                // and 12 give "12", so a tag reading "3" does not match.
                string strSheetCount = intSheetCount > 9 ? intSheetCount.ToString() : "0" + intSheetCount;
                // Every frame is checked before deciding, so ErrFrames lists every failing frame.
                // Any ErrFrames already on the result also make the check fail.
                foreach (FrameModel frm in lstFrame)
                {
                    ErrorFrame errFrm = new ErrorFrame(frm.FrameName, frm.Sheet);
                    string name = "";
                    string tagName2 = "";
                    foreach (TagModel tagModel in frm.Tags)
                    {                       

                        // TagDesc is the description that ScanFrameElements took from
                        // TagName.KeyValue. Descriptions not listed here are ignored. Scale, unit,
                        // date and stage only need to be non-empty.
                        switch (tagModel.TagDesc)
                        {
                            case "名称1":
                                name = tagModel.TagValue.ToString();
                                break;
                            case "名称2":
                                tagName2 = tagModel.TagValue.ToString();
                                break;
                            // The version serial tag and the version number tag must both equal
                            // the record's version exactly.
                            case "版本序号":
                                if (strVersion != tagModel.TagValue.ToString())
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            case "比例":
                                if (string.IsNullOrEmpty(tagModel.TagValue.ToString()))
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            case "单位":
                                if (string.IsNullOrEmpty(tagModel.TagValue.ToString()))
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            // A project name ending in "工程" loses those two characters before
                            // comparison, so "Alpha工程" must match a tag of "Alpha".
                            case "项目名称":
                                string strProjectName = selectedDoc.PimsDgnInfo.ProjectInfo.Name;
                                if (strProjectName != "" && strProjectName.EndsWith("工程"))
                                {
                                    strProjectName = strProjectName.Remove(strProjectName.Length - 2, 2);
                                }


                                if (strProjectName != tagModel.TagValue.ToString())
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            // The current page is only checked when a small number exists, and it
                            // must then equal the small number as text.
                            case "图纸当前页数":
                                bool invalidCurrPage = false;
                                if (!string.IsNullOrEmpty(strMiniCode) && strMiniCode != tagModel.TagValue.ToString())
                                {
                                    invalidCurrPage = true;
                                }
                                if (invalidCurrPage)
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            case "图纸总页数":
                                // An empty small number requires the padded frame count. A null
                                // small number falls into the empty branch, so no check is made.
                                // Otherwise the numbers are parsed, and small number 2 with tag 5
                                // passes.
                                if (strMiniCode == "" && strSheetCount != tagModel.TagValue.ToString())
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                else if (string.IsNullOrEmpty(strMiniCode))
                                {
                                }
                                else
                                {
                                    // A small number or tag that does not parse is flagged. For
                                    // example, small number "3" with tag "2" is flagged, and any
                                    // total of 1 or less is flagged.
                                    int miniCodePage = 0;
                                    int tagSheetCount = 2;
                                    try
                                    {
                                        miniCodePage = int.Parse(strMiniCode);
                                        tagSheetCount = int.Parse(tagModel.TagValue.ToString());
                                    }
                                    catch
                                    {
                                        tagSheetCount = 0;
                                    }

                                    if (miniCodePage > tagSheetCount || tagSheetCount <= 1)
                                    {
                                        errFrm.ErrTags.Add(tagModel.TagDesc);
                                    }
                                }
                                break;
                            case "日期":
                                if (string.IsNullOrEmpty(tagModel.TagValue.ToString()))
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            // Compared with the index code after trimming, so the tag holds the
                            // code without its first three characters.
                            case "图号":
                                if (strIndexCode != tagModel.TagValue.ToString())
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            case "版本号":
                                if (strVersion != tagModel.TagValue.ToString())
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                            case "阶段":
                                if (String.IsNullOrEmpty(tagModel.TagValue.ToString()))
                                {
                                    errFrm.ErrTags.Add(tagModel.TagDesc);
                                }
                                break;
                        }

                    } //over foreach

                    // At least one of the two name tags must be non-empty. Otherwise the combined
                    // name label is reported.
                    if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(tagName2))
                    {
                        errFrm.ErrTags.Add("名称");
                    }
                    if (errFrm.ErrTags.Count > 0)
                    {
                        CurrOperationResult.ErrFrames.Add(errFrm);
                    }
                }

                if (CurrOperationResult.ErrFrames.Count > 0)
                {
                    CurrOperationResult.StatusMsg = "图框有误！";
                    return false;
                }

                frames = lstFrame;
                return true;
            }
            CurrOperationResult.StatusMsg = msg;
            return false;

        }

        /// <summary>
        /// Scans the default model for cell headers and shared cells. A visible cell counts as a
        /// frame once its sub-elements include both a shared cell whose name starts with "A" and
        /// one whose name does not. The "A" cell supplies the frame name, scale, range and tags.
        /// The other supplies the origin and the review table name. Cells lacking either one are
        /// left out, and frames keep scan order.
        /// </summary>
        public static IList<FrameModel> ScanFrameElements(DesignFile designFile)
        {
            // Frame IDs already returned, so the same cell is never added twice.
            IDictionary<long, string> dicExistedFrames = new Dictionary<long, string>();
            IList<FrameModel> frameModelList = new List<FrameModel>();
            FrameModel frameModel = null;
            TagModel tagModel = null;
            bool existsDefFrame = false;
            bool existsAuxFrame = false;

            ModelReference defaultModelReference = designFile.DefaultModelReference;
            ElementScanCriteria elementScanCriteria = new ElementScanCriteriaClass();
            elementScanCriteria.ExcludeAllTypes();

            //图纸上的大图框为Cell类型，小图框为shareCell类型
            elementScanCriteria.IncludeType(MsdElementType.CellHeader);
            elementScanCriteria.IncludeType(MsdElementType.SharedCell);

            ElementEnumerator eleColl = defaultModelReference.Scan(elementScanCriteria);
            while (eleColl.MoveNext())
            {
                if (eleColl.Current.IsCellElement())
                {
                    // Hidden cells are skipped even when they would form a complete frame.
                    if (eleColl.Current.IsHidden) //图框隐藏时跳过
                    {
                        continue;
                    }
                    CellElement frameElement = eleColl.Current.AsCellElement();
                    if (!dicExistedFrames.ContainsKey(frameElement.ID64))
                    {
                        existsDefFrame = false;
                        existsAuxFrame = false;
                        frameModel = new FrameModel();

                        ElementEnumerator subEle = frameElement.GetSubElements();                       

                        while (subEle.MoveNext())
                        {
                            // Only the first "A" shared cell in a cell is used, because
                            // existsDefFrame stays set until the next cell.
                            if (subEle.Current.IsSharedCellElement() && subEle.Current.AsSharedCellElement().Name.StartsWith("A") && !existsDefFrame)
                            {
                                existsDefFrame = true;
                                // The scale defaults to 1 when the data block cannot be read. For
                                // example, block[0] on an empty array throws, and the catch keeps
                                // the default.
                                DataBlock[] block = frameElement.GetUserAttributeData(PIMSApp.Scale_DataBlockID);
                                double dbBlockScale = 1;
                                //解析原始图框以方便图纸数据转换
                                try
                                {
                                    block[0].CopyDouble(ref dbBlockScale, false);
                                }
                                catch
                                {
                                }
                                frameModel.OriginalScale = dbBlockScale;
                                frameModel.FrameName = subEle.Current.AsSharedCellElement().Name;
                                frameModel.Range = frameElement.Range;                       
                                // Tags are taken from the outer cell, not the shared cell.
                                // Definition names are upper-cased and kept only when
                                // TagName.KeyValue has that key. The SHEET tag also fills
                                // frameModel.Sheet, which ErrorFrame uses.
                                foreach (TagElement tag in frameElement.GetTags())
                                {
                                    string sheetKey = tag.TagDefinitionName.ToUpper();               
                                    if (TagName.KeyValue.ContainsKey(sheetKey))
                                    { 
                                        if (sheetKey == "SHEET")
                                        { 
                                            frameModel.Sheet = tag.Value.ToString();
                                        }
                                        tagModel = new TagModel();
                                        tagModel.TagName = sheetKey;
                                        tagModel.TagValue = tag.Value.ToString();
                                        tagModel.TagDesc = TagName.KeyValue[sheetKey];
                                        frameModel.Tags.Add(tagModel);
                                    }
                                }                                
                            }
                            if (subEle.Current.IsSharedCellElement() && !subEle.Current.AsSharedCellElement().Name.StartsWith("A") && !existsAuxFrame)
                            {
                                existsAuxFrame = true;
                                frameModel.OriginalPoint = subEle.Current.AsSharedCellElement().Origin;
                                frameModel.ReviewTableName = subEle.Current.AsSharedCellElement().Name;                              
                            }
                            // The frame is added as soon as both parts are seen. The break stops
                            // reading further sub-elements of that cell.
                            if (existsDefFrame && existsAuxFrame)
                            {
                                frameModelList.Add(frameModel);
                                dicExistedFrames.Add(frameElement.ID64, "");
                                break;
                            }
                        }
                    }
                }
            }

            return frameModelList;

        }

        /// <summary>
        /// Deletes tag elements from the two named tag sets whose definition names are in the list
        /// below. Any exception ends the scan silently, so removals made before it stay done.
        /// MergeIntoMaster calls it only for the Substation engine.
        /// </summary>
        private static void RemoveHideElement(DesignFile designFile)
        {
            try
            {
                ModelReference defaultModelReference = designFile.DefaultModelReference;
                ElementScanCriteria elementScanCriteria = new ElementScanCriteriaClass();
                elementScanCriteria.ExcludeAllTypes();

                //要删除的文本元素标记为TagElement类型
                elementScanCriteria.IncludeType(MsdElementType.Tag);

                ElementEnumerator eleColl = defaultModelReference.Scan(elementScanCriteria);
                while (eleColl.MoveNext())
                {
                    if (eleColl.Current.IsTagElement())
                    {
                        TagElement tagEle = eleColl.Current.AsTagElement();
                        if (tagEle.TagSetName.CompareTo("SIG6A") == 0 || tagEle.TagSetName.CompareTo("2D-RLS-L-1") == 0)
                        {
                            string strDef = tagEle.TagDefinitionName;
                            switch (strDef)
                            {
                                case "DeviceID1":
                                case "DeviceID2":
                                case "DeviceID3":
                                case "text_001"://10kV户内
                                case "text_002":
                                case "text_003":
                                case "text_004":
                                case "text_005":
                                    defaultModelReference.RemoveElement(eleColl.Current);
                                    break;
                            }
                        }

                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        ///  合并图纸
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="strMegerName">合并后的图纸文件名称</param>
        /// <returns>是否合并成功</returns>
        protected static bool MergeIntoMaster(string fullName,ref string strMegerName)
        {
            // Saves the active file and copies fullName into PATH_DGNTMP, overwriting an older
            // copy. It opens the copy, merges all references into it through queued key-ins, saves
            // it and reopens the original. The original file itself is never merged.
            try
            {
                Utilities.ComApp.ActiveDesignFile.Save();
                // Takes the name after the last backslash: "D:\work\◎X-01.dgn" gives "◎X-01.dgn",
                // and the merged copy becomes PATH_DGNTMP + "X-01.dgn".
                string strFileName = fullName.Substring(fullName.LastIndexOf('\\') + 1);

                //影响DGN合并到master文件时出现白块，为了不影响到实际上传到服务器的图纸所以新创建一个临时图纸保存在本地
                if (!Directory.Exists(SysInfo.PATH_DGNTMP))
                {
                    Directory.CreateDirectory(SysInfo.PATH_DGNTMP);
                }
                // PATH_DGNTMP is joined without a separator, so it must end with one.
                string strTmpFileName = SysInfo.PATH_DGNTMP + strFileName;
                File.Copy(fullName, strTmpFileName, true);

                TmpDocument.IsPimsDgnOpr = true;                
                DesignFile df = Utilities.ComApp.OpenDesignFile(strTmpFileName, false, MsdV7Action.msdV7ActionAskUser);
                if (df != null)
                {
                    df.Views[1].IsOpen = true;

                    Utilities.ComApp.CadInputQueue.SendKeyin("mdl load ref");//图纸中添加了参考图时，如果不执行此命令，执行reference merge all时会直接跳到master文件中的内容
                    Utilities.ComApp.CadInputQueue.SendKeyin("REFERENCE MERGE");
                    Utilities.ComApp.CadInputQueue.SendKeyin("ACCUDRAW BUMP TOOLSETTING 1");

                    // These preferences are set before "reference merge all" is queued, so the
                    // merge runs without prompts.
                    Utilities.ComApp.SetCExpressionValue("refUserPrefInfo.capture3dGraphics", -1, "REF");//去掉警告弹出框
                    Utilities.ComApp.SetCExpressionValue("refUserPrefInfo.userFlags.skipWarningMergeToMaster", 1, "REF");
                    Utilities.ComApp.CadInputQueue.SendKeyin("reference merge all");

                    if (SysInfo._ENGINENAME == "Substation")
                    {
                        RemoveHideElement(df);
                    }

                    df.Save();
                    TmpDocument.IsPimsDgnOpr = true;

                    // The original drawing is reopened before strMegerName is returned to the
                    // caller.
                    Utilities.ComApp.OpenDesignFile(fullName, false, MsdV7Action.msdV7ActionAskUser);
                    strFileName = strFileName.Replace("◎", string.Empty);
                    strMegerName = SysInfo.PATH_DGNTMP + strFileName;
                    File.Copy(strTmpFileName, strMegerName, true);

                    return true;
                }                
            }
            catch (Exception ex)
            {
                CurrOperationResult.StatusMsg = "合并图纸文件失败," + ex.Message;
            }

            // A message set by the catch is kept. Otherwise, for example when OpenDesignFile
            // returns null, a generic merge failure is recorded.
            CurrOperationResult.StatusMsg = (CurrOperationResult.StatusMsg == null || CurrOperationResult.StatusMsg == "") ? "合并图纸文件失败！" : CurrOperationResult.StatusMsg;
            return false;
        }

        /// <summary>
        /// Runs in two phases. First it queues Print Organizer key-ins that print every drawing
        /// into PATH_PDFTMP. Then, for each drawing, it copies each PDF to SavePath, uploads it and
        /// saves the record in PIMS. Progress with baseVal 1 and 4 drawings goes 0.15 to 0.6 in the
        /// first phase, then 0.7 to 1.0. With baseVal 0.5 it goes from 0.5 to 0.8, then up to 1.0.
        /// </summary>
        public static void ProduceAndUploadPDF(List<PDFInfo> pdfInfos, bool isSignOrPDF, double baseVal)
        {
          
                // An empty list returns before any key-in is sent or any directory is created.
                if (pdfInfos.Count < 1)
                {
                    return;
                }
                int total = pdfInfos.Count;
                int index = 0;
                Directory.CreateDirectory(SysInfo.PATH_PDFTMP);

           // Errors while queuing print key-ins are swallowed. Missing PDFs then show up in the
           // second phase as per-drawing failures.
           try
            {
                Utilities.ComApp.CadInputQueue.SendKeyin("mdl load bentley.printorganizer.dll");
                Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER NEW");
                Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER PRINTERDRIVER " + SysUtils.InstallPath + @"pltcfg\PIMSDgnCePdf.pltcfg");

                foreach (PDFInfo pi in pdfInfos)
                {
                    index++;
                    _prog.ReportProgress(SysInfo.ScheduleValue((double)index / total * 0.6 * baseVal + (1 - baseVal)));

                    // With several print infos, signing mode adds each frame's own file with its
                    // frame type. PDF mode adds the source file as A0 once per print info. A
                    // single print info adds the source file with its frame type.
                    foreach (PrintInfo prInfo in pi.PrintInfos)
                    {
                        if (pi.PrintInfos.Count > 1)
                        {
                            if (isSignOrPDF)
                                Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER ADD FILE " + prInfo.strFilePath + " " + SysUtils.AnalyzeFrameType(prInfo.strFrameName));
                            else
                                Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER ADD FILE " + pi.SourceFile + " " + SysUtils.AnalyzeFrameType("A0"));

                        }
                        else
                        {
                            Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER ADD FILE " + pi.SourceFile + " " + SysUtils.AnalyzeFrameType(prInfo.strFrameName));
                            break;
                        }
                    }                    
                }
                // Print jobs are submitted separately into PATH_PDFTMP, named by the source file
                // name template. The second phase looks for each PDF at PATH_PDFTMP plus its
                // strPdfName.
                Utilities.ComApp.CadInputQueue.SendKeyin("PRINTORGANIZER SUBMITAS SEPARATE");
                string fileNameExpress = @"";

                //生成PDF文件到临时目录
                fileNameExpress = "PRINTORGANIZER PrintDestination ";
                fileNameExpress = fileNameExpress + SysInfo.PATH_PDFTMP;
                Utilities.ComApp.CadInputQueue.SendKeyin(fileNameExpress);

                Utilities.ComApp.CadInputQueue.SendKeyin("printorganizer outputfilename <source file name>");
                Utilities.ComApp.CadInputQueue.SendKeyin("PrintOrganizer Print All");
            }
            catch
            {
            }

            index = 0;

            foreach (PDFInfo pi in pdfInfos)
            {
                index++;

                _prog.ReportProgress(SysInfo.ScheduleValue((double)index / total * (baseVal * 0.4) + (1 - baseVal * 0.4)));

                // Switches the shared result, so copy and upload failures are recorded against
                // this drawing.
                CurrOperationResult = OperationResults[pi.DrawingID];
                string fsID = "";
                string fileFsID = "";
                string arrFileFsID = "";
                string strPdfName = "";
                string strPdfFullName = "";
                foreach (PrintInfo printInfo in pi.PrintInfos)
                {
                    strPdfName = printInfo.strPdfName.Replace("◎", string.Empty);
                    strPdfFullName = pi.SavePath + @"\" + strPdfName;

                    // Any existing target is deleted before the copy. A missing or locked PDF
                    // records a failure and skips the upload for that print info.
                    try
                    {
                        File.Delete(strPdfFullName);
                        File.Copy(SysInfo.PATH_PDFTMP + printInfo.strPdfName, strPdfFullName, true);
                    }
                    catch
                    {
                        CurrOperationResult.FailOperations.Add(new FailOperation(strPdfName, "未找到或被占用！"));
                        continue;
                    }

                    // UploadPDF runs first. Only after it succeeds, and only for drawings with
                    // several print infos, is the frame's file uploaded and its ID added with a
                    // "◎" separator. UploadPDF appends to fsID, so two PDFs with IDs "a" and "b"
                    // leave "ab".
                    if (DrawingOperation.UploadPDF(strPdfFullName, ref fsID) && pi.PrintInfos.Count > 1 && UploadFile(printInfo.strFilePath, out fileFsID))
                    {
                        arrFileFsID += fileFsID + "◎";
                    }
                }

                // The record is saved only when this result holds no failures, including any that
                // were already on it.
                if (CurrOperationResult.FailOperations.Count <= 0)
                {
                    if (isSignOrPDF)  //签章出图
                    {
                        string fileID = pi.SourceFileStoreID;
                        // The trailing separator is removed, so "id1◎id2◎" becomes "id1◎id2" and
                        // replaces the source file's store ID.
                        if (arrFileFsID.Length > 0)
                        {
                            arrFileFsID = arrFileFsID.Remove(arrFileFsID.Length - 1, 1);
                            fileID = arrFileFsID;
                        }
                        PimsService.SaveProductFile(pi.DrawingID, fsID, pi.Pdfxml, fileID);
                    }
                    else//输出PDF
                        PimsService.SavePDF(pi.DrawingID, fsID, pi.Pdfxml);
                }
                else
                {
                    CurrOperationResult.StatusMsg = "生成PDF文件失败！";
                }
            }


            // The temporary PDF folder is removed recursively only after every drawing has been
            // handled.
            if (Directory.Exists(SysInfo.PATH_PDFTMP))//保存完临时文件后删除
            {
                Directory.Delete(SysInfo.PATH_PDFTMP, true);
            }
           
           
        }

        /// <summary>
        /// Sends a file to the store. A file no larger than the 5242880-byte buffer goes in one
        /// SaveFile call. A larger file sends its first block through SaveFile with the full
        /// length, then appends each later block to the returned ID. On failure it records the
        /// error on CurrOperationResult and returns false.
        /// </summary>
        public static bool UploadFile(string fullName, out string fileStoreID)
        {
            fileStoreID = "";
            //临时文件命名规则改为带 ◎ 的文件名的 与pdf和tif 一致。
            string strFileName = fullName.Substring(fullName.LastIndexOf('\\') + 1);
            strFileName = strFileName.Replace("◎", string.Empty);

            // Opened outside the try, so a file that cannot be opened throws to the caller instead
            // of being recorded as a failure.
            FileStream fs = new FileInfo(fullName).OpenRead();
            try
            {
                byte[] bufferBag = new byte[5242880];

                if (fs.Length <= bufferBag.Length)
                {
                    byte[] displayBuffers = new byte[fs.Length];
                    fs.Read(displayBuffers, 0, (int)fs.Length);
                    fileStoreID = PimsService.SaveFile(strFileName, displayBuffers, fs.Length);
                }
                else
                {
                    int rByteSize;
                    // Block sizes for a 12000000-byte file are 5242880, 5242880 and 1514240.
                    // Trimming the last block means only the bytes read are sent.
                    while ((rByteSize = fs.Read(bufferBag, 0, bufferBag.Length)) != 0)
                    {
                        // 末段不足一块时只发送读到的字节
                        if (rByteSize < bufferBag.Length)
                        {
                            Array.Resize(ref bufferBag, rByteSize);
                        }

                        if (fileStoreID == "")
                        {
                            fileStoreID = PimsService.SaveFile(strFileName, bufferBag, fs.Length);
                        }
                        else
                        {
                            PimsService.AppendFile(fileStoreID, bufferBag);
                        }
                    }
                }
            }
            catch
            {
                CurrOperationResult.StatusMsg = "上传图纸文件失败！";
                CurrOperationResult.FailOperations.Add(new FailOperation(strFileName, "上传失败！"));
                fs.Close();
                return false;
            }
            fs.Close();
            return true;
        }

        /// <summary>
        /// Works like UploadFile, but a missing or empty path returns false without recording
        /// anything. The store ID is appended to fileStoreID rather than replacing it.
        /// </summary>
        public static bool UploadPDF(string pdfName, ref string fileStoreID)
        {
            if (string.IsNullOrEmpty(pdfName) || !File.Exists(pdfName))
            {
                return false;
            }
            //临时文件命名规则改为带 ◎ 的文件名的 与pdf和tif 一致。
            string strFileName = pdfName.Substring(pdfName.LastIndexOf('\\') + 1);
            strFileName = strFileName.Replace("◎", string.Empty);
            FileStream fs = new FileInfo(pdfName).OpenRead();
            try
            {
                string strFileID = "";
                byte[] bufferBag = new byte[5242880]; 
                // The split matches UploadFile: a file longer than one block is sent as SaveFile
                // followed by AppendFile calls. Any other file is sent in a single call.
                if (fs.Length > bufferBag.Length)
                {
                    int rByteSize;
                    while ((rByteSize = fs.Read(bufferBag, 0, bufferBag.Length)) != 0)
                    {
                        // 末段不足一块时只发送读到的字节
                        if (rByteSize < bufferBag.Length)
                        {
                            Array.Resize(ref bufferBag, rByteSize);
                        }
                        if (strFileID == "")
                        {
                            strFileID = PimsService.SaveFile(strFileName, bufferBag, fs.Length);
                        }
                        else
                        {
                            PimsService.AppendFile(strFileID, bufferBag);
                        }
                    }

                    fileStoreID += strFileID;
                }
                else
                {
                    byte[] displayBuffers = new byte[fs.Length];
                    fs.Read(displayBuffers, 0, (int)fs.Length);
                    strFileID = PimsService.SaveFile(strFileName, displayBuffers, fs.Length);
                    fileStoreID += strFileID;
                }
            }
            catch
            {
                CurrOperationResult.StatusMsg = "上传PDF文件失败！";
                CurrOperationResult.FailOperations.Add(new FailOperation(strFileName, "上传失败！"));
                fs.Close();
                return false;
            }
            fs.Close();

            

            return true;
        }

        /// <summary>
        /// Writes a stored file to savePath. With isOverride the old file is deleted first. Without
        /// it, an existing file is left as it is and nothing is downloaded.
        /// </summary>
        public static void DownloadFile(string fileStoreID, string savePath, bool isOverride)
        {
            if (string.IsNullOrEmpty(fileStoreID))
            {
                return;
            }
            if (isOverride)
            {
                File.Delete(savePath);
            }
            else if (!isOverride && File.Exists(savePath))
            {
                return;
            }

            int fileSize = PimsService.GetFileSize(fileStoreID);

            // The whole file is fetched in one call from offset 0. A size of zero or less writes
            // nothing, so with isOverride the old file is simply gone.
            if (fileSize > 0)
            {
                byte[] downBuffers = PimsService.GetFileBytes(fileStoreID, 0, fileSize);
                // FileMode.Create truncates or creates savePath before writing.
                FileStream downStream = new FileStream(savePath, FileMode.Create);
                BinaryWriter downWriter = new BinaryWriter(downStream);
                downWriter.Write(downBuffers, 0, downBuffers.Length);
                downWriter.Close();
                downStream.Close();
            }

        }

    }
}
