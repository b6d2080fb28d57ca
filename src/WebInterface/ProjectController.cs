/*
 * Reads projects from the server and copies them into view models. Page lists the current user's
 * projects into a collection. Info fills one model by project id, and InfoByOriginalProjectId does
 * the same by original id. HasProjectByOriginalId only tests that the original-id lookup yields a
 * project. Each of the four returns false without a session, and each copies fields one by one
 * instead of using the shared mapper.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;
using System.Collections.ObjectModel;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class ProjectController : ServerController
    {
        /// <summary>
        /// Appends to the caller's collection, so existing items keep their place. A repeat call
        /// adds a second run whose ordinals start again at 1.
        /// </summary>
        public static bool Page(ref ObservableCollection<ProjectInfoModel> infoList)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.DDC.ProjectService service = new PitServer.SDK.Service.DDC.ProjectService();
                var result = service.MyProjects();
                // The reply has to carry a list. Only SDK exceptions are caught here, so anything
                // else thrown while reading it reaches the caller.
                foreach (var item in result.list)
                {
                    ProjectInfoModel projectInfo = new ProjectInfoModel();
                    projectInfo.ProjectId = item.projectId;
                    projectInfo.UpprojectId = item.upprojectId;
                    projectInfo.ProjectType = item.projectType;
                    projectInfo.ProjectName = item.projectName;
                    projectInfo.ProjectCode = item.projectCode;
                    projectInfo.ProjectDesc = item.projectDesc;
                    projectInfo.DesignPhaseName = item.designPhaseName;
                    projectInfo.DesignBasisName = item.designBasisName;
                    projectInfo.FinishedVersionRule = item.finishedVersionRule;
                    // Only this list path fills FinishedVersionRuleName. Models filled by Info or
                    // InfoByOriginalProjectId keep whatever value that property already had.
                    projectInfo.FinishedVersionRuleName = item.finishedVersionRuleName;
                    projectInfo.ConstructionUnit = item.constructionUnit;
                    projectInfo.DesignUnit = item.designUnit;
                    projectInfo.CreateTime = item.createTime;
                    projectInfo.CreateUserId = item.createUserId;
                    projectInfo.DesignunitLeader = item.designunitLeader;
                    projectInfo.DesignTechnicaldirector = item.designTechnicaldirector;
                    projectInfo.ProjectLongitude = item.projectLongitude;
                    projectInfo.ProjectLatitude = item.projectLatitude;
                    projectInfo.OrderId = item.orderId;
                    // Ordinal is the IndexOf position plus one, so for a list of three projects
                    // the ordinals run 1, 2, 3.
                    projectInfo.Ordinal = result.list.IndexOf(item) + 1;
                    infoList.Add(projectInfo);
                }

            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.PROJECT_GET_FAIL);
                return false;
            }
            if (infoList == null || infoList.Count < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overwrites fields of the model passed in rather than creating a new one. Properties not
        /// assigned below keep their previous values.
        /// </summary>
        public static bool Info(string projectId, ref ProjectInfoModel proInfo)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.DDC.ProjectService service = new PitServer.SDK.Service.DDC.ProjectService();
                var result = service.Info(projectId);


                proInfo.ProjectId = result.projectId;
                proInfo.UpprojectId = result.upprojectId;
                proInfo.ProjectType = result.projectType;
                proInfo.ProjectName = result.projectName;
                proInfo.ProjectCode = result.projectCode;
                proInfo.ProjectDesc = result.projectDesc;
                proInfo.DesignPhaseName = result.designPhaseName;
                proInfo.DesignBasisName = result.designBasisName;
                proInfo.FinishedVersionRule = result.finishedVersionRule;
                proInfo.ConstructionUnit = result.constructionUnit;
                proInfo.DesignUnit = result.designUnit;
                proInfo.CreateTime = result.createTime;
                proInfo.CreateUserId = result.createUserId;
                proInfo.DesignunitLeader = result.designunitLeader;
                proInfo.DesignTechnicaldirector = result.designTechnicaldirector;
                proInfo.ProjectLongitude = result.projectLongitude;
                proInfo.ProjectLatitude = result.projectLatitude;
                proInfo.OrderId = result.orderId;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // A failed lookup leaves proInfo untouched and shows the SDK message after the
                // project-info failure text.
                DealWithException(ex, SysMsg.PROJECT_GETINFO_FAIL);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same field copying as Info, but the server looks the project up by its original id.
        /// </summary>
        public static bool InfoByOriginalProjectId(string projectId, ref ProjectInfoModel proInfo)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {

                PitServer.SDK.Service.DDC.ProjectService service = new PitServer.SDK.Service.DDC.ProjectService();
                var result = service.InfoByOriginalProjectId(projectId);


                proInfo.ProjectId = result.projectId;
                proInfo.UpprojectId = result.upprojectId;
                proInfo.ProjectType = result.projectType;
                proInfo.ProjectName = result.projectName;
                proInfo.ProjectCode = result.projectCode;
                proInfo.ProjectDesc = result.projectDesc;
                proInfo.DesignPhaseName = result.designPhaseName;
                proInfo.DesignBasisName = result.designBasisName;
                proInfo.FinishedVersionRule = result.finishedVersionRule;
                proInfo.ConstructionUnit = result.constructionUnit;
                proInfo.DesignUnit = result.designUnit;
                proInfo.CreateTime = result.createTime;
                proInfo.CreateUserId = result.createUserId;
                proInfo.DesignunitLeader = result.designunitLeader;
                proInfo.DesignTechnicaldirector = result.designTechnicaldirector;
                proInfo.ProjectLongitude = result.projectLongitude;
                proInfo.ProjectLatitude = result.projectLatitude;
                proInfo.OrderId = result.orderId;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.PROJECT_GETINFO_FAIL);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike the methods above, this one does not show a box for an SDK failure. The single
        /// warning below covers both a failed call and a null reply.
        /// </summary>
        public static bool HasProjectByOriginalId(string projectId)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            ProjectBean result = null;
            try
            {

                PitServer.SDK.Service.DDC.ProjectService service = new PitServer.SDK.Service.DDC.ProjectService();
                result = service.InfoByOriginalProjectId(projectId);
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // NotShow only logs, so the user sees just the one warning that follows.
                DealWithException(ex, SysMsg.PROJECT_GETINFO_FAIL, ShowMsgType.NotShow);
            }
            if (result == null)
            {
                // Uses the WinForms message box rather than the WPF one used elsewhere. The text
                // asks the user to confirm that the project has been synchronised to the
                // collaboration platform.
                System.Windows.Forms.MessageBox.Show("查询同步项目失败，请确认此项目已同步到协同平台中！", SysMsg.TYPE_WARNING,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }

            return true;
        }

    }
}
