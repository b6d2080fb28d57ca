using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Bentley.MstnPlatformNET.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Utils;
using Xunit;

namespace NorreNex.Tests
{
    /// <summary>
    /// The workspace environment a checked-out document gets: the packages bound to it for the
    /// running product, the settings shared by host processes, the base package and the cfg files.
    /// </summary>
    public class WorkspaceJobTests
    {
        public WorkspaceJobTests()
        {
            Install.Login();
            // The product is the host's _ENGINENAME (plus "_CE" outside an x86 host): here MicroStation_CE, SC02.
            Utilities.ComApp.ActiveWorkspace.ConfigurationVariables["_ENGINENAME"] = "MicroStation";
            CurrUser.UserWksPath = ServerJobTests.TempDir();
        }

        /// <summary>
        /// An initialised settings manager. The default workspace root comes from the registry on the
        /// host; here it is the root a previous run would have kept in setting.xml.
        /// </summary>
        private static WorkspaceSettingManager NewSettingManager()
        {
            string ce = CurrUser.UserWksPath + "/CE/";
            Directory.CreateDirectory(ce);
            File.WriteAllText(ce + "setting.xml", "<Main><WorkspaceRoots><WorkspaceRoot Type=\"MicroStation\" Dir=\""
                + CurrUser.UserWksPath + "/ustn\" /></WorkspaceRoots><Workspaces /></Main>");
            var manager = new WorkspaceSettingManager();
            Assert.True(manager.Init());
            // The host makes the WorkSets folder with the user's workspace, once a process: here for the first test only.
            Directory.CreateDirectory(manager.GetWorkSetsDir());
            return manager;
        }

        private static string[] BoundWorkspaces(string docId)
        {
            var bound = (IList<WKBindWorkspaceItem>)ServerJobTests.Call(typeof(WorkspaceLocation), "GetBindWorkspaces", new WorkspaceLocation(), docId);
            return bound.Select(b => b.workspaceId).ToArray();
        }

        [Fact]
        public void BoundWorkspacesAreFilteredToRunningProduct()
        {
            // d003 lies in f002 of p001: p001 binds ws001 (SC02), ws002 (SC03), ws004 (SC05); f002 binds ws003 (SC02).
            IList<WKBindWorkspaceItem> all = null;
            Assert.True(WorkSpaceController.GetWorkspaceByDocumentId("d003", ref all));
            Assert.Equal(4, all.Count);

            Assert.Equal(new[] { "ws001", "ws003" }, BoundWorkspaces("d003"));
            Utilities.ComApp.ActiveWorkspace.ConfigurationVariables["_ENGINENAME"] = "OpenBuildingsDesigner";
            Assert.Equal(new[] { "ws002" }, BoundWorkspaces("d003"));
        }

        [Fact]
        public void RunningProductIdIsKnownBeforeAnyServerCodeIsMapped()
        {
            Assert.Equal(WorkspaceSettingManager.SoftNameID.MS_CE, new WorkspaceSettingManager().GetSoftwareID());
        }

        [Fact]
        public void OpenedWorkspacesAreRecordedForThisProcessAndIncludedInProjectCfg()
        {
            WorkspaceSettingManager manager = NewSettingManager();
            manager.GetSoftwareIDStr(); // as locating the base package does first; it fills the product tables
            var opened = new List<string> { "ws001", "ws003" };
            manager.SetOpeningWorkspaces(opened);

            Assert.Equal(opened, manager.GetOpeningWorkspaces(true));
            // Only other processes' workspaces count as opened elsewhere.
            Assert.Empty(manager.GetOpeningWorkspaces(false));

            Assert.Equal("Proj0001", manager.GetWorkspaceName("ws001", true));
            Assert.Equal("Proj0002", manager.GetWorkspaceName("ws003", true));
            var args = opened.ToDictionary(id => id, id => new WorkspaceArguments { projectPath = "P_" + id });
            manager.UpdateTmpProjectCfgFile(opened, args);
            string cfg = File.ReadAllText(manager.GetWorkSetsDir() + manager.GetProjectName() + ".tmp");
            Assert.Contains("_USTN_WORKSETROOT=P_ws001", cfg);
            Assert.Contains("%include ${CMS_WorkspacesDir}Proj0001\\Proj0001.cfg", cfg);
            Assert.Contains("%include ${CMS_WorkspacesDir}Proj0002\\Proj0002.cfg", cfg);
        }

        /// <summary>
        /// UnZipFile runs this extraction task behind a WPF progress window, which the task closes.
        /// </summary>
        private static Task Unzip(string zipFile, string folder)
        {
            ServerJobTests.SetProg(typeof(ZipHelper));
            var task = typeof(ZipHelper).GetNestedTypes(BindingFlags.NonPublic).Single(t => t.GetField("FileToUpZip") != null);
            object state = System.Activator.CreateInstance(task);
            task.GetField("FileToUpZip").SetValue(state, zipFile);
            task.GetField("ZipedFolder").SetValue(state, folder);
            task.GetField("fz").SetValue(state, new FastZip(new FastZipEvents()));
            return (Task)task.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Single(m => m.ReturnType == typeof(Task)).Invoke(state, null);
        }

        [Fact]
        public void NewHostTakesAProjectNameNoRunningHostHolds()
        {
            // Two running hosts hold matrix02 and matrix01, recorded in that order.
            string host = Path.Combine(ServerJobTests.TempDir(), "ustation");
            File.Copy("/bin/sleep", host);
            var running = new[] { "02", "01" }.Select(n => new SharedValue
            {
                pid = StartHost(host),
                projName = "matrix" + n,
                workspaceIds = new List<string>()
            }).ToList();
            try
            {
                Directory.CreateDirectory(CurrUser.UserWksPath + "/CE");
                File.WriteAllText(CurrUser.UserWksPath + "/CE/1.lock", JsonUtils.SerializeObject(running));

                Assert.Equal("matrix03", NewSettingManager().GetProjectName());
            }
            finally
            {
                running.ForEach(r => Process.GetProcessById(r.pid).Kill());
            }
        }

        /// <summary>Waits until the started copy runs under its own name, not yet the name of its parent.</summary>
        static int StartHost(string host)
        {
            var process = Process.Start(new ProcessStartInfo(host, "60") { UseShellExecute = false });
            SpinWait.SpinUntil(() => { process.Refresh(); return process.ProcessName == "ustation"; }, 5000);
            return process.Id;
        }

        [Fact]
        public async Task BasePackageOfRunningProductDownloadsAndUnzips()
        {
            string software = new WorkspaceSettingManager().GetSoftwareIDStr();
            Assert.Equal("SC02", software);
            var basic = new WKBasicResource();
            Assert.True(WorkSpaceController.GetWorkspaceBasicResource(software, ref basic));
            var zip = new FileModel();
            Assert.True(FileController.GetFileInfoById(basic.fileId, ref zip));
            string dir = ServerJobTests.TempDir();
            zip.LocalFullPath = Path.Combine(dir, "basic.zip");
            Assert.True(ServerJobTests.Download(zip, FileController.DownloadWay.From8888));

            await Unzip(zip.LocalFullPath, Path.Combine(dir, "files"));

            Assert.Contains("SC02", File.ReadAllText(Path.Combine(dir, "files", "Organization", "Standards", "company.cfg")));
            Assert.True(File.Exists(Path.Combine(dir, "files", "Organization", "Cell", "company.cel")));
        }

        [Fact]
        public async Task CorruptPackageStillClosesTheUnzipProgress()
        {
            string zip = Path.Combine(ServerJobTests.TempDir(), "broken.zip");
            File.WriteAllText(zip, "not a zip");

            await Assert.ThrowsAnyAsync<System.Exception>(() => Unzip(zip, Path.Combine(Path.GetDirectoryName(zip), "files")));

            // The caller waits in the progress window until the task closes it.
            var prog = (NorreNex.ViewModel.ProgressFrom.ProgressFromViewModel)typeof(ZipHelper).GetField("_prog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(prog.DialogResult);
        }

        [Fact]
        public void LocatingAgainSucceedsWhenPackagesAreCurrentOrOneIsNew()
        {
            // The state a first open leaves (its downloads run behind WPF progress windows): each
            // bound package's files in place and recorded, with its zip, in the checker file.
            WorkspaceSettingManager manager = NewSettingManager();
            Directory.CreateDirectory(manager.GetWorkspaceRootPath());
            Directory.CreateDirectory(manager.GetProjectsDir());
            var bound = (IList<WKBindWorkspaceItem>)ServerJobTests.Call(typeof(WorkspaceLocation), "GetBindWorkspaces", new WorkspaceLocation(), "d003");
            IList<WorkspaceLocationBean> resources = null;
            Assert.True(WorkSpaceController.GetResourseByDocumentIdAndWorkspaceIds(bound.Select(b => b.workspaceId).ToList(), "d003", ref resources));
            foreach (WorkspaceLocationBean package in resources)
            {
                WKBindWorkspaceItem item = bound.Single(b => b.workspaceId == package.workspaceId);
                manager.GetWorkspaceName(item.workspaceId, true);
                string dir = manager.GetWorkspaceDir(item.workspaceId);
                var checker = new List<string> { "," + item.zipFileId + "," + item.zipMd5 };
                foreach (WKFileResource file in package.fileResources.Where(f => f.fileId != null))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(dir + file.location));
                    File.WriteAllText(dir + file.location, "");
                    checker.Add(file.location + "," + file.fileId + "," + file.md5);
                }
                File.WriteAllLines(manager.GetCheckerFile(item.workspaceId), checker);
            }
            manager.UpdateSettingFile();

            // Switching the host to the environment (it takes a DocModel) writes every package's arguments to the project cfg.
            string[] Locate()
            {
                var location = new WorkspaceLocation();
                Assert.True(location.LocateWorkspace("d003", false, false, false));
                var args = (Dictionary<string, WorkspaceArguments>)typeof(WorkspaceLocation).GetField("workspaceArgs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(location);
                return args.Keys.OrderBy(k => k).ToArray();
            }
            var both = new[] { "ws001", "ws003" };
            Assert.Equal(both, Locate());
            Assert.Equal(both, Locate());
            // ws003 changed on the server since: ws001 is current, ws003 new.
            string setting = CurrUser.UserWksPath + "/CE/setting.xml";
            var xml = new XmlDocument();
            xml.Load(setting);
            xml.SelectSingleNode("/Main/Workspaces/WKItem[@Id='ws003']/Version").InnerText = "-1";
            xml.Save(setting);
            Assert.Equal(both, Locate());
        }

        [Fact]
        public void PackageCfgHoldsServerVariablesRenamedPerPackage()
        {
            WorkspaceSettingManager manager = NewSettingManager();
            typeof(WorkspaceLocation).GetField("_settingManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, manager);
            IList<WorkspaceLocationBean> resources = null;
            Assert.True(WorkSpaceController.GetResourseByDocumentIdAndWorkspaceIds(new List<string> { "ws001" }, "d001", ref resources));
            string name = manager.GetWorkspaceName("ws001", true);
            var args = new WorkspaceArguments { softID = WorkspaceSettingManager.SoftNameID.MS_CE, projectPath = "P", mainCfgFile = "" };

            ServerJobTests.Call(typeof(WorkspaceLocation), "UpdateWorkspaceCfgFile", new WorkspaceLocation(), "ws001", resources[0].variableTables, args);

            string cfg = File.ReadAllText(manager.GetCfgFile("ws001"));
            Assert.Contains("%if defined (CMS_" + name + ")", cfg);
            Assert.Contains("_USTN_PROJECTNAME = NX01", cfg);
            // Each package's variables point at its own project data, not the host's _USTN_PROJECTDATA.
            Assert.Contains("MS_RFDIR + $(_CMS_PROJECTDATA_" + name + ")Refs\\", cfg);
        }
    }
}
