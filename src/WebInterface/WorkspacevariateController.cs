/*
 * Reads the workspace variates of one variate type from the server and converts them to
 * VariateModel entries appended to a caller's collection. It returns false when ServerApiInfo is
 * null, after passing a PitServerSDKException to DealWithException, or when the collection is
 * empty afterwards.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Enum;
using PitServer.SDK.Service.DDC;
using System.Collections.ObjectModel;

namespace NorreNex.WebInterface
{
    /// <summary>
    /// 工序属性
    /// </summary>
    public class WorkspacevariateController : ServerController
    {

        /// <summary>
        /// 工序属性的分页查询
        /// </summary>
        public static bool GetWorkspaceVariates(string variateType, ref ObservableCollection<VariateModel> variates)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                // This service is built with ServerApiInfo, unlike WorkSpaceService.
                WorkspacevariateService service = new WorkspacevariateService(ServerApiInfo);
                PageBean<VariateBean> pageList = service.GetWorkspaceVariates(variateType);
                // A null page or list adds nothing, and the method then returns false only if the
                // caller's collection was empty.
                if (pageList != null && pageList.list != null)
                {
                    foreach (var item in pageList.list)
                    {
                        VariateModel entry = new VariateModel();
                        entry.VariateDesc = item.variateDesc;
                        entry.VariateId = item.variateId;
                        entry.VariateType = item.variateType;
                        entry.VariateCode = item.variateCode;
                        entry.VariateName = item.variateName;
                        entry.VariateValue = item.variateValue;
                        variates.Add(entry);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATE_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            if (variates == null || variates.Count <= 0) return false;
            return true;
        }
    }
}
