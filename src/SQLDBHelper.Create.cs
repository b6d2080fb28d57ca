/*
 * Writes parsed element data into a new database file copied from the seed database. StartCreate
 * overwrites the target with the seed copy, opens it and, inside one transaction, inserts a row
 * for each item of element type, reporting progress as it goes. Items of other types are skipped
 * but still count toward progress. It returns false when the copy fails, the file is missing
 * afterwards or the database does not open.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorreNex
{
    internal partial class SQLDBHelper
    {
        /// <summary>
        /// 把解析的模型写入种子数据库的副本:每个元素一行 Elements
        /// </summary>
        public static bool StartCreate(
            string strFileFullName,
            string specialtyCode,
            IDictionary<string, IList<NativeCode.ADataModel>> dicDataModel)
        {
            _prog.ReportProgress(SysInfo.ScheduleValue(0), "正在导出 \"" + Path.GetFileName(strFileFullName) + "\"", 1);

            try
            {
                File.Copy(SeedBimPath, strFileFullName, true);
            }
            catch
            {
                return false;
            }

            if (File.Exists(strFileFullName))
            {
                using (SQLDBHelper db = new SQLDBHelper())
                if (db.IniFactory(strFileFullName))
                {
                    db.BeginTransaction();

                    // The total counts every item under every key, elements or not, so progress
                    // reaches 1 on the last item; with 4 items the fractions are 0.25, 0.5, 0.75
                    // and 1.0. Being a double, it keeps the division below from being integer
                    // division.
                    double totalCnt = dicDataModel.Sum(kv => kv.Value.Count);
                    int i = 1;
                    foreach (var kv in dicDataModel)
                    {
                        foreach (var item in kv.Value)
                        {
                            _prog.ReportProgress(SysInfo.ScheduleValue(i++ / totalCnt));

                            if (item.type == (int)DataType.elm)
                            {
                                // The position becomes "x,y,z", the sweep direction becomes its
                                // numbers joined by commas, and each point array goes through
                                // ToPoints.
                                db.MakeElements(
                                    item.id.ToString(),
                                    item.modelName,
                                    item.length,
                                    item.width,
                                    item.height,
                                    item.radius1,
                                    string.Format("{0},{1},{2}", item.position.x, item.position.y, item.position.z),
                                    string.Join(",", item.sweepDir.Cast<double>()),
                                    ToPoints(item.vertex),
                                    ToPoints(item.bottom),
                                    ToPoints(item.alignPoint));
                            }
                        }
                    }

                    // All rows are committed together in this single Commit, after the loop has
                    // finished.
                    db.Commit();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 点列写为 "(x,y,z);" 相连
        /// </summary>
        private static string ToPoints(NativeCode.ADPoint3d[] points)
        {
            // Each point becomes "(x,y,z)", and a trailing ";" is always added. Two points give
            // "(1,2,3);(4,5,6);", and an empty array gives ";".
            return string.Join(";", points.Select(p => string.Format("({0},{1},{2})", p.x, p.y, p.z))) + ";";
        }
    }
}
