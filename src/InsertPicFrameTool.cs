/*
 * Places a title-block cell from a user-chosen cell library into the active model and fills in its
 * tags. Start shows the dialog, attaches the chosen library, keeps its first cell name and the
 * library file name, then starts dynamics so that Dynamics draws a preview cell at the cursor.
 * DataPoint runs Dynamics once in Normal mode to add the real cell, then Reset ends the command.
 * In Normal mode the cell gets the "签署" level, a numbered name from CheckCellName, tag values from
 * the project data found by the design file name, a scale user-data block and, when a bar code is
 * made, a bar-code picture appended into it. CheckCellName also rewrites the sheets tag of earlier
 * frames of the same type so that all of them show the new total.
 */
using System;
using System.Collections.Generic;

using Bentley.Interop.MicroStationDGN;

using PimsWebReference;
using PimsWebReference.ServiceXml;

using NativeCode;

using NorreNex.XmlHelper;

namespace NorreNex
{
    /// <summary>
    /// Command callbacks: Start runs first and fills the fields below, then dynamics call Dynamics
    /// with preview modes until DataPoint places the cell.
    /// </summary>
    class InsertPicFrameTool : IPrimitiveCommandEvents
    {
        private Application app = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
        /// <summary>
        /// Kept for the tool's life, because Dynamics reads m_dScale and englishOrChinese from it
        /// after Start has closed the dialog.
        /// </summary>
        private NorreNex.Dialog.DlgInsertPicFrame m_DlgInsertFrame = new Dialog.DlgInsertPicFrame();

        /// <summary>
        /// Uniform scale vector: Start sets all three components to the dialog scale, and it is
        /// passed by ref to CreateCellElement2.
        /// </summary>
        private Point3d m_ptScale;
        /// <summary>
        /// Name of the first cell in the attached library; this is the cell every Dynamics call
        /// creates.
        /// </summary>
        private string m_strDefault;
        /// <summary>
        /// Library file name without its folder and last four characters; it drives the frame type,
        /// the project tag size and the "V" checks.
        /// </summary>
        private string m_strCellName;

        /// <summary>
        /// Lower bound on the suffix search: numbers 1 to 10 are tried even when fewer frames
        /// exist.
        /// </summary>
        private static int m_nCount = 10;

        public InsertPicFrameTool()
        {

        }

        /// <summary>
        /// 检查文档中相同类型的图框数量.如果重复，则进行自动命名
        /// </summary>
        /// <param name="file"></param>
        /// <param name="strCellName"></param>
        /// <returns>返回当前图框数量</returns>
        private int CheckCellName(DesignFile file, ref string strCellName)
        {
            // Without a file there is no scan: the name gets "@001" and the count is 1.
            if (file == null)
            { 
                strCellName = strCellName + "@001";
                return 1;
            }

            // Maps each numeric suffix already in use to its full cell name; only the keys matter
            // to the search below.
            Dictionary<int, string> dic = new Dictionary<int, string>();
            List<CellElement> listElem = new List<CellElement>();
            
            ModelReference model = file.DefaultModelReference;
            int nCount = 0;
            // Only cell headers and shared cells are visited.
            ElementScanCriteria sc = new ElementScanCriteria();
            sc.ExcludeAllTypes();
            sc.IncludeType(MsdElementType.CellHeader);
            sc.IncludeType(MsdElementType.SharedCell);
            ElementEnumerator enumer = model.Scan(sc);
            while (enumer.MoveNext())
            {
                Element e = enumer.Current;
                if (e.IsCellElement() && !e.IsHidden)
                {
                    CellElement ce = e.AsCellElement();
                    // A cell counts as a frame only if it has tags and holds a shared cell among
                    // its sub-elements.
                    if (ce.HasAnyTags)
                    {
                        ElementEnumerator e2 = ce.GetSubElements();
                        while (e2.MoveNext())
                        {
                            Element subElem = e2.Current;
                            if (subElem.IsSharedCellElement())
                            {
                                // index > 0 needs a non-empty base before the last '@', and the
                                // base is compared case-insensitively, so "A1@003" matches "a1"
                                // with suffix "003".
                                int index = ce.Name.LastIndexOf('@');
                                if (index > 0)
                                {
                                    string strNum = ce.Name.Substring(index + 1);
                                    if (ce.Name.Substring(0, index).ToLower().Equals(strCellName.ToLower()))
                                    {
                                        // A non-numeric suffix takes no number; a repeated one is
                                        // kept once.
                                        int nNum;
                                        if (int.TryParse(strNum, out nNum))
                                        {
                                            dic[nNum] = ce.Name;
                                        }
                                        // 只统计同类型的图框
                                        listElem.Add(ce);
                                        // Counted even when the suffix is not numeric, so nCount
                                        // can exceed dic.Count.
                                        nCount++;
                                    }
                                }

                                // Only the first shared-cell child is examined, whether or not the
                                // name matched.
                                break;
                            }
                        }
                    }
                }
            }

            // Each matching frame's sheets tag becomes the total including the new frame, padded
            // to two digits: with two frames, both get "03".
            foreach (Element elem in listElem)
            {
                if (elem != null && elem.HasAnyTags)
                {
                    TagElement[] tagelems = elem.GetTags();
                    for (int i = 0; i < tagelems.Length; i++)
                    {
                        if (tagelems[i].TagDefinitionName.ToLower() == "sheets")
                        {
                            int ccId = nCount + 1;
                            tagelems[i].Value = (ccId > 9) ? ccId.ToString() : "0" + ccId;

                            // Writes the changed tag back to the model so that the new value
                            // persists.
                            app.ActiveModelReference.ReplaceElement(tagelems[i], tagelems[i]);
                            break;
                        }
                    }
                }
            }
            // Looks for the lowest suffix that no existing frame uses; one of 1 to dic.Count + 1
            // is always free, e.g. "@011" after ten frames "@001" to "@010".
            for (int i = 1; i < Math.Max(m_nCount, dic.Count + 1) + 1; i++)
            {
                if (!dic.ContainsKey(i))
                {
                    // Pads the suffix to three digits: 7 gives "@007", 42 gives "@042", 123 gives
                    // "@123".
                    if (i < 10)
                    {
                        strCellName = strCellName + "@00" + i;
                    }
                    else if (i > 9 && i < 100)
                    {
                        strCellName = strCellName + "@0" + i;
                    }
                    else
                    {
                        strCellName = strCellName + "@" + i;
                    }
                    // Returns the frame count plus one, not the suffix chosen: frames "@001" and
                    // "@003" give the suffix "@002" but a return of 3.
                    return nCount + 1;
                }
            }
            
            strCellName = strCellName + "@001";

            return 1;
        }

        #region IPrimitiveCommandEvents接口实现
        public void Cleanup()
        {
            
        }

        /// <summary>
        /// The click point goes through the Normal-mode branch of Dynamics, which adds the cell,
        /// and Reset then ends the command, so each Start places one frame.
        /// </summary>
        public void DataPoint(ref Bentley.Interop.MicroStationDGN.Point3d Point, Bentley.Interop.MicroStationDGN.View View)
        {
            Dynamics(ref Point, View, MsdDrawingMode.Normal);

            app.ShowPrompt("图框插入成功。");
            Reset();
        }

        public void Dynamics(ref Bentley.Interop.MicroStationDGN.Point3d Point, Bentley.Interop.MicroStationDGN.View View, Bentley.Interop.MicroStationDGN.MsdDrawingMode DrawMode)
        {
            // Each call builds a fresh cell at Point with identity rotation; preview modes only
            // redraw it, and only Normal mode adds it to the model.
            Matrix3d matrix = app.Matrix3dIdentity();
            CellElement cell = app.CreateCellElement2(m_strDefault, ref Point, ref m_ptScale, true, ref matrix);
            cell.Redraw(DrawMode);

            if (DrawMode == MsdDrawingMode.Normal)
            {
                Level level = null;
                // Exact name match; if no such level exists, the cell keeps the level it was
                // created with.
                foreach (Level item in app.ActiveDesignFile.Levels)
                {
                    if (item.Name.Equals("签署"))
                    {
                        level = item;
                        break;
                    }
                }
                if(level!=null)cell.Level = level;

                string strName = SysUtils.AnalyzeFrameType(m_strCellName);
                // The new cell is named before AddElement, so CheckCellName's scan does not count
                // it.
                int nIndex = CheckCellName(app.ActiveDesignFile, ref strName);
                cell.Name = strName;

                app.ActiveModelReference.AddElement(cell);

                if (cell.HasAnyTags)
                {
                    string indexCode = app.ActiveDesignFile.Name;
                    // Drops the last five characters of the file name to get the index code, so
                    // the name needs at least five characters.
                    indexCode = indexCode.Remove(indexCode.Length - 5, 5);

                    PimsWebReference.ServiceXml.PimsXmlModel pimsXml = PimsService.GetAllDataXml(false).GetItemFromIndexCode(indexCode);

                    string version = "";
                    string number = "";
                    string date = "";
                    string sheet = "";
                    string projName = pimsXml.ProjectInfo.Name;
                    // A trailing "工程" is cut off, e.g. "XX工程" becomes "XX".
                    if (projName != "" && projName.EndsWith("工程"))
                    {
                        projName = projName.Remove(projName.Length - 2, 2);
                    }

                    version = pimsXml.Version;
                    string miniCode = pimsXml.MiniCode;
                    // With no mini code, the sheet tag is the two-digit frame number; otherwise it
                    // is the mini code.
                    if (string.IsNullOrEmpty(miniCode))
                    {
                        sheet = (nIndex > 9) ? nIndex.ToString() : "0" + nIndex;
                    }
                    else
                    {
                        sheet = miniCode;
                    }
                    if (string.IsNullOrEmpty(miniCode))
                    {
                        number = indexCode;
                    }
                    else
                    {
                        // With a mini code, the part after the last '-' is dropped; the first
                        // three characters are then removed: "PRJ1001-05" gives "PRJ1001", then
                        // "1001".
                        number = indexCode.Remove(indexCode.LastIndexOf('-'));
                    }

                    number = number.Substring(3, number.Length - 3);

                    // Stores the dialog scale as a user data block under
                    // PIMSApp.Scale_DataBlockID; Rewrite is needed because the cell is already in
                    // the model.
                    DataBlock dataBlock = new DataBlockClass();
                    double dBlockScale = m_DlgInsertFrame.m_dScale;
                    dataBlock.CopyDouble(ref dBlockScale, true);
                    cell.AddUserAttributeData(PIMSApp.Scale_DataBlockID, dataBlock);
                    cell.Rewrite();

                    date = System.DateTime.Now.ToString("yyyy-MM-dd");
                    TagElement[] tagelems = cell.GetTags();
                    for (int i = 0; i < tagelems.Length; i++)
                    {
                        // Tag names are matched in lower case; tags not listed keep their value
                        // but are still written back below.
                        switch (tagelems[i].TagDefinitionName.ToLower())
                        {
                            case "scale":
                                tagelems[i].Value = "1:" + m_DlgInsertFrame.m_dScale;
                                break;
                            case "name1":
                                tagelems[i].Value = "";
                                break;
                            case "name2":
                                tagelems[i].Value = "";
                                break;
                            case "number":
                                tagelems[i].Value = number;
                                break;
                            case "sheet":
                                tagelems[i].Value = sheet;
                                break;
                            case "sheets":
                                // Uses the same two-digit rule as CheckCellName, so the new frame
                                // agrees with the older ones.
                                tagelems[i].Value = (nIndex > 9) ? nIndex.ToString() : "0" + nIndex;
                                break;
                            case "date":
                                tagelems[i].Value = date;
                                break;
                            case "revision":
                                tagelems[i].Value = version;
                                break;
                            case "project":
                                tagelems[i].Value = projName;

                                double length = 0;
                                double width = 0;
                                double x = 0;
                                double y = 0;
                                // On success, the tag width is set to the returned length and the
                                // tag is moved along X by the returned y; the size depends on the
                                // project name length and the scale.
                                if (SysUtils.GetFrameProjectSize(m_strCellName, projName.Length, m_DlgInsertFrame.m_dScale, ref length, ref width, ref x, ref y))
                                {
                                    tagelems[i].Width = length;
                                    Point3d offset = new Point3d() { X = y };
                                    tagelems[i].Move(ref offset);
                                }
                                
                                break;
                            case "rev":
                                tagelems[i].Value = version;
                                break;
                            case "stage":
                                if (m_DlgInsertFrame.englishOrChinese)
                                    tagelems[i].Value = "施工图";
                                break;
                        }

                        // Each tag is written back after its case runs.
                        app.ActiveModelReference.ReplaceElement(tagelems[i], tagelems[i]);
                    }
                    string imgPath = "";
                    // The temporary image folder is created here and deleted at the end whether or
                    // not a bar code was made.
                    System.IO.Directory.CreateDirectory(SysInfo.PATH_SIGNIMAGETMP);
                    if (Functions.MakeBarCode(imgPath))
                    {
                        // The second argument is true when the library name contains no "V".
                        if (SysUtils.CreateBarCode(imgPath, m_strCellName.IndexOf("V") < 0))
                        {
                            double dScale = m_DlgInsertFrame.m_dScale;
                    
                            Point3d ptPoint3d = new Point3d();
                            //线宽
                            double dLineWidth = 0.012;
                            //高度
                            double dHeight = 0.065;

                            // For "V" frames, the picture's base point is moved up by a frame
                            // length and the width and height defaults are swapped.
                            if (m_strCellName.IndexOf("V") >= 0)
                            {
                                PimsXmlModel xmlModel = (new FrameFormsCfgXml()).GetItemByDisplayName(SysUtils.AnalyzeFrameType(m_strCellName));
                                if (xmlModel != null)
                                {
                                    // The second comma-separated field of the frame config gives a
                                    // length, divided by the master-to-metre factor times 1000
                                    // before it is scaled.
                                    double length = double.Parse(xmlModel.InnerText.Split(',')[1]) / (SysUtils.GetScaleMasterToMeter() * 1000.0);
                                    
                                    // Converts the point with the master-to-metre factor and
                                    // shifts it by 0.0005 times the scale: 0.05 at scale 100.
                                    ptPoint3d.X = Point.X * SysUtils.GetScaleMasterToMeter() + 0.0005 * dScale;
                                    ptPoint3d.Y = (Point.Y + (length * dScale)) * SysUtils.GetScaleMasterToMeter() -0.0005 * dScale;
                                    ptPoint3d.Z = 0;
                                    dLineWidth = 0.065;
                                    dHeight = 0.012;
                                }
                            }
                            else
                            {
                                ptPoint3d.X = Point.X * SysUtils.GetScaleMasterToMeter() + 0.0005 * dScale;
                                // Without "V", Y shifts by 0.0655 times the scale, e.g. 6.55 at
                                // scale 100.
                                ptPoint3d.Y = Point.Y * SysUtils.GetScaleMasterToMeter() + 0.0655 * dScale;
                                ptPoint3d.Z = 0;
                            }

                            #region 主单位设置为万分之一米
                            SysUtils.SetPrecision_TenthousandPerMeter();
                            SysUtils.SetPrecisionScale(ref ptPoint3d, ref dScale);
                            #endregion

                            ADPoint3d pt = new ADPoint3d(ptPoint3d.X, ptPoint3d.Y, ptPoint3d.Z);
                            long id = (long)Functions.InsertSignPic(SysInfo.PATH_SIGNIMAGETMP + "BarCode.JPG", "签署", pt, dScale, dLineWidth, dHeight);

                            #region 恢复主单位设置
                            SysUtils.SetPrimaryPrecision();
                            #endregion

                            // The inserted picture is fetched by its ID, appended into the frame
                            // cell and the cell is rewritten; the element with that ID is then
                            // removed from the model.
                            Element elem = app.ActiveModelReference.GetElementByID64(id);
                            cell.AppendToCellOfCurrentElement(elem);
                            cell.Rewrite();

                            app.ActiveModelReference.RemoveElement(app.ActiveModelReference.GetElementByID64(id));
                        }
                    }
                    if (System.IO.Directory.Exists(SysInfo.PATH_SIGNIMAGETMP))
                    {
                        System.IO.Directory.Delete(SysInfo.PATH_SIGNIMAGETMP, true);
                    }
                }
            }
        }

        public void Keyin(string Keyin)
        {
            
        }

        /// <summary>
        /// Called after placement and when the dialog is cancelled; stops the preview and returns
        /// to the default command.
        /// </summary>
        public void Reset()
        {
            app.CommandState.StopDynamics();
            app.CommandState.StartDefaultCommand();
        }

        public void Start()
        {
            // Modal dialog; everything below runs only on OK, and otherwise Reset ends the command
            // at once.
            m_DlgInsertFrame.AttachAsTopLevelForm(NorreNex.Program.Addin, false);
            m_DlgInsertFrame.ShowDialog();
            if (m_DlgInsertFrame.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                m_ptScale.X = m_ptScale.Y = m_ptScale.Z = m_DlgInsertFrame.m_dScale;

                #region 获取cell信息
                // Any previously attached library is detached before the chosen file is attached.
                app.DetachCellLibrary();
                app.AttachCellLibrary(m_DlgInsertFrame.m_strSelectFile, MsdConversionMode.Prompt);
                if (app.IsCellLibraryAttached)
                {
                    // Only the first cell is used; if the library has no cells, m_strDefault and
                    // m_strCellName keep their earlier values.
                    CellInformationEnumerator enumer = app.GetCellInformationEnumerator(false, false);
                    while (enumer.MoveNext())
                    {
                        CellInformation info = enumer.Current;
                        m_strDefault = info.Name;
                        // Takes the name after the last backslash and drops four characters:
                        // "frames\A1.cel" gives "A1".
                        m_strCellName = m_DlgInsertFrame.m_strSelectFile.Substring(m_DlgInsertFrame.m_strSelectFile.LastIndexOf('\\') + 1);
                        m_strCellName = m_strCellName.Remove(m_strCellName.Length - 4, 4);
                        break;
                    }
                }
                #endregion

                app.ShowCommand("插入图框");
                app.ShowPrompt("请在视图中选择图框的放置基点。");

                // Starting dynamics makes the host call Dynamics as the cursor moves; AccuSnap
                // helps pick the base point.
                app.CommandState.StartDynamics();
                app.CommandState.EnableAccuSnap();
            }
            else
            {
                Reset();
            }
        }
        #endregion
    }   
}
