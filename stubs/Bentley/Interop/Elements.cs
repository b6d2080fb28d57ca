// Stand-in for the CAD host's COM object model (Bentley.Interop.MicroStationDGN): elements (cells, shared
// cells, tags), scan criteria, element enumerators, user data blocks, copy context and the geometry structs.
// Plain: every element holds what is set on it (name, range, level, tags, user data, sub-elements) and gives
// it back; the host's part builds elements with the public constructors and AddTag.
using System.Collections.Generic;
using System.Linq;

namespace Bentley.Interop.MicroStationDGN
{
    /// <summary>
    /// 三维点：仅 X、Y、Z 三个公共字段
    /// </summary>
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// 范围：仅 Low、High 两个公共字段
    /// </summary>
    public struct Range3d
    {
        public Point3d Low;
        public Point3d High;

        /// <summary>
        /// 平面（X、Y）上 inner 是否在 outer 内
        /// </summary>
        internal static bool Contains(Range3d outer, Range3d inner)
        {
            return inner.Low.X >= outer.Low.X && inner.Low.Y >= outer.Low.Y
                && inner.High.X <= outer.High.X && inner.High.Y <= outer.High.Y;
        }
    }

    /// <summary>
    /// This struct has no members, unlike the COM Matrix3d, which carries the RowX, RowY and RowZ
    /// rows.
    /// </summary>
    public struct Matrix3d
    {
    }

    public enum MsdElementType
    {
        CellHeader,
        SharedCell,
        Tag,
    }

    public class Element
    {
        private List<TagElement> _tags = new List<TagElement>();
        private Dictionary<int, List<DataBlock>> _userData = new Dictionary<int, List<DataBlock>>();

        public long ID64 { get; internal set; }

        internal ModelReference Model { get; set; }

        /// <summary>
        /// 扫描时的元素类型；普通元素为 null
        /// </summary>
        internal virtual MsdElementType? ElementType => null;

        public Range3d Range { get; set; }

        public bool IsHidden { get; set; }

        public Level Level { get; set; }

        public bool HasAnyTags => _tags.Count > 0;

        /// <summary>
        /// 宿主一侧：给元素加一个标记
        /// </summary>
        public void AddTag(TagElement tag)
        {
            _tags.Add(tag);
            if (Model != null)
            {
                Model.AddElement(tag);
            }
        }

        public TagElement[] GetTags()
        {
            return _tags.ToArray();
        }

        public bool IsCellElement()
        {
            return this is CellElement;
        }

        public bool IsSharedCellElement()
        {
            return this is SharedCellElement;
        }

        public bool IsTagElement()
        {
            return this is TagElement;
        }

        public CellElement AsCellElement()
        {
            return (CellElement)this;
        }

        public SharedCellElement AsSharedCellElement()
        {
            return (SharedCellElement)this;
        }

        public TagElement AsTagElement()
        {
            return (TagElement)this;
        }

        /// <summary>
        /// 无图形显示，不做事
        /// </summary>
        public void Redraw(MsdDrawingMode mode)
        {
        }

        /// <summary>
        /// 元素的改动已保存在内存中，不需另写
        /// </summary>
        public void Rewrite()
        {
        }

        public void AddUserAttributeData(int attributeId, DataBlock data)
        {
            List<DataBlock> blocks;
            if (!_userData.TryGetValue(attributeId, out blocks))
            {
                blocks = new List<DataBlock>();
                _userData.Add(attributeId, blocks);
            }
            blocks.Add(data);
        }

        public DataBlock[] GetUserAttributeData(int attributeId)
        {
            List<DataBlock> blocks;
            return _userData.TryGetValue(attributeId, out blocks) ? blocks.Select(b => b.Reread()).ToArray() : new DataBlock[0];
        }

        /// <summary>
        /// 按比例缩放后平移：点 p 变为 origin + p × scale，标记随之
        /// </summary>
        internal virtual void Transform(Point3d origin, Point3d scale)
        {
            Range = new Range3d { Low = Transform(Range.Low, origin, scale), High = Transform(Range.High, origin, scale) };
            foreach (TagElement tag in _tags)
            {
                tag.Transform(origin, scale);
            }
        }

        internal static Point3d Transform(Point3d p, Point3d origin, Point3d scale)
        {
            return new Point3d { X = origin.X + p.X * scale.X, Y = origin.Y + p.Y * scale.Y, Z = origin.Z + p.Z * scale.Z };
        }

        /// <summary>
        /// 复制：不带标记（标记是单独的元素），用户数据与子元素一并复制
        /// </summary>
        internal virtual Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.ID64 = 0;
            copy.Model = null;
            copy._tags = new List<TagElement>();
            copy._userData = _userData.ToDictionary(kv => kv.Key, kv => new List<DataBlock>(kv.Value));
            return copy;
        }
    }

    public class CellElement : Element
    {
        private List<Element> _subElements = new List<Element>();

        public CellElement(string name, Point3d origin)
        {
            Name = name;
            Range = new Range3d { Low = origin, High = origin };
        }

        internal override MsdElementType? ElementType => MsdElementType.CellHeader;

        public string Name { get; set; }

        public ElementEnumerator GetSubElements()
        {
            return new ElementEnumerator(_subElements);
        }

        /// <summary>
        /// 把元素的副本加入本单元
        /// </summary>
        public void AppendToCellOfCurrentElement(Element element)
        {
            _subElements.Add(element.Copy());
        }

        internal override Element Copy()
        {
            var copy = (CellElement)base.Copy();
            copy._subElements = _subElements.Select(e => e.Copy()).ToList();
            return copy;
        }

        internal override void Transform(Point3d origin, Point3d scale)
        {
            base.Transform(origin, scale);
            _subElements.ForEach(e => e.Transform(origin, scale));
        }

        /// <summary>
        /// 单元库中单元的一个放置：副本连同标记，按比例缩放后移到 origin
        /// </summary>
        internal CellElement Place(Point3d origin, Point3d scale)
        {
            var copy = (CellElement)Copy();
            foreach (TagElement tag in GetTags())
            {
                copy.AddTag((TagElement)tag.Copy());
            }
            copy.Transform(origin, scale);
            return copy;
        }
    }

    public class SharedCellElement : Element
    {
        public SharedCellElement(string name, Point3d origin)
        {
            Name = name;
            Origin = origin;
            Range = new Range3d { Low = origin, High = origin };
        }

        internal override MsdElementType? ElementType => MsdElementType.SharedCell;

        public string Name { get; }

        public Point3d Origin { get; private set; }

        internal override void Transform(Point3d origin, Point3d scale)
        {
            base.Transform(origin, scale);
            Origin = Transform(Origin, origin, scale);
        }
    }

    public class TagElement : Element
    {
        public TagElement(string tagSetName, string tagDefinitionName, object value, Point3d origin)
        {
            TagSetName = tagSetName;
            TagDefinitionName = tagDefinitionName;
            Value = value;
            Range = new Range3d { Low = origin, High = origin };
        }

        internal override MsdElementType? ElementType => MsdElementType.Tag;

        public string TagDefinitionName { get; }

        public string TagSetName { get; }

        public object Value { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// 按偏移平移
        /// </summary>
        public void Move(ref Point3d offset)
        {
            Range3d range = Range;
            range.Low.X += offset.X;
            range.Low.Y += offset.Y;
            range.Low.Z += offset.Z;
            range.High.X += offset.X;
            range.High.Y += offset.Y;
            range.High.Z += offset.Z;
            Range = range;
        }
    }

    public class ElementEnumerator
    {
        private readonly Element[] _elements;
        private int _index = -1;

        internal ElementEnumerator(IEnumerable<Element> elements)
        {
            _elements = elements.ToArray();
        }

        public Element Current => _elements[_index];

        public bool MoveNext()
        {
            return ++_index < _elements.Length;
        }
    }

    public class ElementScanCriteria
    {
        private HashSet<MsdElementType> _types;
        private Range3d? _range;

        public void ExcludeAllTypes()
        {
            _types = new HashSet<MsdElementType>();
        }

        public void IncludeType(MsdElementType type)
        {
            _types?.Add(type);
        }

        public void IncludeOnlyWithinRange(ref Range3d range)
        {
            _range = range;
        }

        internal bool Matches(Element element)
        {
            if (_types != null && (element.ElementType == null || !_types.Contains(element.ElementType.Value)))
            {
                return false;
            }
            return _range == null || Range3d.Contains(_range.Value, element.Range);
        }
    }

    public class ElementScanCriteriaClass : ElementScanCriteria
    {
    }

    /// <summary>
    /// 用户数据块：按写入顺序保存双精度值，按同样顺序读出；每次取用户数据都从头读
    /// </summary>
    public class DataBlock
    {
        private readonly List<double> _values = new List<double>();
        private int _readIndex;

        /// <summary>
        /// 同样的值，读位置在开头
        /// </summary>
        internal DataBlock Reread()
        {
            DataBlock block = new DataBlockClass();
            block._values.AddRange(_values);
            return block;
        }

        public void CopyDouble(ref double value, bool copyToDataBlock)
        {
            if (copyToDataBlock)
            {
                _values.Add(value);
            }
            else
            {
                value = _values[_readIndex++];
            }
        }
    }

    public class DataBlockClass : DataBlock
    {
    }

    public class CopyContext
    {
        public bool AddElementToModel { get; set; }
    }

    public class CopyContextClass : CopyContext
    {
    }

    public class CellInformation
    {
        internal CellInformation(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CellInformationEnumerator
    {
        private readonly string[] _names;
        private int _index = -1;

        internal CellInformationEnumerator(IEnumerable<string> names)
        {
            _names = names.ToArray();
        }

        public CellInformation Current => new CellInformation(_names[_index]);

        public bool MoveNext()
        {
            return ++_index < _names.Length;
        }
    }
}
