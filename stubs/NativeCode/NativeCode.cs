// Stand-in for the add-in's native helper library NativeCode, which runs inside the CAD host's design-file
// engine: model export records, master files with references made from a seed, sign pictures, workset
// stamping, and the native input monitor's call-back. Plain: it works on the host stand-in's design files
// and on real files, and returns results derived from its arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;

namespace NativeCode
{
    public static class Functions
    {
        private static readonly Dictionary<string, string> FileWorkSets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 输入监视是否已启动（启动后才会回调 CallBack）
        /// </summary>
        internal static bool InputMonitorActive { get; private set; }

        /// <summary>
        /// 下一次“新建”是否被拒绝
        /// </summary>
        internal static bool RejectCreate { get; private set; }

        public static void ActiveInputMonitor()
        {
            InputMonitorActive = true;
        }

        public static void SetRejectCreate()
        {
            RejectCreate = true;
        }

        /// <summary>
        /// 模型解析：文件中每个模型的每个元素一条记录
        /// </summary>
        public static ADataModel[] AnalysisModel(string dgnPath, bool isActiveFile)
        {
            return Records(dgnPath, isActiveFile).Select(r => ADataModel.FromRange((ulong)r.Element.ID64, r.ModelName, r.Element.Range)).ToArray();
        }

        /// <summary>
        /// 取文件（活动文件或供程序打开）中各模型的元素
        /// </summary>
        internal static IEnumerable<ModelElement> Records(string dgnPath, bool isActiveFile)
        {
            DesignFile file = isActiveFile ? Utilities.ComApp.ActiveDesignFile : Utilities.ComApp.OpenDesignFileForProgram(dgnPath, true);
            foreach (ModelReference model in file.Models)
            {
                ElementEnumerator elements = model.Scan(new ElementScanCriteria());
                while (elements.MoveNext())
                {
                    yield return new ModelElement(model.Name, elements.Current);
                }
            }
        }

        /// <summary>
        /// 导入数据文件为设计文件；源文件不存在时为 false
        /// </summary>
        public static bool ImportDatas(string srcFile, string dgnOut, string password, bool overwrite)
        {
            if (!File.Exists(srcFile) || (File.Exists(dgnOut) && !overwrite))
            {
                return false;
            }
            File.Copy(srcFile, dgnOut, true);
            return true;
        }

        /// <summary>
        /// 由种子建主文件并把参考文件附着到其默认模型，每个成功的路径一条结果
        /// </summary>
        public static ASuccessModel[] CreateFolderRefers(APathModel[] paths, string seedDgn)
        {
            var results = new List<ASuccessModel>();
            foreach (APathModel path in paths)
            {
                if (!File.Exists(seedDgn) || !File.Exists(path.StrRefFileName))
                {
                    continue;
                }
                DesignFile master = Utilities.ComApp.CreateDesignFile(seedDgn, path.StrOrgFileName, false);
                DesignFile reference = Utilities.ComApp.OpenDesignFileForProgram(path.StrRefFileName, true);
                ModelReference masterModel = master.DefaultModelReference;
                ModelReference refModel = reference.DefaultModelReference;
                Attachment attachment = masterModel.AddAttachment(path.StrRefFileName, refModel.Name);
                results.Add(new ASuccessModel
                {
                    MasterModelid = masterModel.ModelId,
                    StrMasterModelName = masterModel.Name,
                    RefModelid = refModel.ModelId,
                    StrRefModelName = refModel.Name,
                    eid = (ulong)attachment.ElementID,
                    Nestdepth = 0,
                    StrRefFileName = path.StrRefFileName,
                    StrOrgFileName = path.StrOrgFileName,
                    DocId = path.DocId,
                });
            }
            return results.ToArray();
        }

        /// <summary>
        /// 把工作空间/工作集记入设计文件；文件不存在时为 false
        /// </summary>
        public static bool SetFileWorkSet(string dgnPath, string workSpaceName, string workSetName)
        {
            if (!File.Exists(dgnPath))
            {
                return false;
            }
            FileWorkSets[Path.GetFullPath(dgnPath)] = workSpaceName + "," + workSetName;
            return true;
        }

        /// <summary>
        /// 切换工作空间："名称,根目录,工作集"；根目录不存在时为 false
        /// </summary>
        public static bool ChangeWorkspace(string workspace)
        {
            string[] parts = workspace.Split(',');
            if (parts.Length != 3 || !Directory.Exists(parts[1]))
            {
                return false;
            }
            Workspace active = Utilities.ComApp.ActiveWorkspace;
            active.AddConfigurationVariable("_USTN_WORKSPACENAME", parts[0], false);
            active.AddConfigurationVariable("_USTN_WORKSPACEROOT", parts[1], false);
            active.AddConfigurationVariable("_USTN_WORKSETNAME", parts[2], false);
            return true;
        }

        /// <summary>
        /// 生成条码图片的准备：路径所在目录须存在
        /// </summary>
        public static bool MakeBarCode(string imgPath)
        {
            return !string.IsNullOrEmpty(imgPath) && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(imgPath)));
        }

        /// <summary>
        /// 在活动模型中插入签名图片（指定层，层不存在则新建），返回其元素 ID
        /// </summary>
        public static ulong InsertSignPic(string imagePath, string levelName, ADPoint3d origin, double scale, double width, double height)
        {
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException("Image not found.", imagePath);
            }
            DesignFile file = Utilities.ComApp.ActiveDesignFile;
            Level level = file.Levels.FirstOrDefault(l => l.Name == levelName);
            if (level == null)
            {
                level = new Level(levelName);
                file.Levels.Add(level);
            }
            Range3d range;
            range.Low = new Point3d { X = origin.x, Y = origin.y, Z = origin.z };
            range.High = new Point3d { X = origin.x + width * scale, Y = origin.y + height * scale, Z = origin.z };
            var picture = new Element { Range = range, Level = level };
            file.DefaultModelReference.AddElement(picture);
            return (ulong)picture.ID64;
        }
    }

    /// <summary>
    /// 模型中的一个元素及其模型名
    /// </summary>
    internal class ModelElement
    {
        public ModelElement(string modelName, Element element)
        {
            ModelName = modelName;
            Element = element;
        }

        public string ModelName { get; }

        public Element Element { get; }
    }

    public struct ADPoint3d
    {
        public double x;
        public double y;
        public double z;

        public ADPoint3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// 导出的元素记录
    /// </summary>
    public class ADataModel
    {
        /// <summary>
        /// 普通元素的类型码（与导出方约定：11）
        /// </summary>
        internal const int ElementType = 11;

        public ulong id;
        public int type;
        public string modelName;
        public double length;
        public double width;
        public double height;
        public double radius1;
        public ADPoint3d position;
        public double[,] sweepDir = new double[3, 3];
        public ADPoint3d[] vertex = new ADPoint3d[8];
        public ADPoint3d[] bottom = new ADPoint3d[4];
        public ADPoint3d[] alignPoint = new ADPoint3d[2];

        /// <summary>
        /// 元素按其范围盒记录：长宽高、基点、八个顶点、底面四点、对齐线两端
        /// </summary>
        internal static ADataModel FromRange(ulong id, string modelName, Range3d range)
        {
            Point3d lo = range.Low;
            Point3d hi = range.High;
            var model = new ADataModel
            {
                id = id,
                type = ElementType,
                modelName = modelName,
                length = hi.X - lo.X,
                width = hi.Y - lo.Y,
                height = hi.Z - lo.Z,
                position = new ADPoint3d(lo.X, lo.Y, lo.Z),
            };
            for (int i = 0; i < 3; i++)
            {
                model.sweepDir[i, i] = 1;
            }
            for (int i = 0; i < 8; i++)
            {
                model.vertex[i] = new ADPoint3d((i & 1) == 0 ? lo.X : hi.X, (i & 2) == 0 ? lo.Y : hi.Y, (i & 4) == 0 ? lo.Z : hi.Z);
            }
            Array.Copy(model.vertex, model.bottom, 4);
            model.alignPoint[0] = model.vertex[0];
            model.alignPoint[1] = model.vertex[1];
            return model;
        }
    }

    public class APathModel
    {
        /// <summary>
        /// 要创建的主文件
        /// </summary>
        public string StrOrgFileName { get; set; }

        /// <summary>
        /// 附着到主文件上的参考文件
        /// </summary>
        public string StrRefFileName { get; set; }

        public string DocId { get; set; }
    }

    public class ASuccessModel
    {
        public int MasterModelid { get; set; }
        public string StrMasterModelName { get; set; }
        public int RefModelid { get; set; }
        public string StrRefModelName { get; set; }
        public ulong eid { get; set; }
        public int Nestdepth { get; set; }
        public string StrRefFileName { get; set; }
        public string StrOrgFileName { get; set; }
        public string DocId { get; set; }
    }

    /// <summary>
    /// 原生一侧到托管一侧的回调
    /// </summary>
    public static class CallBack
    {
        public static event Action<string> OpenAsReadonlyEvent;

        /// <summary>
        /// 宿主一侧：输入监视要求以只读方式打开文件（监视未启动时不回调），返回是否已回调
        /// </summary>
        public static bool RequestOpenAsReadonly(string fileName)
        {
            if (!Functions.InputMonitorActive || OpenAsReadonlyEvent == null)
            {
                return false;
            }
            OpenAsReadonlyEvent(fileName);
            return true;
        }
    }
}

// Namespaces of the add-in's managed helper layer that the add-in only imports.
namespace ustation
{
    internal static class NamespaceAnchor
    {
    }
}

namespace ustation.Model
{
    internal static class NamespaceAnchor
    {
    }
}
