/*
 * Tree node for engineering data-layer items. ItemName and ItemText are for display, a block of
 * string link attributes follows, and Child holds sub-nodes. ProjectInfo and VolumeInfo point to
 * other nodes of the same type, so a node can carry its project and volume context outside the
 * child tree. The constructor creates only the child list; ProjectInfo and VolumeInfo start null.
 */
using System.Collections.Generic;


namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 工程数据层信息
    /// </summary>
    public class PimsDgnModel
    {
        /// <summary>
        /// 项目信息
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 显示的文本
        /// </summary>
        public string ItemText { get; set; }


        #region DGNLINK属性
        /// <summary>
        /// Every link attribute is stored as a string, including Version, and none is parsed.
        /// </summary>
        public string ID { get; set; }
        public string FullNodeID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string MiniCode { get; set; }
        public string ProjectType { get; set; }
        public string PhaseName { get; set; }
        public string IndexCode { get; set; }
        public string Version { get; set; }
        public string ClassType { get; set; }
        public string State { get; set; }
        public string SpecialtyName { get; set; }
        public string FileStoreID { get; set; }
        public string DirPath { get; set; }
        public string FileName { get; set; }
        #endregion

        /// <summary>
        /// 工程信息
        /// </summary>
        public PimsDgnModel ProjectInfo { get; set; }

        /// <summary>
        /// 卷册信息
        /// </summary>
        public PimsDgnModel VolumeInfo { get; set; }

        /// <summary>
        /// 下级节点
        /// </summary>
        public IList<PimsDgnModel> Child { get; set; }

        public PimsDgnModel()
        {
            // An empty list marks a leaf node.
            Child = new List<PimsDgnModel>();
        }
    }
}
