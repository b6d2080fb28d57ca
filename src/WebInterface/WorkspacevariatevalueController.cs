/*
 * Lists, reads and deletes the variate values of a workspace, mapping SDK beans to
 * VariateValueModel. Each method returns false when ServerApiInfo is null, or after passing a
 * PitServerSDKException to DealWithException. Only the list method also treats an empty result as
 * failure, counting the caller's whole collection including entries it already held.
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
    /// 工序属性值
    /// </summary>
    public class WorkspacevariatevalueController : ServerController
    {

        /// <summary>
        /// 工序属性的分页查询
        /// </summary>
        public static bool GetWorkspaceVariateValues(string workspaceId, string variateType, ref ObservableCollection<VariateValueModel> variates)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkspacevariatevalueService service = new WorkspacevariatevalueService(ServerApiInfo);
                // A single Page call is made, so only the items of the page the service returns
                // are added.
                PageBean<VariateValueBean> pageList = service.Page(workspaceId, variateType);
                if (pageList != null && pageList.list != null)
                {
                    foreach (var item in pageList.list)
                    {
                        VariateValueModel entry = new VariateValueModel();
                        entry.VariateDesc = item.variateDesc;
                        entry.VariateId = item.variateId;
                        entry.WorkspaceVariatevalue = item.workspaceVariatevalue;
                        entry.VariateCode = item.variateCode;
                        entry.VariateName = item.variateName;
                        entry.WorkspaceId = item.workspaceId;
                        // Ordinal is the 1-based position in the returned list, e.g. the first
                        // item gets 1.
                        entry.Ordinal = pageList.list.IndexOf(item) + 1;
                        variates.Add(entry);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATEVALUE_GETLIST_FAIL, ShowMsgType.Show);
                return false;
            }
            if (variates == null || variates.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// 获取工序属性值
        /// </summary>
        public static bool GetWorkspaceVariateValue(string workspaceId, string variateId, ref VariateValueModel variate)
        {
            // Copies the Info result into the caller's model, which must be non-null. OperateType
            // is set here but not by the list method, and Ordinal keeps its previous value.
            if (ServerApiInfo == null) return false;
            try
            {
                WorkspacevariatevalueService service = new WorkspacevariatevalueService(ServerApiInfo);
                VariateValueBean result = service.Info(workspaceId, variateId);
                variate.VariateCode = result.variateCode;
                variate.VariateId = result.variateId;
                variate.WorkspaceVariatevalue = result.workspaceVariatevalue;
                variate.VariateDesc = result.variateDesc;
                variate.VariateName = result.variateName;
                variate.WorkspaceId = result.workspaceId;
                variate.OperateType = result.operateType;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATEVALUE_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除工序属性值
        /// </summary>
        public static bool DeleteWorkspaceVariateValue(string workspaceId, string variateId)
        {
            if (ServerApiInfo == null) return false;

            try
            {
                // Returns true when Delete returns without an SDK exception; no result is checked.
                WorkspacevariatevalueService service = new WorkspacevariatevalueService(ServerApiInfo);
                service.Delete(workspaceId, variateId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATEVALUE_DELETE_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }
    }
}
