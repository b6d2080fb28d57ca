/*
 * Moves files between the local disk and the file server while showing a modal progress window.
 * The public download and upload methods store a new view model in the static _prog and run the
 * per-file work on a thread-pool task. They then block in WindowManager.ShowDialog until that task
 * closes the window, and only afterwards read the results the task collected. Downloads use one of
 * three transports chosen by DownloadWay, and each transport succeeds only if the local file
 * length equals FileSize. Uploads send each file in PUT_THRESHOLD-sized chunks tied together by
 * one generated attach id.
 */
using NorreNex.Views;
using NorreNex.ViewModel;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.ProgressFrom;
using PitServer.SDK.Bean.Response.FIle;
using PitServer.SDK.Constants;
using PitServer.SDK.Service.File;
using PitServer.SDK.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class FileController : ServerController
    {
        /// <summary>
        /// Selects the transport inside StartDownload. From8888 is the default for the multi-file
        /// download.
        /// </summary>
        public enum DownloadWay
        {
            FromFastDfs,
            From8888,
            FromHttpApi
        }
        /// <summary>
        /// Shared by every transfer helper below. Each public download or upload call replaces it
        /// before starting its task, so the helpers report to whichever dialog was opened last.
        /// </summary>
        private static ProgressFromViewModel _prog;



        #region 获取文件信息
        /// <summary>
        /// Copies the server's fields into the caller's fileModel and takes FileId from the
        /// argument rather than the response. Returns false when there is no file server info, when
        /// an SDK exception occurs, or when the service returns null; in the null case fileModel is
        /// left unchanged.
        /// </summary>
        public static bool GetFileInfoById(string fileId, ref FileModel fileModel)
        {
            if (FileServerApiInfo == null)
            {
                return false;
            }
            FileBean fileBean = null;
            try
            {
                fileBean = new FileService(FileServerApiInfo).GetFileInfoById(fileId);
                if (fileBean != null)
                {
                    // A null crc32 stays null; any other value is cast to long.
                    fileModel.Crc32 = fileBean.crc32 == null ? default(long?) : (long)fileBean.crc32;
                    fileModel.CreateTime = fileBean.createTime;
                    fileModel.FileId = fileId;
                    fileModel.FileName = fileBean.fileName;
                    fileModel.FileSize = fileBean.fileSize;
                    fileModel.FullPath = fileBean.fullPath;
                    fileModel.Md5 = fileBean.md5;
                    fileModel.SourceIpAddr = fileBean.sourceIpAddr;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.FILE_GETINFO_FAIL);
                return false;
            }
            if (fileBean == null)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 删除文件
        /// <summary>
        /// 删除文件服务器上的文件
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="showMessage">是否提示消息,默认不提示</param>
        /// <returns></returns>
        public static bool Delete(string fileId, bool showMessage = false)
        {
            // Without file server info, the method returns false without contacting the server.
            if (FileServerApiInfo == null)
            {
                return false;
            }
            try
            {
                return new FileService(FileServerApiInfo).Delete(fileId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // Passes no message text; showMessage only decides whether DealWithException
                // displays anything.
                DealWithException(ex,"", showMessage ? ShowMsgType.Show : ShowMsgType.NotShow);
                return false;
            }
        }
        #endregion
        #region 文件下载
        #region 单文件下载
        /// <summary>
        /// Uses the defaults: failures are not ignored and the From8888 transport is used.
        /// </summary>
        public static bool DownloadFileWithProg(FileModel fileModel)
        {
            return DownloadFileWithProg(new List<FileModel>() { fileModel });
        }
        #endregion
        #region 多文件下载
        /// <summary>
        /// Returns true when every file downloads. If some still fail after the retries, their
        /// names are shown and ignoreFail is returned, so a caller passing true treats partial
        /// failure as success.
        /// </summary>
        public static bool DownloadFileWithProg(IList<FileModel> fileModels, bool ignoreFail = false, DownloadWay type = DownloadWay.From8888)
        {
            IList<FileModel> tmpModels;
            string strName = "";
            IList<FileModel> failModels = new List<FileModel>();

            int index = 1;
            _prog = new ProgressFromViewModel();
            WindowManager.Register<WinProgressForm>("WinProgressForm");
            // The task runs while the modal dialog started below blocks this thread; the dialog is
            // closed from inside the task.
            System.Threading.Tasks.Task.Run(async () =>
            {              
                // Delay(0) is already complete, so execution continues immediately in the same
                // task.
                await Task.Delay(0);
                foreach (FileModel file in fileModels)
                {
                    // index++ passes 1, 2, 3 and so on as currIndex, so the progress for file n
                    // starts at (n-1)/count.
                    if (!StartDownload(file, index++, fileModels.Count, type))
                    {
                        failModels.Add(file);
                    }
                }

                // k runs from 0 to 3 inclusive, giving up to four retry passes, and the loop stops
                // early once nothing is left to retry.
                for(int k= 0; failModels.Count>0 && k <= 3; k++)
                {
                    index = 1;
                    // Each pass iterates a copy, because failModels is modified during the pass;
                    // removing items from the list being enumerated would throw
                    // InvalidOperationException. index is reset so the progress starts over for
                    // the smaller set.
                    tmpModels = new List<FileModel>(failModels.ToArray());
                    foreach (FileModel file in tmpModels)
                    {
                        if (StartDownload(file, index++, tmpModels.Count, type))
                        {
                            failModels.Remove(file);
                        }
                    }
                }
                // Closing the window ends ShowDialog and lets the calling thread continue to the
                // failure check.
                _prog.ReportProgress(SysInfo.ScheduleValue(1),"下载完成！");
                _prog.Close();
            });
            // Blocks until the task closes the dialog, so failModels is final when it is read
            // below.
            WindowManager.ShowDialog("WinProgressForm", _prog, null, true);
            foreach (FileModel file in failModels)
            {
                strName += "\n" + file.FileName;
            }
            if (!string.IsNullOrEmpty(strName))
            {
                MessageBox.Show("有以下文件下载失败：" + strName, SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Closes the progress window again if the view model still reports it as valid
                // after the warning.
                if(_prog.IsValid)
                    _prog.Close();
                return ignoreFail;
            }

            return true;
        }
        #endregion
        #region 下载文件
        /// <summary>
        /// 下载文件的方式选择
        /// </summary>
        /// <param name="fileModel"></param>
        /// <param name="currIndex"></param>
        /// <param name="totalIndex"></param>
        /// <param name="type">下载方式</param>
        /// <returns></returns>
        private static bool StartDownload(FileModel fileModel, double currIndex, double totalIndex, DownloadWay type)
        {
       
            // For FastDfs, a new helper is created for each file attempt and closed after it.
            switch (type)
            {
                case DownloadWay.From8888: return StartDownloadFrom8888(fileModel, currIndex, totalIndex);
                case DownloadWay.FromHttpApi: return StartDownloadFromHttpApi(fileModel, currIndex, totalIndex);
                case DownloadWay.FromFastDfs:
                    FastDfsHelper helper = new FastDfsHelper();
                    bool result = StartDownloadFromFastDfs(helper, fileModel, currIndex, totalIndex);
                    helper.Close();
                    return result;
                default: return false;
            }
        }
        /// <summary>
        /// FastDfs下载文件
        /// </summary>
        /// <param name="fileModel"></param>
        /// <param name="currIndex"></param>
        /// <param name="totalIndex"></param>
        /// <returns></returns>
        private static bool StartDownloadFromFastDfs(FastDfsHelper helper, FileModel fileModel, double currIndex, double totalIndex)
        {
            try
            {
                // Creates the target folder so the FileStream below can be opened.
                if (!Directory.Exists(Path.GetDirectoryName(fileModel.LocalFullPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileModel.LocalFullPath));
                }
                string fileName = "正在下载 \"" + Path.GetFileName(fileModel.LocalFullPath) + "\"";
                // The starting progress is the share of files already processed,
                // (currIndex-1)/totalIndex.
                _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex), fileName);

                using (FileStream fileStream = new FileStream(fileModel.LocalFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // The file is split into whole chunks plus a remainder. With PUT_THRESHOLD = T
                    // and a size of 2.5T, two full chunks are read at offsets 0 and T, and 0.5T is
                    // read at 2T. A null FileSize throws on .Value, which the catch below turns
                    // into false.
                    int iCount = (int)(fileModel.FileSize.Value / SDKConstants.PUT_THRESHOLD);
                    int iYu = (int)(fileModel.FileSize.Value % SDKConstants.PUT_THRESHOLD);
                    int iFileLen = SDKConstants.PUT_THRESHOLD;
                    long startLoc = 0;

                    long all = fileModel.FileSize.Value;
                    double cur = 0;

                    for (int i = 0; i < iCount; i++)
                    {
                        byte[] readContent = new byte[iFileLen];
                        readContent = helper.Download(fileModel.FullPath,startLoc, iFileLen);
        
                        fileStream.Write(readContent, 0, iFileLen);
                        cur += iFileLen;
                        // Adds the file's own progress, scaled by its share. For example, for the
                        // 2nd of 4 files at half done, the fraction is 0.25 + 0.5/4 = 0.375 before
                        // ScheduleValue.
                        _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex) + SysInfo.ScheduleValue(cur / all / totalIndex), fileName);
                        fileStream.Flush();
                        startLoc += SDKConstants.PUT_THRESHOLD;
                    }
                    if (iYu > 0)
                    {
                        byte[] readContent = new byte[iYu];
                        readContent = helper.Download(fileModel.FullPath,startLoc, iYu);
                        fileStream.Write(readContent, 0, iYu);
                        cur += iYu;
                        _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex) + SysInfo.ScheduleValue(cur / all / totalIndex), fileName);
                        fileStream.Flush();
                    }
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and returns false, and a partly written file may remain
                // on disk.
                ServerController.DealWithException(ex);
                return false;
            }

            // A null FileSize never equals the length, so the method returns false in that case.
            FileInfo file = new FileInfo(fileModel.LocalFullPath);
            if (file.Exists && file.Length == fileModel.FileSize)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// 8888端口下载文件
        /// </summary>
        /// <remarks>原始的下载方式</remarks>
        /// <param name="fileModel"></param>
        /// <param name="currIndex"></param>
        /// <param name="totalIndex"></param>
        /// <returns></returns>
        private static bool StartDownloadFrom8888(FileModel fileModel, double currIndex, double totalIndex)
        {
            // Skips the file without reporting when SysUtils reports the local file as in use, and
            // the caller then counts it as failed.
            if (SysUtils.IsFileInUse(fileModel.LocalFullPath))
            {
                return false;
            }

            string fileName = "正在下载 \"" + Path.GetFileName(fileModel.LocalFullPath) + "\"";
            _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex), fileName);
            // A null FileSize is treated as 0 here and is only used for the progress ratio.
            long fileLength = fileModel.FileSize == null ? 0 : (long)fileModel.FileSize;
            long receiveLength = 0;

            GC.Collect();
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            // The URL is built from the file's source host, the configured DownloadPort and the
            // server-side FullPath.
            string strUrl = string.Format("http://{0}:{1}/{2}", fileModel.SourceIpAddr, ServerController.DownloadPort, fileModel.FullPath);

            try
            {
                using (FileStream fileStream = new FileStream(
                    fileModel.LocalFullPath, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    // Each pass sends a new request starting at receiveLength, so after an
                    // interrupted partial response the next pass resumes from the bytes already
                    // written.
                    while (true)
                    {
                        try
                        {
                            request = (HttpWebRequest)WebRequest.Create(strUrl);
                            // AddRange(receiveLength) requests bytes from that offset to the end;
                            // the first pass starts at 0.
                            request.AddRange(receiveLength);

                            request.Timeout = 30000000;
                            // The 3000 ms read limits here and on the stream make a stalled
                            // transfer throw, which leads to the resume path below rather than a
                            // hang.
                            request.ReadWriteTimeout = 3000;

                            request.UserAgent = VersionInfoUtils.DefaultUserAgent;
                            request.KeepAlive = false;
                            request.ProtocolVersion = HttpVersion.Version11;
                            request.Accept = "*/*";
                            request.Proxy = null;

                            response = (HttpWebResponse)request.GetResponse();

                            using (Stream stream = response.GetResponseStream())
                            {
                                stream.ReadTimeout = 3000;
                                byte[] bufferByte = new byte[1024];
                                int length = stream.Read(bufferByte, 0, bufferByte.Length);
                                while (length > 0)
                                {
                                    fileStream.Write(bufferByte, 0, length);
                                    receiveLength += length;
                                    _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex) + SysInfo.ScheduleValue(receiveLength / (double)fileLength / totalIndex), fileName);
                                    length = stream.Read(bufferByte, 0, bufferByte.Length);
                                }
                            }
                            // Reached only after the stream has ended, which completes the
                            // download.
                            break;
                        }
                        catch (Exception e)
                        {
                            // Only a failure while reading a 206 Partial Content response is
                            // absorbed and retried. With no response, or any other status, the
                            // handles are released and the exception goes to the outer catch.
                            if (response == null || response.StatusCode != HttpStatusCode.PartialContent)
                            {
                                response?.Close();
                                response = null;
                                request.Abort();
                                request = null;
                                fileStream.Flush();
                                fileStream.Close();
                                throw e;
                            }
                        }
                        // Releases this attempt's response and request before the next ranged
                        // request.
                        response.Close();
                        response = null;
                        request.Abort();
                        request = null;
                    }
                }
            }
            catch(Exception ex)
            {
                // Releases any request or response left open by the rethrown exception before
                // reporting it.
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                ServerController.DealWithException(ex);
                return false;
            }

            // Success requires the local length to equal FileSize, so a null FileSize returns
            // false.
            FileInfo file = new FileInfo(fileModel.LocalFullPath);
            if (file.Exists && file.Length == fileModel.FileSize)
            {
                return true;
            }
            return false;
        }

       
        /// <summary>
        /// HTTPAPI方式下载文件
        /// </summary>
        /// <remarks>优化的下载方式</remarks>
        /// <param name="fileModel"></param>
        /// <param name="currIndex"></param>
        /// <param name="totalIndex"></param>
        /// <returns></returns>
        private static bool StartDownloadFromHttpApi(FileModel fileModel, double currIndex, double totalIndex)
        {
            // Returns false without reporting when the local file is in use.
            if (SysUtils.IsFileInUse(fileModel.LocalFullPath))
            {
                return false;
            }
            try
            {
                string fileName = "正在下载 \"" + Path.GetFileName(fileModel.LocalFullPath) + "\"";
                _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex), fileName);
                
                using (FileStream fileStream = new FileStream(fileModel.LocalFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    FileService fileService = new FileService(FileServerApiInfo);
                    // Chunks are requested from the file service by FileId, length and offset,
                    // using the same chunk split as the FastDfs path.
                    int iCount = (int)fileModel.FileSize.Value / SDKConstants.PUT_THRESHOLD;
                    int iYu = (int)fileModel.FileSize.Value % SDKConstants.PUT_THRESHOLD;
                    int iFileLen = SDKConstants.PUT_THRESHOLD;
                    int offset = 0;

                    long all = fileModel.FileSize.Value;
                    double cur = 0;
                 
                    for (int i = 0; i < iCount; i++)
                    {
                        HttpWebResponse response = fileService.ChunkDownLoad(fileModel.FileId, fileModel.LocalFullPath, iFileLen, offset);
                        // A null response skips the chunk, but the offset still advances, so the
                        // file ends up short and the length check below returns false.
                        if (response != null)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                // Each chunk's response is copied through a 1 MiB buffer, and cur
                                // grows by the bytes actually read.
                                byte[] cbBuffer = new byte[1048576];
                                int nRead = stream.Read(cbBuffer, 0, cbBuffer.Length);
                                while (nRead > 0)
                                {
                                    fileStream.Write(cbBuffer, 0, nRead);
                                    cur += nRead;
                                    _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex) + SysInfo.ScheduleValue(cur / all / totalIndex), fileName);
                                    nRead = stream.Read(cbBuffer, 0, cbBuffer.Length);
                                }
                                fileStream.Flush();
                            }
                        }
                        // Offsets advance by whole chunks, so the remainder request starts at
                        // iCount*PUT_THRESHOLD.
                        offset += SDKConstants.PUT_THRESHOLD;
                    }
                    if (iYu > 0)
                    {
                        HttpWebResponse response = fileService.ChunkDownLoad(fileModel.FileId, fileModel.LocalFullPath, iYu, offset);
                        if (response != null)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                byte[] cbBuffer = new byte[1048576];
                                int nRead = stream.Read(cbBuffer, 0, cbBuffer.Length);
                                while (nRead > 0)
                                {
                                    fileStream.Write(cbBuffer, 0, nRead);
                                    cur += nRead;
                                    _prog.ReportProgress(SysInfo.ScheduleValue((currIndex - 1) / totalIndex) + SysInfo.ScheduleValue(cur / all / totalIndex), fileName);
                                    nRead = stream.Read(cbBuffer, 0, cbBuffer.Length);
                                }
                                fileStream.Flush();
                            }
                        }
                    }
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                ServerController.DealWithException(ex);
                return false;
            }
         
            // The same final length check as the other transports decides the result.
            FileInfo file = new FileInfo(fileModel.LocalFullPath);
            if (file.Exists && file.Length == fileModel.FileSize)
            {
                return true;
            }
            return false;

        }

        #endregion
        #endregion
        #region 文件上传
        #region 单文件上传
        /// <summary>
        /// On failure, uploadModel is left unchanged; on success it receives the single result.
        /// </summary>
        public static bool UploadFileWithProg(string strFullFilePath, ref UploadModel uploadModel)
        {
            IList<UploadModel> retModels = new List<UploadModel>();
            bool ret = UploadFileWithProg(new List<string>() { strFullFilePath}, ref retModels);
            if (ret)
            {
                uploadModel = retModels[0];
            }
            return ret;
        }
        #endregion
        #region 多文件上传
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="strFullFilePaths">文件完整路径集合</param>
        /// <param name="uploadModels">保存上传文件成功后文件信息集合</param>
        /// <returns></returns>
        public static bool UploadFileWithProg(IList<string> strFullFilePaths, ref IList<UploadModel> uploadModels)
        {
            // The task fills this local list, which is handed to the caller only after the dialog
            // closes.
            IList<UploadModel> _uploadModels = new List<UploadModel>();
            int iTotal = strFullFilePaths.Count;
            _prog = new ProgressFromViewModel();
            WindowManager.Register<WinProgressForm>("WinProgressForm");
            System.Threading.Tasks.Task.Run(async () =>
            {              
                 await Task.Delay(0);

                UploadModel uploadModel = null;
                for (int k = 0; k < iTotal; k++)
                {
                    uploadModel = new UploadModel();
                    // k+1 is the 1-based file number shown in the progress text. Only successful
                    // uploads are kept.
                    if (StartUpload(strFullFilePaths[k], iTotal, k + 1, ref uploadModel))
                    {
                        _uploadModels.Add(uploadModel);
                    }
                }

                _prog.ReportProgress(SysInfo.ScheduleValue(1), "上传完成！");
                _prog.Close();
            });
            WindowManager.ShowDialog("WinProgressForm", _prog, null, true);
            uploadModels = _uploadModels;

            // A path counts as failed when no successful model carries it as LocalFullPath. If the
            // same path appears twice and one copy succeeds, both count as uploaded.
            IList<string> failPaths = strFullFilePaths.Where(
                    t => !_uploadModels.Select(s => s.LocalFullPath).Contains(t)
                ).ToList();
            if (failPaths.Count > 0)
            {
                string str = "";
                foreach (string path in failPaths)
                {
                    str += path + "\n";
                }

                // Lists every failed path and returns false even if other files succeeded; the
                // successful ones are still returned in uploadModels.
                MessageBox.Show("有以下文件上传失败：\n" + str, SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
        #endregion
        #region 上传文件
        /// <summary>
        /// 实际上传文件的方法
        /// </summary>
        /// <param name="strFullFilePath"></param>
        /// <param name="iTotal"></param>
        /// <param name="iCount"></param>
        /// <param name="uploadModel"></param>
        /// <returns></returns>
        private static bool StartUpload(string strFullFilePath, int iTotal, int iCount, ref UploadModel uploadModel)
        {
            // Without file server info, the file is counted as failed and no message is shown.
            if (FileServerApiInfo == null)
            {
                return false;
            }
            try
            {
                //有些文件系统不允许上传文件名中带&
                //失败：监对已参考文件的检出确认 (Draw1 fin(修改用).dwg)
                //成功：监对已参考文件的检出确认 (Draw1 fin(修改用%26).dwg)
                //在数据库中记录时也是上面成功的结果，所以下载时需要特殊处理
                //文件名中带&
                string strFileName = Path.GetFileName(strFullFilePath);
                string strProgDesc = string.Format("正在上传 {0} ({1}/{2})", strFileName, iCount, iTotal);
                // The progress text is built before the replacement, so the dialog shows the
                // original name while the server receives the escaped one.
                strFileName = strFileName.Replace("&", "%26");
                _prog.ReportProgress(0, strProgDesc);
                FileService fileService = new FileService(FileServerApiInfo);
                // The whole-file MD5 is computed once before reading and sent with every chunk.
                string strFileMd5 = MD5Util.GetMD5HashFromFile(strFullFilePath);

                UploadBean uploadBean = null;
                long fileSize = 0;
                using (FileStream _fs
                    = new FileStream(strFullFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fileSize = _fs.Length;
                    // One attach id per file groups all of its chunks on the server.
                    string attachId = Guid.NewGuid().ToString("N");
                    int chunkNumber = 0;
                    // This holds the total chunk count as a ceiling, so a size of 2.5 times
                    // PUT_THRESHOLD gives 3. It is sent unchanged with every chunk while
                    // chunkNumber counts up from 0.
                    int restChunkNumber = (int)(_fs.Length / SDKConstants.PUT_THRESHOLD);
                    if (_fs.Length % SDKConstants.PUT_THRESHOLD != 0)
                    {
                        restChunkNumber++;
                    }
                    // The buffer is reused across reads, and only the len bytes just read are
                    // copied into each chunk stream.
                    byte[] buffer = new byte[SDKConstants.PUT_THRESHOLD];
                    int len = 0;
                    long all = _fs.Length;
                    double cur = 0;
                    while ((len = _fs.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        Stream stream = new MemoryStream();
                        BinaryWriter _writer = new BinaryWriter(stream);
                        _writer.Write(buffer, 0, len);
                        cur += len;
                        try
                        {
                            // Rewinds the memory stream after writing, so ChunkUpload reads the
                            // chunk from its start.
                            stream.Position = 0;
                            _prog.ReportProgress(SysInfo.ScheduleValue(cur / all), strProgDesc);
                            // Only the response to the last chunk is kept, so success depends on
                            // that final response.
                            uploadBean = fileService.ChunkUpload(stream, _fs.Length, strFileName, strFileMd5, attachId, chunkNumber, restChunkNumber);
                        }
                        finally
                        {
                            _writer.Close();
                            stream.Close();
                        }
                        chunkNumber++;
                    }
                }
                // An empty file sends no chunks, leaves uploadBean null and returns false.
                if (uploadBean != null)
                {
                    if (uploadBean.completed.GetValueOrDefault())
                    {
                        uploadModel.FileId = uploadBean.fileId;
                        uploadModel.FileName = uploadBean.fileName;
                        uploadModel.FullPath = uploadBean.fullPath;
                        uploadModel.Size = fileSize;
                        uploadModel.LocalFullPath = strFullFilePath;
                        uploadModel.Md5 = strFileMd5;
                        return true;
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // SDK errors are reported without a message box, so the caller's summary of failed
                // paths is the only notice.
                DealWithException(ex, SysMsg.DOC_UPLOAD_FAIL,ShowMsgType.NotShow);
                return false;
            }
            catch (IOException ex)
            {
                // IO errors from reading the local file or hashing it are passed to
                // DealWithException with its default display, and the file counts as failed.
                DealWithException(ex);
                return false;
            }
            return false;
        }
        #endregion
        #endregion
    
    }
}
