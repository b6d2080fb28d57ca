/*
 * Loads FrameFormsConfig.xml when constructed and looks up the Size element of a Form by its
 * DisplayName, wrapping the match in a PimsXmlModel.
 */
using PimsWebReference.ServiceXml;
using System;
using System.IO;
using System.Xml;

namespace NorreNex.XmlHelper
{
    internal class FrameFormsCfgXml : XmlHelper
    {
        /// <summary>
        /// Keeps the assembly directory up to and including the first backslash at or after index
        /// 4, so "C:\Apps\Tool\bin" gives "C:\Apps\"; with no such backslash IndexOf returns -1 and
        /// the result is empty.
        /// </summary>
        private static string CfgPath = SysUtils.AssemblyDirectory.Substring(0, SysUtils.AssemblyDirectory.IndexOf("\\", 4) + 1);
        public static string CfgFullName = Path.Combine(CfgPath, @"FrameFormsConfig.xml");

        public FrameFormsCfgXml()
        {
            try
            {
                _xmlDoc = new XmlDocument();
                _xmlDoc.Load(CfgFullName);
                _xmlRoot = _xmlDoc.DocumentElement;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public PimsXmlModel GetItemByDisplayName(string displayName)
        {
            // Matches the first Form child of the root Forms element whose DisplayName child
            // equals the name, and returns null when there is none.
            XmlNode node = this._xmlRoot.SelectSingleNode("/Forms/Form[DisplayName='" + displayName + "']/Size");
            if (node != null)
            {
                return new PimsXmlModel(node, FindType.Default);
            }
            return null;
        }
    }
} 
