/*
 * Reads the catalog types of the Building data-group system and stores each type's catalog items,
 * with their default property names, on the server. Informataion walks the catalog type list one
 * type at a time. For each named type, GetCatalogItemNames queries the data-group document by
 * XPath for items of that type, turning each item into a DSAttributeType and each named default
 * property into a DSAttribute. All results collect in one list that is saved in a single call.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Bentley.Building.Api;
using Bentley.Building.DataGroupSystem;
using NorreNex.WebInterface;

namespace NorreNex
{
    /// <summary>
    /// 数据组属性类型
    /// </summary>
    class DSAttribute
    {
        /// <summary>
        /// Code is the raw data-group name; name is its display text looked up in the data-group
        /// document.
        /// </summary>
        public string AttributeCode { get; set; }
        public string AttributeName { get; set; }
        /// <summary>
        /// 数据组属性类型
        /// </summary>
        /// <param name="attributeCode"></param>
        /// <param name="attributeName"></param>
        public DSAttribute(string attributeCode, string attributeName)
        {
            AttributeCode = attributeCode;
            AttributeName = attributeName;
        }
    }

    /// <summary>
    /// 数据组属性类型
    /// </summary>
    class DSAttributeType
    {
        public string AttributeTypeCode { get; set; }
        public string AttributeTypeName { get; set; }
        public string AttributeTypeParentCode { get; set; }

        public IList<DSAttribute> Attrlist { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="attributeTypeCode"></param>
        /// <param name="attributeTypeName"></param>
        public DSAttributeType(string attributeTypeCode, string attributeTypeName)
        {
            // Every type built here starts with parent code "0".
            AttributeTypeParentCode = "0";
            Attrlist = new List<DSAttribute>();
            AttributeTypeCode = attributeTypeCode;
            AttributeTypeName = attributeTypeName;
        }
    }
    /// <summary>
    /// 数据组相关操作
    /// </summary>
    class DataGroupHelper
    {

        /// <summary>
        /// 获取类别和属性
        /// </summary>
        /// <param name="catalogTypeName">类别 | 如墙体</param>
        /// <param name="catalogItems">返回类别</param>
        private static void GetCatalogItemNames(string catalogTypeName, ref IList<DSAttributeType> catalogItems)
        {
            DSAttributeType _cat = null;
            DSAttribute _property = null;
            XPathExpressionBuilder builder = XPathExpressionBuilder.CreateInstance();
            // Matches catalog item elements whose type attribute equals catalogTypeName, so one
            // call collects every item of one type.
            builder.AppendElement(Xpath.General.XPATH_FILE_DATAGROUPSYSTEM_CATALOGITEMS_CATALOGITEM,
            Xpath.Attributes.attributeTYPE, catalogTypeName);
            foreach (XPathNavigator item in DataGroupDocument.Instance.Select(builder))
            {
                string _name = item.GetAttribute(Xpath.Attributes.attributeNAME, "");
                string _displayName = DataGroupDocument.Instance.GetDisplayName(_name);
                // The item name is the code and the display name the name.
                _cat = new DSAttributeType(_name, _displayName);
                // Only properties under the item's Defaults children are read; properties with an
                // empty name are skipped, and an item with none is still added with an empty
                // attribute list.
                foreach (XPathNavigator item1 in item.SelectChildren(Xpath.Elements.elementDEFAULTS, ""))
                {
                    foreach (XPathNavigator item2 in item1.SelectChildren(Xpath.Elements.elementPROPERTY, ""))
                    {
                        string itemValue = item2.GetAttribute(Xpath.Attributes.attributeNAME, "");
                        if (!string.IsNullOrEmpty(itemValue))
                        {
                            _property = new DSAttribute(itemValue, DataGroupDocument.Instance.GetDisplayName(itemValue));
                            _cat.Attrlist.Add(_property);
                        }
                    }
                }
                catalogItems.Add(_cat);
            }
        }

        /// <summary>
        /// 解析数据组配置信息
        /// </summary>
        /// <returns></returns>
        public static bool Informataion()
        {
            var catalogList = new TFCatalogList();
            ITFCatalogTypeList res;
            catalogList.AsTFCatalog.GetAllCatalogTypesList(0, out res);
            string idStr; string catalogTypeName = null;
            IList<DSAttributeType> catalogItems = new List<DSAttributeType>();
            // The type list is walked as a chain: GetNext replaces res with the following entry,
            // and the loop ends once it becomes null.
            while (res != null)
            {
                ITFCatalogType _tf = res.AsTFCatalogType;
                // Entries that are not catalog types or have no name are skipped but still advance
                // the chain.
                if (_tf != null)
                {
                    _tf.GetName(0, ref catalogTypeName);
                    if (!string.IsNullOrEmpty(catalogTypeName))
                    {
                        GetCatalogItemNames(catalogTypeName, ref catalogItems);
                    }
                }
                idStr = "";
                res.GetNext(idStr, ref res);
            }
            // An empty result is reported as failure without calling the server.
            if (catalogItems.Count > 0)
            {
                return EdataSsaAttributeTypeController.Save(catalogItems);
            }
            return false;
        }


    }
}
