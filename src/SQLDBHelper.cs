/*
 * Exports element data into a SQLite .bim file. CreateBimFile and CreateBimFileABD each show a
 * modal progress window while a thread-pool task runs the export (StartCreate or StartCreateABD).
 * StartCreateABD copies a seed database to the target path and opens it with one transaction. It
 * then walks every data model item, writing attribute rows, a hand-built JSON summary, a geometry
 * row chosen by item.type and a deduplicated Types row. Each Make method maps its arguments to
 * column names and passes them to MakeTable, which builds a parameterized INSERT and runs it on
 * the shared connection. The static _prog view model is shared by the entry points and the worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Windows.Documents;
using System.Xml.Linq;
using Bentley.Building.DataGroupSystem;
using static NorreNex.SQLDBHelper;
using NativeCode;
using System.Data.Common;
using System.Windows.Interop;
using Bentley.MstnPlatformNET;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel;
using NorreNex;
using NorreNex.Views;
using NorreNex.ViewModel.ProgressFrom;
using System.Threading.Tasks;

namespace NorreNex
{
    internal partial class SQLDBHelper : IDisposable
    {   

        #region DB catOperation

        /// <summary>
        /// Codes compared against item.type in StartCreateABD to pick where an item's geometry
        /// goes. abdelm selects the ABDElements row, written before the geometry chain, and the
        /// other matched values each select one branch of the if/else chain. An item whose type
        /// matches none of these, such as unknow or elm, gets no geometry row but can still get its
        /// Attributes, AttributeObject and Types rows.
        /// </summary>
        private enum DataType
        {
            unknow = -1,
            abdelm = 0,
            faces = 1,
            meshs = 2,
            lineString = 3,
            shape = 4,
            arc = 5,
            cone = 6,
            ellipse = 7,
            arcwall = 8,
            stringwall = 9,
            arcBeam = 10,
            elm = 11,
        }

        /// <summary>
        /// Prefix of the SQLite connection string; IniFactory appends the target path directly, so
        /// a path p gives "Data Source = p".
        /// </summary>
        private string ConStr = "Data Source = ";

        #endregion

        #region 数据库工厂

        /// <summary>
        /// 数据库连接
        /// </summary>
        private SQLiteConnection mconn;

        /// <summary>
        /// 初始化工厂 返回成功或失败
        /// </summary>
        /// <returns></returns>
        private bool IniFactory(string path)
        {
            // A fresh connection is built on every call and kept in mconn, which every command,
            // BeginTransaction and Dispose then use; the helper owns it until Dispose(true) closes
            // it.
            mconn = new SQLiteConnection();
            mconn.ConnectionString = this.ConStr + path;
            // If the file cannot be opened, Open throws and the exception leaves through the
            // caller instead of producing a false return.
            mconn.Open();
            // A false return leaves mconn assigned but not open, and StartCreateABD then skips the
            // export.
            if (mconn.State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The transaction begun by BeginTransaction; it stays null if the connection was not open,
        /// in which case Commit and Rollback do nothing.
        /// </summary>
        private DbTransaction mTrans;
        /// <summary>
        /// 执行数据库事务
        /// </summary>
        private void BeginTransaction()
        {
            // The guard turns a call made before IniFactory, or on a closed connection, into a
            // silent no-op: later inserts then run in SQLite's autocommit mode and Commit finds
            // nothing to commit.
            if (this.mconn != null && this.mconn.State == ConnectionState.Open)
            {
                // Stored on the helper instead of returned, so Commit and Rollback act on the last
                // transaction begun here.
                this.mTrans = this.mconn.BeginTransaction();
            }
        }

        /// <summary>
        /// 提交数据库事务
        /// </summary>
        private void Commit()
        {
            // Commits everything inserted since BeginTransaction as one unit; StartCreateABD calls
            // it once, after its last insert.
            if (this.mTrans != null)
            {
                this.mTrans.Commit();
            }
        }

        /// <summary>
        /// 回滚数据库事务
        /// </summary>
        private void Rollback()
        {
            // Undoes every insert since BeginTransaction; like Commit it does nothing without a
            // transaction.
            if (this.mTrans != null)
            {
                this.mTrans.Rollback();
            }
        }

        #endregion

        #region 构造函数与析构函数
        /// <summary>
        /// 连接数据库
        /// </summary>
        private SQLDBHelper()
        {
            // With disposing false, Dispose skips both of its branches, so construction leaves
            // mconn null; IniFactory must run before any insert, since every command uses mconn.
            Dispose(false);
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path touches mconn, and only once IniFactory has created it.
            if (disposing && this.mconn != null)
            {
                this.mconn.Close();
                this.mconn.Dispose();
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Implemented explicitly, so callers release the connection through an IDisposable
        /// reference, such as the using block in StartCreateABD.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region 执行SQL命令
        /// <summary>
        /// 执行更新、删除、插入操作
        /// </summary>
        /// <param name="sql">需要执行的sql语句</param>
        /// <param name="parameters">sql语句的参数</param>
        /// <returns></returns>
        private int ExecuteSql(string sql, SQLiteParameter[] parameters)
        {
            // Returns the affected row count; a failing command throws on to the export, which
            // then commits nothing.
            int count = 0;
            // cmd stays null if CreateCommand itself throws, which the finally block checks before
            // disposing.
            DbCommand cmd = null;
            try
            {
                cmd = this.mconn.CreateCommand();
                cmd.CommandText = sql;
                // Parameters are bound by name, so their order need not match the placeholders,
                // although MakeTable adds them in the same order it writes them.
                cmd.Parameters.AddRange(parameters);
                // For the single INSERT that MakeTable builds, this is 1 on success.
                count = cmd.ExecuteNonQuery();
                return count;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace while the finally block still
                // disposes the command.
                throw;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
            return count;
        }

        #endregion

        #region 数据库表操作

        /// <summary>
        /// 插入Attributes属性表
        /// </summary>
        /// <param name="elementId"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private int MakeAttributes(string elementId, string name, string value)
        {

            // Every attribute is stored as text: the Type column is always the literal "String",
            // whatever the value holds.
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "name",name },
                {"Type", "String" },
                { "value" , value }
            };
            // One row per name/value pair; StartCreateABD calls this for every pair of every data
            // group of every item, including items whose id repeats.
            return MakeTable("Attributes", parameters);
        }

        /// <summary>
        /// 插入AttributeObject属性族表
        /// </summary>
        /// <param name="KKS_Code"></param>
        /// <param name="facilitiesObjectType"></param>
        /// <param name="elementId"></param>
        /// <param name="singleAttribute"></param>
        /// <param name="singleAttributeGroup"></param>
        /// <param name="subentryAttributeGroup"></param>
        /// <returns></returns>
        private int MakeAttributeObject(
            string KKS_Code,
            string facilitiesObjectType,
            string elementId,
            string singleAttribute,
            string singleAttributeGroup,
            string subentryAttributeGroup)
        {
            // The three attribute-group columns take free text; StartCreateABD fills
            // singleAttributeGroup with its JSON summary and passes empty strings for the other
            // two.
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "KKS_Code", KKS_Code },
                { "facilitiesObjectType", facilitiesObjectType },
                { "elementId", elementId },
                { "singleAttribute", singleAttribute },
                { "singleAttributeGroup", singleAttributeGroup },
                { "subentryAttributeGroup", subentryAttributeGroup }
            };

            return MakeTable("AttributeObject", parameters);
        }

        /// <summary>
        /// Writes one Types row; the one-row-per-distinct-tuple rule is kept by StartCreateABD's
        /// elementTypes list, not by this insert.
        /// </summary>
        private int MakeTypes(
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName }
            };
            return MakeTable("Types", parameters);

        }

        /// <summary>
        /// Writes the record for an abdelm item: sizes as numbers and every point set formatted by
        /// the caller as text. Position is stored as "x,y,z", sweepdir as nine comma-separated
        /// values read row by row, and vertex, bottom and alignPoint as "(x,y,z);" lists.
        /// </summary>
        private int MakeABDElements(
            string elementId,
            string modelName,
            string pId,
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName,
            double length, double width, double height, double radius,
            string position,
            string sweepdir,
            string vertex,
            string bottom,
            string alignPoint)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "modelName", modelName },
                { "pId", pId },
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName },
                { "length", length },
                { "width", width },
                { "height", height },
                { "radius", radius },
                { "position", position },
                { "sweepdir", sweepdir },
                { "vertex", vertex },
                { "bottom", bottom },
                { "alignPoint", alignPoint }
            };
            return MakeTable("ABDElements", parameters);
        }

        /// <summary>
        /// Same as MakeABDElements without pId and the four catalog name columns, targeting the
        /// Elements table.
        /// </summary>
        private int MakeElements(
            string elementId,
            string modelName,
            double length, double width, double height, double radius,
            string position,
            string sweepdir,
            string vertex,
            string bottom,
            string alignPoint)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "modelName", modelName },
                { "length", length },
                { "width", width },
                { "height", height },
                { "radius", radius },
                { "position", position },
                { "sweepdir", sweepdir },
                { "vertex", vertex },
                { "bottom", bottom },
                { "alignPoint", alignPoint }
            };
            return MakeTable("Elements", parameters);
        }

        /// <summary>
        /// Writes one face. StartCreateABD calls it once per face of a faces item, so one element
        /// id can own several Surfaces rows that differ only in face.
        /// </summary>
        private int MakeSurfaces(
            string elementId,
            string pId,
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName,
            string face)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "pId", pId },
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName },
                { "face", face }
            };
            return MakeTable("Surfaces", parameters);
        }

        /// <summary>
        /// Arc-shaped wall record whose point arguments all arrive as "x,y,z" text; the caller
        /// passes item.width as thickness and item.radius1 as Radius.
        /// </summary>
        private int MakeArcWalls(
            string elementId,
            string pId,
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName,
            double thickness, double height, double Radius, double arcSweep,
            string cirCenter,
            string arcStart,
            string arcEnd,
            string arcStart2,
            string arcEnd2,
            string arcCenter)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "pId", pId },
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName },
                { "thickness", thickness },
                { "height", height },
                { "Radius", Radius },
                { "arcSweep", arcSweep },
                { "cirCenter", cirCenter },
                { "arcStart", arcStart },
                { "arcEnd", arcEnd },
                { "arcStart2", arcStart2 },
                { "arcEnd2", arcEnd2 },
                { "arcCenter", arcCenter }
            };
            return MakeTable("ArcWalls", parameters);
        }

        /// <summary>
        /// Like MakeArcWalls but with width and height columns and no thickness. The dictionary
        /// order differs from the parameter order, which does not matter because names, not
        /// positions, pair columns with values.
        /// </summary>
        private int MakeArcBeams(
            string elementId,
            string pId,
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName,
            double Radius, double arcSweep,
            string cirCenter,
            string arcStart,
            string arcEnd,
            string arcStart2,
            string arcEnd2,
            string arcCenter,
            double width,
            double height)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "pId", pId },
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName },
                { "Radius", Radius },
                { "arcSweep", arcSweep },
                { "cirCenter", cirCenter },
                { "arcStart", arcStart },
                { "arcEnd", arcEnd },
                { "arcStart2", arcStart2 },
                { "arcEnd2", arcEnd2 },
                { "arcCenter", arcCenter },
                { "height", height },
                { "width", width }
            };
            return MakeTable("ArcBeams", parameters);
        }

        /// <summary>
        /// Arc record with two radii and five point strings; unlike the wall and beam tables it has
        /// no pId or catalog columns.
        /// </summary>
        private int MakeArcs(
            string elementId,
            double Radius1, double Radius2,
            string cirCenter,
            string arcStart,
            string arcEnd,
            string arcStart2,
            string arcEnd2,
            string arcCenter)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "Radius1", Radius1 },
                { "Radius2", Radius2 },
                { "cirCenter", cirCenter },
                { "arcStart", arcStart },
                { "arcEnd", arcEnd },
                { "arcStart2", arcStart2 },
                { "arcEnd2", arcEnd2 },
                { "arcCenter", arcCenter }
            };
            return MakeTable("Arcs", parameters);
        }

        private int MakeTable(string tabName, IDictionary<string, object> paramters)
        {
            if (paramters.Count < 0)
            {
                return 0;
            }

            var sbInsert = new StringBuilder();
            // Table and column names are spliced into the SQL text and only values travel as
            // parameters; each Make method above passes literal table and key names.
            sbInsert.Append("Insert into " + tabName + " (");
            foreach (var kv in paramters)
            {
                sbInsert.Append(kv.Key + ",");
            }
            // Drops the comma left after the last column name, so "(a,b," becomes "(a,b".
            sbInsert.Remove(sbInsert.Length - 1, 1);
            sbInsert.Append(") values(");

            foreach (var kv in paramters)
            {
                sbInsert.Append("@" + kv.Key + ",");
            }
            // Same trim for the placeholders: "values(@a,@b," becomes "values(@a,@b".
            sbInsert.Remove(sbInsert.Length - 1, 1);
            sbInsert.Append(")");

            // Parameter names carry the @ prefix so they match the placeholders written above.
            var list = new List<SQLiteParameter>();

            foreach (var kv in paramters)
            {
                // The parameter type is inferred from the boxed value, so doubles and the
                // numPerFace int go in as numbers and the formatted point lists as text.
                list.Add(new SQLiteParameter("@" + kv.Key, kv.Value));
            }

            // Returns ExecuteSql's affected-row count; the Make methods pass it back, and
            // StartCreateABD does not read it.
            return ExecuteSql(sbInsert.ToString(), list.ToArray());

        }

        /// <summary>
        /// The caller maps radius1 to topRadius, radius2 to btmRadius, cirCenter to topCenter and
        /// btmCenter to btmCenter.
        /// </summary>
        private int MakeCones(
            string elementId,
            double topRadius, double btmRadius,
            string topCenter,
            string btmCenter)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "topRadius", topRadius },
                { "btmRadius", btmRadius },
                { "topCenter", topCenter },
                { "btmCenter", btmCenter }
            };
            return MakeTable("Cones", parameters);
        }

        /// <summary>
        /// points holds every vertex of every face in order as "(x,y,z);", indexs holds one "n;"
        /// entry per index, and numPerFace is stored as an integer beside them.
        /// </summary>
        private int MakeMeshs(string elementId, string points, string indexs, int numPerFace)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "points", points },
                { "indexs", indexs },
                { "numPerFace", numPerFace }
            };
            return MakeTable("Meshs", parameters);
        }

        /// <summary>
        /// btmFace is one string of every point of every face run together, so unlike Surfaces
        /// there is a single row per item.
        /// </summary>
        private int MakeStringWalls(
            string elementId,
            string pId,
            string catalogInstanceName,
            string catalogItemName,
            string familyName,
            string partName,
            double height,
            string btmFace)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "pId", pId },
                { "catalogInstanceName", catalogInstanceName },
                { "catalogItemName", catalogItemName },
                { "familyName", familyName },
                { "partName", partName },
                { "height", height },
                { "btmFace", btmFace }
            };
            return MakeTable("StringWalls", parameters);
        }

        /// <summary>
        /// lineString holds one "(x,y,z);" entry per point, with the trailing semicolon kept.
        /// </summary>
        private int MakeLineStrings(string elementId, string lineString)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "lineString", lineString }
            };
            return MakeTable("LineStrings", parameters);
        }

        /// <summary>
        /// Takes the same point-list format as LineStrings, and the caller also builds it from
        /// item.lineString.
        /// </summary>
        private int MakeShapes(string elementId, string points)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "points", points }
            };
            return MakeTable("Shapes", parameters);
        }

        /// <summary>
        /// Only a center and two radii are stored, read by the caller from cirCenter, radius1 and
        /// radius2.
        /// </summary>
        private int MakeEllipses(string elementId, double Radius1, double Radius2, string cirCenter)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "elementId", elementId },
                { "Radius1", Radius1 },
                { "Radius2", Radius2 },
                { "cirCenter", cirCenter }
            };
            return MakeTable("Ellipses", parameters);
        }

        #endregion 
        
        #region 入库

        /// <summary>
        /// Seed file in the add-in's install folder, beside SysConfig.xml; the export is a copy of
        /// this file, so it must exist and already contain every table written here.
        /// </summary>
        private static string SeedBimPath = Path.Combine(Path.GetDirectoryName(XmlHelper.SysCfgXml.CfgFullName), "ExportModel.bim");

        /// <summary>
        /// 添加底部进度
        /// </summary>
        private static ProgressFromViewModel _prog = null;

        /// <summary>
        /// Entry point for the NativeCode model. It sets up a fresh progress view model, runs
        /// StartCreate on a thread-pool task and shows the progress window modally on the calling
        /// thread. The task's finally block closes the window, which ends the modal dialog. bRes,
        /// written by the task through the captured variable, is then returned; an exception in the
        /// export leaves it false.
        /// </summary>
        public static bool CreateBimFile(
            string strFileFullName,
            string SpecialtyCode,
            IDictionary<string, IList<NativeCode.ADataModel>> dicDataModel)
        {
            bool bRes = false;

            // Replaces the static _prog that the worker reports to, so it is assigned before the
            // task starts.
            _prog = new ProgressFromViewModel(1);

            // Registered under the same key that ShowDialog uses below.
            WindowManager.Register<WinProgressForm>("WinProgressForm");

            //开启异步
            Task.Run(async () =>
            {
                // Task.Delay(0) is already complete, so the await continues at once on the
                // thread-pool thread.
                await Task.Delay(0);
                try
                {
                    // An exception skips both this assignment and the completion report below,
                    // leaving bRes false.
                    bRes = StartCreate(strFileFullName, SpecialtyCode, dicDataModel);
                    _prog.ReportProgress(SysInfo.ScheduleValue(1), "导出完成！", 1);
                }
                finally
                {
                    // 导出抛出异常时也关闭进度窗口，bRes 保持 false
                    _prog.Close();
                }
            });

            // Holds this thread until the progress window closes, which the task's finally block
            // brings about; bRes is read only after that.
            WindowManager.ShowDialog("WinProgressForm", _prog, null, forceShow: true);


            return bRes;
        }

        //ABD Method
        public static bool CreateBimFileABD(
            string strFileFullName,
            string SpecialtyCode,
            IDictionary<string, IList<ABDNativeCode.ADataModel>> dicDataModel)
        {
            // Same flow as CreateBimFile, but for the ABDNativeCode model and StartCreateABD; bRes
            // is captured by the task's lambda and its assignment there is what this method
            // returns.
            bool bRes = false;

            _prog = new ProgressFromViewModel(1);

            WindowManager.Register<WinProgressForm>("WinProgressForm");

            //开启异步
            Task.Run(async () =>
            {
                await Task.Delay(0);
                try
                {
                    bRes = StartCreateABD(strFileFullName, SpecialtyCode, dicDataModel);
                    _prog.ReportProgress(SysInfo.ScheduleValue(1), "导出完成！", 1);
                }
                finally
                {
                    // 导出抛出异常时也关闭进度窗口，bRes 保持 false
                    _prog.Close();
                }
            });

            WindowManager.ShowDialog("WinProgressForm", _prog, null, forceShow: true);


            return bRes;
        }

        //ABD Method
        public static bool StartCreateABD(
            string strFileFullName,
            string specialtyCode,
            IDictionary<string, IList<ABDNativeCode.ADataModel>> dicDataModel)
        {
            // _prog must already be set, since this first report dereferences it; CreateBimFileABD
            // assigns it before starting the task.
            _prog.ReportProgress(SysInfo.ScheduleValue(0), "正在导出 \"" + Path.GetFileName(strFileFullName) + "\"", 1);

            // Looked up once and written unchanged into every AttributeObject row of this export.
            string facilitiesObjectType = SysInfo.GetFacilityBasicType(specialtyCode);

            try
            {
                // Overwrites any existing target file; a failed copy ends the export, so rows are
                // never appended to an old target file.
                File.Copy(SeedBimPath, strFileFullName, true);
            }
            catch
            {
                // A missing seed file, a locked target or a bad path all end here with false and
                // no rows written.
                return false;
            }

            // The using statement below has no braces, so its scope is just the if: the helper is
            // disposed whether or not IniFactory succeeds, and a false from IniFactory falls
            // through to the final return false. All inserts share the single transaction begun
            // right after opening.
            if (File.Exists(strFileFullName))
            {
                // Disposing the helper closes its connection, which also rolls back an uncommitted
                // transaction when an insert throws.
                using (SQLDBHelper db = new SQLDBHelper())
                if (db.IniFactory(strFileFullName))
                {
                    //启用事务
                    db.BeginTransaction();

                    // The first pass only counts items across all groups, giving the progress
                    // fraction a denominator. It is a double so that i++ / totalCnt divides in
                    // floating point instead of truncating to 0.
                    double totalCnt = 0;
                    foreach (var kv in dicDataModel)
                    {
                        foreach (var item in kv.Value)
                        {
                            totalCnt++;
                        }
                    }

                    // Starts at 1 and is post-incremented, so with 4 items the reports pass 0.25,
                    // 0.5, 0.75 and 1.0 to ScheduleValue.
                    int i = 1;

                    // Keys of catalog tuples already written to Types in this export; being a
                    // List, each Contains check is a linear scan.
                    IList<string> elementTypes = new List<string>();
                    // Ids already written as abdelm items. Only the abdelm branch adds to it, so
                    // the check below suppresses repeats of those ids alone, while items of other
                    // types get an AttributeObject row on each occurrence that has a kksCode.
                    IList<UInt64> elementIds = new List<UInt64>();

                    //循环dicDataModel插入数据
                    foreach (var kv in dicDataModel)
                    {
                        //遍历BimDataModel

                        foreach (var item in kv.Value)
                        {
                            _prog.ReportProgress(SysInfo.ScheduleValue(i++ / totalCnt));

                            // Builds a two-level JSON object by hand: one member per data group
                            // keyed by its display name, each holding that group's name/value
                            // pairs. If GetDisplayName returns G, a and b, maps a=1 and b=x"y give
                            // {"G":{"a": "1","b": "x\"y"}}. An item with no data groups yields {}.
                            string json = "{";
                            // dataGroupValue is walked once, both to insert Attributes rows and to
                            // build the JSON.
                            foreach (var dg in item.dataGroupValue)
                            {
                                //insert into attribute
                                foreach (var am in dg.aMaps)
                                {
                                    // Runs before the id check, so every occurrence of an item,
                                    // repeated or not, adds its Attributes rows.
                                    db.MakeAttributes(item.id.ToString(), am.name, am.value); 
                                }

                                // Backslashes are doubled before quotes are escaped. The reverse
                                // order would double the backslash just added for each quote,
                                // turning x"y into x\\"y and ending the JSON string early.
                                string[] outVals = dg.aMaps.Select(m2 => string.Format("\"{0}\": \"{1}\"",
                                    DataGroupDocument.Instance.GetDisplayName(m2.name),
                                    m2.value.Replace("\\", "\\\\").Replace("\"", "\\\""))).ToArray();

                                // Each group is appended with a trailing comma; the one after the
                                // last group is removed below before the closing brace.
                                json += "\"" + DataGroupDocument.Instance.GetDisplayName(dg.schName) + "\":{" + string.Join(",", outVals) + "},";
                            }
                            // The check covers the no-group case, where json is still just { and
                            // has no comma to drop.
                            if (json.EndsWith(","))
                            {
                                json = json.Substring(0, json.Length - 1);
                            }
                            json += "}";

                            // An id already in elementIds skips both the AttributeObject and the
                            // ABDElements inserts, but the geometry branches below still run for
                            // it.
                            if (!elementIds.Contains(item.id))
                            {
                                //insert Attribute Object
                                if (!string.IsNullOrEmpty(item.kksCode))
                                {
                                    // Only items with a non-empty kksCode get an AttributeObject
                                    // row, with the JSON in singleAttributeGroup.
                                    db.MakeAttributeObject(
                                        item.kksCode,
                                        facilitiesObjectType,
                                        item.id.ToString(),
                                        "",
                                        json,
                                        "");
                                }

                                //insert into ABDElements
                                if (item.type == (int)DataType.abdelm)
                                {
                                    // Indexes vertex[0..7], bottom[0..3] and alignPoint[0..1]
                                    // directly; shorter arrays throw out of the loop and the
                                    // transaction is rolled back.
                                    db.MakeABDElements(
                                        item.id.ToString(),
                                        item.modelName,
                                        item.pId.ToString(),
                                        item.catalogInstanceName,
                                        item.catalogItemName,
                                        item.familyName,
                                        item.partName,
                                        item.length,
                                        item.width,
                                        item.height,
                                        item.radius1,
                                        string.Format("{0},{1},{2}",
                                            item.position.x, item.position.y, item.position.z),
                                        string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                            item.sweepDir[0, 0], item.sweepDir[0, 1], item.sweepDir[0, 2],
                                            item.sweepDir[1, 0], item.sweepDir[1, 1], item.sweepDir[1, 2],
                                            item.sweepDir[2, 0], item.sweepDir[2, 1], item.sweepDir[2, 2]),
                                        string.Format("({0},{1},{2});", item.vertex[0].x, item.vertex[0].y, item.vertex[0].z) +
                                        string.Format("({0},{1},{2});", item.vertex[1].x, item.vertex[1].y, item.vertex[1].z) +
                                        string.Format("({0},{1},{2});", item.vertex[2].x, item.vertex[2].y, item.vertex[2].z) +
                                        string.Format("({0},{1},{2});", item.vertex[3].x, item.vertex[3].y, item.vertex[3].z) +
                                        string.Format("({0},{1},{2});", item.vertex[4].x, item.vertex[4].y, item.vertex[4].z) +
                                        string.Format("({0},{1},{2});", item.vertex[5].x, item.vertex[5].y, item.vertex[5].z) +
                                        string.Format("({0},{1},{2});", item.vertex[6].x, item.vertex[6].y, item.vertex[6].z) +
                                        string.Format("({0},{1},{2})", item.vertex[7].x, item.vertex[7].y, item.vertex[7].z),
                                        string.Format("({0},{1},{2});", item.bottom[0].x, item.bottom[0].y, item.bottom[0].z) +
                                        string.Format("({0},{1},{2});", item.bottom[1].x, item.bottom[1].y, item.bottom[1].z) +
                                        string.Format("({0},{1},{2});", item.bottom[2].x, item.bottom[2].y, item.bottom[2].z) +
                                        string.Format("({0},{1},{2});", item.bottom[3].x, item.bottom[3].y, item.bottom[3].z),
                                        string.Format("({0},{1},{2});", item.alignPoint[0].x, item.alignPoint[0].y, item.alignPoint[0].z) +
                                        string.Format("({0},{1},{2});", item.alignPoint[1].x, item.alignPoint[1].y, item.alignPoint[1].z));
                                    elementIds.Add(item.id);
                                }
                            }

                            //insert into ABDSurface
                            if (item.type == (int)DataType.faces)
                            {
                                string face = "";
                                foreach (var faceP in item.faces)
                                {
                                    // face is reset for each face, so each Surfaces row holds one
                                    // face's points; a triangle gives
                                    // (x1,y1,z1);(x2,y2,z2);(x3,y3,z3);, and an item with no faces
                                    // writes no row.
                                    face = "";
                                    foreach (var p in faceP)
                                    {
                                        face += string.Format("({0},{1},{2});", p.x, p.y, p.z);
                                    }
                                    // Element id, pId and catalog names repeat on each face row;
                                    // only face changes.
                                    db.MakeSurfaces(
                                        item.id.ToString(),
                                        item.pId.ToString(),
                                        item.catalogInstanceName,
                                        item.catalogItemName,
                                        item.familyName,
                                        item.partName,
                                        face);
                                }
                            }

                            //insert into ArcWall
                            else if (item.type == (int)DataType.arcwall)
                            {
                                // thickness receives item.width; the six point arguments are
                                // formatted as x,y,z without parentheses, unlike the point lists
                                // of faces and line strings.
                                db.MakeArcWalls(
                                    item.id.ToString(),
                                    item.pId.ToString(),
                                    item.catalogInstanceName,
                                    item.catalogItemName,
                                    item.familyName,
                                    item.partName,
                                    item.width,
                                    item.height, item.radius1, item.arcSweep,
                                    string.Format("{0},{1},{2}",
                                        item.cirCenter.x, item.cirCenter.y, item.cirCenter.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart.x, item.arcStart.y, item.arcStart.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd.x, item.arcEnd.y, item.arcEnd.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart2.x, item.arcStart2.y, item.arcStart2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd2.x, item.arcEnd2.y, item.arcEnd2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcCenter.x, item.arcCenter.y, item.arcCenter.z));
                            }

                            //insert into ArcBeam
                            else if (item.type == (int)DataType.arcBeam)
                            {
                                // Same point formatting as the arc wall branch; width and height
                                // go last to match the MakeArcBeams signature.
                                db.MakeArcBeams(
                                    item.id.ToString(),
                                    item.pId.ToString(),
                                    item.catalogInstanceName,
                                    item.catalogItemName,
                                    item.familyName,
                                    item.partName,
                                    item.radius1, item.arcSweep,
                                    string.Format("{0},{1},{2}",
                                        item.cirCenter.x, item.cirCenter.y, item.cirCenter.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart.x, item.arcStart.y, item.arcStart.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd.x, item.arcEnd.y, item.arcEnd.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart2.x, item.arcStart2.y, item.arcStart2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd2.x, item.arcEnd2.y, item.arcEnd2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcCenter.x, item.arcCenter.y, item.arcCenter.z),
                                    item.width,
                                    item.height);
                            }

                            //insert into ABDStringWall
                            else if (item.type == (int)DataType.stringwall)
                            {
                                // Not reset between faces, so all faces run together into one
                                // btmFace string and one StringWalls row.
                                string btmFace = "";
                                foreach (var faceP in item.faces)
                                {
                                    foreach (var p in faceP)
                                    {
                                        btmFace += string.Format("({0},{1},{2});", p.x, p.y, p.z);
                                    }
                                }
                                db.MakeStringWalls(
                                    item.id.ToString(),
                                    item.pId.ToString(),
                                    item.catalogInstanceName,
                                    item.catalogItemName,
                                    item.familyName,
                                    item.partName,
                                    item.height,
                                    btmFace);
                            }

                            //insert into LineString
                            else if (item.type == (int)DataType.lineString)
                            {
                                // Each point becomes (x,y,z); with the trailing semicolon kept, so
                                // two points give (0,0,0);(1,0,0);.
                                string str = "";
                                foreach (var p in item.lineString)
                                {
                                    str += string.Format("({0},{1},{2});", p.x, p.y, p.z);
                                }
                                db.MakeLineStrings(item.id.ToString(), str);
                            }

                            //insert into Shape
                            else if (item.type == (int)DataType.shape)
                            {
                                // Reads item.lineString exactly like the line string branch; only
                                // the target table differs.
                                string str = "";
                                foreach (var p in item.lineString)
                                {
                                    str += string.Format("({0},{1},{2});", p.x, p.y, p.z);
                                }
                                db.MakeShapes(item.id.ToString(), str);
                            }

                            //insert into Ellipse
                            else if (item.type == (int)DataType.ellipse)
                            {
                                db.MakeEllipses(
                                    item.id.ToString(),
                                    item.radius1, item.radius2,
                                    string.Format("{0},{1},{2}",
                                        item.cirCenter.x, item.cirCenter.y, item.cirCenter.z));
                            }

                            //insert into Arc
                            else if (item.type == (int)DataType.arc)
                            {
                                db.MakeArcs(
                                    item.id.ToString(),
                                    item.radius1, item.radius2,
                                    string.Format("{0},{1},{2}",
                                        item.cirCenter.x, item.cirCenter.y, item.cirCenter.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart.x, item.arcStart.y, item.arcStart.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd.x, item.arcEnd.y, item.arcEnd.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcStart2.x, item.arcStart2.y, item.arcStart2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcEnd2.x, item.arcEnd2.y, item.arcEnd2.z),
                                    string.Format("{0},{1},{2}",
                                        item.arcCenter.x, item.arcCenter.y, item.arcCenter.z));
                            }

                            //insert into Cone
                            else if (item.type == (int)DataType.cone)
                            {
                                db.MakeCones(
                                    item.id.ToString(),
                                    item.radius1, item.radius2,
                                    string.Format("{0},{1},{2}",
                                        item.cirCenter.x, item.cirCenter.y, item.cirCenter.z),
                                    string.Format("{0},{1},{2}",
                                        item.btmCenter.x, item.btmCenter.y, item.btmCenter.z));
                            }

                            //insert into ABDMesh
                            else if (item.type == (int)DataType.meshs)
                            {
                                // Points of all faces are flattened in order into one string, and
                                // each index is written as n; so indices 0, 1, 2 give 0;1;2;.
                                string points = "";

                                foreach (var faceP in item.faces)
                                {
                                    foreach (var p in faceP)
                                    {
                                        points += string.Format("({0},{1},{2});", p.x, p.y, p.z);
                                    }
                                }

                                string indexs = "";
                                foreach (var index in item.indexs)
                                {
                                    indexs += string.Format("{0};", index);
                                }
                                db.MakeMeshs(
                                    item.id.ToString(),
                                    points,
                                    indexs, item.numPerFace);
                            }

                            //插入到Types表
                            if (!elementTypes.Contains(string.Join("\0", item.catalogInstanceName, item.catalogItemName, item.familyName, item.partName)))
                            {
                                // The four names are joined with a NUL character so different
                                // splits cannot collide: (ab, c) gives ab\0c while (a, bc) gives
                                // a\0bc. string.Join writes null names as empty, so null and empty
                                // names share a key. Items of every type register their tuple.
                                elementTypes.Add(string.Join("\0", item.catalogInstanceName, item.catalogItemName, item.familyName, item.partName));
                                {
                                    db.MakeTypes(
                                        item.catalogInstanceName,
                                        item.catalogItemName,
                                        item.familyName,
                                        item.partName);
                                }
                            }
                        }
                    }                    

                    //提交事务
                    db.Commit();


                    // Returns true once Commit is called; a failed insert throws before it.
                    return true;
                }
            }

            // Reached when the copied file is missing after the copy or IniFactory returns false;
            // in both cases nothing was committed.
            return false;
        }


        #endregion
    }
}
