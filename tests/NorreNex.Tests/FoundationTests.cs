using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using NorreNex.ViewModel.ProgressFrom;
using NorreNex.XmlHelper;
using Xunit;

namespace NorreNex.Tests
{
    public class FoundationTests
    {
        public FoundationTests()
        {
            _ = Install.Store;
        }

        [Fact]
        public void SysConfigKeepsLoginAndLastSelection()
        {
            string machineId = SysCfgXml.Instance().GetMachineID();
            SysCfgXml.Instance().SetValue("zhangsan", machineId, false);
            SysCfgXml.Instance().SetValue("lisi", "", true);
            SysCfgXml.Instance().SetLastSelected("F-1", "P-1");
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
            Assert.Equal(@"D:\wks\pitcms000012\ver000003\a.dgn", DocumentUtils.GetCombinePath(@"D:\wks\", 12, 3, "a.dgn"));
        }

        [Fact]
        public void BimExportWritesEveryElementIntoCopyOfSeed()
        {
            // CreateBimFile sets the progress model and runs StartCreate behind a WPF progress window.
            typeof(SQLDBHelper).GetField("_prog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ProgressFromViewModel(1));
            var element = new NativeCode.ADataModel { id = 7, type = 11, modelName = "Default", length = 2, width = 3, height = 4 };
            var models = new Dictionary<string, IList<NativeCode.ADataModel>>
            {
                { "Default", new List<NativeCode.ADataModel> { element, new NativeCode.ADataModel { id = 8, type = 11, modelName = "Default" } } }
            };
            string target = Path.Combine(Install.Store, "export.b");

            Assert.True(SQLDBHelper.StartCreate(target, "", models));

            using (var conn = new SQLiteConnection("Data Source = " + target))
            {
                conn.Open();
                var cmd = new SQLiteCommand("select count(*), sum(length * width * height) from Elements", conn);
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    Assert.Equal(2L, reader.GetInt64(0));
                    Assert.Equal(24.0, reader.GetDouble(1));
                }
            }
        }
    }
}
