using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.DDC;
using System.Collections.ObjectModel;


namespace NorreNex.WebInterface
{
    /// <summary>
    /// Lists the files of one workspace directory as view models numbered from 1.
    /// </summary>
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
                PitServer.SDK.Bean.Response.Base.PageBean<WorkDirFileBean> tasks = workDirFileSrv.GetWorkDirFiles(workdirId);
                if (tasks != null && tasks.list != null)
                {
                    foreach (var item in tasks.list)
                    {
                        WorkDirFileModel task = new WorkDirFileModel();
                        // IndexOf is a linear search per item, so numbering is quadratic in list
                        // size; equal items would also get the number of the first match.
                        task.Ordinal = tasks.list.IndexOf(item) + 1;
                        task.FileMd5 = item.fileMd5;
                        task.WorkdirFileId = item.workdirFileId;
                        task.WorkspaceId = item.workspaceId;
                        task.WorkdirId = item.workdirId;
                        task.WorkdirFileName = item.workdirFileName;
                        task.WorkdirFileDesc = item.workdirFileDesc;
                        task.FileId = item.fileId;
                        task.WorkdirFileRelativepath = item.workdirFileRelativepath;
                        workDirFiles.Add(task);
                    }
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.WORKSPACEFILE_GET_FAIL, ShowMsgType.Show);
                return false;
            }

            // An empty list is reported as failure.
            if (workDirFiles == null || workDirFiles.Count <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
