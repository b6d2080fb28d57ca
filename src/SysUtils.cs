/*
 * Static helpers used across the add-in: add-in and host paths, frame-size parsing and
 * project-name sizing from the frame config file, barcode image preparation, switching the active
 * model's master unit and back, deletion that swallows errors, and small string and enum
 * extensions. The precision methods share one saved value, so SetPrecision_TenthousandPerMeter and
 * SetPrimaryPrecision are called in pairs, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.XmlHelper;

namespace NorreNex
{
    /// <summary>
    /// 文件、路径、精度和枚举的工具方法
    /// </summary>
    public static class SysUtils
    {
        /// <summary>
        /// 插件所在的文件夹,不带结尾的"\",按 Windows 的写法
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI; LocalPath turns it into a file path, and any forward slashes
                // are replaced with backslashes.
                string path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                return Path.GetDirectoryName(path).Replace('/', '\\');
            }
        }

        /// <summary>
        /// 宿主的安装文件夹,带结尾的"\"
        /// </summary>
        public static string InstallPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 图框的幅面,如 "A1H" 得 "A1"
        /// </summary>
        public static string AnalyzeFrameType(string frameOrCellName)
        {
            // Takes the first "A" followed by digits anywhere in the name, so "A1H" gives "A1" and
            // "XA10" gives "A10". A name with no match is returned whole.
            Match match = Regex.Match(frameOrCellName, @"A\d+");
            return match.Success ? match.Value : frameOrCellName;
        }

        /// <summary>
        /// 项目名称标签按名称长度的大小和偏移,配置在 FrameFormsConfig.xml 图框的 ProjectSize
        /// ("每字长度,宽度,X偏移,Y偏移",毫米);未配置时返回 false
        /// </summary>
        public static bool GetFrameProjectSize(string cellName, int projNameLength, double scale, ref double length, ref double width, ref double x, ref double y)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FrameFormsCfgXml.CfgFullName);
            XmlNode node = doc.SelectSingleNode("/Forms/Form[DisplayName='" + AnalyzeFrameType(cellName) + "']/ProjectSize");
            if (node == null)
            {
                return false;
            }
            // Needs at least four comma-separated numbers; fewer values or non-numeric text make
            // this method throw.
            string[] values = node.InnerText.Split(',');
            // Converts config millimetres to master units at the given scale: millimetres ÷ 1000
            // gives metres, ÷ meters-per-master-unit gives master units, then × scale. With scale
            // 100 and 1 metre per unit, toMaster is 0.1, so 5 mm per character for 8 characters
            // gives a length of 4.0.
            double toMaster = scale / (GetScaleMasterToMeter() * 1000.0);
            length = double.Parse(values[0]) * projNameLength * toMaster;
            width = double.Parse(values[1]) * toMaster;
            x = double.Parse(values[2]) * toMaster;
            y = double.Parse(values[3]) * toMaster;
            return true;
        }

        /// <summary>
        /// 把生成的条码图片存为 PATH_SIGNIMAGETMP 下的 BarCode.JPG,竖向图框时旋转90度
        /// </summary>
        public static bool CreateBarCode(string imgPath, bool horizontal)
        {
            if (!File.Exists(imgPath))
            {
                return false;
            }
            // Disposing the image at the end releases the lock that Image.FromFile holds on the
            // source file.
            using (Image img = Image.FromFile(imgPath))
            {
                if (!horizontal)
                {
                    img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                // The target name is fixed, so each call overwrites the previous barcode. The
                // PATH_SIGNIMAGETMP folder must already exist for the save to succeed.
                img.Save(SysInfo.PATH_SIGNIMAGETMP + "BarCode.JPG", ImageFormat.Jpeg);
            }
            return true;
        }

        /// <summary>
        /// One value for the whole process: calling SetPrecision_TenthousandPerMeter twice before
        /// restoring replaces the saved value with 0.0001. Without any such call, the restore sets
        /// 1.0.
        /// </summary>
        private static double _primaryMetersPerMasterUnit = 1.0;

        /// <summary>
        /// 活动模型一个主单位的米数
        /// </summary>
        public static double GetScaleMasterToMeter()
        {
            return Utilities.ComApp.ActiveModelReference.MetersPerMasterUnit;
        }

        /// <summary>
        /// 主单位设为万分之一米,记下原来的精度
        /// </summary>
        public static void SetPrecision_TenthousandPerMeter()
        {
            _primaryMetersPerMasterUnit = GetScaleMasterToMeter();
            Utilities.ComApp.ActiveModelReference.MetersPerMasterUnit = 0.0001;
        }

        /// <summary>
        /// 把以米计的点和比例换算为当前主单位
        /// </summary>
        public static void SetPrecisionScale(ref Bentley.Interop.MicroStationDGN.Point3d point, ref double scale)
        {
            // With 0.0001 metres per unit, toMaster is 10000, so a point at 1.5 m becomes 15000
            // units and a scale of 1 becomes 10000.
            double toMaster = 1 / GetScaleMasterToMeter();
            point.X *= toMaster;
            point.Y *= toMaster;
            point.Z *= toMaster;
            scale *= toMaster;
        }

        /// <summary>
        /// 恢复原来的精度
        /// </summary>
        public static void SetPrimaryPrecision()
        {
            Utilities.ComApp.ActiveModelReference.MetersPerMasterUnit = _primaryMetersPerMasterUnit;
        }

        /// <summary>
        /// 文件是否被占用
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                // Opening read-write with no sharing fails with IOException while another handle
                // is open; the stream is closed right away. Other exceptions, such as access
                // denied, are not caught here.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static bool IsDgnFile(string fileName)
        {
            return Path.GetExtension(fileName).Equals(".dgn", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// BIM 中间文件(.b)
        /// </summary>
        public static bool IsBimFile(string fileName)
        {
            return Path.GetExtension(fileName).Equals(".b", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 没有 .dgn 后缀时加上
        /// </summary>
        public static string AppandDgnExt(this string name)
        {
            // "plan" becomes "plan.dgn", "plan.DGN" stays as it is, and "plan.b" becomes
            // "plan.b.dgn".
            return IsDgnFile(name) ? name : name + ".dgn";
        }

        /// <summary>
        /// 枚举值的 Description
        /// </summary>
        public static string GetDescriptionByName(this Enum value)
        {
            // Looks up the field named after the value. A combined flags value or an undefined
            // number has no such field, so the plain ToString text is returned.
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr != null ? attr.Description : value.ToString();
        }

        /// <summary>
        /// 发送给 PIMS 的名称按 UTF-8 编码
        /// </summary>
        public static string getUTF8Code(string text)
        {
            // Uri.EscapeDataString percent-encodes reserved and non-ASCII characters as their
            // UTF-8 bytes; a space becomes %20. Null is treated as an empty string.
            return Uri.EscapeDataString(text ?? "");
        }

        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除文件,releaseWaitHandle 为 true 时删除完成后放行 SysInfo.FileOptWaitH
        /// </summary>
        public static void DeleteFiles(IList<string> files, bool releaseWaitHandle = false)
        {
            foreach (string file in files)
            {
                DeleteFile(file);
            }
            if (releaseWaitHandle)
            {
                // Set is called only after all deletes, so a download waiting on the handle starts
                // once the files are gone. Without it, that waiter would keep waiting.
                SysInfo.FileOptWaitH.Set();
            }
        }

        /// <summary>
        /// 删除本地文件夹
        /// </summary>
        public static void DeletePaths(IList<string> folders)
        {
            foreach (string folder in folders)
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        // Deletes the folder and everything in it; a folder that fails is skipped
                        // and the loop moves on to the next one.
                        Directory.Delete(folder, true);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 在资源管理器中选中文件
        /// </summary>
        public static void ExplorerFile(string filePath)
        {
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
        }
    }
}
