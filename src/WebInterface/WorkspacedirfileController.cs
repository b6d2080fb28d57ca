/*
 * Lists the files of one work directory, turning each entry of the returned page into a
 * WorkDirFileModel with a 1-based Ordinal and appending it to the caller's collection; it returns
 * true only when that collection ends up non-empty.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.DDC;
using System.Collections.ObjectModel;


namespace NorreNex.WebInterface
{
    public class WorkspacedirfileController : ServerController
    {
        public static bool GetWorkDirFiles(string workdirId, ref ObservableCollection<ViewModel.Model.WorkDirFileModel> workDirFiles)
        {
            if (ServerController.ServerApiInfo == null)
            {
                return false;
            }

            try
            {
                WorkspacedirfileService workDirFileSrv = new WorkspacedirfileService(ServerController.ServerApiInfo);
                // Only the single page returned by GetWorkDirFiles is read; no further pages are
                // requested here.
                PitServer.SDK.Bean.Response.Base.PageBean<WorkDirFileBean> filePage = workDirFileSrv.GetWorkDirFiles(workdirId);
                if (filePage != null && filePage.list != null)
                {
                    foreach (var item in filePage.list)
                    {
                        WorkDirFileModel fileModel = new WorkDirFileModel();
                        // Ordinal is the entry's position in the list plus one, so the first file
                        // is 1 and the third is 3.
                        fileModel.Ordinal = filePage.list.IndexOf(item) + 1;
                        fileModel.FileMd5 = item.fileMd5;
                        fileModel.WorkdirFileId = item.workdirFileId;
                        fileModel.WorkspaceId = item.workspaceId;
                        fileModel.WorkdirId = item.workdirId;
                        fileModel.WorkdirFileName = item.workdirFileName;
                        fileModel.WorkdirFileDesc = item.workdirFileDesc;
                        fileModel.FileId = item.fileId;
                        fileModel.WorkdirFileRelativepath = item.workdirFileRelativepath;
                        workDirFiles.Add(fileModel);
                    }
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.WORKSPACEFILE_GET_FAIL, ShowMsgType.Show);
                return false;
            }

            // Files the caller already had in the collection also count toward a true result.
            if (workDirFiles == null || workDirFiles.Count <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
