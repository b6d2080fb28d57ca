// Working replacement for the response types of the PIMS web service client
// (PimsWebReference.ServiceXml): nodes and answers read from the replacement's XML data.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace PimsWebReference.ServiceXml
{
    /// <summary>
    /// 节点属性的读取方式
    /// </summary>
    public enum FindType
    {
        Default
    }

    /// <summary>
    /// 全部节点数据（项目、图册、图纸）
    /// </summary>
    public class AllDataXml
    {
        private readonly XmlDocument _doc;

        public AllDataXml(XmlDocument doc)
        {
            _doc = doc;
        }

        public PimsXmlModel GetItemFromID(string id)
        {
            XmlElement node = PimsService.FindNode(_doc, "ID", id);
            return node == null ? null : new PimsXmlModel(node, FindType.Default);
        }

        public PimsXmlModel GetItemFromIndexCode(string indexCode)
        {
            XmlElement node = PimsService.FindNode(_doc, "IndexCode", indexCode);
            return node == null ? null : new PimsXmlModel(node, FindType.Default);
        }
    }

    /// <summary>
    /// 一个节点（项目、图册、图纸或任意配置节点）
    /// </summary>
    public class PimsXmlModel : FileInfoModel
    {
        private readonly XmlNode _node;

        public PimsXmlModel(XmlNode node, FindType findType)
        {
            _node = node;
        }

        public string ID { get { return Attr("ID"); } }
        public string FullNodeID { get { return Attr("FullNodeID"); } }
        public string IndexCode { get { return Attr("IndexCode"); } }
        public string Code { get { return Attr("Code"); } }
        public string MiniCode { get { return Attr("MiniCode"); } }
        public string Name { get { return Attr("Name"); } }
        public string FileStoreID { get { return Attr("FileStoreID"); } }
        public string Version { get { return Attr("Version"); } }
        public string State { get { return Attr("State"); } }
        public string InnerText { get { return _node.InnerText; } }

        /// <summary>
        /// "图号 名称"
        /// </summary>
        public string ItemText { get { return (Code + " " + Name).Trim(); } }

        /// <summary>
        /// 节点种类，如 TYPE_Volume
        /// </summary>
        public string ItemName { get { return "TYPE_" + _node.LocalName; } }

        public string SpecialtyName { get { return Inherited("SpecialtyName"); } }
        public string ProjectType { get { return Inherited("ProjectType"); } }
        public PimsXmlModel ProjectInfo { get { return Ancestor("Project"); } }
        public PimsXmlModel VolumeInfo { get { return Ancestor("Volume"); } }

        public IList<PimsXmlModel> ChildInfos
        {
            get { return _node.SelectNodes("Volume|Drawing").Cast<XmlNode>().Select(n => new PimsXmlModel(n, FindType.Default)).ToList(); }
        }

        private string Attr(string name)
        {
            return (_node as XmlElement)?.GetAttribute(name) ?? "";
        }

        /// <summary>
        /// 本节点或最近的上级节点上的属性
        /// </summary>
        private string Inherited(string name)
        {
            for (XmlElement e = _node as XmlElement; e != null; e = e.ParentNode as XmlElement)
            {
                if (e.HasAttribute(name))
                {
                    return e.GetAttribute(name);
                }
            }
            return "";
        }

        private PimsXmlModel Ancestor(string kind)
        {
            XmlNode node = _node.SelectSingleNode("ancestor-or-self::" + kind);
            return node == null ? null : new PimsXmlModel(node, FindType.Default);
        }
    }

    /// <summary>
    /// 操作校验结果
    /// </summary>
    public class EnableDealXml : PimsXmlHelper
    {
        public EnableDealXml(bool success, string message) : base(success, message)
        {
        }
    }

    /// <summary>
    /// 删除图纸结果
    /// </summary>
    public class DelDrawingXml : PimsXmlHelper
    {
        public DelDrawingXml(bool success, string message) : base(success, message)
        {
        }
    }

    /// <summary>
    /// 保存图纸属性结果
    /// </summary>
    public class SaveDrawingAttrXml : PimsXmlHelper
    {
        private readonly string _drawingId;

        public SaveDrawingAttrXml(bool success, string message, string drawingId) : base(success, message)
        {
            _drawingId = drawingId;
        }

        public string GetDrawingID()
        {
            return _drawingId;
        }
    }

    /// <summary>
    /// 签名图片长度
    /// </summary>
    public class SignPicLengthXml
    {
        private readonly int _length;

        public SignPicLengthXml(int length)
        {
            _length = length;
        }

        /// <summary>
        /// 有签名图片时为true
        /// </summary>
        public bool GetSignImgLength()
        {
            return _length > 0;
        }
    }

    /// <summary>
    /// 各软件的文件服务器路径
    /// </summary>
    public class UploadPathXml
    {
        private readonly XmlNode _paths;
        private readonly string _baseFolder;

        public UploadPathXml(XmlNode paths, string baseFolder)
        {
            _paths = paths;
            _baseFolder = baseFolder;
        }

        /// <summary>
        /// 文件服务器路径（"pw:…"或目录，相对目录以存储目录为基准），未配置时为""
        /// </summary>
        public string PathFromSoftName(string softName)
        {
            string path = Find(softName, "Path");
            if (path == "" || path.ToLower().StartsWith("pw:") || Path.IsPathRooted(path))
            {
                return path;
            }
            return Path.Combine(_baseFolder, path);
        }

        /// <summary>
        /// PW子路径，未配置时为""
        /// </summary>
        public string SubPathFromSoftName(string softName)
        {
            return Find(softName, "SubPath");
        }

        private string Find(string softName, string attribute)
        {
            XmlElement path = _paths.SelectNodes("UploadPath").Cast<XmlElement>().FirstOrDefault(p => p.GetAttribute("SoftName") == softName);
            return path == null ? "" : path.GetAttribute(attribute);
        }
    }
}
