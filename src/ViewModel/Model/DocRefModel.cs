/*
 * Plain data record for a reference relation between design documents. It carries ids, model
 * names, nesting depth, version and status values. Children lets records form a tree, and the
 * constructor starts it empty so nodes can be added without a null check. No value is checked or
 * derived here.
 */
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.Model
{
    public class DocRefModel
    {
        /// <summary>
        /// 排序 ID
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// 文档ID
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string DocDesc { get; set; }

        /// <summary>
        /// 文档关系ID
        /// </summary>
        public string DocumentrefId { get; set; }

        /// <summary>
        /// These nullable values stay null when none was supplied, which is distinct from zero or
        /// false.
        /// </summary>
        public int? Flags { get; set; }
        public int? MasterModelid { get; set; }
        public string MasterModelName { get; set; }
        public int? Nestdepth { get; set; }
        public bool? NewRefVersion { get; set; }
        public int? RefModelid { get; set; }
        public string RefModelName { get; set; }
        public int? RefType { get; set; }
        public string RefdocId { get; set; }
        public int? FolderIndex { get; set; }

        /// <summary>
        /// These enums are not nullable, so they default to their zero member when never set.
        /// </summary>
        public StatusIndex DocStatus { get; set; }
        public ImageIndex DocImage { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Nullable longs, null when the source gave no element id or version sequence.
        /// </summary>
        public long? ElementId { get; set; }

        public long? VersionSeq { get; set; }

        /// <summary>
        /// 关系表配置信息（用于可选参考导入）
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 是否成品版本 0否 1是
        /// </summary>
        public bool? IsConfirmversion { get; set; }

        public int? RefWay { get; set; }

        // 双核获取当前服务器上被参考文档各信息
        public string RefDocName { get; set; }
        public string PublishTime { get; set; }


        /// <summary>
        /// 子节点
        /// </summary>
        public ObservableCollection<DocRefModel> Children { get; set; }

        /// <summary>
        /// An empty child list means a leaf; callers can add children without creating the
        /// collection first.
        /// </summary>
        public DocRefModel()
        {
            Children = new ObservableCollection<DocRefModel>();
        }
    }
}
