/*
 * Holds the subdirectories and files of one workspace directory as observable collections. The
 * constructor creates both collections empty, so callers can add items to them straight away.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;

namespace NorreNex.ViewModel.WorkspaceRes
{
    /// <summary>
    /// 空间资源数据模型
    /// </summary>
    public class WorkspaceResModel
    {
        /// <summary>
        /// 子目录
        /// </summary>
        public ObservableCollection<WorkDirModel> WorkDirs
        {
            get;
            set;
        }

        /// <summary>
        /// 文件
        /// </summary>
        public ObservableCollection<WorkDirFileModel> WorkDirFiles
        {
            get;
            set;
        }

        public WorkspaceResModel()
        {
            this.WorkDirs = new ObservableCollection<WorkDirModel>();
            this.WorkDirFiles = new ObservableCollection<WorkDirFileModel>();
        }
    }
}
