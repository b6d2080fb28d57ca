// Stand-in for the CAD host's COM object model (Bentley.Interop.MicroStationDGN): design files with their
// models, reference attachments, levels, views and fence. Plain: a design file is a real file on disk; its
// contents (elements, attachments, levels) are kept in memory for the process, one object per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public class DesignFile
    {
        private static readonly Dictionary<string, DesignFile> Files = new Dictionary<string, DesignFile>(StringComparer.OrdinalIgnoreCase);

        private long _lastId;

        private DesignFile(string fullName)
        {
            FullName = fullName;
            DefaultModelReference = new ModelReference(this, 0, "Default");
            Models = new[] { DefaultModelReference };
            Levels = new List<Level> { new Level("Default") };
            Views = Enumerable.Range(1, 8).ToDictionary(i => i, i => new View());
            Fence = new Fence(this);
        }

        /// <summary>
        /// 取该路径的设计文件（进程内同一路径同一对象）；文件不存在时抛出
        /// </summary>
        internal static DesignFile Open(string fileName)
        {
            string fullName = System.IO.Path.IsPathRooted(fileName) ? fileName : System.IO.Path.GetFullPath(fileName);
            if (!File.Exists(fullName))
            {
                throw new FileNotFoundException("Design file not found.", fullName);
            }
            DesignFile file;
            if (!Files.TryGetValue(Key(fullName), out file))
            {
                file = new DesignFile(fullName);
                Files[Key(fullName)] = file;
            }
            return file;
        }

        /// <summary>
        /// 新建（由种子复制后）：该路径的内容重新开始
        /// </summary>
        internal static DesignFile Create(string fileName)
        {
            Files.Remove(Key(System.IO.Path.IsPathRooted(fileName) ? fileName : System.IO.Path.GetFullPath(fileName)));
            return Open(fileName);
        }

        /// <summary>
        /// 路径的比较键：两种分隔符视为相同
        /// </summary>
        private static string Key(string fullName)
        {
            return fullName.Replace('/', '\\');
        }

        internal long NextId()
        {
            return ++_lastId;
        }

        /// <summary>
        /// 文件名（含扩展名）；两种分隔符都认
        /// </summary>
        public string Name => FullName.Substring(FullName.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        public string FullName { get; }

        /// <summary>
        /// 所在文件夹（不带末尾分隔符）
        /// </summary>
        public string Path => FullName.Substring(0, Math.Max(FullName.LastIndexOfAny(new[] { '\\', '/' }), 0));

        public IEnumerable<ModelReference> Models { get; }

        /// <summary>
        /// 层（宿主一侧可添加）
        /// </summary>
        public IList<Level> Levels { get; }

        /// <summary>
        /// 视图 1..8
        /// </summary>
        public IReadOnlyDictionary<int, View> Views { get; }

        public Fence Fence { get; }

        public ModelReference DefaultModelReference { get; }

        /// <summary>
        /// 保存（内容已在内存中，更新文件的修改时间）；只读打开的文件不写
        /// </summary>
        public void Save()
        {
            // Nothing is written to disk and only the file's modification time changes, unlike
            // MicroStation, where Save writes the in-memory changes of the design file to disk.
            if (!DefaultModelReference.IsReadOnly)
            {
                File.SetLastWriteTime(FullName, DateTime.Now);
            }
        }

        /// <summary>
        /// 关闭：若为活动文件，先发出关闭事件
        /// </summary>
        public void Close()
        {
            var app = MstnPlatformNET.InteropServices.Utilities.ComApp;
            if (app.ActiveDesignFile == this)
            {
                app.CloseActive();
            }
        }
    }

    public class ModelReference
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly List<Element> _selected = new List<Element>();
        private readonly List<Attachment> _attachments = new List<Attachment>();

        internal ModelReference(DesignFile designFile, int modelId, string name)
        {
            DesignFile = designFile;
            ModelId = modelId;
            Name = name;
        }

        internal DesignFile DesignFile { get; }

        internal int ModelId { get; }

        internal string Name { get; }

        internal IEnumerable<Element> Elements => _elements;

        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// 主单位的米数（精度设置）
        /// </summary>
        public double MetersPerMasterUnit { get; set; } = 1.0;

        public IEnumerable<Attachment> Attachments => _attachments.ToArray();

        #region 宿主一侧：参考附着与选择

        /// <summary>
        /// 附着参考（文件名可带配置变量前缀，如 PITCMS:），发出 ReferenceAttachedEvent
        /// </summary>
        public Attachment AttachReference(string attachName, string modelName)
        {
            Attachment attachment = AddAttachment(attachName, modelName);
            var args = new AddIn.ReferenceAttachedEventArgs(new DgnAttachment(attachment), AddIn.ReferenceAttachedEventArgs.AttachCause.Attach);
            AddIn.RaiseAll(a => a.RaiseReferenceAttached(args));
            return attachment;
        }

        /// <summary>
        /// 拆除参考，发出 ReferenceDetachedEvent
        /// </summary>
        public void DetachReference(Attachment attachment)
        {
            _attachments.Remove(attachment);
            var args = new AddIn.ReferenceDetachedEventArgs(new DgnAttachment(attachment), AddIn.ReferenceDetachedEventArgs.DetachCause.Detach);
            AddIn.RaiseAll(a => a.RaiseReferenceDetached(args));
        }

        /// <summary>
        /// 选中元素（GetSelectedElements 给回）
        /// </summary>
        public void SelectElement(Element element)
        {
            _selected.Add(element);
        }

        #endregion

        internal Attachment AddAttachment(string attachName, string modelName)
        {
            string fileName = MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveWorkspace.ExpandFileName(attachName);
            var attachment = new Attachment(this, DesignFile.NextId(), attachName, fileName, modelName);
            _attachments.Add(attachment);
            return attachment;
        }

        public ElementEnumerator GetSelectedElements()
        {
            return new ElementEnumerator(_selected);
        }

        public ElementEnumerator Scan(ElementScanCriteria criteria)
        {
            return new ElementEnumerator(_elements.Where(criteria.Matches));
        }

        /// <summary>
        /// 加入元素；其标记也作为元素加入
        /// </summary>
        public void AddElement(Element element)
        {
            element.ID64 = DesignFile.NextId();
            element.Model = this;
            _elements.Add(element);
            foreach (TagElement tag in element.GetTags())
            {
                AddElement(tag);
            }
        }

        public void ReplaceElement(Element oldElement, Element newElement)
        {
            int index = _elements.IndexOf(oldElement);
            if (index < 0)
            {
                throw new ArgumentException("Element is not in this model.");
            }
            newElement.ID64 = oldElement.ID64;
            newElement.Model = this;
            _elements[index] = newElement;
        }

        public void RemoveElement(Element element)
        {
            _elements.Remove(element);
            _selected.Remove(element);
            foreach (TagElement tag in element.GetTags())
            {
                _elements.Remove(tag);
            }
            element.Model = null;
        }

        public Element GetElementByID64(long id)
        {
            Element element = _elements.FirstOrDefault(e => e.ID64 == id);
            if (element == null)
            {
                throw new ArgumentException("No element with id " + id);
            }
            return element;
        }

        /// <summary>
        /// 复制元素（不含其标记，标记是单独的元素）；AddElementToModel 时加入本模型
        /// </summary>
        public Element CopyElement(Element element, CopyContext copyContext)
        {
            Element copy = element.Copy();
            if (copyContext == null || copyContext.AddElementToModel)
            {
                AddElement(copy);
            }
            return copy;
        }
    }

    /// <summary>
    /// 参考附着（COM 一侧）
    /// </summary>
    public class Attachment
    {
        private readonly ModelReference _parent;

        internal Attachment(ModelReference parent, long elementId, string attachName, string fileName, string modelName)
        {
            _parent = parent;
            ElementID = elementId;
            AttachName = attachName;
            FileName = fileName;
            ModelName = modelName;
        }

        public long ElementID { get; }

        public string AttachName { get; private set; }

        internal string FileName { get; private set; }

        internal string ModelName { get; private set; }

        internal int ModelId => 0;

        /// <summary>
        /// 附着在主文件上为 0
        /// </summary>
        internal int NestDepth => 0;

        /// <summary>
        /// 改连到另一文件/模型，发出 ReferenceModifiedEvent
        /// </summary>
        public Attachment Reattach(string fileSpec, string modelName)
        {
            AttachName = fileSpec;
            FileName = MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveWorkspace.ExpandFileName(fileSpec);
            ModelName = modelName;
            var args = new AddIn.ReferenceModifiedEventArgs(new DgnAttachment(this), false);
            AddIn.RaiseAll(a => a.RaiseReferenceModified(args));
            return this;
        }
    }

    public class Level
    {
        public Level(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class View
    {
        public bool IsOpen { get; set; }
    }

    /// <summary>
    /// 围栅：由模型点定义的矩形范围
    /// </summary>
    public class Fence
    {
        private readonly DesignFile _designFile;
        private Range3d? _range;

        internal Fence(DesignFile designFile)
        {
            _designFile = designFile;
        }

        /// <summary>
        /// The view argument is ignored and the points are reduced to their axis-aligned bounding
        /// box, unlike MicroStation, which defines the fence as the polygon through the given
        /// points in that view.
        /// </summary>
        public void DefineFromModelPoints(int view, ref Point3d[] points)
        {
            Range3d range;
            range.Low = new Point3d { X = points.Min(p => p.X), Y = points.Min(p => p.Y), Z = points.Min(p => p.Z) };
            range.High = new Point3d { X = points.Max(p => p.X), Y = points.Max(p => p.Y), Z = points.Max(p => p.Z) };
            _range = range;
        }

        /// <summary>
        /// 默认模型中范围（平面上）完全在围栅内的元素
        /// </summary>
        public ElementEnumerator GetContents(bool includeOverlapping, bool includeCellContents)
        {
            // Both arguments are ignored, and only elements whose range lies wholly inside the
            // fence in X and Y are returned, unlike MicroStation, where includeOverlapping also
            // returns elements that cross the fence boundary.
            if (_range == null)
            {
                return new ElementEnumerator(new Element[0]);
            }
            Range3d fence = _range.Value;
            return new ElementEnumerator(_designFile.DefaultModelReference.Elements.Where(e => Range3d.Contains(fence, e.Range)));
        }
    }
}
