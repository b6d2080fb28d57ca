/*
 * Signs PIMS drawings. For each document it asks the PIMS service whether signing is allowed,
 * downloads the DGN, and splits it into one file per drawing frame. It then saves each signer
 * role's picture as a JPEG in a temporary folder, inserts those pictures into every frame file,
 * and generates and uploads PDFs. The methods share static state from DrawingOperation: _prog for
 * progress, CurrOperationResult for the document being processed, OperationResults keyed by PIMS
 * ID, and ThisOneOperation with its message when an exception ends the run. The public
 * ShowProgress overloads open the progress display before signing and close it afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using NativeCode;
using NorreNex.ViewModel.Model;
using NorreNex.XmlHelper;

namespace NorreNex.PimsOperation
{
    class SignManager : DrawingOperation
    {
        #region Private Methods

        /// <summary>
        /// 切割图框并保存到本地
        /// </summary>
        /// <param name="designFile"></param>
        /// <param name="frames"></param>
        /// <returns></returns>
        private static bool SplitCellFromFile(DesignFile designFile, ref IList<FrameModel> frames)
        {
            // 按图框元素切割图纸
            IList<FrameModel> v_Frames = ScanFrameElements(designFile);
            // The frames come from ScanFrameElements on the open source file; the count decides
            // whether the file is split.
            int v_FrameCount = v_Frames.Count;

            // With no frames the method returns false and leaves the caller's list unchanged, so
            // callers skip signing and PDF creation for that document.
            if (v_FrameCount < 1) // 图纸内无图框
            {
                return false;
            }
            // With one frame the source file itself is signed and no copy is made; Sheet is not
            // assigned on this path.
            if (v_FrameCount == 1) //如果文件里只有1个图框，则不需要切割文件
            {
                v_Frames[0].FileFullName = designFile.FullName;
                frames = v_Frames;
                return true;
            }

            // Frame files are written into the source file's own folder.
            string folderPath = designFile.Path + "\\"; //保存文件夹
            // Each frame file is created from this seed file, so it starts with the seed's
            // settings rather than the source file's.
            string seedFilePath = PIMSApp.GetSeedFileFullPath();
            string pageNumber = "";
            IList<string> v_Pages = new List<string>();

            foreach (FrameModel v_Frame in v_Frames)
            {
                Point3d rangeHigh = v_Frame.Range.High;
                Point3d rangeLow = v_Frame.Range.Low;
                pageNumber = "";
                // The page number is taken from the first tag whose description matches; if no tag
                // matches, pageNumber stays empty.
                foreach (TagModel tag in v_Frame.Tags)
                {
                    if (tag.TagDesc == "图纸当前页数")
                    {
                        pageNumber = tag.TagValue;
                        break;
                    }
                }
                // 页码缺失或与前面的图框重复时加上图框序号，各图框各有文件；PDFInfo 按 Sheet 取同一名字
                if (v_Pages.Contains(pageNumber))
                {
                    // The suffix is one more than the number of frames handled so far. For pages
                    // "3", "3" the second frame becomes "3_2", because v_Pages holds one entry at
                    // that point. A first empty page is not yet in the list, so it stays "".
                    pageNumber += "_" + (v_Pages.Count + 1);
                }
                // Every page string is recorded, including suffixed ones, so later duplicates are
                // compared against the final names.
                v_Pages.Add(pageNumber);
                v_Frame.Sheet = pageNumber;

                // 四个点围成的面就是fence
                Point3d[] pts = new Point3d[4];
                // The corners go high-high, high-X/low-Y, low-low, low-X/high-Y, forming a closed
                // rectangle around the frame's range; Z is flattened to 0 so the fence is planar.
                pts[0].X = rangeHigh.X;
                pts[0].Y = rangeHigh.Y;
                pts[0].Z = 0;
                pts[1].X = rangeHigh.X;
                pts[1].Y = rangeLow.Y;
                pts[1].Z = 0;
                pts[2].X = rangeLow.X;
                pts[2].Y = rangeLow.Y;
                pts[2].Z = 0;
                pts[3].X = rangeLow.X;
                pts[3].Y = rangeHigh.Y;
                pts[3].Z = 0;

                string fileName = designFile.Name;
                // PIMS drawing files are named "<index code>◎.dgn", so the last five characters
                // "◎.dgn" are removed; a shorter name throws here.
                fileName = fileName.Remove(fileName.Length - 5, 5); // 移除◎.dgn
                // Frame files land beside the source file as name-page.dgn, e.g. A01◎.dgn with page
                // 3 gives A01-3.dgn; a repeated or missing page gets the frame's ordinal, e.g.
                // A01-3_2.dgn.
                fileName = string.Format(@"{0}{1}-{2}.dgn", folderPath, fileName, pageNumber);

                // 创建新图纸
                DesignFile pimsFile = Utilities.ComApp.CreateDesignFile(seedFilePath, fileName, false);
                // The handle returned by CreateDesignFile is replaced by opening the same file for
                // program access; Save and Close below act on this second handle.
                pimsFile = Utilities.ComApp.OpenDesignFileForProgram(fileName, false);

                // 定义切割范围
                designFile.Fence.DefineFromModelPoints(1, ref pts);

                // 设置复制选项
                CopyContext copyCtx = new CopyContextClass();
                // With AddElementToModel set, each copied element is added to the target model
                // rather than only copied in memory.
                copyCtx.AddElementToModel = true;

                // 复制图元
                ElementEnumerator clip = designFile.Fence.GetContents(false, false);
                // Tag elements are skipped here, because tags in the frame's range are copied by
                // the range scan below; copying them in both loops would duplicate them.
                while (clip.MoveNext())
                {
                    if (!clip.Current.IsTagElement())
                    {
                        Element element = clip.Current;
                        if (element != null)
                        {
                            pimsFile.DefaultModelReference.CopyElement(element, copyCtx);
                        }
                    }
                }

                // The scan is limited to tag elements whose range lies inside the frame's low and
                // high corners.
                ElementScanCriteria v_Sc = new ElementScanCriteriaClass();
                v_Sc.ExcludeAllTypes();
                v_Sc.IncludeType(MsdElementType.Tag);
                Bentley.Interop.MicroStationDGN.Range3d v_IncludeRange;
                v_IncludeRange.Low = rangeLow;
                v_IncludeRange.High = rangeHigh;
                v_Sc.IncludeOnlyWithinRange(ref v_IncludeRange);
                ElementEnumerator EltCollection = designFile.DefaultModelReference.Scan(v_Sc);
                while (EltCollection.MoveNext())
                {
                    if (EltCollection.Current.IsTagElement())
                    {
                        TagElement v_Tag = EltCollection.Current.AsTagElement();
                        if (v_Tag != null)
                        {
                            pimsFile.DefaultModelReference.CopyElement(v_Tag, copyCtx);
                        }
                    }
                }
                // Each frame file is saved and closed before the next frame is created.
                pimsFile.Save();
                pimsFile.Close();

                // The signing loop later opens each frame through this path.
                v_Frame.FileFullName = fileName;
            }

            frames = v_Frames;

            return true;
        }


        /// <summary>
        /// 将图片二进制流保存为.JPEG文件
        /// </summary>
        /// <param name="binaryStreams"></param>
        /// <param name="index"></param>
        private static bool saveImageFromStreams(byte[] binaryStreams, int index)
        {
            // A null stream yields false, so the caller does not record that role and no signature
            // is placed for it. Data that is not a valid image makes Image.FromStream throw
            // instead.
            if (binaryStreams == null)
            {
                return false;
            }

            using (MemoryStream Img = new MemoryStream(binaryStreams))
            using (Image v_Image = Image.FromStream(Img))
            {
                // The file name depends only on index, so a picture from an earlier document with
                // the same index is overwritten; doSign reads the file back by the same name.
                v_Image.Save(SysInfo.PATH_SIGNIMAGETMP + @"SignImg" + index + ".JPEG", System.Drawing.Imaging.ImageFormat.Jpeg);
            }

            return true;
        }

        /// <summary>
        /// 在指定位置签名
        /// </summary>
        private static void doSign(int index, Point3d point, double scale, string sheetID, string gwType, double width, double height)
        {
            // A position of exactly (0, 0) is treated as no signing position, and nothing is
            // inserted.
            if (point.X == 0 && point.Y == 0)
            {
                return;
            }
            // SetPrecisionScale adjusts both the point and the scale by reference, and the insert
            // uses the adjusted values.
            SysUtils.SetPrecisionScale(ref point, ref scale);

            // The picture path must match the one built in saveImageFromStreams, or the insert
            // refers to a file that does not exist.
            Functions.InsertSignPic(SysInfo.PATH_SIGNIMAGETMP + @"SignImg" + index + ".JPEG", "签署", new ADPoint3d(point.X, point.Y, point.Z), scale, width, height);
        }

        /// <summary>
        /// 显示进度，单文件签名
        /// </summary>
        /// <param name="selectedDoc"></param>
        public static void ShowProgress(DocModel selectedDoc)
        {
            // The progress display is sized for one document.
            ShowProgress(1);
            SignSingle(selectedDoc);
            CloseProgress();
        }

        /// <summary>
        /// 显示进度条，多文件签名
        /// </summary>
        /// <param name="checkedNodes"></param>
        public static void ShowProgress(IList<DocModel> checkedNodes)
        {
            // The progress display is sized by the document count. SignMultiple catches its own
            // exceptions, so CloseProgress is reached after a failure inside it.
            ShowProgress(checkedNodes.Count);

            SignMultiple(checkedNodes);

            CloseProgress();
        }

        #endregion

        #region Operation

        /// <summary>
        /// 单文件签名，直接下载文件进行签名
        /// </summary>
        private static void SignSingle(DocModel selectedDoc)
        {
            try
            {
                string v_PimsFullID = selectedDoc.PimsDgnInfo.FullNodeID;
                string v_PimsID = selectedDoc.PimsDgnInfo.ID;
                string v_IndexCode = selectedDoc.PimsDgnInfo.IndexCode;

                // A new result is registered under the PIMS ID; later status messages for this
                // document are written to it.
                CurrOperationResult = new OperationResult(v_IndexCode);
                OperationResults.Add(v_PimsID, CurrOperationResult);

                // 签名校验
                _prog.ReportProgress(0, "正在校验签名流程...", 1);
                // The service decides whether this document may be signed. On failure its message
                // becomes the document's status, and nothing is downloaded.
                PimsXmlHelper v_PimsRes = PimsService.EnableDealXml(v_PimsFullID, PIMSApp.CHECK_File, PIMSApp.CHECK_GenSign);
                string v_StatusMsg = null;
                if (v_PimsRes.ShowIsSuccess(ref v_StatusMsg))
                {
                    // Progress fractions here cover the whole bar because only one document is
                    // processed.
                    _prog.ReportProgress(SysInfo.ScheduleValue(0.1), "正在下载图纸文件...", 1);
                    string v_FullPath;
                    v_FullPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, selectedDoc.FolderIndex, 0, selectedDoc.FileName);

                    string v_FolderPath = Path.GetDirectoryName(v_FullPath) + @"\";

                    string v_FileStoreID = selectedDoc.PimsDgnInfo.FileStoreID;
                    // A local copy that is open elsewhere stops the process with a status message;
                    // nothing is downloaded or signed.
                    if (File.Exists(v_FullPath) && SysUtils.IsFileInUse(v_FullPath))
                    {
                        CurrOperationResult.StatusMsg = "图纸文件被打开或被占用！";
                    }
                    else
                    {
                        string v_State = selectedDoc.PimsDgnInfo.State;
                        IDictionary<string, string> dic = new Dictionary<string, string>();
                        // Documents in the print-back or print-audit state are fetched through
                        // DownloadHelper, which fills dic itself. Other documents are downloaded
                        // by file store ID, and the mapping is added by hand.
                        if ((v_State.Equals(PIMSApp.FILESTATE_PRINTBACK)) || (v_State.Equals(PIMSApp.FILESTATE_PRINTAUDIT)))
                        {
                            if (DownloadHelper.DownloadDocument(selectedDoc, true, false, false, ref dic) == false)
                            {
                                CurrOperationResult.StatusMsg = "图纸文件下载失败！";
                                return;
                            }
                        }
                        else
                        {
                            DrawingOperation.DownloadFile(v_FileStoreID, v_FullPath, true);
                            dic.Add(v_FileStoreID, v_FullPath);
                        }
                        // The file store ID to local path mapping is handed to ShareMemLib after
                        // either download path.
                        ShareMemLib.SetDownloadedFile(dic);

                        _prog.ReportProgress(SysInfo.ScheduleValue(0.2), "正在读取图框内容...", 1);

                        // The flag is set before every OpenDesignFile call in this method,
                        // including the per-frame opens below.
                        TmpDocument.IsPimsDgnOpr = true;

                        DesignFile v_DesignFile = Utilities.ComApp.OpenDesignFile(v_FullPath, false);
                        IList<FrameModel> v_Frames = new List<FrameModel>();
                        // When splitting fails because the file has no frame, the remaining steps
                        // are skipped and no status message is set.
                        if (SplitCellFromFile(v_DesignFile, ref v_Frames))
                        {
                            List<PDFInfo> v_PDFInfos = new List<PDFInfo>();
                            PDFInfo v_PDFInfo = new PDFInfo(v_Frames, v_FolderPath, v_IndexCode,
                                selectedDoc.PimsDgnInfo.ProjectInfo.Name, v_PimsID, v_FileStoreID, v_FullPath, true);
                            v_PDFInfos.Add(v_PDFInfo);

                            // 下载签名图片
                            _prog.ReportProgress(SysInfo.ScheduleValue(0.3), "正在下载签名图片...", 1);
                            Directory.CreateDirectory(SysInfo.PATH_SIGNIMAGETMP);

                            SheetReviewCfgXml v_StampModel_Rep = new SheetReviewCfgXml();
                            string v_SheetID2 = selectedDoc.PimsDgnInfo.ID;
                            int v_index = 0;
                            IDictionary<int, String> dicSignImages = new Dictionary<int, string>();
                            foreach (String GWType in GW.List)
                            {
                                // The role's position in GW.List becomes the picture's index and
                                // file name suffix.
                                v_index = GW.List.IndexOf(GWType);
                                // A role's picture is fetched only when the service reports that
                                // one exists; roles without a saved picture get no entry and no
                                // signature.
                                if (PimsService.GetSignPicLengthXml(v_SheetID2, GWType).GetSignImgLength())
                                {
                                    if (saveImageFromStreams(PimsService.GetSignPic(v_SheetID2, GWType), v_index))
                                    {
                                        dicSignImages.Add(v_index, GWType);
                                    }
                                }
                            }

                            // 签名
                            _prog.ReportProgress(SysInfo.ScheduleValue(0.5), "正在签名...", 1);

                            foreach (FrameModel v_Frame in v_Frames)
                            {
                                // SetFrameParam recomputes the signer positions (DicPeople),
                                // Scale, CellWidth and CellHeight from this frame's scale, origin
                                // and review table. It must run before the insert loop for each
                                // frame.
                                v_StampModel_Rep.SetFrameParam(v_Frame.OriginalScale, v_Frame.OriginalPoint, v_Frame.ReviewTableName);

                                TmpDocument.IsPimsDgnOpr = true;
                                // doSign receives no file, so the frame file is opened here,
                                // before its pictures are inserted.
                                v_DesignFile = Utilities.ComApp.OpenDesignFile(v_Frame.FileFullName, false);
                                // The precision is switched for the inserts and restored by
                                // SetPrimaryPrecision before the save.
                                SysUtils.SetPrecision_TenthousandPerMeter();

                                foreach (KeyValuePair<int, string> V_StampInfos in dicSignImages)
                                {
                                    // The key selects the saved picture file, and the role name
                                    // looks up that signer's position for the current frame.
                                    doSign(V_StampInfos.Key, v_StampModel_Rep.DicPeople[V_StampInfos.Value],
                                        v_StampModel_Rep.Scale, v_SheetID2, V_StampInfos.Value, v_StampModel_Rep.CellWidth, v_StampModel_Rep.CellHeight);
                                }
                                SysUtils.SetPrimaryPrecision();
                                v_DesignFile.Save();
                            }
                            // 生成并上传文件
                            _prog.ReportProgress(SysInfo.ScheduleValue(0.7), "正在生成并上传PDF文件...", 1);

                            //生成PDF前删除签名图片文件夹
                            if (Directory.Exists(SysInfo.PATH_SIGNIMAGETMP))
                            {
                                // The pictures are already inserted in every frame, so the
                                // temporary picture folder is removed before PDF generation.
                                Directory.Delete(SysInfo.PATH_SIGNIMAGETMP, true);
                            }

                            DrawingOperation.ProduceAndUploadPDF(v_PDFInfos, true, 0.3);

                            //生成PDF后删除图框文件夹
                            if (Directory.Exists(SysInfo.PATH_DGNTMP))
                            {
                                // The frame folder is removed only after the PDFs have been
                                // produced.
                                Directory.Delete(SysInfo.PATH_DGNTMP, true);
                            }

                            _prog.ReportProgress(SysInfo.ScheduleValue(1));
                        }
                    }
                }
                else
                {
                    CurrOperationResult.StatusMsg = v_StatusMsg;
                }
            }
            catch (Exception exp)
            {
                // An exception ends the whole operation and is recorded on the shared flag and
                // message. Temporary folders created before the failure are left in place.
                ThisOneOperation = false;
                ThisOneOperationMsg = exp.Message;
            }
        }

        /// <summary>
        /// 批量文件签名
        /// </summary>
        /// <param name="checkedDocs"></param>
        public static void SignMultiple(IList<DocModel> checkedDocs)
        {
            try
            {
                _prog.ReportProgress(0, "正在执行批量电子签名...", 1);

                SheetReviewCfgXml v_StampModel_Rep = new SheetReviewCfgXml();
                List<PDFInfo> v_PDFInfos = new List<PDFInfo>();
                PDFInfo v_PDFInfo = null;

                // Each document gets an equal share of 80% of the progress bar; the rest is
                // reached by the PDF stage. For 4 documents progress is 0.2: the second document
                // starts at 0.2, reports its download at (1 + 0.2) × 0.2 = 0.24 and its signing at
                // 0.36, and ends at 0.4.
                int downloadCount = checkedDocs.Count; //需要下载的总图纸数量
                int executeNum = 1;

                // With an empty list this division gives infinity rather than throwing, but the
                // loop never reads the value.
                double progress = 0.8 / downloadCount;

                foreach (DocModel selectedDoc in checkedDocs)
                {
                    string v_IndexCode = selectedDoc.PimsDgnInfo.IndexCode;
                    string v_PimsID = selectedDoc.PimsDgnInfo.ID;

                    string v_FullPath;
                    v_FullPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, selectedDoc.FolderIndex, 0, selectedDoc.FileName);

                    string v_FolderPath = Path.GetDirectoryName(v_FullPath) + @"\";

                    string v_FileStoreID = selectedDoc.PimsDgnInfo.FileStoreID;

                    // Each document gets its own result before any check, so every document has an
                    // entry even if it is skipped.
                    CurrOperationResult = new OperationResult(v_IndexCode);
                    OperationResults.Add(v_PimsID, CurrOperationResult);
                    string v_PimsFullID = selectedDoc.PimsDgnInfo.FullNodeID;

                    // 签名校验
                    _prog.ReportProgress(SysInfo.ScheduleValue(((executeNum - 1) * progress)), "正在校验签名流程...", executeNum);

                    PimsXmlHelper v_PimsRes = PimsService.EnableDealXml(v_PimsFullID, PIMSApp.CHECK_File, PIMSApp.CHECK_GenSign);

                    string v_StatusMsg = null;
                    if (v_PimsRes.ShowIsSuccess(ref v_StatusMsg))
                    {
                        _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) + 0.2) * progress) , "正在下载图纸文件...", executeNum);

                        // 下载文件
                        if (File.Exists(v_FullPath) && SysUtils.IsFileInUse(v_FullPath))
                        {
                            CurrOperationResult.StatusMsg = "图纸文件被打开或被占用！";
                            // continue skips the end-of-iteration progress report and the
                            // executeNum increment, so the next document reports under the same
                            // number.
                            continue;
                        }

                        string v_State = selectedDoc.PimsDgnInfo.State;
                        IDictionary<string, string> dic = new Dictionary<string, string>();
                        if ((v_State.Equals(PIMSApp.FILESTATE_PRINTBACK)) || (v_State.Equals(PIMSApp.FILESTATE_PRINTAUDIT)))
                        {
                            if (DownloadHelper.DownloadDocument(selectedDoc, true, false, false, ref dic) == false)
                            {
                                CurrOperationResult.StatusMsg = "图纸文件下载失败！";
                                continue;
                            }
                        }
                        else
                        {
                            DrawingOperation.DownloadFile(v_FileStoreID, v_FullPath, true);
                            dic.Add(v_FileStoreID, v_FullPath);
                        }
                        ShareMemLib.SetDownloadedFile(dic);

                        // 读取按照图框切割文件
                        _prog.ReportProgress(SysInfo.ScheduleValue(((executeNum - 1) + 0.3) * progress), "正在读取图框内容...", executeNum);

                        TmpDocument.IsPimsDgnOpr = true;

                        DesignFile v_DesignFile = Utilities.ComApp.OpenDesignFile(v_FullPath, false);
                        // The picture folder is created for each document and deleted at the end
                        // of that document, so pictures do not carry over between documents.
                        Directory.CreateDirectory(SysInfo.PATH_SIGNIMAGETMP);

                        IList<FrameModel> v_Frames = new List<FrameModel>();
                        if (SplitCellFromFile(v_DesignFile, ref v_Frames))
                        {
                            #region

                            // PDF records build up across documents and are all produced in one
                            // call after the loop.
                            v_PDFInfo = new PDFInfo(v_Frames, v_FolderPath, v_IndexCode,
                                selectedDoc.PimsDgnInfo.ProjectInfo.Name, v_PimsID, v_FileStoreID, v_FullPath, true);
                            v_PDFInfos.Add(v_PDFInfo);

                            #endregion

                            // 下载签名图片
                            #region

                            _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) + 0.4) * progress) , "正在下载签名图片...", executeNum);

                            string v_SheetID2 = selectedDoc.PimsDgnInfo.ID;
                            int v_index = 0;
                            IDictionary<int, String> dicSignImages = new Dictionary<int, string>();
                            foreach (String GWType in GW.List)
                            {
                                // Indexes come from GW.List positions, as in SignSingle, so the
                                // file names and dictionary keys match doSign.
                                v_index = GW.List.IndexOf(GWType);
                                if (PimsService.GetSignPicLengthXml(v_SheetID2, GWType).GetSignImgLength())
                                {
                                    if (saveImageFromStreams(PimsService.GetSignPic(v_SheetID2, GWType), v_index))
                                    {
                                        dicSignImages.Add(v_index, GWType);
                                    }
                                }
                            }

                            #endregion

                            // 签名
                            _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) +0.8) * progress) , "正在签名...", executeNum);

                            foreach (FrameModel v_Frame in v_Frames)
                            {
                                // Signer positions are recalculated per frame, since frames can
                                // differ in scale, origin and review table.
                                v_StampModel_Rep.SetFrameParam(v_Frame.OriginalScale, v_Frame.OriginalPoint, v_Frame.ReviewTableName);

                                TmpDocument.IsPimsDgnOpr = true;

                                v_DesignFile = Utilities.ComApp.OpenDesignFile(v_Frame.FileFullName, false);

                                SysUtils.SetPrecision_TenthousandPerMeter();
                                foreach (KeyValuePair<int, string> V_StampInfos in dicSignImages)
                                {
                                    doSign(V_StampInfos.Key, v_StampModel_Rep.DicPeople[V_StampInfos.Value],
                                        v_StampModel_Rep.Scale, v_SheetID2, V_StampInfos.Value, v_StampModel_Rep.CellWidth, v_StampModel_Rep.CellHeight);
                                }
                                SysUtils.SetPrimaryPrecision();
                                // Each frame file is saved after its signatures are placed; the
                                // later PDF step works from these saved files.
                                v_DesignFile.Save();
                            }
                        }

                        //生成PDF前删除签名图片文件夹
                        if (Directory.Exists(SysInfo.PATH_SIGNIMAGETMP))
                        {
                            Directory.Delete(SysInfo.PATH_SIGNIMAGETMP, true);
                        }
                    }
                    else
                    {
                        CurrOperationResult.StatusMsg = v_StatusMsg;
                    }
                    _prog.ReportProgress(SysInfo.ScheduleValue(executeNum * progress));
                    executeNum++;
                }
                _prog.ReportProgress("正在生成并上传PDF文件...");
                
                // All signed documents are converted and uploaded in this single call.
                DrawingOperation.ProduceAndUploadPDF(v_PDFInfos, true, 0.2);

                _prog.ReportProgress(SysInfo.ScheduleValue(1));

                //生成PDF后删除图框文件夹
                if (Directory.Exists(SysInfo.PATH_DGNTMP))
                {
                    // The frame folder is removed once, after every document's PDFs are produced.
                    Directory.Delete(SysInfo.PATH_DGNTMP, true);
                }
            }
            catch (Exception exp)
            {
                // An exception stops the whole batch; documents not yet reached keep no result
                // entry.
                ThisOneOperation = false;
                ThisOneOperationMsg = exp.Message;
            }
        }
        #endregion
    }
}
