// Working replacement for the client of the PIMS drawing-management web service
// (PimsWebReference): the service's data lives in an XML file in a store on disk
// (<NORRENEX_STORE or LocalApplicationData\NorreNex.Stubs>\Pims), seeded from PimsData.xml.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace PimsWebReference
{
    /// <summary>
    /// 节点信息基类
    /// </summary>
    public class FileInfoModel
    {
    }

    /// <summary>
    /// 服务应答基类
    /// </summary>
    public class PimsXmlHelper
    {
        private readonly bool _success;
        private readonly string _message;

        public PimsXmlHelper(bool success, string message)
        {
            _success = success;
            _message = message;
        }

        /// <summary>
        /// 成功返回true，失败时msg为失败原因
        /// </summary>
        public bool ShowIsSuccess(ref string msg)
        {
            if (!_success)
            {
                msg = _message;
            }
            return _success;
        }
    }

    /// <summary>
    /// PIMS服务
    /// </summary>
    public static class PimsService
    {
        private const string ResourceName = "Stubs.Pims.PimsData.xml";
        private static ServiceXml.AllDataXml _allData;

        public static bool Logined { get; private set; }

        /// <summary>
        /// 存储目录
        /// </summary>
        internal static string StoreFolder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("NORRENEX_STORE");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorreNex.Stubs");
                }
                return Path.Combine(root, "Pims");
            }
        }

        private static string DataFile
        {
            get { return Path.Combine(StoreFolder, "PimsData.xml"); }
        }

        private static string FilePath(string fileStoreId)
        {
            return Path.Combine(StoreFolder, "Files", fileStoreId);
        }

        public static string UrlPre
        {
            get { return ((XmlElement)Read().SelectSingleNode("/PimsData/Service")).GetAttribute("UrlPre"); }
        }

        /// <summary>
        /// 登录：服务地址不能为空，机器码须已注册
        /// </summary>
        public static bool Init(string authService, string dataService, string machineId, string appCode, ref string errMessage)
        {
            Logined = false;
            if (string.IsNullOrEmpty(authService) || string.IsNullOrEmpty(dataService))
            {
                errMessage = "未配置PIMS权限服务或数据服务地址！";
                return false;
            }
            if (!Read().SelectNodes("/PimsData/Machines/Machine").Cast<XmlElement>().Any(m => m.GetAttribute("ID") == machineId))
            {
                errMessage = "机器码\"" + machineId + "\"未在PIMS系统注册！";
                return false;
            }
            Logined = true;
            return true;
        }

        /// <summary>
        /// 全部节点数据；refresh为true时重新读取
        /// </summary>
        public static ServiceXml.AllDataXml GetAllDataXml(bool refresh)
        {
            if (refresh || _allData == null)
            {
                _allData = new ServiceXml.AllDataXml(Read());
            }
            return _allData;
        }

        /// <summary>
        /// 按节点状态和种类判断能否执行操作
        /// </summary>
        public static ServiceXml.EnableDealXml EnableDealXml(string fullNodeId, string checkType, string dealType)
        {
            XmlDocument doc = Read();
            XmlElement node = FindNode(doc, "FullNodeID", fullNodeId);
            XmlElement rule = doc.SelectNodes("/PimsData/Rules/Rule").Cast<XmlElement>()
                .FirstOrDefault(r => r.GetAttribute("Check") == checkType && r.GetAttribute("Deal") == dealType);
            if (node == null)
            {
                return new ServiceXml.EnableDealXml(false, "PIMS系统中不存在该节点！");
            }
            if (rule == null || rule.GetAttribute("Kind") != node.LocalName)
            {
                return new ServiceXml.EnableDealXml(false, "该节点不支持此操作！");
            }
            if (!rule.GetAttribute("States").Split(',').Contains(node.GetAttribute("State")))
            {
                return new ServiceXml.EnableDealXml(false, rule.GetAttribute("Message"));
            }
            return new ServiceXml.EnableDealXml(true, "");
        }

        /// <summary>
        /// 保存图纸属性；drawingId为空时在图册下新建图纸
        /// </summary>
        public static ServiceXml.SaveDrawingAttrXml SaveDrawingAttrXml(string fileStoreId, string processId, string volumeId, string drawingId, string name, string code, string miniCode)
        {
            return Change(doc =>
            {
                XmlElement volume = FindNode(doc, "ID", volumeId);
                if (volume == null || volume.LocalName != "Volume")
                {
                    return new ServiceXml.SaveDrawingAttrXml(false, "PIMS系统中不存在该图册！", "");
                }
                name = Uri.UnescapeDataString(name ?? "");
                XmlElement drawing;
                if (string.IsNullOrEmpty(drawingId))
                {
                    // 图号 = 图册号-序号-专业代码，检索号 = 工程代号-图号[-小号]
                    int seq = volume.SelectNodes("Drawing").Count;
                    string drawingCode;
                    do
                    {
                        seq++;
                        drawingCode = string.Join("-", new[] { volume.GetAttribute("Code"), seq.ToString("00"), code }.Where(s => !string.IsNullOrEmpty(s)));
                    }
                    while (volume.SelectNodes("Drawing").Cast<XmlElement>().Any(d => d.GetAttribute("Code") == drawingCode));
                    drawingId = Guid.NewGuid().ToString("N");
                    drawing = doc.CreateElement("Drawing");
                    drawing.SetAttribute("ID", drawingId);
                    drawing.SetAttribute("FullNodeID", volume.GetAttribute("FullNodeID") + "/" + drawingId);
                    drawing.SetAttribute("IndexCode", ((XmlElement)volume.ParentNode).GetAttribute("Code") + "-" + drawingCode + (string.IsNullOrEmpty(miniCode) ? "" : "-" + miniCode));
                    drawing.SetAttribute("Code", drawingCode);
                    drawing.SetAttribute("MiniCode", miniCode ?? "");
                    drawing.SetAttribute("Name", name);
                    drawing.SetAttribute("Version", "A");
                    drawing.SetAttribute("State", "New");
                    drawing.SetAttribute("FileStoreID", fileStoreId ?? "");
                    volume.AppendChild(drawing);
                }
                else
                {
                    drawing = FindNode(doc, "ID", drawingId);
                    if (drawing == null || drawing.LocalName != "Drawing")
                    {
                        return new ServiceXml.SaveDrawingAttrXml(false, "PIMS系统中不存在该图纸！", "");
                    }
                    if (!string.IsNullOrEmpty(fileStoreId))
                    {
                        drawing.SetAttribute("FileStoreID", fileStoreId);
                    }
                    if (name != "")
                    {
                        drawing.SetAttribute("Name", name);
                    }
                    if (!string.IsNullOrEmpty(code))
                    {
                        drawing.SetAttribute("Code", code);
                    }
                    drawing.SetAttribute("MiniCode", miniCode ?? "");
                }
                return new ServiceXml.SaveDrawingAttrXml(true, "", drawingId);
            });
        }

        /// <summary>
        /// 删除图纸
        /// </summary>
        public static ServiceXml.DelDrawingXml DelDrawingXml(string fullNodeId)
        {
            return Change(doc =>
            {
                XmlElement drawing = FindNode(doc, "FullNodeID", fullNodeId);
                if (drawing == null || drawing.LocalName != "Drawing")
                {
                    return new ServiceXml.DelDrawingXml(false, "PIMS系统中不存在该图纸！");
                }
                drawing.ParentNode.RemoveChild(drawing);
                return new ServiceXml.DelDrawingXml(true, "");
            });
        }

        /// <summary>
        /// 各软件的文件服务器路径
        /// </summary>
        public static ServiceXml.UploadPathXml GetUploadPathXml()
        {
            return new ServiceXml.UploadPathXml(Read().SelectSingleNode("/PimsData/UploadPaths"), StoreFolder);
        }

        /// <summary>
        /// 签名图片是否存在
        /// </summary>
        public static ServiceXml.SignPicLengthXml GetSignPicLengthXml(string sheetId, string gwType)
        {
            byte[] pic = GetSignPic(sheetId, gwType);
            return new ServiceXml.SignPicLengthXml(pic == null ? 0 : pic.Length);
        }

        /// <summary>
        /// 图纸某岗位的签名图片（PNG，签名人姓名），无签名时为null
        /// </summary>
        public static byte[] GetSignPic(string sheetId, string gwType)
        {
            XmlElement drawing = FindNode(Read(), "ID", sheetId);
            XmlElement sign = drawing?.SelectNodes("Sign").Cast<XmlElement>().FirstOrDefault(s => s.GetAttribute("Role") == gwType);
            if (sign == null)
            {
                return null;
            }
            using (Bitmap bmp = new Bitmap(200, 80))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 20))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(sign.GetAttribute("Name"), font, Brushes.Black, 10, 20);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 新建存储文件，返回文件存储ID；内容不超过totalLength
        /// </summary>
        public static string SaveFile(string fileName, byte[] data, long totalLength)
        {
            string id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath(id)));
            using (FileStream fs = new FileStream(FilePath(id), FileMode.CreateNew))
            {
                fs.Write(data, 0, (int)Math.Min(data.Length, totalLength));
            }
            return Change(doc =>
            {
                XmlElement file = doc.CreateElement("File");
                file.SetAttribute("ID", id);
                file.SetAttribute("Name", fileName);
                file.SetAttribute("Length", totalLength.ToString());
                doc.SelectSingleNode("/PimsData/Files").AppendChild(file);
                return id;
            });
        }

        /// <summary>
        /// 追加文件内容，超出SaveFile声明长度的部分丢弃
        /// </summary>
        public static void AppendFile(string fileStoreId, byte[] data)
        {
            XmlElement file = Read().SelectNodes("/PimsData/Files/File").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("ID") == fileStoreId);
            if (file == null)
            {
                throw new FileNotFoundException("PIMS系统中不存在该文件！", fileStoreId);
            }
            using (FileStream fs = new FileStream(FilePath(fileStoreId), FileMode.Append))
            {
                fs.Write(data, 0, (int)Math.Max(0, Math.Min(data.Length, long.Parse(file.GetAttribute("Length")) - fs.Length)));
            }
        }

        /// <summary>
        /// 文件大小，文件不存在时为0
        /// </summary>
        public static int GetFileSize(string fileStoreId)
        {
            FileInfo info = new FileInfo(FilePath(fileStoreId));
            return info.Exists ? (int)info.Length : 0;
        }

        public static byte[] GetFileBytes(string fileStoreId, int offset, int length)
        {
            using (FileStream fs = new FileStream(FilePath(fileStoreId), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] data = new byte[Math.Max(0, Math.Min(length, fs.Length - offset))];
                fs.Position = offset;
                fs.Read(data, 0, data.Length);
                return data;
            }
        }

        /// <summary>
        /// 记录签名出图的PDF及源文件
        /// </summary>
        public static void SaveProductFile(string drawingId, string pdfStoreIds, string pdfXml, string sourceFileStoreIds)
        {
            SaveOutput("Product", drawingId, pdfStoreIds, pdfXml, sourceFileStoreIds);
        }

        /// <summary>
        /// 记录输出的PDF
        /// </summary>
        public static void SavePDF(string drawingId, string pdfStoreIds, string pdfXml)
        {
            SaveOutput("PDF", drawingId, pdfStoreIds, pdfXml, null);
        }

        /// <summary>
        /// 在图纸下记录输出（替换同类的旧记录）；pdfStoreIds为无分隔的32位ID串
        /// </summary>
        private static void SaveOutput(string kind, string drawingId, string pdfStoreIds, string pdfXml, string sourceFileStoreIds)
        {
            Change(doc =>
            {
                XmlElement drawing = FindNode(doc, "ID", drawingId);
                if (drawing == null || drawing.LocalName != "Drawing")
                {
                    throw new ArgumentException("PIMS系统中不存在该图纸！", nameof(drawingId));
                }
                XmlNode old = drawing.SelectSingleNode(kind);
                if (old != null)
                {
                    drawing.RemoveChild(old);
                }
                XmlElement output = doc.CreateElement(kind);
                output.SetAttribute("FileStoreIDs", string.Join(",", Enumerable.Range(0, pdfStoreIds.Length / 32).Select(i => pdfStoreIds.Substring(i * 32, 32))));
                if (sourceFileStoreIds != null)
                {
                    output.SetAttribute("SourceFileStoreIDs", sourceFileStoreIds.Replace("◎", ","));
                }
                foreach (string box in pdfXml.Split('◎'))
                {
                    output.AppendChild(doc.CreateElement("DrawingBox")).InnerText = box;
                }
                drawing.AppendChild(output);
                return true;
            });
        }

        /// <summary>
        /// 按属性值查找项目、图册或图纸节点
        /// </summary>
        internal static XmlElement FindNode(XmlDocument doc, string attribute, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return doc.SelectNodes("//Project|//Volume|//Drawing").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute(attribute) == value);
        }

        /// <summary>
        /// 读取存储中的数据
        /// </summary>
        private static XmlDocument Read()
        {
            using (FileStream fs = Open(FileAccess.Read, FileShare.Read))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fs);
                return doc;
            }
        }

        /// <summary>
        /// 独占修改存储中的数据并写回
        /// </summary>
        private static T Change<T>(Func<XmlDocument, T> change)
        {
            using (FileStream fs = Open(FileAccess.ReadWrite, FileShare.None))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fs);
                T result = change(doc);
                fs.SetLength(0);
                doc.Save(fs);
                _allData = null;
                return result;
            }
        }

        /// <summary>
        /// 打开数据文件，首次使用时用随附数据初始化；其他进程占用时等待
        /// </summary>
        private static FileStream Open(FileAccess access, FileShare share)
        {
            if (!File.Exists(DataFile))
            {
                Directory.CreateDirectory(StoreFolder);
                using (Stream seed = typeof(PimsService).Assembly.GetManifestResourceStream(ResourceName))
                using (FileStream fs = new FileStream(DataFile, FileMode.CreateNew))
                {
                    seed.CopyTo(fs);
                }
                XmlDocument data = new XmlDocument();
                data.Load(DataFile);
                foreach (XmlElement file in data.SelectNodes("/PimsData/ServerFiles/ServerFile"))
                {
                    string path = Path.Combine(StoreFolder, file.GetAttribute("Path"));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, file.InnerText);
                }
            }
            for (int tries = 0; ; tries++)
            {
                try
                {
                    return new FileStream(DataFile, FileMode.Open, access, share);
                }
                catch (IOException) when (tries < 200)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}
