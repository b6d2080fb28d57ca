/*
 * Data classes for an encoding rule, nested in three levels. An EncodrulesModel holds identify
 * surfaces, each surface holds code segments, and each segment holds sub-segments. Every level
 * repeats ProjectId and EncodRulesId, and the lower levels also carry their parents' codes. Each
 * constructor creates an empty child list, so the tree can be built by adding items without null
 * checks.
 */
using System.Collections.Generic;


namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 子区段信息
    /// </summary>
    public class SubSegmentModel
    {
        public string SubsegmentId { get; set; }
        public string ProjectId { get; set; }
        public string EncodRulesId { get; set; }
        /// <summary>
        /// Sub-segments keep both parent codes, the identify surface code and the code segment
        /// code, besides their own.
        /// </summary>
        public string IdentifySurfaceCode { get; set; }
        public string CodesegmentCode { get; set; }
        public string SubsegmentCode { get; set; }
        public string SubsegmentName { get; set; }
        public string SubsegmentDesc { get; set; }
        public string SubsegmentChar { get; set; }
        public int? SubsegmentLength { get; set; }
        /// <summary>
        /// These flags are nullable ints rather than bools, so null stays distinct from zero.
        /// </summary>
        public int? IsMatchingReference { get; set; }
        /// <summary>
        /// OrderId is stored as given; nothing in these classes sorts by it.
        /// </summary>
        public int? OrderId { get; set; }
        public int? IsMatchingObjclassify { get; set; }
    }


    /// <summary>
    /// 代码分段
    /// </summary>
    public class CodeSegmentModel
    {
        public string CodesegmentId { get; set; }
        public string ProjectId { get; set; }
        public string EncodRulesId { get; set; }
        public string IdentifySurfaceCode { get; set; }
        public string CodesegmentCode { get; set; }
        public string CodesegmentName { get; set; }
        public string CodesegmentDesc { get; set; }
        public int? OrderId { get; set; }
        public int? Length { get; set; }

        /// <summary>
        /// 子区段列表
        /// </summary>
        public IList<SubSegmentModel> List { get; set; }

        public CodeSegmentModel()
        {
            // Starts empty, so a segment without sub-segments has a zero-length list rather than
            // null.
            List = new List<SubSegmentModel>();
        }
    }


    /// <summary>
    /// 识别符区段配置信息
    /// </summary>
    public class IdentifySurfaceModel
    {
        public string IdentifySurfaceId { get; set; }
        public string ProjectId { get; set; }
        public string EncodRulesId { get; set; }
        public string IdentifySurfaceCode { get; set; }
        public string IdentifySurfaceName { get; set; }
        public string IdentifySurfaceType { get; set; }
        public string PrefixCode { get; set; }
        public string IdentifySurfaceDesc { get; set; }
        public int? IsOmitPrefix { get; set; }
        public int? OrderId { get; set; }
        public int? Length { get; set; }
        public IList<CodeSegmentModel> CodeSegmentList { get; set; }

        public IdentifySurfaceModel()
        {
            // Starts empty, so a surface without segments still exposes a usable list.
            CodeSegmentList = new List<CodeSegmentModel>();
        }
    }

    /// <summary>
    /// 编码规则信息
    /// </summary>
    public class EncodrulesModel
    {
        public string EncodRulesId { get; set; }
        public string ProjectId { get; set; }
        public string FacilityBasicType { get; set; }

        /// <summary>
        /// 建构筑物类型
        /// </summary>
        public string FacilityBasicTypeName { get; set; }
        /// <summary>
        /// The property name is kept exactly as spelled. Nothing here checks it against the segment
        /// lengths.
        /// </summary>
        public int? TotalLengtn { get; set; }
        public IList<IdentifySurfaceModel> IdentifySurfaceList { get; set; }

        public EncodrulesModel()
        {
            // Starts empty so surfaces can be added directly.
            IdentifySurfaceList = new List<IdentifySurfaceModel>();
        }
    }
}
