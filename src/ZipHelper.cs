using ICSharpCode.SharpZipLib.Zip;
using NorreNex.ViewModel;
using NorreNex.ViewModel.ProgressFrom;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace NorreNex
{
    /// <summary>
    /// Extracts a zip archive into a folder while a modal progress window shows how far it has got.
    /// UnZipFile first sums the uncompressed sizes of the file entries, then runs FastZip on a
    /// worker thread. FastZip's callbacks update the shared static counters that turn bytes
    /// processed into a fraction for the progress view model. The static fields hold the state of
    /// one extraction and are reset at the start of each UnZipFile call. StartUnZip is a
    /// stream-based extractor that reads entries one by one and skips any whose path resolves
    /// outside the target folder.
    /// </summary>
    class ZipHelper
    {
        /// <summary>
        /// Bytes processed of the file being extracted, as of the last progress event.
        /// </summary>
        private static double dCurrFileSize = 0;
        /// <summary>
        /// Bytes of the files already completed.
        /// </summary>
        private static double dCurrSize = 0;
        /// <summary>
        /// Sum of the uncompressed sizes of all file entries; used as the denominator of the
        /// progress fraction.
        /// </summary>
        private static long lTotal = 0;
        private static ProgressFromViewModel _prog;

        /// <summary>
        /// 解压功能(解压压缩文件到指定目录)
        /// </summary>
        /// <param name="FileToUpZip">待解压的文件</param>
        /// <param name="ZipedFolder">指定解压目标目录</param>
        public static bool UnZipFile(string FileToUpZip, string ZipedFolder)
        {
            if (!File.Exists(FileToUpZip))
            {
                // Returns without creating the folder or showing the dialog.
                return false;
            }
            //解压出来的文件夹  
            if (!Directory.Exists(ZipedFolder))
            {
                Directory.CreateDirectory(ZipedFolder);
            }

            FastZipEvents evt = new FastZipEvents();
            // Progress fires at most once per second for the file in progress, and CompletedFile
            // fires after each file finishes.
            evt.Progress = ShowProgress;
            evt.CompletedFile = CompletedFileEvent;
            evt.ProgressInterval = TimeSpan.FromSeconds(1);
            var fz = new FastZip(evt);
            dCurrSize = 0;
            dCurrFileSize = 0;
            lTotal = 0;
            _prog = new ProgressFromViewModel(1);
            WindowManager.Register<Views.WinProgressForm>("WinProgressForm");
            // Extraction runs on a worker thread while ShowDialog below blocks the caller until
            // _prog.Close is called. Close runs in finally, so a failed extraction closes the
            // dialog too.
            bool bSucceed = false;
            Task.Run(async () =>
                    {
                        try
                        {
                            await Task.Delay(0);
                            // First pass, before extracting: opens the archive only to total the
                            // uncompressed sizes, because FastZip reports progress per file and
                            // not for the whole archive.
                            var p = new ZipFile(FileToUpZip);
                            for (int i = 0; i < p.Count; i++)
                            {
                                if (p[i].IsFile)
                                {
                                    lTotal += p[i].Size;
                                }
                            }
                            p.Close();
                        
                            fz.UseZip64 = UseZip64.On;
                            fz.RestoreAttributesOnExtract = true;
                            fz.RestoreDateTimeOnExtract = true;
                            // Overwrite.Always replaces existing files without asking, which is
                            // why the confirm delegate is null.
                            fz.ExtractZip(FileToUpZip, ZipedFolder, FastZip.Overwrite.Always,
                                null, "", "", true);
                            // Reached only if ExtractZip returns normally; any exception leaves
                            // the result false.
                            bSucceed = true;
                        }
                        finally
                        {
                            _prog.Close();
                        }
                    }
                );
            // Blocks until the worker calls _prog.Close.
            WindowManager.ShowDialog("WinProgressForm", _prog, null, true);

            // Returns whether the extraction finished once the dialog closes.
            return bSucceed;
        }
        
        private static void ShowProgress(object sender, ICSharpCode.SharpZipLib.Core.ProgressEventArgs e)
        {
            dCurrFileSize = e.Processed;
            // Fraction = (completed bytes + bytes of the current file) / total. With a total of
            // 1000, 600 completed and 200 processed, 0.8 goes to SysInfo.ScheduleValue.
            _prog.ReportProgress(SysInfo.ScheduleValue((dCurrFileSize + dCurrSize) / lTotal), "正在解压资源文件 \"" + e.Name + "\"");
        }
        private static void CompletedFileEvent(object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs e)
        {
            // Adds the finished file's last reported processed count to the completed total.
            dCurrSize += dCurrFileSize;
        }

        /// <summary>
        /// Writes each entry under zipedFolder and reports progress as the uncompressed bytes
        /// written divided by the archive's on-disk length, so for a compressed archive the
        /// fraction can go above 1. Any exception makes it return false, and the finally block
        /// disposes both streams.
        /// </summary>
        private static bool StartUnZip(string fileToUnZip, string zipedFolder)
        {
            bool result = true;
            FileStream fs = null;
            ZipInputStream zipStream = null;
            ZipEntry ent = null;
            string folderName;

            try
            {
                zipStream = new ZipInputStream(fs = File.OpenRead(fileToUnZip));
                // An empty target means the current directory; relative entry paths below resolve
                // against the same directory in IsInsideFolder.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(zipedFolder) ? "." : zipedFolder);
                long total = fs.Length;
                double nCurrtent = 0;
                while ((ent = zipStream.GetNextEntry()) != null)
                {

                    // 获取文件夹全名
                    folderName = Path.Combine(zipedFolder, Path.GetDirectoryName(ent.Name));
                    // Skips entries whose directory resolves outside the base folder, such as a
                    // name starting with "../".
                    if (!IsInsideFolder(baseFolder, folderName))
                        continue;

                    // 当是文件
                    if (ent.IsFile)
                    {
                        String fn = Path.Combine(folderName, Path.GetFileName(ent.Name));
                        // Checks the full file path as well as its folder before anything is
                        // written.
                        if (!IsInsideFolder(baseFolder, fn))
                            continue;

                        // 创建文件夹
                        if (folderName.Length > 0 && !Directory.Exists(folderName))
                            Directory.CreateDirectory(folderName);

                        // File.Create replaces an existing file of the same name.
                        using (FileStream outPutStream = File.Create(fn))
                        {
                            int size = 4096;//缓冲区大小
                            byte[] data = new byte[4096];
                            while (true)
                            {
                                size = zipStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    nCurrtent += size;
                                    _prog.ReportProgress(SysInfo.ScheduleValue(nCurrtent / total), "正在解压资源文件 \"" + ent.Name + "\"");
                                    outPutStream.Write(data, 0, size);
                                }
                                else
                                    break;
                            }
                        }
                        // Skips the directory handling below, which applies only to directory
                        // entries.
                        continue;
                    }

                    // 当是文件夹
                    if (!Directory.Exists(folderName))
                        Directory.CreateDirectory(folderName);

                }
            }
            catch
            {
                result = false;//解压失败
            }
            finally
            {
                if (zipStream != null)
                    zipStream.Dispose();
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }

            return result;//解压完成
        }

        /// <summary>
        /// Normalises both paths, trims trailing separators and compares them case-insensitively.
        /// The base matches itself or anything starting with base plus a separator, so with base
        /// "C:\out", "C:\out\a\b.txt" is inside, "C:\outside\x" is not, and "C:\out\..\x"
        /// normalises to "C:\x" and is not.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
