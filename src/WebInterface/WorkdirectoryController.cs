/*
 * Reads the workspace root path from the WorkspacePath dictionary entry through
 * DictionaryController and returns true only when a non-empty path results.
 */
using System.Collections.ObjectModel;
using NorreNex.ViewModel.Model;
using NorreNex.XmlHelper;
using log4net;
using System.Windows;
using PitServer.SDK.Service.DDC;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;

namespace NorreNex.WebInterface
{
    public class WorkdirectoryController : ServerController
    {
        // 查询工作空间实际路径
        public static bool GetWorkspaceRoot(ref string wksPath)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }

            try
            {
                ObservableCollection<DictionaryModel> data = new ObservableCollection<DictionaryModel>();
                // The first dictionary entry's value is used; if the query fails, wksPath keeps
                // the caller's value, so a non-empty incoming value still yields true.
                if (DictionaryController.QueryDicNameByDicCode(DictionaryController.DicCode.WorkspacePath, ref data))
                {
                    wksPath = data[0].DictionarydataValue;
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.WORKDIR_GET_FAIL, ShowMsgType.Show);
                return false;
            }

            return !string.IsNullOrEmpty(wksPath);
        }
    }
}
