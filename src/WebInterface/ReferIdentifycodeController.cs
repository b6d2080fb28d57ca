/*
 * Loads the identification code entries of one code segment for a project into a caller's
 * collection. The segment enum is turned into its code string, and each item of the SDK reply is
 * mapped into an IdenfyTypeCodeModel. On SDK failure the caller chooses whether the error is shown
 * or only logged.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Request.Base;
using PitServer.SDK.Bean.Request.Edata;
using PitServer.SDK.Bean.Response.DDC;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace NorreNex.WebInterface
{
    class ReferIdentifycodeController : ServerController
    {
        /// <summary>
        /// 分部编号
        /// </summary>
        public enum SubsegmentCode
        {
            /// <summary>
            /// （构件类型编码）
            /// </summary>
            [Description("构件类型编码")]
            M1301,

            /// <summary>
            /// （材料编码）
            /// </summary>
            [Description("材料编码")]
            M1401,
            /// <summary>
            /// （建（构）筑物和区域分类码）
            /// </summary>
            [Description("建（构）筑物和区域分类码")]
            M1201,
            /// <summary>
            /// （全厂码）
            /// </summary>
            [Description("全厂码")]
            M0300
        }

        /// <summary>
        /// Each member maps to its own name. A value outside the enum gives an empty code.
        /// </summary>
        private static string GetSubsegmentCode(SubsegmentCode code)
        {
            switch (code)
            {
                case SubsegmentCode.M1301:
                    return "M1301";
                case SubsegmentCode.M1401:
                    return "M1401";
                case SubsegmentCode.M1201:
                    return "M1201";
                case SubsegmentCode.M0300:
                    return "M0300";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns true only when the server sends at least one item, unlike the dictionary loader,
        /// which also counts entries already in the collection. Items are appended, so earlier
        /// contents stay.
        /// </summary>
        public static bool GetIdentifyCodeList(SubsegmentCode code,string projectId, ref ObservableCollection<IdenfyTypeCodeModel> codeInfoModels, bool showMsg=true)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.Edata.ReferIdentifycodeService service = new PitServer.SDK.Service.Edata.ReferIdentifycodeService();
                IList<IdenfyTypeCodeBean> beans = service.GetIdentifyCodeList(GetSubsegmentCode(code),projectId);

                if (beans != null && beans.Count > 0)
                {
                    foreach (var item in beans)
                    {
                        codeInfoModels.Add(AutoMapping<IdenfyTypeCodeBean, IdenfyTypeCodeModel>(item));
                    }
                    return true;
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // The failure message names the segment by its Description attribute text. Passing
                // showMsg as false switches to NotShow, which only logs.
                DealWithException(ex, SysMsg.CODEINFO_GETINFO_FAIL(SysUtils.GetDescriptionByName(code)),showMsg==true?ShowMsgType.Show:ShowMsgType.NotShow);
            }
            return false;
        }


    }
}
