/*
 * Tests the add-in's local foundations: the system configuration file, the workspace path layout,
 * and the two SQLite exports that write element rows into a copy of a seed database. Each test
 * first forces Install.Store so the data files are in place. The export tests set the private
 * static progress model of SQLDBHelper by reflection, then call StartCreate or StartCreateABD
 * directly. CountAndVolume reads back the row count and summed volume of an export. ExportAbd
 * swaps the private seed path for one run and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.ViewModel.ProgressFrom;
using NorreNex.XmlHelper;
using Xunit;

namespace NorreNex.Tests
{
    public class FoundationTests
    {
        public FoundationTests()
        {
            // Reading Store runs the one-time install of the configuration and seed files; the
            // discard only forces the lazy value.
            _ = Install.Store;
        }

        [Fact]
        public void SysConfigKeepsLoginAndLastSelection()
        {
            string machineId = SysCfgXml.Instance().GetMachineID();
            SysCfgXml.Instance().SetValue("zhangsan", machineId, false);
            SysCfgXml.Instance().SetValue("lisi", "", true);
            SysCfgXml.Instance().SetLastSelected("F-1", "P-1");
            // The values are read back after Refresh, so they must survive a reload of the
            // configuration.
            SysCfgXml.Instance().Refresh();

            string user = null, machine = null;
            bool domain = true;
            Assert.True(SysCfgXml.Instance().GetValue(ref user, ref domain, ref machine));
            // A domain login keeps the stored user and an empty machine id keeps the stored one.
            Assert.Equal("zhangsan", user);
            Assert.Equal(machineId, machine);
            Assert.False(domain);
            Assert.Equal("F-1", SysCfgXml.Instance().GetLastSelectedFolder());
            Assert.Equal("P-1", SysCfgXml.Instance().GetLastSelectedProject());
        }

        [Fact]
        public void WorkspacePathHasPaddedFolderAndVersion()
        {
            // Folder index 12 becomes pitcms000012 and version 3 becomes ver000003, each padded to
            // six digits, joined under a root that already ends in a backslash.
            Assert.Equal(@"D:\wks\pitcms000012\ver000003\a.dgn", DocumentUtils.GetCombinePath(@"D:\wks\", 12, 3, "a.dgn"));
        }

        /// <summary>
        /// Returns the row count and the sum of length*width*height over one table of an exported
        /// file; the table name is joined into the SQL text, so only the fixed names used in these
        /// tests go in.
        /// </summary>
        private static (long, double) CountAndVolume(string bimFile, string table)
        {
            using (var conn = new SQLiteConnection("Data Source = " + bimFile))
            {
                conn.Open();
                using (var reader = new SQLiteCommand("select count(*), sum(length * width * height) from " + table, conn).ExecuteReader())
                {
                    // The aggregate query yields one row; reading the sum as a double needs at
                    // least one row with sizes, since an empty table gives null there.
                    reader.Read();
                    return (reader.GetInt64(0), reader.GetDouble(1));
                }
            }
        }

        [Fact]
        public void BimExportWritesEveryElementIntoCopyOfSeed()
        {
            // CreateBimFile sets the progress model and runs StartCreate behind a WPF progress window.
            typeof(SQLDBHelper).GetField("_prog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ProgressFromViewModel(1));
            // Element 7 has volume 2*3*4 = 24 and element 8 leaves its sizes unset, so the
            // expected totals are 2 rows and 24.0.
            var element = new NativeCode.ADataModel { id = 7, type = 11, modelName = "Default", length = 2, width = 3, height = 4 };
            var models = new Dictionary<string, IList<NativeCode.ADataModel>>
            {
                { "Default", new List<NativeCode.ADataModel> { element, new NativeCode.ADataModel { id = 8, type = 11, modelName = "Default" } } }
            };
            string target = Path.Combine(Install.Store, "export.b");

            // A true result together with the count below shows that both elements of the
            // "Default" model reached the Elements table.
            Assert.True(SQLDBHelper.StartCreate(target, "", models));

            Assert.Equal((2L, 24.0), CountAndVolume(target, "Elements"));
        }

        [Fact]
        public void AbdExportWritesTheModelsElements()
        {
            typeof(SQLDBHelper).GetField("_prog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ProgressFromViewModel(1));
            string dgn = Path.Combine(Install.Store, Guid.NewGuid().ToString("N") + ".dgn");
            File.WriteAllText(dgn, "");
            DesignFile file = Utilities.ComApp.OpenDesignFileForProgram(dgn, false);
            // The ranges 2x3x4 and 1x1x1 from an unset low corner give volumes 24 and 1, which is
            // why the export must hold 2 rows summing to 25.
            file.DefaultModelReference.AddElement(new Element { Range = new Range3d { High = new Point3d { X = 2, Y = 3, Z = 4 } } });
            file.DefaultModelReference.AddElement(new Element { Range = new Range3d { High = new Point3d { X = 1, Y = 1, Z = 1 } } });
            // As the ABD publish (and CodeTest 0 on that engine) groups the analysed elements by model.
            var models = new Dictionary<string, IList<ABDNativeCode.ADataModel>>();
            // Each analysed element goes into the list of its model name, creating that list on
            // the first element seen for the model.
            foreach (ABDNativeCode.ADataModel model in ABDNativeCode.ABDFunctions.AnalysisModel(dgn, false, true))
            {
                if (!models.ContainsKey(model.modelName))
                {
                    models.Add(model.modelName, new List<ABDNativeCode.ADataModel>());
                }
                models[model.modelName].Add(model);
            }
            string target = Path.Combine(Install.Store, "export-abd.b");

            Assert.True(SQLDBHelper.StartCreateABD(target, "", models));

            Assert.Equal((2L, 25.0), CountAndVolume(target, "ABDElements"));
        }

        /// <summary>
        /// Runs the ABD export of the elements with the seed at the given path, as CreateBimFileABD does.
        /// </summary>
        private static bool ExportAbd(string seed, string target, params ABDNativeCode.ADataModel[] elements)
        {
            typeof(SQLDBHelper).GetField("_prog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ProgressFromViewModel(1));
            FieldInfo seedPath = typeof(SQLDBHelper).GetField("SeedBimPath", BindingFlags.NonPublic | BindingFlags.Static);
            // The current seed path is kept so it can be restored; a null seed argument leaves
            // this shipped path in place for the run.
            object shipped = seedPath.GetValue(null);
            seedPath.SetValue(null, seed ?? shipped);
            try
            {
                var models = new Dictionary<string, IList<ABDNativeCode.ADataModel>> { { "Default", new List<ABDNativeCode.ADataModel>(elements) } };
                return SQLDBHelper.StartCreateABD(target, "", models);
            }
            finally
            {
                // Restoring in finally means a failed or throwing export cannot leave the swapped
                // seed behind for later tests, which share this static state.
                seedPath.SetValue(null, shipped);
            }
        }

        [Fact]
        public void AbdExportWithoutItsSeedDoesNotReuseAnOldTarget()
        {
            string target = Path.Combine(Install.Store, Guid.NewGuid().ToString("N") + ".b");
            // An existing file at the target must not count as a finished export when the seed
            // path points nowhere; the result has to be false.
            File.WriteAllText(target, "");

            Assert.False(ExportAbd(Path.Combine(Install.Store, "missing.bim"), target, new ABDNativeCode.ADataModel { id = 1, modelName = "Default" }));
        }

        [Fact]
        public void AbdExportIntoASeedLackingAColumnFails()
        {
            // An older seed whose ABDElements table has no modelName column.
            string seed = Path.Combine(Install.Store, Guid.NewGuid().ToString("N") + ".bim");
            using (var conn = new SQLiteConnection("Data Source = " + seed))
            {
                conn.Open();
                // The table has only an elementId column, so writing export rows into it raises
                // SQLiteException, which ExportAbd lets through to the assert.
                new SQLiteCommand("create table ABDElements (elementId)", conn).ExecuteNonQuery();
            }
            string target = Path.Combine(Install.Store, Guid.NewGuid().ToString("N") + ".b");

            Assert.Throws<SQLiteException>(() => ExportAbd(seed, target, new ABDNativeCode.ADataModel { id = 1, modelName = "Default" }));
        }

        [Fact]
        public void AbdExportOfAnElementWithTooFewBottomPointsLeavesTheFileFree()
        {
            string target = Path.Combine(Install.Store, Guid.NewGuid().ToString("N") + ".b");
            var written = new ABDNativeCode.ADataModel { id = 1, modelName = "Default" };
            // Three bottom points are too few for this element, and the export throws
            // IndexOutOfRangeException while handling it.
            var element = new ABDNativeCode.ADataModel { id = 2, modelName = "Default", bottom = new ABDNativeCode.APoint3d[3] };

            Assert.Throws<IndexOutOfRangeException>(() => ExportAbd(null, target, written, element));

            // Default Timeout = 1 makes a locked file fail the check quickly instead of waiting.
            using (var conn = new SQLiteConnection("Data Source = " + target + "; Default Timeout = 1"))
            {
                conn.Open();
                // BEGIN IMMEDIATE takes the write lock, so it only succeeds if the failed export
                // has closed its connection and released the file.
                new SQLiteCommand("begin immediate; rollback;", conn).ExecuteNonQuery();
            }
        }
    }
}
