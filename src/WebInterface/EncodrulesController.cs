/*
 * Checks encoding rules on the server for a specialty within a project. The specialty code is
 * first translated into a facility basic type. One method asks whether a rule exists for that
 * type. The other submits object codes for an existence check and treats any SDK exception as
 * failure.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Request.Base;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Bean.Response.Base;
using PitServer.SDK.Bean.Response.DDC;
using System.Collections.Generic;

namespace NorreNex.WebInterface
{
    public class EncodrulesController : ServerController
    {
        /// <summary>
        /// Returns true only when the server returns a rule entity. A null reply returns false with
        /// no message, while an SDK error shows a message naming the specialty.
        /// </summary>
        public static bool GetInfoByFacilityBasicType(string specialtyCode, string projectId)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.DDC.EncodrulesService encodrulesService = new PitServer.SDK.Service.DDC.EncodrulesService();
                var entity = encodrulesService.InfoByFacilityBasicType(SysInfo.GetFacilityBasicType(specialtyCode), projectId);
                if (entity != null)
                {
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {

                DealWithException(ex, SysMsg.RULES_GETINFO_FAIL(SysInfo.GetSpecialtyName(specialtyCode)));
            }
            return false;
        }

        /// <summary>
        /// 校验对象KKS编码是否存在
        /// </summary>
        /// <param name="eobjectsKKSCodeList"></param>
        /// <param name="specialtyCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public static bool CheckeObjectKKSCode(IList<string> eobjectsKKSCodeList, string specialtyCode, string projectId)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }

            try
            {
                // The whole code list travels in one request object, tagged with the facility type
                // derived from the specialty and wrapped in a single-element list.
                CodeInfoRequest codeInfo = new CodeInfoRequest { eobjectsKKSCodeList = eobjectsKKSCodeList, facilitiesObjectType = SysInfo.GetFacilityBasicType(specialtyCode) };
                PitServer.SDK.Service.DDC.EncodrulesService encodrulesService = new PitServer.SDK.Service.DDC.EncodrulesService();

                // The return value is ignored. Success means only that the call did not throw an
                // SDK exception, so any rejection has to arrive as that exception, which is shown
                // without its SDK text.
                encodrulesService.CheckeObjectKKSCode(new List<CodeInfoRequest> { codeInfo }, projectId);
                return true;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                //检测对象编码存在性无需弹出框提示
                DealWithException(ex, SysMsg.KKSCODE_CHECK_FAIL, ShowMsgType.NotShowExmsg);
            }
            return false;
        }
    }
}
