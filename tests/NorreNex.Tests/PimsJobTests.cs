/*
 * Exercises the PIMS drawing workflows against the test store: uploading drawing files, scanning
 * title-block frames, building PDF attributes, placing frames from a cell library, numbering new
 * frames, and splitting and signing drawings per sheet. The constructor signs in to PIMS with the
 * configured auth and data services before every test. AddFrame and NewDrawing build drawings in a
 * fresh folder of the store, and Begin sets the static operation results and progress model that
 * the DrawingOperation entries normally set before their steps. Private steps are reached by
 * reflection through ServerJobTests.Call, so the tests depend on those method names and parameter
 * lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.PimsOperation;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using NorreNex.XmlHelper;
using PimsWebReference;
using PimsWebReference.ServiceXml;
using PitServer.SDK.Service.DDC;
using Xunit;

namespace NorreNex.Tests
{
    public class PimsJobTests
    {
        public PimsJobTests()
        {
            // Forces the one-time install so SysConfig.xml is in place before its service
            // addresses and machine id are read.
            _ = Install.Store;
            // As Program.PIMSManagerInit signs in to PIMS (its body shows a WPF box on failure).
            string err = "";
            // On failure the error text filled through err becomes the assertion message.
            Assert.True(PimsService.Init(SysCfgXml.Instance().GetAuthservice(), SysCfgXml.Instance().GetDataservice(),
                SysCfgXml.Instance().GetMachineID(), "2937", ref err), err);
        }

        /// <summary>
        /// Z is left unset, so every helper point lies in one plane.
        /// </summary>
        private static Point3d P(double x, double y) => new Point3d { X = x, Y = y };

        /// <summary>
        /// Puts a title-block cell into the model as the frame key-in leaves it: the "A" frame and the
        /// review table as shared cells inside, the scale in user data, and tags.
        /// </summary>
        private static CellElement AddFrame(DesignFile file, string frame, string review, double x, double scale, params (string Name, string Value)[] tags)
        {
            // The cell's range spans 100 by 80 from x, so frames placed 200 apart do not overlap
            // and each keeps its own area.
            var cell = new CellElement(frame + "@001", P(x, 0)) { Range = new Range3d { Low = P(x, 0), High = P(x + 100, 80) } };
            cell.AppendToCellOfCurrentElement(new SharedCellElement(frame, P(x, 0)));
            if (review != null) cell.AppendToCellOfCurrentElement(new SharedCellElement(review, P(x + 60, 5)));
            var block = new DataBlockClass();
            // The scale goes by reference into a data block stored under
            // PIMSApp.Scale_DataBlockID; the frame scan reports it back as OriginalScale, as the
            // scan test shows with 50.
            block.CopyDouble(ref scale, true);
            cell.AddUserAttributeData(PIMSApp.Scale_DataBlockID, block);
            // Every tag is put in set TITLE at one point inside the frame.
            foreach (var (name, value) in tags) cell.AddTag(new TagElement("TITLE", name, value, P(x + 10, 10)));
            file.DefaultModelReference.AddElement(cell);
            return cell;
        }

        private static DesignFile NewDrawing(string name)
        {
            // Each drawing gets its own GUID folder, so tests that reuse the same drawing file
            // name do not collide.
            string dir = Path.Combine(Install.Store, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // OpenDesignFileForProgram opens an existing path, so an empty file is written first.
            File.WriteAllText(Path.Combine(dir, name), "");
            return Utilities.ComApp.OpenDesignFileForProgram(Path.Combine(dir, name), false);
        }

        /// <summary>
        /// The managers' entries take a DocModel (it holds WPF fields) and show a WPF progress window;
        /// the tests set what ShowProgress sets and call the steps the managers join.
        /// </summary>
        private static void Begin(string drawingId, string indexCode)
        {
            // Fills DrawingOperation's private progress model so its steps can run without the
            // progress window.
            ServerJobTests.SetProg(typeof(DrawingOperation));
            var result = new OperationResult(indexCode);
            // The same result object goes into the public dictionary and the private
            // current-result field, so what the steps record can be read back by drawing id.
            DrawingOperation.OperationResults = new Dictionary<string, OperationResult> { { drawingId, result } };
            typeof(DrawingOperation).GetField("CurrOperationResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, result);
        }

        [Fact]
        public void UploadOfAPimsDrawingsDocumentFindsItsFileAndStoresItInPims()
        {
            // The seed's document of drawing DRW010101, downloaded where DownloadHelper.DownloadDocument puts it.
            Install.Login();
            // The root ends in a backslash, matching the root form that GetCombinePath joins onto
            // in the path test.
            CurrUser.UserWksPath = ServerJobTests.TempDir() + "\\";
            var doc = new DocumentService().GetDocInfo("d006");
            var file = new FileModel();
            Assert.True(FileController.GetFileInfoById(doc.fileId, ref file));
            // The local path uses the document's folder index and version sequence in the padded
            // workspace layout.
            file.LocalFullPath = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, doc.folderIndex, doc.versionSeq, doc.fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(file.LocalFullPath));
            // Downloads the seed file over the port-8888 route into LocalFullPath.
            Assert.True(ServerJobTests.Download(file, FileController.DownloadWay.From8888));
            Utilities.ComApp.OpenDesignFile(file.LocalFullPath, false);

            // UploadDrawingSingle: the file at version 0 is merged, uploaded and saved with the drawing.
            Begin("DRW010101", "T1-D01-01-EL");
            // MergeIntoMaster takes the version-0 path in the first slot and fills the second slot
            // through reflection, and that second path is what gets uploaded.
            object[] merge = { DocumentUtils.GetCombinePath(CurrUser.UserWksPath, doc.folderIndex, 0, doc.fileName), "" };
            Assert.True(File.Exists((string)merge[0]), "找不到图纸文件！");
            Assert.True((bool)ServerJobTests.Call(typeof(DrawingOperation), "MergeIntoMaster", null, merge));
            // UploadFile gives back the store id that the attribute save then attaches to the
            // drawing.
            Assert.True(DrawingOperation.UploadFile((string)merge[1], out string storeId));
            PimsXmlModel drawing = PimsService.GetAllDataXml(true).GetItemFromID("DRW010101");
            string msg = "";
            // The drawing name goes through getUTF8Code before saving; ShowIsSuccess fills msg,
            // which becomes the assertion message on failure.
            Assert.True(PimsService.SaveDrawingAttrXml(storeId, "", drawing.VolumeInfo.ID, drawing.ID, SysUtils.getUTF8Code(drawing.Name), drawing.Code, drawing.MiniCode).ShowIsSuccess(ref msg), msg);

            // Reloading all PIMS data must show the new store id on the drawing.
            Assert.Equal(storeId, PimsService.GetAllDataXml(true).GetItemFromID("DRW010101").FileStoreID);
            // Reading the stored bytes from offset 0 for the reported size must give back the
            // downloaded file byte for byte.
            Assert.Equal(File.ReadAllBytes(file.LocalFullPath), PimsService.GetFileBytes(storeId, 0, PimsService.GetFileSize(storeId)));
        }

        [Fact]
        public void FrameScanFindsVisibleTitleBlocksWithTheirKnownTags()
        {
            DesignFile file = NewDrawing("T1-D01-01-EL◎.dgn");
            AddFrame(file, "A1", "REVIEW1", 0, 50, ("sheet", "01"), ("Number", "D01-01-EL"), ("REV", "A"), ("logo", "x"));
            AddFrame(file, "A2", null, 200, 1);                               // no review table: not a frame
            AddFrame(file, "A3", "REVIEW3", 400, 1).IsHidden = true;          // hidden: skipped

            // Only the A1 frame counts: the scan drops the frame without a review table cell and
            // the hidden one.
            FrameModel frame = Assert.Single(DrawingOperation.ScanFrameElements(file));

            Assert.Equal("A1", frame.FrameName);
            Assert.Equal("REVIEW1", frame.ReviewTableName);
            Assert.Equal(50, frame.OriginalScale);
            Assert.Equal("01", frame.Sheet);
            // Tag names come back upper-cased with a description attached, in insertion order, and
            // the logo tag, which has no known description, is dropped.
            Assert.Equal(new[] { "SHEET:图纸当前页数=01", "NUMBER:图号=D01-01-EL", "REV:版本序号=A" },
                frame.Tags.Select(t => t.TagName + ":" + t.TagDesc + "=" + t.TagValue));
        }

        [Fact]
        public void PdfAttributesDescribeEachFrameWithItsFormSize()
        {
            var a1 = new FrameModel { FrameName = "A1@001", Sheet = "01" };
            foreach (var (desc, value) in new[] { ("比例", "1:100"), ("图号", "D01-01-EL"), ("名称1", "主接线"), ("日期", "2024-01-01") })
                a1.Tags.Add(new TagModel { TagDesc = desc, TagValue = value });
            var other = new FrameModel { FrameName = "Z", Sheet = "02" };
            other.Tags.Add(new TagModel { TagDesc = "比例", TagValue = "NTS" });

            var info = new PDFInfo(new List<FrameModel> { a1, other }, @"C:\w", "T1-D01-01-EL", "青山", "DRW1", "F0", @"C:\w\s.dgn", true);

            // Frame A1@001 gets height 594 and width 841 and scale 100 taken from 1:100, and the
            // date tag does not become an attribute; frame Z gets no size and NTS gives an empty
            // scale. The boxes are joined by ◎.
            Assert.Equal("<DrawingBox GWBARCODE=\"\" GW_BlkName=\"A1@001\" GW_BlkHeight=\"594\" GW_BlkWith=\"841\" PROJECT=\"青山\""
                + " SCALE=\"1:100\" GW_BlkScale=\"100\" NUMBER=\"D01-01-EL\" NAME1=\"主接线\"/>◎"
                + "<DrawingBox GWBARCODE=\"\" GW_BlkName=\"Z\" PROJECT=\"青山\" SCALE=\"NTS\" GW_BlkScale=\"\"/>", info.Pdfxml);
            // Signing with several frames prints one file per sheet.
            Assert.Equal(new[] { "T1-D01-01-EL-01.pdf", "T1-D01-01-EL-02.pdf" }, info.PrintInfos.Select(p => p.strPdfName));
            // Each print target puts the drawing code plus sheet number into the given folder.
            Assert.Equal(@"C:\w\T1-D01-01-EL-02.dgn", info.PrintInfos[1].strFilePath);
        }

        [Fact]
        public void PdfGenerationStoresAPdfForTheDrawingInPims()
        {
            // ProducePDFSingle after its check, merge, upload and attribute save: the frames are printed and stored.
            DesignFile file = NewDrawing("T1-D01-01-EL◎.dgn");
            AddFrame(file, "A1", "ReviewTable", 0, 100, ("SCALE", "1:100"), ("NUMBER", "D01-01-EL"));
            Begin("DRW010101", "T1-D01-01-EL");
            // The folder gets a trailing backslash, and the frames come from scanning the drawing
            // just built, with scale 100.
            var info = new PDFInfo(DrawingOperation.ScanFrameElements(file), file.Path + "\\", "T1-D01-01-EL", "青山220kV变电站工程", "DRW010101", "", file.FullName, false);
            DrawingOperation.ProduceAndUploadPDF(new List<PDFInfo> { info }, false, 0.4);

            // Failures of the PDF step are recorded in the operation result that Begin registered,
            // so an empty list means every step passed.
            Assert.Empty(DrawingOperation.OperationResults["DRW010101"].FailOperations);
            var pims = new XmlDocument();
            pims.Load(Path.Combine(Install.Store, "Pims", "PimsData.xml"));
            // The drawing's PDF node holds the frame attribute XML as text and the store ids of
            // the printed files as an attribute.
            var pdf = (XmlElement)pims.SelectSingleNode("//Drawing[@ID='DRW010101']/PDF");
            Assert.Equal(info.Pdfxml, pdf.InnerText);
            string id = pdf.GetAttribute("FileStoreIDs");
            // The stored bytes start with the PDF header, so an actual PDF was printed and stored.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(PimsService.GetFileBytes(id, 0, PimsService.GetFileSize(id))));
        }

        [Fact]
        public void PlacingAFrameFromALibraryCellFillsItsTitleBlockTagsFromThePimsRecord()
        {
            // The host's part: a cell library whose cell "A1" holds the frame, the review table and title-block tags.
            string library = ServerJobTests.TempDir() + "\\A1.cel";
            // The library starts as an empty file and receives cell A1, sized 0.841 by 0.594.
            File.WriteAllText(library, "");
            var cell = new CellElement("A1", P(0, 0)) { Range = new Range3d { High = P(0.841, 0.594) } };
            cell.AppendToCellOfCurrentElement(new SharedCellElement("A1", P(0, 0)));
            cell.AppendToCellOfCurrentElement(new SharedCellElement("ReviewTable", P(0.6, 0.005)));
            // The four title tags start empty; placing the frame must fill them.
            foreach (string tag in new[] { "scale", "number", "project", "date" }) cell.AddTag(new TagElement("TITLE", tag, "", P(0.7, 0.01)));
            Utilities.ComApp.OpenDesignFileForProgram(library, false).DefaultModelReference.AddElement(cell);
            // The drawing is opened as the active file, so the tool places the frame into it.
            DesignFile file = Utilities.ComApp.OpenDesignFile(NewDrawing("T1-D01-01-EL◎.dgn").FullName, false);

            // As CommandManager.InsertPicFrame starts the tool; the user answers its dialog and clicks in the view.
            var tool = new InsertPicFrameTool();
            // The tool's dialog is a private field, read by reflection so the test can answer it.
            var dialog = (Form)typeof(InsertPicFrameTool).GetField("m_DlgInsertFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool);
            // When the dialog shows, the first text box gets scale 50 and the second the library
            // path, then the accept button is clicked; this relies on the order of the text boxes
            // in Controls.
            dialog.Shown += (s, e) =>
            {
                TextBox[] boxes = dialog.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "50";
                boxes[1].Text = library;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            Utilities.ComApp.CommandState.StartPrimitive(tool, false);
            Point3d at = P(10, 20);
            // One data point at (10, 20) places the frame.
            tool.DataPoint(ref at, new Bentley.Interop.MicroStationDGN.View());

            FrameModel frame = Assert.Single(DrawingOperation.ScanFrameElements(file));
            Assert.Equal(50, frame.OriginalScale);
            // The tags are filled from the PIMS record of the drawing named by the file, the scale
            // tag becomes 1:50 and the date tag gets today's date as yyyy-MM-dd.
            Assert.Equal(new[] { "比例=1:50", "图号=D01-01-EL", "项目名称=青山220kV变电站", "日期=" + DateTime.Now.ToString("yyyy-MM-dd") },
                frame.Tags.Select(t => t.TagDesc + "=" + t.TagValue));
        }

        [Fact]
        public void ANewFrameIsNumberedAfterTheFramesOfItsOwnType()
        {
            DesignFile file = NewDrawing("T1-D01-03-EL◎.dgn");
            // Ten A1 frames, one of their numbers again, one A1 frame named by hand and an A3 frame.
            foreach (string name in Enumerable.Range(1, 10).Select(n => "A1@0" + n.ToString("00")).Concat(new[] { "A1@005", "A1@old", "A3@001" }))
                AddFrame(file, name.Substring(0, 2), "REVIEW1", 0, 1, ("SHEET", "01")).Name = name;

            var args = new object[] { file, "A1" };
            // CheckCellName takes the name by reference, so after Invoke args[1] holds the new
            // name.
            int index = (int)ServerJobTests.Call(typeof(InsertPicFrameTool), "CheckCellName", new InsertPicFrameTool(), args);

            // The highest A1 number is 10, so the next name is A1@011; the repeated A1@005, the
            // hand-named A1@old and the A3 frame do not change it.
            Assert.Equal("A1@011", args[1]);
            // The returned index is 13, the count of all frame cells in the file including the A3
            // one.
            Assert.Equal(13, index);
        }

        [Fact]
        public void UploadedDrawingDownloadsWholeInOneOrManyChunks()
        {
            var random = new Random(7);
            // 1000 bytes is small, while 5*1024*1024*2 + 1234 = 10,486,994 bytes is two blocks of
            // 5 MiB plus a remainder, so a transfer in chunks of that size has to join a partial
            // last chunk.
            foreach (int size in new[] { 1000, 5 * 1024 * 1024 * 2 + 1234 })
            {
                byte[] content = new byte[size];
                // The seeded Random gives the same content on every run.
                random.NextBytes(content);
                string source = Path.Combine(Install.Store, "up" + size + "◎.dgn"), target = source + ".back";
                File.WriteAllBytes(source, content);

                Assert.True(DrawingOperation.UploadFile(source, out string storeId));
                DrawingOperation.DownloadFile(storeId, target, true);

                Assert.Equal(content, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void FileStoreUploadGivesTheIdToDownloadItBy()
        {
            byte[] content = Encoding.UTF8.GetBytes("PIMS 图纸");
            var helper = new FastDfsHelper();
            // Upload returns the group and the remote file name, which joined by a slash form the
            // id to download by.
            string[] id = helper.Upload(content, "dgn");

            // Offset 0 and length 0 read the whole file back here.
            Assert.Equal(content, helper.Download(id[0] + "/" + id[1], 0, 0));
            helper.Close();
        }

        [Fact]
        public void SigningSplitsADrawingIntoOneFilePerSheet()
        {
            DesignFile file = NewDrawing("T1-D01-02-EL◎.dgn");
            AddFrame(file, "A1", "REVIEW1", 0, 1, ("SHEET", "01"));
            AddFrame(file, "A1", "REVIEW1", 200, 1, ("SHEET", "02"));

            // SplitCellFromFile is private; its callers (SignSingle/SignMultiple) take a DocModel, which holds WPF fields.
            var frames = (IList<FrameModel>)null;
            // The frames parameter is an out parameter; Invoke writes it back into args[1].
            var args = new object[] { file, frames };
            Assert.True((bool)typeof(SignManager).GetMethod("SplitCellFromFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args));
            frames = (IList<FrameModel>)args[1];

            Assert.Equal(2, frames.Count);
            for (int i = 0; i < 2; i++)
            {
                // Each sheet becomes its own file named with the sheet number after the drawing
                // code.
                Assert.EndsWith("T1-D01-02-EL-0" + (i + 1) + ".dgn", frames[i].FileFullName);
                DesignFile part = Utilities.ComApp.OpenDesignFileForProgram(frames[i].FileFullName, true);
                Assert.Single(DrawingOperation.ScanFrameElements(part));
                // Scanning only tag elements: each split file must hold exactly one tag, the sheet
                // number of its frame.
                var tags = new ElementScanCriteriaClass();
                tags.ExcludeAllTypes();
                tags.IncludeType(MsdElementType.Tag);
                ElementEnumerator found = part.DefaultModelReference.Scan(tags);
                Assert.True(found.MoveNext());
                Assert.Equal("0" + (i + 1), found.Current.AsTagElement().Value);
                Assert.False(found.MoveNext());
            }
        }

        [Fact]
        public void SigningTwoFramesWithTheSamePageKeepsBothSheets()
        {
            DesignFile file = NewDrawing("T1-D01-04-EL◎.dgn");
            AddFrame(file, "A1", "REVIEW1", 0, 1, ("SHEET", "01"));
            AddFrame(file, "A1", "REVIEW1", 200, 1, ("SHEET", "01"));

            // Both frames are on sheet 01, yet the split must still give two different files
            // rather than one overwriting the other.
            var args = new object[] { file, null };
            Assert.True((bool)ServerJobTests.Call(typeof(SignManager), "SplitCellFromFile", null, args));
            var frames = (IList<FrameModel>)args[1];

            Assert.NotEqual(frames[0].FileFullName, frames[1].FileFullName);
            foreach (FrameModel frame in frames)
                Assert.Equal(frame.Range.Low.X, Assert.Single(DrawingOperation.ScanFrameElements(Utilities.ComApp.OpenDesignFileForProgram(frame.FileFullName, true))).Range.Low.X);
        }

        [Fact]
        public void SigningADrawingWithTwoFramesPlacesEachFramesSignaturesAtThatFramesPositions()
        {
            // SignSingle after the download, for drawing DRW010102 (three signers in the seed).
            DesignFile file = NewDrawing("T1-D01-02-EL-01◎.dgn");
            AddFrame(file, "A1", "ReviewTable", 0, 1, ("SHEET", "01"));
            AddFrame(file, "A1", "ReviewTable", 200, 1, ("SHEET", "02"));
            // The drawing is opened as the active file before the split.
            var args = new object[] { Utilities.ComApp.OpenDesignFile(file.FullName, false), null };
            Assert.True((bool)ServerJobTests.Call(typeof(SignManager), "SplitCellFromFile", null, args));
            var frames = (IList<FrameModel>)args[1];
            // libgdiplus saves images under the literal path, without MONO_IOMAP's backslash mapping.
            SysInfo.PATH_SIGNIMAGETMP = ServerJobTests.TempDir() + "/";
            // Only roles with a sign image stored for this drawing are kept; a role's position in
            // GW.List is its index for saving and placing.
            var signs = GW.List.Where(gw => PimsService.GetSignPicLengthXml("DRW010102", gw).GetSignImgLength()).ToList();
            foreach (string gw in signs)
                Assert.True((bool)ServerJobTests.Call(typeof(SignManager), "saveImageFromStreams", null, PimsService.GetSignPic("DRW010102", gw), GW.List.IndexOf(gw)));
            var review = new SheetReviewCfgXml();
            foreach (FrameModel frame in frames)
            {
                // The review settings take each frame's scale, origin and review table name and
                // supply the positions, scale and cell size doSign uses.
                review.SetFrameParam(frame.OriginalScale, frame.OriginalPoint, frame.ReviewTableName);
                Utilities.ComApp.OpenDesignFile(frame.FileFullName, false);
                // Signs are placed at 1/10000 m precision, and the primary precision is set back
                // before saving.
                SysUtils.SetPrecision_TenthousandPerMeter();
                foreach (string gw in signs)
                    ServerJobTests.Call(typeof(SignManager), "doSign", null, GW.List.IndexOf(gw), review.DicPeople[gw], review.Scale, "DRW010102", gw, review.CellWidth, review.CellHeight);
                SysUtils.SetPrimaryPrecision();
                Utilities.ComApp.ActiveDesignFile.Save();
            }

            // Each sheet has its signatures in its own review table (origin x+60, 5), in 1/10000 m.
            for (int i = 0; i < 2; i++)
            {
                ElementEnumerator all = Utilities.ComApp.OpenDesignFileForProgram(frames[i].FileFullName, true).DefaultModelReference.Scan(new ElementScanCriteriaClass());
                var placed = new List<(double, double)>();
                while (all.MoveNext())
                    if (all.Current.Level?.Name == "签署") placed.Add((Math.Round(all.Current.Range.Low.X), Math.Round(all.Current.Range.Low.Y)));
                // Frame i starts at 200*i and its signatures at 60.002 past that, in 1/10000 m, so
                // x is 600020 for sheet 1 and 2600020 for sheet 2; the three y values are one per
                // signer.
                double x = (i * 200 + 60.002) * 10000;
                Assert.Equal(new[] { (x, 50010.0), (x, 50090.0), (x, 50250.0) }, placed);
            }
        }
    }
}
