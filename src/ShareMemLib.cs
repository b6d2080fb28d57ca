/*
 * Tracks which files to remove when a drawing closes. Files added while a drawing is open are in
 * AddedList, keyed by ID, and downloaded files are registered by ID. GetNeedDeleteFiles returns
 * the paths of added entries whose IDs were never registered as downloaded, then starts a new
 * empty AddedList.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorreNex
{
    /// <summary>
    /// 与原生钩子共享的数据:已下载的文件,当前图纸打开后添加的文件
    /// </summary>
    public static class ShareMemLib
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, string> _downloadedFiles = new Dictionary<string, string>();

        /// <summary>
        /// 当前图纸打开后添加的文件(ID-文件路径),关闭时删除
        /// </summary>
        public static Dictionary<string, string> AddedList { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 登记已下载的文件(ID-文件路径)
        /// </summary>
        public static void SetDownloadedFile(IDictionary<string, string> downloaded)
        {
            lock (_lock)
            {
                foreach (var item in downloaded)
                {
                    // Assigning through the indexer lets a repeated ID replace its path instead of
                    // throwing.
                    _downloadedFiles[item.Key] = item.Value;
                }
            }
        }

        /// <summary>
        /// 取出需要删除的文件:当前图纸打开后添加、又不是已下载的文件
        /// </summary>
        public static IList<string> GetNeedDeleteFiles()
        {
            lock (_lock)
            {
                IList<string> files = AddedList.Where(t => !_downloadedFiles.ContainsKey(t.Key)).Select(t => t.Value).ToList();
                AddedList = new Dictionary<string, string>();
                return files;
            }
        }
    }
}
