/*
 * Downloads a document file, and optionally everything it references, into the user's workspace,
 * fetching only files whose local copy differs from the server. For each file it looks up server
 * info, derives the local path and compares the server MD5 with the local file's MD5. Mismatching
 * files are queued in the static fileModels list and fetched together in one progress download at
 * the end. References are followed recursively through DownloadDocRec, with downloadedList mapping
 * file id to local path so each id is handled once. The static lists are shared by every call and
 * cleared at the start of each public download, so calls must not overlap.
 */
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using PitServer.SDK.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace NorreNex
{
    public class DownloadHelper
    {
        private DownloadHelper()
        {

        }

        //下载列表
        static IList<FileModel> fileModels = new List<FileModel>();

        //先检查被参考的设计文件有没有发布过新的版本，有的话进行提示
        static IList<string> refDocListOfIsLast = new List<string>();


        /// <summary>
        /// 下载参考文件及被参考的文件
        /// </summary>
        /// <param name="refModels">下载参考的文档模型</param>
        /// <param name="masterFile">主文件</param>
        /// <param name="downloadedList">已下载列表id-savepath</param>
        private static void DownloadDocRec(ObservableCollection<DocRefModel> refModels, FileModel masterFile, ref IDictionary<string, string> downloadedList)
        {
            foreach (DocRefModel item in refModels)
            {
                FileModel refFile = new FileModel();
                // References without a file id, or whose id is already in downloadedList, are
                // skipped together with their children, which also ends cycles between files that
                // reference each other.
                if (item.FileId != null && !downloadedList.ContainsKey(item.FileId))
                {
                    if (FileController.GetFileInfoById(item.FileId, ref refFile))
                    {
                        if (item.IsConfirmversion == true)
                        {
                            refDocListOfIsLast.Add(item.FileName);
                        }
                        string savePath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, item);
                        refFile.LocalFullPath = savePath;
                        // The id is recorded before any download decision, so a reference reached
                        // again along another path is not processed twice.
                        downloadedList.Add(refFile.FileId, refFile.LocalFullPath);
                        string md5 = MD5Util.GetMD5HashFromFile(savePath);
                        bool canOverwrite = !(item.DocStatus == StatusIndex.CheckOut);
                        if (!refFile.Md5.Equals(md5))
                        {
                            // On an MD5 mismatch, a checked-out reference is queued only if no
                            // local copy exists, so local edits survive; any other status is
                            // overwritten.
                            if (canOverwrite || !File.Exists(savePath))
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(savePath)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                                }
                                fileModels.Add(refFile);
                            }
                        }

                        // Children are processed even when the parent itself needs no download.
                        if (item.Children != null && item.Children.Count > 0)
                        {
                            // 如果参考的文件有被别的设计文件参考过，那么被参考的文件直接下载
                            DownloadDocRec(item.Children, refFile, ref downloadedList);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="folModel"></param>
        /// <param name="docId">谁的参考文件</param>
        /// <param name="downloadReference">是否下载参考</param>
        /// <param name="showTips">是否提示</param>
        /// <param name="waitForDelete">是否等待删除完成</param>
        /// <param name="downloadedList">已下载ID-文件路径</param>
        /// <returns></returns>
        public static bool DownloadDocument(ProFolTreeModel folModel, string docId, bool downloadReference, bool showTips, bool waitForDelete, ref IDictionary<string, string> downloadedList)
        {
            DocModel model = new DocModel();
            if (!DocumentController.GetDocInfo(docId, folModel, ref model))
            {
                return false;
            }
            return DownloadDocument(model, downloadReference, showTips, waitForDelete, ref downloadedList);
        }

        /// <summary>
        /// 下载源文件
        /// </summary>
        /// <param name="docModel">文档模型</param>
        /// <param name="downloadReference">是否下载参考文件</param>
        /// <param name="showTips">是否弹出提示</param>
        /// <param name="waitForDelete">是否等待删除原模型</param>
        /// <param name="downloadedList">已下载ID-文件路径</param>
        /// <param name="defDownloadPath">自定义下载路径,默认下载到用户工作空间</param>
        /// <returns></returns>
        public static bool DownloadDocument(DocModel docModel, bool downloadReference, bool showTips, bool waitForDelete, ref IDictionary<string, string> downloadedList, string defDownloadPath = null)
        {
            //等待删除动作可以开始
            if (waitForDelete)
            {
                // Blocks on the shared wait handle until it is signaled, so the download starts
                // only after the pending file operation allows it.
                SysInfo.FileOptWaitH.WaitOne();
            }

            // Resets the shared lists; downloadedList is cleared too, so after the call the
            // caller's map holds only ids from this call.
            fileModels.Clear();
            downloadedList.Clear();
            refDocListOfIsLast.Clear();

            //下载所需信息
            FileModel file = new FileModel();

            // defDownloadPath, when given, replaces the workspace path for the main file only;
            // references still go under the workspace.
            string savePath = defDownloadPath == null ? DocumentUtils.GetCombinePath(CurrUser.UserWksPath, docModel) : defDownloadPath;
            if (!downloadedList.ContainsKey(docModel.FileId))
            {
                if (FileController.GetFileInfoById(docModel.FileId, ref file))
                {
                    file.LocalFullPath = savePath;
                    downloadedList.Add(file.FileId, file.LocalFullPath);

                    //是否允许覆盖:迁出模型即使服务端有更新，依然保持本地编辑模型
                    string md5 = MD5Util.GetMD5HashFromFile(savePath);
                    bool canOverwrite = !(docModel.DocStatus == StatusIndex.CheckOut);

                    if (!file.Md5.Equals(md5))
                    {
                        if (canOverwrite || !File.Exists(savePath))
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(savePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                            }
                            fileModels.Add(file);
                        }
                    }


                    // References are fetched only when server info for the main file was found.
                    if (downloadReference)
                    {
                        //下载参考文件
                        ObservableCollection<DocRefModel> refModels = new ObservableCollection<DocRefModel>();
                        if (DocumentRefController.GetRefInfoList(docModel.DocumentId, ref refModels))
                        {
                            DownloadDocRec(refModels, file, ref downloadedList);
                        }
                    }

                }
            }

            //最后显示下发布的最新版本
            if (showTips && refDocListOfIsLast.Count > 0)
            {
                string str = "";
                foreach (string item in refDocListOfIsLast)
                {
                    str += "\n● " + item;
                }
                MessageBox.Show("以下被参考的设计文件有版本更新，请确认修改内容！" + str, SysMsg.TYPE_PROMPT, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }


            // An empty queue counts as success; otherwise the batch download's result is returned,
            // and files are written only at this point.
            return fileModels.Count <= 0 || FileController.DownloadFileWithProg(fileModels, false, FileController.DownloadWay.From8888);
        }

        /// <summary>
        /// 下载bim格式的gis文件
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <param name="strBimFileName">bim 文件的保存路径</param>
        /// <param name="downloadedList">已下载ID-文件路径</param>
        public static bool DownloadBimFile(string fileId, string strBimFileName, ref IDictionary<string, string> downloadedList)
        {
            fileModels.Clear();
            downloadedList.Clear();

            //下载所需信息
            FileModel file = new FileModel();


            if (!downloadedList.ContainsKey(fileId))
            {
                if (FileController.GetFileInfoById(fileId, ref file))
                {
                    file.LocalFullPath = strBimFileName;
                    downloadedList.Add(file.FileId, file.LocalFullPath);

                    string md5 = MD5Util.GetMD5HashFromFile(strBimFileName);

                    //本地文件存在,但是文件的MD5 和服务器的 MD5 值不同，重新覆盖下载
                    if (!file.Md5.Equals(md5))
                    {
                        //创建文件夹
                        if (!Directory.Exists(Path.GetDirectoryName(strBimFileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(strBimFileName));
                        }
                        fileModels.Add(file);
                    }
                }
            }


            return fileModels.Count <= 0 || FileController.DownloadFileWithProg(fileModels, false, FileController.DownloadWay.From8888);
        }
    }
}
