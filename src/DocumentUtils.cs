/*
 * Builds the local path of a document version under a workspace root.
 */
using NorreNex.ViewModel.Model;

namespace NorreNex
{
    class DocumentUtils
    {
        /// <summary>
        /// 拼接本地文件地址
        /// </summary>
        /// <param name="workSpacce">本地根路径</param>
        /// <param name="folderIndex">文件夹名称数字</param>
        /// <param name="verSeq">版本序号</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public static string GetCombinePath(string workSpacce, int? folderIndex, long? verSeq, string fileName)
        {
            // Yields root + "pitcms" + six-digit folder index + "\ver" + six-digit version + "\" +
            // name, e.g. "D:\ws\", 12, 3, "a.dgn" gives "D:\ws\pitcms000012\ver000003\a.dgn"; no
            // separator follows the root, and a null index or version becomes "000000".
            return workSpacce + "pitcms" + folderIndex.ToString().PadLeft(6, '0') + @"\ver" + verSeq.ToString().PadLeft(6, '0') + @"\" + fileName;
        }

        public static string GetCombinePath(string workSpacce, DocModel doc)
        {
            return GetCombinePath(workSpacce, doc.FolderIndex, doc.VersionSeq, doc.FileName);
        }

        /// <summary>
        /// 拼接本地文件地址
        /// </summary>
        /// <param name="workSpacce">本地根路径</param>
        /// <param name="doc">文件模型</param>
        /// <returns></returns>
        public static string GetCombinePath(string workSpacce, DocRefModel doc)
        {
            return GetCombinePath(workSpacce, doc.FolderIndex, doc.VersionSeq, doc.FileName);
        }
    }
}
