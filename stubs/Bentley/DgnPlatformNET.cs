// Stand-in for the CAD host's .NET API (Bentley.DgnPlatformNET): the reference attachment, file and
// model views that the add-in's reference events carry, and the workspace/workset handles. Plain: each
// view reads the COM-side attachment it was made from.
using Bentley.Interop.MicroStationDGN;

namespace Bentley.DgnPlatformNET
{
    /// <summary>
    /// 参考附着（事件参数中携带），读取 COM 一侧的 Attachment
    /// </summary>
    public class DgnAttachment
    {
        private readonly Attachment _attachment;

        public DgnAttachment(Attachment attachment)
        {
            _attachment = attachment;
        }

        public int NestDepth => _attachment.NestDepth;

        public bool IsMissingFile => !System.IO.File.Exists(_attachment.FileName);

        /// <summary>
        /// 附着时写的名称（可带配置变量前缀，如 PITCMS:）
        /// </summary>
        public string AttachFileName => _attachment.AttachName;

        public DgnFile GetDgnFile()
        {
            return new DgnFile(_attachment.FileName);
        }

        public DgnModel GetDgnModel()
        {
            return new DgnModel(_attachment.ModelId, _attachment.ModelName);
        }

        public ElementId GetElementId()
        {
            return new ElementId(_attachment.ElementID);
        }
    }

    public class DgnFile
    {
        private readonly string _fileName;

        internal DgnFile(string fileName)
        {
            _fileName = fileName;
        }

        public string GetFileName()
        {
            return _fileName;
        }
    }

    public class DgnModel
    {
        private readonly int _modelId;

        internal DgnModel(int modelId, string modelName)
        {
            _modelId = modelId;
            ModelName = modelName;
        }

        public string ModelName { get; }

        public int GetModelId()
        {
            return _modelId;
        }
    }

    public struct ElementId
    {
        private readonly long _value;

        internal ElementId(long value)
        {
            _value = value;
        }

        public static explicit operator long(ElementId id)
        {
            return id._value;
        }
    }

    public class DgnWorkSpace
    {
        internal DgnWorkSpace(string name, string rootDir)
        {
            Name = name;
            RootDir = rootDir;
        }

        public string Name { get; }

        internal string RootDir { get; }
    }

    public class DgnWorkSet
    {
        internal DgnWorkSet()
        {
        }
    }
}

// Namespaces the add-in only imports.
namespace Bentley.DgnPlatformNET.Elements
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    internal static class NamespaceAnchor
    {
    }
}
