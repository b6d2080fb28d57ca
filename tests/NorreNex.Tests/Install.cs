using System;
using System.IO;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using Xunit;

// The tests share one store and the add-in's static state (session, configuration).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorreNex.Tests
{
    /// <summary>
    /// Puts the add-in's data files where it reads them (the install folder, the first folder of
    /// its path) and gives the stand-in servers a fresh store, once per test run.
    /// </summary>
    internal static class Install
    {
        private static readonly Lazy<string> _store = new Lazy<string>(() =>
        {
            string store = Path.Combine(Path.GetTempPath(), "NorreNex.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("NORRENEX_STORE", store);
            string root = Path.GetDirectoryName(SysCfgXml.CfgFullName);
            foreach (string name in new[] { "SysConfig.xml", "FrameFormsConfig.xml", "SheetReviewConfig.xml", "ExportModel.bim", "PITCMSCE/Seed/pims-abdce-seed.dgn" })
            {
                string target = Path.Combine(root, name);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), target, true);
            }
            SysCfgXml.Instance().Refresh();
            return store;
        });

        public static string Store => _store.Value;

        /// <summary>
        /// Signs in as the add-in does for a domain login (the current user and the machine id of
        /// SysConfig.xml); the seed data has the account "root" with that machine sign.
        /// </summary>
        public static void Login()
        {
            _ = Store;
            Assert.True(UserController.DomainLogin(SysCfgXml.Instance().GetMachineID()));
        }
    }
}
