/*
 * Generates PDFs for one or several drawings and uploads them to PIMS. Each drawing is validated,
 * merged into a master file and uploaded, and its attributes are saved with the service; only
 * drawings that pass every step become PDFInfo entries handed to ProduceAndUploadPDF. PDFInfo
 * turns a drawing's title-block frames into one string of DrawingBox elements separated by "◎",
 * plus a print name and path for each frame. The public ShowProgress overloads wrap the work in
 * the inherited progress window. Results are recorded in OperationResults keyed by the drawing's
 * PIMS id.
 */
using NativeCode;
using PimsWebReference;
using NorreNex.Dialog;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using Bentley.MicroStation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using System.Windows.Forms;

namespace NorreNex.PimsOperation
{
    /// <summary>
    /// Carries what the PDF step needs for one drawing: the frame markup, print names, save folder
    /// and source file.
    /// </summary>
    class PDFInfo
    {
        /// <summary>
        /// isSignOrPdf selects the naming: when true with several frames, each frame gets its own
        /// PDF and .dgn with the sheet appended, so "D01" and sheet "2" give "D01-2.pdf". With one
        /// frame, or when false, names end in "◎". When false, no file path is set.
        /// </summary>
        public PDFInfo(IList<FrameModel> frames, string dirPath, string fileName, string project, string drawingID, string oldFileStoreID, string combineFileName, bool isSignOrPdf)
        {
            PrintInfos = new List<PrintInfo>();
            PrintInfo tmp;
            FrameFormsCfgXml xml = new FrameFormsCfgXml();
            string pdfXml = "";
            foreach (FrameModel frame in frames)
            {
                tmp = new PrintInfo();
                tmp.strFrameName = frame.FrameName;
                if (isSignOrPdf)
                {
                    if (frames.Count > 1)
                    {
                        tmp.strPdfName = fileName + "-" + frame.Sheet + ".pdf";
                        tmp.strFilePath = dirPath + "\\" + fileName + "-" + frame.Sheet + ".dgn";
                    }
                    else
                    {
                        tmp.strPdfName = fileName + "◎.pdf";
                        tmp.strFilePath = dirPath + "\\" + fileName + "◎.dgn";
                    }
                }
                else
                {
                    tmp.strPdfName = fileName + "◎.pdf";
                    tmp.strFilePath = "";
                }
                PrintInfos.Add(tmp);
                if (isSignOrPdf)
                {
                    // With isSignOrPdf the element starts with an empty GWBARCODE attribute.
                    pdfXml += "<DrawingBox GWBARCODE=\"\"";
                }
                else
                {
                   pdfXml += "<DrawingBox ";
                }
                pdfXml += " GW_BlkName=\"" + frame.FrameName + "\"";
                // Frame size comes from the frame forms config, looked up by frame type; InnerText
                // is read as "width,height", so part 1 feeds GW_BlkHeight and part 0 GW_BlkWith,
                // and frames without an entry get neither attribute.
                ServiceXml.PimsXmlModel  pimsXml = xml.GetItemByDisplayName(SysUtils.AnalyzeFrameType(frame.FrameName));
                if (pimsXml != null)
                {
                    string size = pimsXml.InnerText.Split(',')[1];
                    pdfXml += " GW_BlkHeight=\"" + size + "\"";
                    size = pimsXml.InnerText.Split(',')[0];
                    pdfXml += " GW_BlkWith=\"" + size + "\"";
                }
                pdfXml += " PROJECT=\"" + project + "\"";
                // Tags are mapped by their description to fixed attribute names; tags with other
                // descriptions are left out.
                foreach (TagModel tag in frame.Tags)
                {
                    switch (tag.TagDesc)
                    {
                        case "名称1":
                            pdfXml += " NAME1=\"" + tag.TagValue + "\"";
                            break;
                        case "名称2":
                            pdfXml += " NAME2=\"" + tag.TagValue + "\"";
                            break;
                        case "比例":
                            pdfXml += " SCALE=\"" + tag.TagValue + "\"";
                            // The scale is split on ":"; "1:100" gives GW_BlkScale "100", and a
                            // value without a colon gives an empty GW_BlkScale.
                            string[] strs = tag.TagValue.Split(':');
                            if (strs.Length >= 2)
                            {
                                pdfXml += " GW_BlkScale=\"" + strs[1] + "\"";
                            }
                            else
                            {
                                pdfXml += " GW_BlkScale=\"\"";
                            }
                            break;
                        case "单位":
                            pdfXml += " UNITS=\"" + tag.TagValue + "\"";
                            break;
                        case "图纸当前页数":
                            pdfXml += " SHEET=\"" + tag.TagValue + "\"";
                            break;
                        case "图纸总页数":
                            pdfXml += " SHEETS=\"" + tag.TagValue + "\"";
                            break;
                        case "图号":
                            pdfXml += " NUMBER=\"" + tag.TagValue + "\"";
                            break;
                        case "版本号":
                            pdfXml += " REVISION=\"" + tag.TagValue + "\"";
                            break;
                        case "阶段":
                            pdfXml += " STAGE=\"" + tag.TagValue + "\"";
                            break;
                        default:
                            break;
                    }
                }
                // Every element ends with the "◎" separator.
                pdfXml += "/>◎";
            }
            // Drops the separator after the last element.
            pdfXml = pdfXml.Remove(pdfXml.Length - 1, 1);
            DrawingID = drawingID;
            Pdfxml = pdfXml;
            SavePath = dirPath;
            SourceFileStoreID = oldFileStoreID;
            SourceFile = combineFileName;
        }

        public string SavePath { get; set; }
        public string Pdfxml { get; set; }
        public string SourceFile { get; set; }      //如果是多张，直接就是图纸的全路径（本地）
        public string DrawingID { get; set; }
        public string SourceFileStoreID { get; set; }
        public IList<PrintInfo> PrintInfos { get; set; }
    }

    class PDFManager : DrawingOperation
    {
        /// <summary>
        /// 功能：生成单个PDF
        /// </summary>
        /// <param name="selectedNode"></param>
        public static void ShowProgress(DocModel selectedNode)
        {
            // A single drawing uses one progress step.
            ShowProgress(1);
            ProducePDFSingle(selectedNode);
            CloseProgress();
        }

        /// <summary>
        /// 功能：生成多张PDF
        /// </summary>
        /// <param name="checkedDocs"></param>
        public static void ShowProgress(IList<DocModel> checkedDocs)
        {
            // The progress window is sized by the number of documents; both workers catch their
            // own exceptions, so CloseProgress runs after them.
            ShowProgress(checkedDocs.Count);
            ProductPDFMultiple(checkedDocs);
            CloseProgress();
        }

        /// <summary>
        /// 功能：生成并上传单个PDF
        /// </summary>
        /// <param name="selectedDoc"></param>
        private static void ProducePDFSingle(DocModel selectedDoc)
        {
            try
            {
                // The index code names the result entry and the PDF, while the PIMS id keys
                // OperationResults.
                string strDocFileName = selectedDoc.PimsDgnInfo.IndexCode;
                string strDocmentId = selectedDoc.PimsDgnInfo.ID;
                string strFilePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, selectedDoc.FolderIndex, 0, selectedDoc.FileName);
                // PDFs are written into the same workspace folder as the drawing.
                string strPdfPath = Path.GetDirectoryName(strFilePath) + @"\";

                CurrOperationResult = new OperationResult(strDocFileName);
                OperationResults.Add(strDocmentId, CurrOperationResult);
                _prog.ReportProgress(0, "正在校验生成PDF流程...");
                IList<FrameModel> frames = null;
                // ValidityCheck also fills frames with the title-block frames used to build
                // PDFInfo; a failed check skips every later step but still reports 100%.
                if (ValidityCheck(strFilePath, selectedDoc, PIMSApp.CHECK_GenPDF, ref frames))
                {
                    _prog.ReportProgress(SysInfo.ScheduleValue(0.2), "正在合并图纸文件...");
                    string strMFilePath = string.Empty;
                    // The merged master file, not the workspace drawing, is uploaded, and its
                    // store id is saved with the attributes.
                    if (MergeIntoMaster(strFilePath, ref strMFilePath))
                    {
                        _prog.ReportProgress(SysInfo.ScheduleValue(0.3), "正在上传图纸文件...");
                        string strFileStoreId;
                        if (UploadFile(strMFilePath, out strFileStoreId))
                        {
                            _prog.ReportProgress(SysInfo.ScheduleValue(0.5), "正在保存图纸信息...");
                            // The name passes through getUTF8Code; the volume id, code and mini
                            // code come from the drawing's PIMS info.
                            ServiceXml.SaveDrawingAttrXml xml = PimsService.SaveDrawingAttrXml(strFileStoreId, "", selectedDoc.PimsDgnInfo.VolumeInfo.ID, strDocmentId, SysUtils.getUTF8Code(selectedDoc.PimsDgnInfo.Name), selectedDoc.PimsDgnInfo.Code, selectedDoc.PimsDgnInfo.MiniCode);
                            string msg = "";
                            if (xml.ShowIsSuccess(ref msg))
                            {
                                _prog.ReportProgress(SysInfo.ScheduleValue(0.6), "正在生成并上传PDF文件...");
                                // false gives PDF names with the "◎" suffix and no per-frame dgn
                                // path; 0.4 matches the progress left after the 0.6 mark.
                                PDFInfo info = new PDFInfo(frames, strPdfPath, strDocFileName, selectedDoc.PimsDgnInfo.ProjectInfo.Name, strDocmentId, "", strFilePath,false);
                                ProduceAndUploadPDF(new List<PDFInfo> { info }, false, 0.4);
                            }
                            else
                                CurrOperationResult.FailOperations.Add(new FailOperation(strDocFileName, msg));
                        }
                        // Runs after any successful merge, whether or not the upload succeeded.
                        if (Directory.Exists(SysInfo.PATH_DGNTMP))
                            Directory.Delete(SysInfo.PATH_DGNTMP, true);
                    }
                }
                _prog.ReportProgress(SysInfo.ScheduleValue(1));
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; they set the shared ThisOneOperation flag and
                // message instead.
                ThisOneOperation = false;
                ThisOneOperationMsg = ex.Message;
            }
        }

        /// <summary>
        /// 功能：生成并上传多张PDF
        /// </summary>
        /// <param name="checkedDocs"></param>
        public static void ProductPDFMultiple(IList<DocModel> checkedDocs)
        {
            try
            {
                _prog.ReportProgress(0, "正在执行批量生成PDF...");
                int allNum = checkedDocs.Count;
                int currNum = 1;
                // Half of the progress range is shared evenly among the documents; with 4
                // documents each gets 0.125, and document 2 starts at 0.125, merges at 0.15 and
                // ends at 0.25.
                double jindu = 0.5 / allNum;
                List<PDFInfo> infos = new List<PDFInfo>();
                // info is replaced for each validated document but added to infos only after its
                // attribute save succeeds, so failures never reach the PDF batch.
                PDFInfo info = null;
                foreach (DocModel model in checkedDocs)
                {
                    string strDocmentId = model.PimsDgnInfo.ID;
                    string strDocFileName = model.PimsDgnInfo.IndexCode;
                    string strDocTitle = model.PimsDgnInfo.ItemText;
                    CurrOperationResult = new OperationResult(strDocFileName);
                    OperationResults.Add(strDocmentId, CurrOperationResult);
                    string strFilePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, model.FolderIndex, 0, model.FileName);
                    string strPdfPath = Path.GetDirectoryName(strFilePath) + @"\";
                    _prog.ReportProgress(SysInfo.ScheduleValue((currNum - 1) * jindu), "正在校验生成PDF流程...", currNum);
                    IList<FrameModel> frames = null;
                    if (ValidityCheck(strFilePath, model, PIMSApp.CHECK_GenPDF, ref frames))
                    {
                        info = new PDFInfo(frames, strPdfPath, model.PimsDgnInfo.IndexCode, model.PimsDgnInfo.ProjectInfo.Name, model.PimsDgnInfo.ID, "", strFilePath,false);
                        //此处要合并图纸文件
                        string strMFilePath = "";
                        _prog.ReportProgress(SysInfo.ScheduleValue((currNum - 1 + 0.2) * jindu), "正在合并图纸文件...", currNum);
                        if (MergeIntoMaster(strFilePath, ref strMFilePath))
                        {
                            //上传合并后的图纸文件
                            _prog.ReportProgress(SysInfo.ScheduleValue((currNum - 1 + 0.5) * jindu), "正在上传图纸文件...", currNum);
                            string strFileStoreId = "";
                            if (UploadFile(strMFilePath, out strFileStoreId))
                            {
                                _prog.ReportProgress(SysInfo.ScheduleValue((currNum - 1 + 0.8) * jindu), "正在保存图纸信息...", currNum);
                                string strIPrjid = model.PimsDgnInfo.VolumeInfo.ID;
                                string d_code = model.PimsDgnInfo.Code;
                                // The title with the code and a following space removed becomes
                                // the drawing name; "D01 Layout" with code "D01" gives "Layout".
                                string strDgnName = strDocTitle.Replace(d_code + " ", string.Empty);
                                string strMiniCode = model.PimsDgnInfo.MiniCode;/*微缩记录*/
                                ServiceXml.SaveDrawingAttrXml xml = PimsService.SaveDrawingAttrXml(strFileStoreId, "", strIPrjid, strDocmentId, SysUtils.getUTF8Code(strDgnName), d_code, strMiniCode);
                                string msg = "";
                                // A failed save stores the service message on this document's
                                // result.
                                if (!xml.ShowIsSuccess(ref msg))
                                {
                                    CurrOperationResult.StatusMsg = msg;
                                }
                                else
                                {
                                    infos.Add(info);
                                }
                            }
                        }
                    }
                    _prog.ReportProgress(SysInfo.ScheduleValue(currNum * jindu));
                    currNum++;
                }
                // All collected documents are printed and uploaded in one call, which takes the
                // remaining 0.5 of the progress range.
                _prog.ReportProgress("正在生成并上传PDF文件...");
                ProduceAndUploadPDF(infos, false, 0.5);
                // The temporary DGN folder is removed once for the whole batch, after PDF
                // generation.
                if (Directory.Exists(SysInfo.PATH_DGNTMP))
                    Directory.Delete(SysInfo.PATH_DGNTMP, true);
                _prog.ReportProgress(SysInfo.ScheduleValue(1));
            }
            catch (Exception ex)
            {
                ThisOneOperation = false;
                ThisOneOperationMsg = ex.Message;
            }
        }

      
    }
}
