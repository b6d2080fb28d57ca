/*
 * Drives the add-in's server-side controllers for users, files, workspaces, documents, references
 * and encoding rules. Every test signs in first through Install.Login. Call invokes a method by
 * name whatever its access, and SetProg fills a type's private progress model so the workers
 * behind the progress windows can run directly; PimsJobTests reuses Call, SetProg, Download and
 * TempDir. NewDoc creates a document with optional reference records, and each test works in fresh
 * folders or documents so no test depends on another's data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using NorreNex.ViewModel.Model;
using NorreNex.ViewModel.ProgressFrom;
using NorreNex.WebInterface;
using PitServer.SDK.Bean.Request.DDC;
using PitServer.SDK.Constants;
using PitServer.SDK.Service.DDC;
using Xunit;

namespace NorreNex.Tests
{
    /// <summary>
    /// Login, files, documents and references through the add-in's controllers against the server
    /// replacement.
    /// </summary>
    public class ServerJobTests
    {
        /// <summary>
        /// Covers every member kind so Call finds a method whatever its access or whether it is
        /// static.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public ServerJobTests()
        {
            Install.Login();
        }

        internal static object Call(Type type, string name, object target, params object[] args)
        {
            // GetMethod by name alone throws on an overloaded name, and Invoke wraps any exception
            // from the method in TargetInvocationException; out and ref values are written back
            // into args.
            return type.GetMethod(name, Any).Invoke(target, args);
        }

        /// <summary>
        /// The public upload/download/unzip entries create this progress model and then show it in a
        /// WPF window; the tests set it and call the worker behind the window.
        /// </summary>
        internal static void SetProg(Type type)
        {
            type.GetField("_prog", Any).SetValue(null, new ProgressFromViewModel(1));
        }

        internal static bool Download(FileModel file, FileController.DownloadWay way)
        {
            SetProg(typeof(FileController));
            // StartDownload writes to file.LocalFullPath through the chosen route and returns
            // whether it succeeded.
            return (bool)Call(typeof(FileController), "StartDownload", null, file, 1.0, 1.0, way);
        }

        internal static string TempDir()
        {
            // A new GUID folder under the store on each call, so tests never share files.
            string dir = Path.Combine(Install.Store, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static byte[] RandomBytes(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes the data depend only on the size, the same on every
            // run.
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// A document in f001 created as SaveDocAndDetail does (that entry uploads behind a WPF
        /// window), with reference records to the given documents.
        /// </summary>
        private static string NewDoc(params string[] refDocIds)
        {
            string name = Guid.NewGuid().ToString("N");
            var request = new DocumentRequest { docName = name, fileName = name + ".dgn", folderId = "f001" };
            // Every new document starts on file file_d005_1, which the restore test expects to get
            // back.
            request.documentdetail.fileId = "file_d005_1";
            for (int i = 0; i < refDocIds.Length; i++)
            {
                // Reference i gets element id 500 + i, the ids the reference tree test expects.
                request.documentrefList.Add(new DocumentRefRequest
                {
                    refdocId = refDocIds[i], elementId = 500 + i, refType = 2, nestdepth = 0, refWay = 0,
                    masterModelid = 0, masterModelName = "Default", refModelid = 0, refModelName = "Default"
                });
            }
            return new DocumentService().SaveDocAndDetail(request).documentId;
        }

        [Fact]
        public void LoginSetsCurrentUserAndGivesWorkspaceRoot()
        {
            // The domain login maps the current system user name to the account with id u_root.
            Assert.Equal("u_root", CurrUser.UserId);
            Assert.Equal(Environment.UserName, CurrUser.UserAccount);
            string root = null;
            // GetWorkspaceRoot fills root by reference, and the folder must exist on disk.
            Assert.True(WorkdirectoryController.GetWorkspaceRoot(ref root));
            Assert.True(Directory.Exists(root), root);
        }

        [Fact]
        public void UploadedFileComesBackWholeOverPort8888WithItsMd5()
        {
            // Twice the SDK put threshold plus 321 bytes, so the upload is split at the threshold
            // and sends a remainder.
            byte[] data = RandomBytes(SDKConstants.PUT_THRESHOLD * 2 + 321);
            // A space, an ampersand and non-ASCII letters in the name check how file names are
            // stored.
            string source = Path.Combine(TempDir(), "图 & 1.dgn");
            File.WriteAllBytes(source, data);

            SetProg(typeof(FileController));
            // The worker fills the UploadModel in args[3] with the new file id and size.
            object[] args = { source, 1, 1, new UploadModel() };
            Assert.True((bool)Call(typeof(FileController), "StartUpload", null, args));
            var uploaded = (UploadModel)args[3];
            Assert.Equal(data.Length, uploaded.Size);

            var file = new FileModel();
            Assert.True(FileController.GetFileInfoById(uploaded.FileId, ref file));
            // MD5 as hex without dashes, compared ignoring case.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "");
            Assert.Equal(md5, file.Md5, StringComparer.OrdinalIgnoreCase);
            // Names with '&' are stored with it escaped as %26.
            Assert.Equal("图 %26 1.dgn", file.FileName);

            file.LocalFullPath = Path.Combine(TempDir(), "back.dgn");
            Assert.True(Download(file, FileController.DownloadWay.From8888));
            Assert.Equal(data, File.ReadAllBytes(file.LocalFullPath));
        }

        [Fact]
        public void UploadOfAMissingFileFails()
        {
            SetProg(typeof(FileController));
            // A source path that does not exist gives false rather than an exception.
            Assert.False((bool)Call(typeof(FileController), "StartUpload", null, Path.Combine(TempDir(), "gone.dgn"), 1, 1, new UploadModel()));
        }

        [Fact]
        public void FileInfoOfAnUnknownFileIsNotFound()
        {
            var file = new FileModel();
            // An unknown id gives false rather than an exception.
            Assert.False(FileController.GetFileInfoById("no_such_file", ref file));
        }

        [Fact]
        public void WorkspaceDirectoryWithoutSubdirectoriesIsListed()
        {
            // ws004 has only its root directory.
            var tree = new ObservableCollection<WorkDirModel>();
            Assert.True(WorkspacedirController.QueryTree("ws004", ref tree));
            // The single entry is the workspace's root directory itself.
            Assert.Equal("NX01SUB", Assert.Single(tree).WorkdirName);
        }

        [Fact]
        public void FastDfsUploadComesBackWholeInChunks()
        {
            byte[] data = RandomBytes(SDKConstants.PUT_THRESHOLD * 2 + 777);
            string group = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fastdfs", "group1");
            // The files already in the group folder are listed first, so the new one can be picked
            // out by difference and size.
            string[] before = Directory.Exists(group) ? Directory.GetFiles(group, "*", SearchOption.AllDirectories) : new string[0];
            var helper = new FastDfsHelper();
            helper.Upload(data, "dgn");
            helper.Close();

            // The new file is found in the folder client.conf names.
            string stored = Directory.GetFiles(group, "*", SearchOption.AllDirectories).Except(before)
                .Single(f => new FileInfo(f).Length == data.Length);
            var file = new FileModel
            {
                FullPath = "group1/" + stored.Substring(group.Length + 1).Replace('\\', '/'),
                FileSize = data.Length,
                LocalFullPath = Path.Combine(TempDir(), "dfs.dgn")
            };
            Assert.True(Download(file, FileController.DownloadWay.FromFastDfs));
            Assert.Equal(data, File.ReadAllBytes(file.LocalFullPath));
            // The stored file is removed so later runs start from the same folder contents.
            File.Delete(stored);
        }

        [Fact]
        public void CheckedOutDocumentIsReleasedByFreeFileLock()
        {
            string doc = NewDoc();
            Assert.True(DocumentController.CheckOut(doc));
            var info = new DocumentService().GetDocInfo(doc);
            Assert.True(info.checkoutStatus);
            // Checking out marks the document as held by the signed-in user.
            Assert.Equal("u_root", info.checkoutUserId);

            Assert.True(DocumentController.FreeFileLock(doc));
            info = new DocumentService().GetDocInfo(doc);
            Assert.False(info.checkoutStatus);
            // Freeing the lock clears both the status and the holder.
            Assert.Null(info.checkoutUserId);
        }

        [Fact]
        public void PublishedDocumentHasItsVersionRecordAndItsBimFile()
        {
            string doc = NewDoc();
            // The purpose code P02 comes back by its name in the record, and the size given as the
            // text 12 is stored as the number 12.
            Assert.True(DocumentController.Publish(doc, "首次发布", "TZ-001", "P02", "file_d001_2", "md5", "a.b", "12"));
            var info = new DocumentService().GetDocInfo(doc);
            Assert.Equal(1, info.publishStatus);
            // The published BIM file is the document's p-file, which 复建 rebuilds from.
            Assert.Equal(("file_d001_2", "a.b", 12L), (info.pfileId, info.pfileName, info.pfileSize));

            var records = new ObservableCollection<DocdetailModel>();
            Assert.True(DocumentController.DocVersionRecord(doc, 1, 1, ref records));
            DocdetailModel record = Assert.Single(records);
            Assert.Equal(doc, record.DocumentId);
            Assert.Equal(1, record.Ordinal);
            Assert.Equal("首次发布", record.PublishDesc);
            Assert.Equal("TZ-001", record.NotificationNumber);
            Assert.Equal("校审修改", record.PublishPurposeName);
        }

        [Fact]
        public void RestoredCheckedOutDocumentIsCheckedInWithTheRestoredFile()
        {
            string doc = NewDoc();
            var records = new ObservableCollection<DocdetailModel>();
            // The detail id of the document's first record is taken before any change, since the
            // restore refers to it.
            Assert.True(DocumentdetailController.QueryBydocumentId(doc, ref records));
            var service = new DocumentService();
            Assert.True(DocumentController.CheckOut(doc));
            // Pointing the detail at another file while checked out makes the restore visible in
            // the file id.
            service.UpdateDetail(new FileRequest { documentId = doc, fileId = "file_d001_1" });

            // 检入记录 → 恢复 (DocumentController.DetailsRest hands back a DocModel, which can't load under Mono).
            service.DetailsRest(doc, records.Single().DocumentdetailId, "还原");

            var info = service.GetDocInfo(doc);
            Assert.False(info.checkoutStatus);
            // After the restore the document is checked in again and back on its first file.
            Assert.Equal("file_d005_1", info.fileId);
        }

        [Fact]
        public void ReferenceTreeShowsStoredReferencesWithTheirStatus()
        {
            // d003 is published in the seed; "held" is checked out and refers to d003 itself.
            string held = NewDoc("d003");
            Assert.True(DocumentController.CheckOut(held));
            string plain = NewDoc();
            string master = NewDoc("d003", held, plain);

            var tree = new ObservableCollection<DocRefModel>();
            Assert.True(DocumentRefController.GetRefInfoList(master, ref tree));

            // References come back in record order with ordinals from 1 and the element ids NewDoc
            // gave them.
            Assert.Equal(new[] { "d003", held, plain }, tree.Select(r => r.RefdocId));
            Assert.Equal(new[] { 1, 2, 3 }, tree.Select(r => r.Ordinal));
            // The published document shows as Locked, the checked-out one as CheckOut and the
            // plain one as CheckIn.
            Assert.Equal(new[] { StatusIndex.Locked, StatusIndex.CheckOut, StatusIndex.CheckIn }, tree.Select(r => r.DocStatus).ToArray());
            Assert.Equal(new long?[] { 500, 501, 502 }, tree.Select(r => r.ElementId));
            // The checked-out document refers to d003, so its node has that single child; the
            // plain document has none.
            DocRefModel nested = Assert.Single(tree[1].Children);
            Assert.Equal(("d003", StatusIndex.Locked), (nested.RefdocId, nested.DocStatus));
            Assert.Empty(tree[2].Children);
        }

        [Fact]
        public void EncodingRuleFoundOnlyWhereProjectHasOne()
        {
            // JZ is BUILDING in the facility-type dictionary; p001 has rules for BUILDING and STRUCTURE.
            Assert.True(EncodrulesController.GetInfoByFacilityBasicType("JZ", "p001"));
            Assert.False(EncodrulesController.GetInfoByFacilityBasicType("DQ", "p001"));
        }

        [Fact]
        public void RefusedOperationsReachTheErrorMessage()
        {
            // A refusal goes to ServerController.DealWithException, whose WPF message box can't load
            // under Mono, so reaching it shows as PresentationFramework failing to load.
            void Refused(Func<bool> call) => Assert.Contains("PresentationFramework", Assert.ThrowsAny<Exception>(() => call()).Message);

            Refused(() => DocumentController.CheckOut("d004"));   // checked out by lisi
            Refused(() => DocumentController.CheckOut("d003"));   // published
            // The code ending in 0099 passes the check, while the one ending in 0001 is refused.
            Assert.True(EncodrulesController.CheckeObjectKKSCode(new List<string> { "NX011UMAJ0101010101000099" }, "JZ", "p001"));
            Refused(() => EncodrulesController.CheckeObjectKKSCode(new List<string> { "NX011UMAJ0101010101000001" }, "JZ", "p001"));
        }
    }
}
