/*
 * Loads SheetReviewConfig.xml once at construction. SetFrameParam then selects one named review
 * table under reviewconfig, reads its cell size, and turns each recognised child's x/y offsets
 * into drawing positions scaled by the given scale and shifted by the given origin. Those
 * positions are exposed one by one through properties and together through DicPeople, a cached
 * dictionary that SetFrameParam clears. Until SetFrameParam succeeds, every position is a default
 * Point3d of zeros.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace NorreNex.XmlHelper
{
    internal class SheetReviewCfgXml : XmlHelper
    {
        private const string C_GW_DESIGNED_1 = "gw_designed_1";
        private const string C_GW_CHECKED_1 = "gw_checked_1";
        private const string C_GW_CHECKED_2 = "gw_checked_2";
        private const string C_GW_REVIEWED_1 = "gw_reviewed_1";
        private const string C_GW_REVIEWED_2 = "gw_reviewed_2";
        private const string C_GW_APPROVED = "gw_approved";
        /// <summary>
        /// Same root-folder derivation as the other config readers: the assembly directory up to
        /// the first backslash at or after index 4.
        /// </summary>
        private static string CfgPath = SysUtils.AssemblyDirectory.Substring(0, SysUtils.AssemblyDirectory.IndexOf("\\", 4) + 1);
        //文件name
        public static string CfgFullName = Path.Combine(CfgPath, @"SheetReviewConfig.xml");

        private string Rev = string.Empty;//图框scale模块版本号
        private string RowTag = string.Empty;//第几行是表格内容的开始,表头占几行

        //评审单cell参数集
        private double RowHeight;//行高
        private double ColWidth;//列宽
        //评审单原始点坐标
        private Bentley.Interop.MicroStationDGN.Point3d OriginalPoint;
        //开始填写的行数列数
        private double dScale;//比例尺
        //评审单Available工程师
        private int RowNum;
        private int ColNum;

        ///评审单工程师栏有效长宽信息
        private Bentley.Interop.MicroStationDGN.Point3d m_gw_designed_1;//审核工程师--设计
        private Bentley.Interop.MicroStationDGN.Point3d m_gw_checked_1;//审核人
        private Bentley.Interop.MicroStationDGN.Point3d m_gw_checked_2;//校核人

        private Bentley.Interop.MicroStationDGN.Point3d m_gw_reviewed_1;//审定人
        private Bentley.Interop.MicroStationDGN.Point3d m_gw_reviewed_2;//专业负责人
        private Bentley.Interop.MicroStationDGN.Point3d m_gw_approved;//工点负责人

        /// <summary>
        /// Cache behind DicPeople; null means it must be rebuilt from the current position fields.
        /// </summary>
        private IDictionary<string, Bentley.Interop.MicroStationDGN.Point3d> _dicPeople;

        /// <summary>
        /// Any failure to find or parse the file propagates to the caller, so no instance exists
        /// without a loaded document.
        /// </summary>
        public SheetReviewCfgXml()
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

        public bool SetFrameParam(double dScale, Bentley.Interop.MicroStationDGN.Point3d OriginalPoint, string reviewTableName)
        {
            this.OriginalPoint = OriginalPoint;
            this.dScale = dScale;
            XmlNode reviewNode = _xmlRoot.SelectSingleNode("//reviewconfig/" + reviewTableName);
            if (reviewNode != null)
            {
                this.RowTag = reviewNode.Attributes("RowTag");
                this.RowHeight = Convert.ToDouble(reviewNode.Attributes("RowHeight"));
                this.ColWidth = Convert.ToDouble(reviewNode.Attributes("ColWidth"));
                this.Rev = reviewNode.Attributes("Rev");
                Bentley.Interop.MicroStationDGN.Point3d _point3d = new Bentley.Interop.MicroStationDGN.Point3d();
                // Children whose names match none of the six constants are ignored, a repeated
                // name overwrites the earlier one, and a name absent from this table leaves the
                // value from any previous call in place.
                foreach (XmlNode item in reviewNode.ChildNodes)
                {
                    // Z is always passed as 0, so every stored position lies in the Z=0 plane.
                    _point3d = CalcPos(Convert.ToDouble(item.Attributes("x")), Convert.ToDouble(item.Attributes("y")), 0);
                    switch (item.Name)
                    {
                        case C_GW_DESIGNED_1:
                            this.m_gw_designed_1 = _point3d;
                            break;
                        case C_GW_CHECKED_1:
                            this.m_gw_checked_1 = _point3d;
                            break;
                        case C_GW_CHECKED_2:
                            this.m_gw_checked_2 = _point3d;
                            break;
                        case C_GW_REVIEWED_1:
                            this.m_gw_reviewed_1 = _point3d;
                            break;
                        case C_GW_REVIEWED_2:
                            this.m_gw_reviewed_2 = _point3d;
                            break;
                        case C_GW_APPROVED:
                            this.m_gw_approved = _point3d;
                            break;
                    }
                }
                // Clears the cache so the next DicPeople read copies the positions just computed.
                _dicPeople = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 比例尺
        /// </summary>
        public double Scale { get { return this.dScale; } }

        /// <summary>
        /// 设计工程师
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_designed_1 { get { return this.m_gw_designed_1; } }
        /// <summary>
        /// 审核工程师
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_checked_1 { get { return this.m_gw_checked_1; } }
        /// <summary>
        /// 校核工程师
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_checked_2 { get { return this.m_gw_checked_2; } }
        /// <summary>
        /// 审定工程师
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_reviewed_1 { get { return this.m_gw_reviewed_1; } }
        /// <summary>
        /// 专业负责人
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_reviewed_2 { get { return this.m_gw_reviewed_2; } }
        /// <summary>
        /// 工点负责人
        /// </summary>
        public Bentley.Interop.MicroStationDGN.Point3d gw_approved { get { return this.m_gw_approved; } }

        /// <summary>
        /// Built on first read from the positions of the frame last set by SetFrameParam.
        /// </summary>
        public IDictionary<string, Bentley.Interop.MicroStationDGN.Point3d> DicPeople
        {
            get
            {
                // Point3d is a struct, so the dictionary holds copies of the six fields as they
                // stood on this first read after SetFrameParam.
                if (_dicPeople == null)
                {
                    _dicPeople = new Dictionary<string, Bentley.Interop.MicroStationDGN.Point3d>(){
                        { GW.DESIGNED_1, m_gw_designed_1},
                        {GW.CHECKED_1, m_gw_checked_1},
                        {GW.CHECKED_2, m_gw_checked_2},
                        {GW.REVIEWED_1, m_gw_reviewed_1},
                        {GW.REVIEWED_2, m_gw_reviewed_2},
                        {GW.APPROVED, m_gw_approved},
                    };
                }
                return _dicPeople;
            }
        }

        /// <summary>
        /// 表格单元格高度
        /// </summary>
        public double CellHeight { get { return this.RowHeight; } }
        /// <summary>
        /// 表格单元格宽度
        /// </summary>
        public double CellWidth { get { return this.ColWidth; } }

        /// <summary>
        /// An offset of exactly (0,0) comes back unmoved and unscaled. Any other offset becomes
        /// origin times the SysUtils.GetScaleMasterToMeter factor plus (offset + cell index × cell
        /// size) × scale. With a factor of 1, origin X 100, dX 5, ColWidth 20 and dScale 2, ColNum
        /// 0 gives 100 + 5×2 = 110, and ColNum 1 gives 100 + 25×2 = 150.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Point3d CalcPos(double dX, double dY, double dZ)
        {
            if (dX == 0 && dY == 0)
            {
                return new Bentley.Interop.MicroStationDGN.Point3d()
                {
                    X = dX,
                    Y = dY,
                    Z = dZ
                };
            }
            else
            {
                // Each field is assigned before the struct is returned, which satisfies definite
                // assignment for this uninitialised local.
                Bentley.Interop.MicroStationDGN.Point3d _point3d;
                _point3d.X = OriginalPoint.X * SysUtils.GetScaleMasterToMeter() + ((dX + ColNum * ColWidth) * dScale);
                _point3d.Y = OriginalPoint.Y * SysUtils.GetScaleMasterToMeter() + ((dY + RowNum * RowHeight) * dScale);
                _point3d.Z = dZ;
                return _point3d;
            }
        }
    }
}
