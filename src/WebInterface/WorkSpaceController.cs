/*
 * Wraps the workspace calls of the server SDK as static methods that return true on success and
 * false otherwise. Every method first returns false when ServerApiInfo is null. It then creates a
 * fresh WorkSpaceService and maps between SDK beans or requests and the view-model types. Only
 * PitServerSDKException is caught: it is handed with a message key and a display flag to
 * DealWithException, and the method returns false, while any other exception reaches the caller.
 * Query methods fill a ref collection or assign a ref result, and also report false when that
 * result is null or empty.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Service.DDC;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorreNex.WebInterface
{
    public class WorkSpaceController : ServerController
    {
        

        /// <summary>
        /// Fetches pages "1" and "2" of the workspaces in classifyId and appends both to the
        /// caller's collection, page 1 first, keeping any entries already there. The final check
        /// counts the whole collection, so a collection that was non-empty on entry still gives
        /// true when the server returns no items.
        /// </summary>
        public static bool QueryWorkspaceList(string classifyId, ref ObservableCollection<WorkspaceModel> workspaces)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                // The page number is passed as a string, and only these two pages are ever read.
                var firstResult = service.Page(classifyId, "1", ShowType.ShowAll);
                if (firstResult != null && firstResult.list != null)
                {
                    foreach (var item in firstResult.list)
                    {
                        WorkspaceModel entry = new WorkspaceModel();
                        // WorkspaceType takes classifyValue as its name and classifyId as its
                        // value; WorkspaceType and Softwareversion must already be non-null on a
                        // new WorkspaceModel, or these assignments throw.
                        entry.WorkspaceType.DictionarydataName = item.classifyValue;
                        entry.WorkspaceType.DictionarydataValue = item.classifyId;
                        entry.CreateTime = item.createTime;
                        entry.CreateUserId = item.createUserId;
                        entry.WorkspaceName = item.workspaceName;
                        entry.WorkspaceCode = item.workspaceCode;
                        entry.WorkspaceId = item.workspaceId;
                        entry.OrderId = item.orderId;
                        entry.Softwareversion.DictionarydataName = item.softwareversionName;
                        entry.Softwareversion.DictionarydataValue = item.softwareversionCode;
                        // Ordinal is the 1-based position within this page's own list, e.g. the
                        // third item of page 1 gets 3.
                        entry.Ordinal = firstResult.list.IndexOf(item) + 1;
                        workspaces.Add(entry);
                    }
                }

                // Numbering starts over here, so after a 10-item page 1 the first page-2 entry
                // also gets Ordinal 1, not 11.
                var result = service.Page(classifyId, "2", ShowType.ShowAll);
                if (result != null && result.list != null)
                {
                    foreach (var item in result.list)
                    {
                        WorkspaceModel entry = new WorkspaceModel();
                        entry.WorkspaceType.DictionarydataName = item.classifyValue;
                        entry.WorkspaceType.DictionarydataValue = item.classifyId;
                        entry.CreateTime = item.createTime;
                        entry.CreateUserId = item.createUserId;
                        entry.WorkspaceName = item.workspaceName;
                        entry.WorkspaceCode = item.workspaceCode;
                        entry.WorkspaceId = item.workspaceId;
                        entry.OrderId = item.orderId;
                        entry.Softwareversion.DictionarydataName = item.softwareversionName;
                        entry.Softwareversion.DictionarydataValue = item.softwareversionCode;
                        entry.Ordinal = result.list.IndexOf(item) + 1;
                        workspaces.Add(entry);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // If the page-2 call throws, the page-1 entries already added stay in the caller's
                // collection even though false is returned.
                DealWithException(ex, SysMsg.WORKSPACE_GETLIST_FAIL, ShowMsgType.Show);
                return false;
            }
            // A null or empty collection counts as failure even when no exception occurred.
            if (workspaces == null || workspaces.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Creates a workspace from the model: classify and software version are taken from the
        /// dictionary entries, workspaceType is fixed to CreateWSType.Workspace, and WorkspaceId is
        /// not sent. Returns true once Save returns without an SDK exception.
        /// </summary>
        public static bool SaveWorkspace(WorkspaceModel workspaceModel)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                WorkSpaceRequest request = new WorkSpaceRequest();
                request.classifyId = workspaceModel.WorkspaceType.DictionarydataValue;
                request.classifyValue = workspaceModel.WorkspaceType.DictionarydataName;
                request.workspaceCode = workspaceModel.WorkspaceCode;
                request.workspaceName = workspaceModel.WorkspaceName;
                request.orderId = workspaceModel.OrderId;
                // Only the software version code is sent here, while UpdateWorkspace also sends
                // its name.
                request.softwareversionCode = workspaceModel.Softwareversion.DictionarydataValue;
                request.workspaceType = CreateWSType.Workspace;
                service.Save(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACE_SAVE_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overwrites fields of the caller's model with the bean from Info, so wsModel and its
        /// WorkspaceType and Softwareversion must be non-null. CreateTime, CreateUserId and Ordinal
        /// keep their previous values.
        /// </summary>
        public static bool WorkspaceInfo(string workspaceId, ref WorkspaceModel wsModel)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                WorkspaceBean bean = service.Info(workspaceId);

                wsModel.WorkspaceId = bean.workspaceId;
                wsModel.WorkspaceType.DictionarydataValue = bean.classifyId;
                wsModel.WorkspaceType.DictionarydataName = bean.classifyValue;
                wsModel.WorkspaceCode = bean.workspaceCode;
                wsModel.WorkspaceName = bean.workspaceName;
                wsModel.Softwareversion.DictionarydataName = bean.softwareversionName;
                wsModel.Softwareversion.DictionarydataValue = bean.softwareversionCode;
                wsModel.OrderId = bean.orderId;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACE_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends id, code, name, order and software version code and name. The classify fields are
        /// not set on the request, unlike SaveWorkspace.
        /// </summary>
        public static bool UpdateWorkspace(WorkspaceModel workspaceModel)
        {
            if (ServerApiInfo == null) return false;

            try
            {
                WorkSpaceService service = new WorkSpaceService();
                WorkSpaceRequest request = new WorkSpaceRequest();
                request.workspaceId = workspaceModel.WorkspaceId;
                request.workspaceCode = workspaceModel.WorkspaceCode;
                request.workspaceName = workspaceModel.WorkspaceName;
                request.orderId = workspaceModel.OrderId;
                request.softwareversionCode = workspaceModel.Softwareversion.DictionarydataValue;
                request.softwareversionName = workspaceModel.Softwareversion.DictionarydataName;
                service.Update(request);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACE_SET_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when Delete returns without an SDK exception; nothing from the server is
        /// checked.
        /// </summary>
        public static bool DeleteWorkspace( string workspaceId)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                service.Delete(workspaceId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACE_DELETE_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces workspaceRess with the service result for docId and returns false when that
        /// result is null or empty.
        /// </summary>
        public static bool DownloadResources(string docId, ref IList<WorkspaceLocationBean> workspaceRess)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                workspaceRess = service.DownloadResources(docId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACERES_DOWNLOAD_FAIL, ShowMsgType.Show);
                return false;
            }
            if (workspaceRess == null || workspaceRess.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Same pattern as DownloadResources, but it passes ShowMsgType.NotShow to
        /// DealWithException, as do the next two methods.
        /// </summary>
        public static bool GetWorkspaceByDocumentId(string docId, ref IList<WKBindWorkspaceItem> items)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                items = service.GetWorkspaceByDocumentId(docId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACERES_CORRESPOND_FAIL, ShowMsgType.NotShow);
                return false;
            }
            if (items == null || items.Count <= 0) return false;
            return true;
        }


        /// <summary>
        /// The result is a single object, so only null counts as failure here.
        /// </summary>
        public static bool GetWorkspaceBasicResource(string softwareCode, ref WKBasicResource wKBasicResource)
        {
            if (ServerApiInfo == null) return false;

            try
            {
                WorkSpaceService service = new WorkSpaceService();
                wKBasicResource = service.GetWorkspaceBasicResourceByCode(softwareCode);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACERES_CORRESPOND_FAIL, ShowMsgType.NotShow);
                return false;
            }
            if (wKBasicResource == null) return false;
            return true;
        }

        /// <summary>
        /// Fetches the resources for docId limited to the given workspaces, then converts every
        /// file location and variable value through StringUtils.UTF8String before handing the list
        /// back.
        /// </summary>
        public static bool GetResourseByDocumentIdAndWorkspaceIds(IList<string> workspaceIds,string docId, ref IList<WorkspaceLocationBean> beans)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                beans = service.GetResourseByDocumentIdAndWorkspaceIds(workspaceIds,docId);
                // A null result is failure, as below. fileResources and variableTables of each
                // item are read without null checks, here and by the callers.
                if (beans == null) return false;
                foreach (var item in beans)
                {
                    foreach (var fileBean in item.fileResources)
                    {
                        // The strings are rewritten in place on the returned beans, so the caller
                        // receives the converted values.
                        fileBean.location = PitServer.SDK.Utils.StringUtils.UTF8String(fileBean.location);
                    }
                    foreach (var val in item.variableTables)
                    {
                        val.value = PitServer.SDK.Utils.StringUtils.UTF8String(val.value);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACERES_DOWNLOAD_FAIL, ShowMsgType.NotShow);
                return false;
            }
            if (beans == null || beans.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Appends one VariateTypeModel per returned item to the caller's collection, keeping
        /// earlier entries. It returns false only when the collection is empty afterwards.
        /// </summary>
        public static bool GetVariateTypeByWorkspaceId(string workspaceId, ref ObservableCollection<VariateTypeModel> variateTypes)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                var result = service.GetVariateTypeByWorkspaceId(workspaceId);
                foreach (var item in result)
                {
                    VariateTypeModel entry = new VariateTypeModel();
                    entry.VariateType = item.variateType;
                     entry.VariateTypeValue= item.variateTypeValue;
                    variateTypes.Add(entry);
                }

            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATETYPE_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            if (variateTypes == null || variateTypes.Count <= 0) return false;
            return true;
        }


        /// <summary>
        /// Same as GetVariateTypeByWorkspaceId, but the lookup is keyed by software version code.
        /// </summary>
        public static bool GetVariateTypeBySoft(string softwareversionCode, ref ObservableCollection<VariateTypeModel> variateTypes)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                var result = service.GetVariateTypeBySoft(softwareversionCode);
                foreach (var item in result)
                {
                    VariateTypeModel entry = new VariateTypeModel();
                    entry.VariateType = item.variateType;
                    entry.VariateTypeValue = item.variateTypeValue;
                    variateTypes.Add(entry);
                }

            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.VARIATETYPE_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            if (variateTypes == null || variateTypes.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Sends the nested map together with the workspace id, with workdirId going out as rootId
        /// and relativePath as rootPath. True means only that UploadResources raised no SDK
        /// exception.
        /// </summary>
        public static bool UploadResources(string workspaceId,string workdirId,string relativePath, IDictionary<string, IDictionary<string, string>> map)
        {
            if (ServerApiInfo == null) return false;
            try
            {
                WorkSpaceService service = new WorkSpaceService();
                ResourcesRequest request = new ResourcesRequest();
                request.map = map;
                request.workspaceId = workspaceId;
                request.rootId = workdirId;
                request.rootPath = relativePath;
                service.UploadResources(request);
            }

            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.WORKSPACERES_UPLOAD_FAIL, ShowMsgType.Show);
                return false;
            }
            return true;


        }

    }
}
