/*
 * Tree node for workspace working directories, with Children for sub-directories and Parent as the
 * back-link. ParentsInHierarch walks the Parent chain and returns ancestors root first. IsExpanded
 * and IsSelected are plain properties that raise no change notifications.
 */
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.Model
{
    public class WorkDirModel
    {
        public ImageIndex DirImage { get; set; }
        public string WorkdirId { get; set; }
        public string UpWorkdirId { get; set; }
        public string WorkdirName { get; set; }
        public string RelativePath { get; set; }
        public string WorkdirDesc { get; set; }

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }


        /// <summary>
        /// 子节点
        /// </summary>
        public ObservableCollection<WorkDirModel> Children { get; set; }

        //父节点
        public WorkDirModel Parent { get; set; }

        // 根据当前节点，按顺序获取其所有父节点集合（不包含当前节点）
        public ObservableCollection<WorkDirModel> ParentsInHierarch
        {
            get
            {
                return GetParentsInHierarch();
            }
        }

        // 根据当前节点，按顺序获取其所有父节点集合（不包含当前节点）
        private ObservableCollection<WorkDirModel> GetParentsInHierarch()
        {
            // The same root-first recursion as the project tree. Example: for D in C in B, D gets
            // [B, C]. Each read builds a fresh collection, and the Parent chain must not loop.
            var parents = Parent != null ? Parent.GetParentsInHierarch() : new ObservableCollection<WorkDirModel>();
            if (Parent != null)
                parents.Add(Parent);
            return parents;
        }
        public WorkDirModel()
        {
            // Starts empty, so a directory with no sub-directories still has a collection.
            Children = new ObservableCollection<WorkDirModel>();
        }
    }
}
