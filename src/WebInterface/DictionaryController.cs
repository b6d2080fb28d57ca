/*
 * Loads the dictionary entries of one category from the server into a caller's collection. The
 * category enum is turned into the server's code string and the SDK returns beans. The shared
 * property-name mapper then copies each bean into a DictionaryModel, which is appended to the
 * collection.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Request.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;



namespace NorreNex.WebInterface
{
    public class DictionaryController : ServerController
    {
        public enum DicCode
        {
            /// <summary>
            /// 工作空间分类
            /// </summary>
            WorkspaceType,
            /// <summary>
            /// 软件支持类型
            /// </summary>
            Software,
            /// <summary>
            /// 工作空间路径
            /// </summary>
            WorkspacePath,

            /// <summary>
            /// 设计成果发布目的
            /// </summary>
            PublishPurpose,

            /// <summary>
            /// 设施对象类型
            /// </summary>
            FacilitiesObject
        }


        /// <summary>
        /// Maps each enum member to the literal code the server expects. A value outside the enum
        /// falls to the default and yields an empty code.
        /// </summary>
        private static string GetCodeString(DicCode code)
        {
            switch (code)
            {
                case DicCode.Software:
                    return "SOFTWARE_SUPPORT";
                case DicCode.WorkspaceType:
                    return "WORKSPACE_CLASSIFICATION";
                case DicCode.WorkspacePath:
                    return "WORK_DIR_PATH";
                case DicCode.PublishPurpose:
                    return "PUBLISH_PURPOSE";
                case DicCode.FacilitiesObject:
                    return "FacilityObjectBasicTypes";

                default:
                    return "";

            }
        }

        /// <summary>
        /// Appends to dictionarydatas rather than replacing it, so entries already present are kept
        /// and a repeat call duplicates them. Returns true only when the collection ends non-empty,
        /// which counts earlier items even if the server returned none.
        /// </summary>
        public static bool QueryDicNameByDicCode(DicCode code, ref ObservableCollection<DictionaryModel> dictionarydatas)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.Base.DictionaryService service = new PitServer.SDK.Service.Base.DictionaryService();
                IList<PitServer.SDK.Bean.Response.Base.DictionaryBean> beans = service.QueryDicNameByDicCode(GetCodeString(code));

                // A null or empty reply adds nothing but is not an error. The result then depends
                // on what the collection already held.
                if (beans != null && beans.Count > 0)
                {
                    foreach (var item in beans)
                    {
                        DictionaryModel model = AutoMapping<PitServer.SDK.Bean.Response.Base.DictionaryBean, DictionaryModel>(item);
                        dictionarydatas.Add(model);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                // This overload shows the SDK message with no prefix after logging it.
                DealWithException(ex);
                return false;
            }
            if (dictionarydatas == null || dictionarydatas.Count <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
