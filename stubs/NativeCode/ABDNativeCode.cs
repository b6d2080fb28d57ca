// Stand-in for the add-in's native helper library ABDNativeCode (the building-design engine's twin of
// NativeCode): element export records, the elements that take an identification code, and writing those
// codes back into the design file. Plain: it works on the host stand-in's design files; an element's name is
// its catalog instance name and the codes written are kept on the element.
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using NativeCode;

namespace ABDNativeCode
{
    public static class ABDFunctions
    {
        /// <summary>
        /// 写入的编码：元素 → 编码
        /// </summary>
        private static readonly Dictionary<Element, string> Codes = new Dictionary<Element, string>();

        /// <summary>
        /// 模型解析：文件中每个模型的每个元素一条记录，按其范围盒给出尺寸和几何点（同 NativeCode）
        /// </summary>
        public static ADataModel[] AnalysisModel(string dgnPath, bool isActiveFile, bool withDataGroups)
        {
            return Functions.Records(dgnPath, isActiveFile).Select(r =>
            {
                NativeCode.ADataModel box = NativeCode.ADataModel.FromRange((ulong)r.Element.ID64, r.ModelName, r.Element.Range);
                return new ADataModel
                {
                    id = box.id,
                    type = ADataModel.ElementType,
                    modelName = r.ModelName,
                    kksCode = CodeOf(r.Element),
                    catalogInstanceName = NameOf(r.Element),
                    catalogItemName = "",
                    familyName = "",
                    partName = "",
                    length = box.length,
                    width = box.width,
                    height = box.height,
                    position = Point(box.position),
                    sweepDir = box.sweepDir,
                    vertex = box.vertex.Select(Point).ToArray(),
                    bottom = box.bottom.Select(Point).ToArray(),
                    alignPoint = box.alignPoint.Select(Point).ToArray(),
                };
            }).ToArray();
        }

        private static APoint3d Point(ADPoint3d p)
        {
            return new APoint3d { x = p.x, y = p.y, z = p.z };
        }

        /// <summary>
        /// 可编码的元素：文件中各模型的全部元素，带已写入的编码
        /// </summary>
        public static AEffModel[] ScanEffectModel(string dgnPath, bool isActiveFile)
        {
            return Functions.Records(dgnPath, isActiveFile).Select(r => new AEffModel
            {
                id = (ulong)r.Element.ID64,
                modelName = r.ModelName,
                kksCode = CodeOf(r.Element),
                catalogInstanceName = NameOf(r.Element),
                structuralMaterial = "",
            }).ToArray();
        }

        /// <summary>
        /// 把编码写入各模型的元素，返回写入的个数
        /// </summary>
        public static int AddECSchema(string dgnPath, ACodeModel[] codes, int elementCount, bool isActiveFile)
        {
            var elements = Functions.Records(dgnPath, isActiveFile).ToList();
            int written = 0;
            foreach (ACodeModel model in codes)
            {
                foreach (AIdToCode idToCode in model.idToCode)
                {
                    var record = elements.FirstOrDefault(r => r.ModelName == model.modelName && (ulong)r.Element.ID64 == idToCode.id);
                    if (record != null)
                    {
                        Codes[record.Element] = idToCode.code;
                        written++;
                    }
                }
            }
            return written;
        }

        /// <summary>
        /// 自检：返回已写入的编码个数
        /// </summary>
        public static int Test()
        {
            return Codes.Count;
        }

        private static string CodeOf(Element element)
        {
            string code;
            return Codes.TryGetValue(element, out code) ? code : "";
        }

        private static string NameOf(Element element)
        {
            if (element.IsCellElement())
            {
                return element.AsCellElement().Name;
            }
            return element.IsSharedCellElement() ? element.AsSharedCellElement().Name : "";
        }
    }

    public struct APoint3d
    {
        public double x;
        public double y;
        public double z;
    }

    public class AMap
    {
        public string name;
        public string value;
    }

    public class ADataGroup
    {
        public string schName;
        public AMap[] aMaps = new AMap[0];
    }

    /// <summary>
    /// 导出的元素记录
    /// </summary>
    public class ADataModel
    {
        /// <summary>
        /// ABD 元素的类型码（与导出方约定：0）
        /// </summary>
        internal const int ElementType = 0;

        public ulong id;
        public ulong pId;
        public int type;
        public string modelName;
        public string kksCode;
        public string catalogInstanceName;
        public string catalogItemName;
        public string familyName;
        public string partName;
        public double length;
        public double width;
        public double height;
        public double radius1;
        public double radius2;
        public double arcSweep;
        public int numPerFace;
        public APoint3d position;
        public APoint3d cirCenter;
        public APoint3d btmCenter;
        public APoint3d arcStart;
        public APoint3d arcEnd;
        public APoint3d arcStart2;
        public APoint3d arcEnd2;
        public APoint3d arcCenter;
        public double[,] sweepDir = new double[3, 3];
        public APoint3d[] vertex = new APoint3d[8];
        public APoint3d[] bottom = new APoint3d[4];
        public APoint3d[] alignPoint = new APoint3d[2];
        public APoint3d[][] faces = new APoint3d[0][];
        public APoint3d[] lineString = new APoint3d[0];
        public int[] indexs = new int[0];
        public ADataGroup[] dataGroupValue = new ADataGroup[0];
    }

    public class AEffModel
    {
        public ulong id;
        public string modelName;
        public string kksCode;
        public string catalogInstanceName;
        public string structuralMaterial;
    }

    public class ACodeModel
    {
        public string modelName;
        public AIdToCode[] idToCode;
    }

    public class AIdToCode
    {
        public ulong id;
        public string code;
    }
}
