// Stand-in for the CAD host's building-design API (Bentley.Building.Api, Bentley.Building.DataGroupSystem):
// the data-group definition document, the XPath builder and name constants over it, and the catalog type
// list. Plain: the definitions are an XML document the host's part loads (empty until then); the catalog
// types are the distinct Type attributes of its catalog items.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Bentley.Building.DataGroupSystem;

namespace Bentley.Building.DataGroupSystem
{
    /// <summary>
    /// 数据组定义文档
    /// </summary>
    public class DataGroupDocument
    {
        private XmlDocument _document = new XmlDocument();

        public static DataGroupDocument Instance { get; } = new DataGroupDocument();

        private DataGroupDocument()
        {
            _document.LoadXml("<DataGroupSystem />");
        }

        /// <summary>
        /// 宿主一侧：载入数据组定义 XML（根元素 DataGroupSystem，目录项
        /// CatalogItems/CatalogItem[@Type,@Name]/Defaults/Property[@Name]，显示名在 @DisplayName）
        /// </summary>
        public void Load(string xmlFile)
        {
            var document = new XmlDocument();
            document.Load(xmlFile);
            _document = document;
        }

        public XPathNodeIterator Select(XPathExpressionBuilder builder)
        {
            return _document.CreateNavigator().Select(builder.Expression);
        }

        /// <summary>
        /// 名称的显示名：带该 @Name 的元素的 @DisplayName，没有则为名称本身
        /// </summary>
        public string GetDisplayName(string name)
        {
            foreach (XmlElement element in _document.SelectNodes("//*[@" + Xpath.Attributes.attributeNAME + "]"))
            {
                if (element.GetAttribute(Xpath.Attributes.attributeNAME) == name && element.HasAttribute("DisplayName"))
                {
                    return element.GetAttribute("DisplayName");
                }
            }
            return name;
        }

        internal IEnumerable<string> CatalogTypes()
        {
            return _document.SelectNodes(Xpath.General.XPATH_FILE_DATAGROUPSYSTEM_CATALOGITEMS_CATALOGITEM).Cast<XmlElement>()
                .Select(e => e.GetAttribute(Xpath.Attributes.attributeTYPE)).Where(t => t != "").Distinct();
        }
    }

    public class XPathExpressionBuilder
    {
        internal string Expression { get; private set; } = "";

        public static XPathExpressionBuilder CreateInstance()
        {
            return new XPathExpressionBuilder();
        }

        /// <summary>
        /// 追加一级：element[@attribute='value']
        /// </summary>
        public void AppendElement(string element, string attribute, string value)
        {
            Expression += element + "[@" + attribute + "='" + value.Replace("'", "") + "']";
        }
    }

    public static class Xpath
    {
        public static class General
        {
            public const string XPATH_FILE_DATAGROUPSYSTEM_CATALOGITEMS_CATALOGITEM = "/DataGroupSystem/CatalogItems/CatalogItem";
        }

        public static class Attributes
        {
            public const string attributeTYPE = "Type";
            public const string attributeNAME = "Name";
        }

        public static class Elements
        {
            public const string elementDEFAULTS = "Defaults";
            public const string elementPROPERTY = "Property";
        }
    }
}

namespace Bentley.Building.Api
{
    /// <summary>
    /// 目录：类型取自数据组定义中的目录项类型
    /// </summary>
    public class TFCatalogList : ITFCatalog
    {
        public ITFCatalog AsTFCatalog => this;

        public void GetAllCatalogTypesList(int options, out ITFCatalogTypeList list)
        {
            list = null;
            foreach (string type in DataGroupDocument.Instance.CatalogTypes().Reverse())
            {
                list = new CatalogTypeNode(type, list);
            }
        }

        /// <summary>
        /// 目录类型链表的一个结点
        /// </summary>
        private class CatalogTypeNode : ITFCatalogTypeList, ITFCatalogType
        {
            private readonly string _name;
            private readonly ITFCatalogTypeList _next;

            public CatalogTypeNode(string name, ITFCatalogTypeList next)
            {
                _name = name;
                _next = next;
            }

            public ITFCatalogType AsTFCatalogType => this;

            public void GetNext(string id, ref ITFCatalogTypeList next)
            {
                next = _next;
            }

            public void GetName(int options, ref string name)
            {
                name = _name;
            }
        }
    }

    public interface ITFCatalog
    {
        void GetAllCatalogTypesList(int options, out ITFCatalogTypeList list);
    }

    public interface ITFCatalogTypeList
    {
        ITFCatalogType AsTFCatalogType { get; }

        void GetNext(string id, ref ITFCatalogTypeList next);
    }

    public interface ITFCatalogType
    {
        void GetName(int options, ref string name);
    }
}

// Namespaces the add-in only imports.
namespace Bentley.Building.Api.DataManager.Element
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Bentley.Building.Api.DataManager.Element.BIM
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Bentley.Building.DataGroupSystem.Elements
{
    internal static class NamespaceAnchor
    {
    }
}
