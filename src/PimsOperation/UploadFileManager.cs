/*
 * Uploads locally edited PIMS drawings. For each document it runs a validity check, merges the
 * working file into a master file, uploads that master to get a file store ID, and then saves the
 * drawing attributes to PIMS under that ID. Each stage runs only if the previous one returned
 * true. State is shared through DrawingOperation statics: _prog for progress, CurrOperationResult
 * and OperationResults for per-document status, and ThisOneOperation with its message for
 * exceptions. ShowProgress opens the progress display, runs the upload and closes the display.
 */
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using NorreNex.ViewModel.Model;

namespace NorreNex.PimsOperation
{
    /// <summary>
    /// 上传图纸管理类
    /// </summary>
    class UploadFileManager : DrawingOperation
    {
        /// <summary>
        /// 主调用方法
        /// </summary>
        /// <param name="selectedDoc"></param>
        public static void ShowProgress(DocModel selectedDoc)
        {
            // The bar is sized for one document; UploadDrawingSingle catches its own exceptions,
            // so CloseProgress is reached after a failure inside it.
            ShowProgress(1);
            UploadDrawingSingle(selectedDoc);
            CloseProgress();
        }

        /// <summary>
        /// 上传多份
        /// </summary>
        /// <param name="checkedDocs"></param>
        public static void ShowProgress(IList<DocModel> checkedDocs)
        {
            ShowProgress(checkedDocs.Count);
            UploadDrawingMultiple(checkedDocs);
            CloseProgress();
        }

        #region Private Methods
        /// <summary>
        /// 单个上传
        /// </summary>
        /// <param name="selectedDoc"></param>
        private static void UploadDrawingSingle(DocModel selectedDoc)
        {
            try
            { 
                string v_IndexCode = selectedDoc.PimsDgnInfo.IndexCode;
                string v_PimsID = selectedDoc.PimsDgnInfo.ID;
                string v_FullPath;
                v_FullPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, selectedDoc.FolderIndex, 0, selectedDoc.FileName);

                // The result is registered before validation, so a document that fails any stage
                // still has an entry.
                CurrOperationResult = new OperationResult(v_IndexCode);
                OperationResults.Add(selectedDoc.PimsDgnInfo.ID, CurrOperationResult);

                IList<FrameModel> v_Frames = null;

                // 上传校验
                _prog.ReportProgress(0, "正在校验上传图纸流程...", 1);
                // ValidityCheck fills v_Frames by reference. When this or a later stage returns
                // false, the remaining stages are skipped, and this method sets no status message
                // of its own.
                if (DrawingOperation.ValidityCheck(v_FullPath, selectedDoc, PIMSApp.CHECK_Upload, ref v_Frames))
                {
                    // 合并文件
                    _prog.ReportProgress( SysInfo.ScheduleValue(0.3) , "正在合并图纸文件...", 1);
                    string v_FileStoreID = "";
                    string v_MasterFileFullPath = "";
                    // MergeIntoMaster returns the master file's path, and that master file, not
                    // the working copy, is uploaded.
                    if (DrawingOperation.MergeIntoMaster(v_FullPath, ref v_MasterFileFullPath))
                    {
                        // 保存文件
                        _prog.ReportProgress( SysInfo.ScheduleValue(0.7) , "正在上传图纸文件...", 1);
                        // The file store ID from the upload links the stored file to the
                        // attributes saved below.
                        if (DrawingOperation.UploadFile(v_MasterFileFullPath, out v_FileStoreID))
                        {
                            // 保存文件属性
                            _prog.ReportProgress( SysInfo.ScheduleValue(0.9) , "正在保存图纸信息...", 1);
                            string v_PimsCaID = selectedDoc.PimsDgnInfo.VolumeInfo.ID;
                            string v_DgnPaper = selectedDoc.PimsDgnInfo.Code;
                            string v_DgnName = selectedDoc.PimsDgnInfo.Name;
                            string v_MiniCode = selectedDoc.PimsDgnInfo.MiniCode;
                            string v_ProcessId = "";

                            // The process ID is passed empty, and the drawing name is passed
                            // through getUTF8Code before sending.
                            PimsXmlHelper v_PimsRes = PimsService.SaveDrawingAttrXml(v_FileStoreID,v_ProcessId, v_PimsCaID, v_PimsID, SysUtils.getUTF8Code(v_DgnName),v_DgnPaper, v_MiniCode);

                            string v_StatusMsg = "";
                            // Only the attribute save's failure message is stored in the status.
                            if (!v_PimsRes.ShowIsSuccess(ref v_StatusMsg))
                            {
                                CurrOperationResult.StatusMsg = v_StatusMsg;
                            }
                        }
                    }
                }
                // The bar stops at 0.99 here, whether the stages succeeded or not.
                _prog.ReportProgress(SysInfo.ScheduleValue(0.99));
            }
            catch (Exception exp)
            {
                ThisOneOperation = false;
                ThisOneOperationMsg = exp.Message;
            }
        }

        /// <summary>
        /// 法图批量更新
        /// </summary>
        /// <param name="checkedDocs"></param>
        private static void UploadDrawingMultiple(IList<DocModel> checkedDocs)
        {
            try
            { 
                int totalDocNumber = checkedDocs.Count;
                int executeNum = 1;
                // Each document gets an equal share of the whole bar. For 5 documents progress is
                // 0.2: the third document merges at (2 + 0.3) × 0.2 = 0.46 and finishes at 0.6.
                double progress = 1.0 / totalDocNumber;
                foreach (DocModel selectedDoc in checkedDocs)
                {
                    string v_IndexCode = selectedDoc.PimsDgnInfo.IndexCode;
                    string v_PimsID = selectedDoc.PimsDgnInfo.ID;
                    string v_FullPath;
                    v_FullPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, selectedDoc.FolderIndex, 0, selectedDoc.FileName);

                    CurrOperationResult = new OperationResult(v_IndexCode);
                    OperationResults.Add(v_PimsID, CurrOperationResult);

                    // In the batch path the item text, not the drawing Name, is sent as the name.
                    string v_ItemText = selectedDoc.PimsDgnInfo.ItemText;

                    IList<FrameModel> v_Frames = null;
                    // 上传校验
                    _prog.ReportProgress( SysInfo.ScheduleValue((executeNum - 1) * progress), "正在校验上传图纸流程...", executeNum);
                    if (DrawingOperation.ValidityCheck(v_FullPath, selectedDoc, PIMSApp.CHECK_Upload, ref v_Frames))
                    {
                        // 合并文件
                        _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) + 0.3) * progress) , "正在合并图纸文件...", executeNum);
                        string v_MasterFileFullPath = "";
                        if (DrawingOperation.MergeIntoMaster(v_FullPath, ref v_MasterFileFullPath))
                        {
                            // 保存文件
                            _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) + 0.6) * progress), "正在上传图纸文件...", executeNum);
                            string v_FileStoreID = "";
                            if (DrawingOperation.UploadFile(v_MasterFileFullPath, out v_FileStoreID))
                            {
                                // 保存文件属性
                                 _prog.ReportProgress( SysInfo.ScheduleValue(((executeNum - 1) + 0.9) * progress), "正在保存图纸信息...", executeNum);
                                string v_PimsCaID = selectedDoc.PimsDgnInfo.VolumeInfo.ID;
                                string v_DgnPaper = selectedDoc.PimsDgnInfo.Code;
                                // Every occurrence of the code followed by a space is removed. For
                                // example, "A01 Plan" with code A01 becomes "Plan".
                                v_ItemText = v_ItemText.Replace(v_DgnPaper + " ", string.Empty);
                                string v_MiniCode = selectedDoc.PimsDgnInfo.MiniCode;
                                string v_StatusMsg = "";
                                if (!PimsService.SaveDrawingAttrXml(v_FileStoreID, "", v_PimsCaID, v_PimsID, SysUtils.getUTF8Code(v_ItemText), v_DgnPaper, v_MiniCode).ShowIsSuccess(ref v_StatusMsg))
                                {
                                    CurrOperationResult.StatusMsg = v_StatusMsg;
                                }
                            }
                        }
                    }
                    
                    // Unlike the signing batch, this path has no continue, so every document
                    // advances the bar and the counter.
                    _prog.ReportProgress(SysInfo.ScheduleValue(executeNum * progress));
                    executeNum++;
                }
            }
            catch (Exception exp)
            {
                // An exception stops the remaining documents and is recorded on the shared flag
                // and message.
                ThisOneOperation = false;
                ThisOneOperationMsg = exp.Message;
            }
        }
        #endregion
    }
}
