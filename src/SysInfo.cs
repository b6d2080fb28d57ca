/*
 * Shared static settings for temporary folders and the engine name, plus helpers for progress
 * values and specialty lookups. FileOptWaitH starts signalled, so the first wait passes at once;
 * as an AutoResetEvent it lets one waiter through per Set, and SysUtils.DeleteFiles calls Set
 * after deleting. The specialty helpers query the facilities-object dictionary on every call.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex
{
    /// <summary>
    /// 系统信息:临时路径、引擎名、进度比例、专业查询
    /// </summary>
    public static class SysInfo
    {
        /// <summary>
        /// 临时DGN文件夹
        /// </summary>
        public static string PATH_DGNTMP = Path.GetTempPath() + @"NorreNex\DgnTmp\";

        /// <summary>
        /// 临时PDF文件夹
        /// </summary>
        public static string PATH_PDFTMP = Path.GetTempPath() + @"NorreNex\PdfTmp\";

        /// <summary>
        /// 临时签名、条码图片文件夹
        /// </summary>
        public static string PATH_SIGNIMAGETMP = Path.GetTempPath() + @"NorreNex\SignImageTmp\";

        /// <summary>
        /// 引擎名,登录时从配置变量 _ENGINENAME 读取
        /// </summary>
        public static string _ENGINENAME = "";

        /// <summary>
        /// 文件关闭时的删除动作完成后放行等待的下载
        /// </summary>
        public static EventWaitHandle FileOptWaitH = new AutoResetEvent(true);

        /// <summary>
        /// 进度条的值:0..1 的比例映射到 0..100
        /// </summary>
        public static double ScheduleValue(double fraction)
        {
            // For example, 0.25 gives 25. Values outside 0..1 are not clamped.
            return fraction * 100;
        }

        /// <summary>
        /// 专业对应的设施对象基础类型,来自字典 FacilityObjectBasicTypes(值为专业编码,描述为设施类型)
        /// </summary>
        public static string GetFacilityBasicType(string specialtyCode)
        {
            DictionaryModel item = GetSpecialty(specialtyCode);
            // When no entry matches, the code itself is returned, so an unknown code X gives X.
            return item != null ? item.Description : specialtyCode;
        }

        /// <summary>
        /// 专业名称
        /// </summary>
        public static string GetSpecialtyName(string specialtyCode)
        {
            DictionaryModel item = GetSpecialty(specialtyCode);
            return item != null ? item.DictionarydataName : specialtyCode;
        }

        private static DictionaryModel GetSpecialty(string specialtyCode)
        {
            ObservableCollection<DictionaryModel> items = new ObservableCollection<DictionaryModel>();
            DictionaryController.QueryDicNameByDicCode(DictionaryController.DicCode.FacilitiesObject, ref items);
            // Matches the dictionary value exactly; the first match wins if values repeat, and
            // null is returned when none match.
            return items.FirstOrDefault(t => t.DictionarydataValue == specialtyCode);
        }
    }
}
