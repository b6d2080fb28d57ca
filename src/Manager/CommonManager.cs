/*
 * Finds running processes whose main window title contains the given file name and lists their
 * executable paths, one per line, after a leading label.
 */
using System.Diagnostics;

namespace NorreNex.Manager
{
    /// <summary>
    /// 公共操作
    /// </summary>
    public static class CommonManager
    {
        /// <summary>
        /// 占用该文件的程序路径（按窗口标题中的文件名查找），接在"图纸文件已被打开！"之后；找不到时为空串
        /// </summary>
        public static string AddHookExePath(string fileName)
        {
            string paths = "";
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // An empty fileName matches every process, since Contains("") is true. Reading
                    // the title or module of a protected process throws, and the catch below skips
                    // that process.
                    if (process.MainWindowTitle.Contains(fileName))
                    {
                        paths += "\n" + process.MainModule.FileName;
                    }
                }
                catch
                {
                    // 无权访问的进程跳过
                }
            }
            return paths == "" ? "" : "占用程序：" + paths;
        }
    }
}
