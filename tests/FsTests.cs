/*
 * Drives the file system window end to end: each test loads the firmware library and the device's
 * flash, shows the window, and runs the firmware loop on its own thread. It then works the drives
 * through FsLib calls and through the form's private handlers, reached by reflection. Media 0, 1
 * and 2 are the A:, B: and P: roots that GetDir hands out. A UI timer closes each modal window
 * still open at a tick and records what it showed in shown, so tests can assert on viewers and
 * message boxes without blocking. Dispose stops the firmware before the library is unloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FS;
using Simulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file system window on a running firmware stand-in: B: and P: in the device's folder,
    /// A: an SD card image of the tests' own.
    /// </summary>
    public class FsTests : IDisposable
    {
        private readonly string dev;
        /// <summary>
        /// Host-side folder for source files and export targets; the constructor deletes and
        /// recreates it, so each test starts with it empty.
        /// </summary>
        private readonly string host = Path.Combine(TestEnv.Home, "fs-host");
        private LibraryManager manager;
        private FsLib lib;
        private FileSystem form;
        private Thread firmware;
        // Closes the modal windows (viewer, message boxes), noting what they showed.
        private readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 200 };
        /// <summary>
        /// Filled on the UI thread by boxCloser; tests poll it with WaitFor until the dialog they
        /// triggered has been seen.
        /// </summary>
        private readonly List<string> shown = new List<string>();

        public FsTests()
        {
            TestEnv.Init();
            dev = TestEnv.NewDevice(123999061);
            // Removes any drive_* files from the device folder before the flash is loaded, so no
            // test sees drive contents another one wrote.
            foreach (string f in Directory.GetFiles(dev, "drive_*")) File.Delete(f);
            // A Windows Forms timer ticks on the UI thread's message loop, which keeps running
            // inside a modal ShowDialog, so this handler still fires while a test call is blocked
            // on a dialog.
            boxCloser.Tick += (s, e) =>
            {
                // ToList takes a snapshot of the modal forms first, because closing one removes it
                // from Application.OpenForms while it is being enumerated. A file viewer is
                // recorded by its Description, any other box by its title.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown.Add(box is MessageControls.ShowFileDialog viewer ? viewer.Description : box.Text);
                    box.Close();
                }
            };
            boxCloser.Start();
            if (Directory.Exists(host)) Directory.Delete(host, true);
            Directory.CreateDirectory(host);
            // The firmware library must load before FWCalls and the flash loader are initialised;
            // the test fails here at once if it cannot.
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            Common.SetMPKLib(true);
            FWCalls.Init();
            Simulator.flash.FlashPrepare.Init();
            // The flash is read from the memory folder of the device created above.
            Simulator.flash.FlashPrepare.LoadFlash(Path.Combine(dev, "memory"));
            manager = new LibraryManager();
            TestEnv.Init();
            lib = new FsLib();
            lib.InitLibrary(2, new Dictionary<string, string>(), manager);
            // The window is the library's private form field; the tests reach its controls and
            // handlers by reflection through UI and TestEnv.Call.
            form = TestEnv.Field<FileSystem>(lib, "form");
            lib.ShowGUI(IntPtr.Zero, true, 0, 0);
            Start();
        }

        /// <summary>
        /// Start and Stop can run more than once on the same library: the disabled-window test
        /// stops and restarts the firmware in the middle of a test.
        /// </summary>
        private void Start()
        {
            lib.run_library();
            // RtcuStart runs the firmware loop until RtcuStop is called, so it gets a thread of
            // its own.
            firmware = new Thread(() => FWCalls.RtcuStart());
            firmware.Start();
            // The window is ready once it reports the file system enabled and the folder tree
            // holds its single root node.
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<bool>(form, "fsEnabled") && UI<TreeView>("folderTree").Nodes.Count == 1));
        }

        private void Stop()
        {
            // The manager is told the emulator stopped before the firmware loop is ended; the wait
            // then covers both the firmware thread and the window's update thread, so neither is
            // still running when Stop returns.
            manager.OnEmuSetRunning(false);
            FWCalls.RtcuStop();
            Assert.True(TestEnv.WaitFor(() => !firmware.IsAlive && !TestEnv.Field<Thread>(form, "UpdateThread").IsAlive));
        }

        public void Dispose()
        {
            // Stop runs first, so neither the firmware thread nor the update thread is left
            // running when StopLibrary and UnloadSingleLib take the library down.
            Stop();
            boxCloser.Dispose();
            lib.StopLibrary();
            Common.UnloadSingleLib();
        }

        private string HostFile(string name, int size)
        {
            string path = Path.Combine(host, name);
            // Byte i is (i * 7 + size) cut to its low eight bits, so the content depends on both
            // position and size: a 10-byte file starts 10, 17, 24, and a size of 0 gives an empty
            // file. Exported copies are compared against these bytes.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + size)).ToArray());
            return path;
        }

        private FsLib.FsDirectory Refresh(int media)
        {
            // Media index 0 is A:, 1 is B: and 2 is P:. The refresh is asserted to succeed, and
            // the same root object is returned so callers can read its Files and SubDirs.
            FsLib.FsDirectory root = lib.GetDir(media);
            Assert.True(lib.RefreshWrapper(root, true));
            return root;
        }

        private static bool Valid(Action<object, CancelEventArgs> validator, string value)
        {
            // Validators follow the Validating pattern: a rejected value sets Cancel, so Valid is
            // true only when the validator left it clear. The InputDialog is passed as the sender
            // and carries the value to check.
            var args = new CancelEventArgs();
            validator(new InputDialog { Value = value }, args);
            return !args.Cancel;
        }

        private T UI<T>(string name)
        {
            return TestEnv.Field<T>(form, name);
        }

        /// <summary>
        /// The last line of a progress dialog once its job has ended; the dialog is then closed.
        /// </summary>
        private string Finish(string dialog)
        {
            // The job runs on while the test waits, so the finished flag and at least one line are
            // awaited before the last line is read. After Close, the main window must be enabled
            // again.
            var dlg = UI<FileProgressDialog>(dialog);
            var lines = TestEnv.Field<ListBox>(dlg, "lines");
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<bool>(dlg, "finished") && lines.Items.Count > 0));
            string last = (string)lines.Items[lines.Items.Count - 1];
            dlg.Close();
            Assert.True(form.Enabled);
            return last;
        }

        [Fact]
        public void DrivesShowTheirFoldersAndFilesAndTheFilterNarrowsTheList()
        {
            // One file goes into LOGS and two into the root, so B:'s root lists two files and one
            // folder.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.CreateDir(@"B:\LOGS"));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\LOGS\DAY1.TXT", HostFile("day1.txt", 10)));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\README.TXT", HostFile("readme.txt", 20)));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\DATA.BIN", HostFile("data.bin", 30)));

            var tree = UI<TreeView>("folderTree");
            var files = UI<DataGridView>("fileList");
            UI<ComboBox>("driveList").SelectedIndex = 0;
            // Index 0 is A:, which has no card image here, so its tree holds only a No Card node.
            Assert.True(TestEnv.WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text == "No Card"));
            UI<ComboBox>("driveList").SelectedIndex = 1;
            // The file list shows only the selected folder's own files, README.TXT and DATA.BIN,
            // not DAY1.TXT inside LOGS.
            Assert.True(TestEnv.WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text == "\\" && tree.Nodes[0].Nodes.Count == 1 && files.Rows.Count == 2));
            Assert.Equal("LOGS", tree.Nodes[0].Nodes[0].Text);
            FsLib.FsFile readme = lib.GetDir(1).Files.Single(f => f.Name == "README.TXT");
            Assert.Equal(20, readme.Size);
            // An imported file is dated near the moment of import, checked to within two minutes
            // either way.
            Assert.InRange(readme.Date, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(2));

            // Typing in the filter narrows the rows at once: TXT keeps README.TXT and drops
            // DATA.BIN, and * shows both again.
            UI<ComboBox>("filter").Text = "TXT";
            Assert.Equal(new[] { "README.TXT" }, files.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            UI<ComboBox>("filter").Text = "*";
            Assert.Equal(2, files.Rows.Count);

            // With recursive refresh on, the update button also reads LOGS, so the subfolder's
            // file list gets DAY1.TXT with its full B: path.
            UI<CheckBox>("recursiveRefresh").Checked = true;
            UI<Button>("updateButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => lib.GetDir(1).SubDirs.Count == 1 && lib.GetDir(1).SubDirs[0].Files.Count == 1));
            Assert.Equal(@"B:\LOGS\DAY1.TXT", lib.GetDir(1).SubDirs[0].Files[0].FullName);
        }

        [Fact]
        public void DirectoriesAreCreatedWithShortNamesAndDeletedWithTheirContents()
        {
            // The directory validator rejects a nine-character name and a name starting with a
            // dot, and accepts a four-letter one.
            Assert.False(Valid((s, e) => TestEnv.Call(form, "dirNameValidator", s, e), "LONGNAME1"));
            Assert.False(Valid((s, e) => TestEnv.Call(form, "dirNameValidator", s, e), ".HIDDEN"));
            Assert.True(Valid((s, e) => TestEnv.Call(form, "dirNameValidator", s, e), "LOGS"));

            Assert.Equal(FS_ERR.F_NO_ERROR, lib.CreateDir(@"B:\LOGS"));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.CreateDir(@"B:\LOGS\OLD"));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\LOGS\OLD\A.TXT", HostFile("a.txt", 5)));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\LOGS\B.TXT", HostFile("b.txt", 5)));
            // EMPTY is made and removed straight away, so LOGS is the only folder left for the
            // Single call below.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.CreateDir(@"B:\EMPTY"));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.DeleteDir(@"B:\EMPTY"));

            FsLib.FsDirectory logs = Refresh(1).SubDirs.Single();
            // deleteDir removes LOGS together with its subfolder OLD and both files, reporting in
            // deleteDirDialog; afterwards B:'s root has no folders and no files.
            TestEnv.Call(form, "deleteDir", logs);
            Assert.Equal("*** files deleted ***", Finish("deleteDirDialog"));
            Assert.Empty(Refresh(1).SubDirs);
            Assert.Empty(lib.GetDir(1).Files);
        }

        [Fact]
        public void ImportedFilesExportWithTheSameBytesAndCanBeRenamedAndDeleted()
        {
            // The sizes cover an empty file, a small one, one of exactly 32000 bytes and one
            // larger than 64000.
            var sizes = new[] { 0, 100, 32000, 70000 };
            string[] sources = sizes.Select(n => HostFile("f" + n + ".bin", n)).ToArray();
            // A host file another program holds open for reading can be imported.
            using (new FileStream(sources[1], FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // importFiles takes host paths and the target folder object and reports in
                // importDialog; the 100-byte source is still held open with read sharing while it
                // is imported.
                TestEnv.Call(form, "importFiles", sources, Refresh(1));
                Assert.Equal("*** 4/4 files imported ***", Finish("importDialog"));
            }
            string target = Path.Combine(host, "out");
            Directory.CreateDirectory(target);
            List<FsLib.FsFile> files = Refresh(1).Files.ToList();
            TestEnv.Call(form, "exportFiles", files, target);
            Assert.Equal("*** 4/4 files exported ***", Finish("exportDialog"));
            foreach (int n in sizes)
            {
                // Exported names come back in upper case, F100.BIN for f100.bin, and each copy
                // must match its source byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(host, "f" + n + ".bin")), File.ReadAllBytes(Path.Combine(target, "F" + n + ".BIN")));
            }

            // The file name validator rejects a nine-character base name, a name with no extension
            // and a four-character extension, and accepts NEW.TXT.
            Assert.False(Valid((s, e) => TestEnv.Call(form, "fileNameValidator", s, e), "LONGNAME1.TXT"));
            Assert.False(Valid((s, e) => TestEnv.Call(form, "fileNameValidator", s, e), "NOEXT"));
            Assert.False(Valid((s, e) => TestEnv.Call(form, "fileNameValidator", s, e), "A.TEXT"));
            Assert.True(Valid((s, e) => TestEnv.Call(form, "fileNameValidator", s, e), "NEW.TXT"));
            // The new name is given in lower case, yet the file is listed afterwards as NEW.TXT.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.RenameFile(files[0], "new.txt"));

            // The other three files are deleted through the form, which leaves only the renamed
            // file in the root.
            TestEnv.Call(form, "deleteFiles", lib.GetDir(1), Refresh(1).Files.Where(f => f.Name != "NEW.TXT").ToList());
            Assert.Equal("*** 3/3 files deleted ***", Finish("deleteDialog"));
            Assert.Equal(new[] { @"B:\NEW.TXT" }, Refresh(1).Files.Select(f => f.FullName));
        }

        [Fact]
        public void AFileIsViewedAndReadInChunksEndingWithAnEmptyCallAfterAFullChunk()
        {
            // SMALL.TXT is far below one chunk; FULL.BIN is exactly two chunks of 32000 bytes.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\SMALL.TXT", HostFile("small.txt", 33)));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\FULL.BIN", HostFile("full.bin", 64000)));
            var files = UI<DataGridView>("fileList");
            UI<ComboBox>("driveList").SelectedIndex = 1;
            Assert.True(TestEnv.WaitFor(() => files.Rows.Count == 2));
            files.ClearSelection();
            // Row 1 is SMALL.TXT in this list, as the recorded viewer description shows; the
            // viewer is modal and boxCloser closes it.
            files.Rows[1].Selected = true;
            TestEnv.Call(form, "ShowSelectedFile");
            Assert.True(TestEnv.WaitFor(() => shown.Count > 0));
            Assert.Equal(new[] { @"B:\SMALL.TXT" }, shown);

            // A file under 32000 bytes comes back whole from one Read32kFromFile call; the
            // progress callback is ignored.
            byte[] small = lib.Read32kFromFile(lib.GetDir(1).Files.Single(f => f.Name == "SMALL.TXT"), (r, p, f, d, s) => { });
            Assert.Equal(File.ReadAllBytes(Path.Combine(host, "small.txt")), small);

            var calls = new List<Tuple<FS_ERR, long, short, bool>>();
            // Each callback call is kept as result, position, size and whether data was null. For
            // 64000 bytes the calls are: position 0 with size 32000, position 32000 with size
            // 32000, then a last call with size 0, position 0 and null data after the full second
            // chunk.
            FS_ERR res = lib.ReadEntireFile(lib.GetDir(1).Files.Single(f => f.Name == "FULL.BIN"), (r, p, f, d, s) => calls.Add(Tuple.Create(r, p, s, d == null)));
            Assert.Equal(FS_ERR.F_NO_ERROR, res);
            Assert.Equal(new[] { Tuple.Create(FS_ERR.F_NO_ERROR, 0L, (short)32000, false), Tuple.Create(FS_ERR.F_NO_ERROR, 32000L, (short)32000, false), Tuple.Create(FS_ERR.F_NO_ERROR, 0L, (short)0, true) }, calls);
        }

        [Fact]
        public void QuickFormatEmptiesAMediumAndACardImageKeepsItsFilesAndWriteProtection()
        {
            // Media 2 is P:; a quick format leaves its root with no files.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(2, @"P:\A.TXT", HostFile("a.txt", 3)));
            Assert.Single(Refresh(2).Files);
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.QuickFormat(2));
            Assert.Empty(Refresh(2).Files);

            string card = Path.Combine(host, "card1.img");
            // A new card image is created in the host folder and put into the window's first SD
            // slot.
            Assert.Equal(FS_ERR.F_NO_ERROR, FSCalls.CreateNew(card, false, 1 << 20));
            TestEnv.Field<string[]>(form, "sdCards")[0] = card;
            // Checking the first card's radio button stores SelectedSD as 1 and inserts the image
            // as media 0. The insertion is polled because it is not immediate.
            UI<RadioButton>("sdCard1lbl").Checked = true;
            Assert.Equal("1", lib.GetSetting("SelectedSD"));
            Assert.True(TestEnv.WaitFor(() => FSCalls.fsMediaIsInserted(0) == FS_ERR.F_NO_ERROR));
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(0, @"A:\CARD.TXT", HostFile("card.txt", 4)));
            // Choosing no card stores 0, and the firmware then reports media 0 as removed.
            UI<RadioButton>("noSD").Checked = true;
            Assert.True(TestEnv.WaitFor(() => FSCalls.fsMediaIsInserted(0) == FS_ERR.F_ERR_CARDREMOVED));
            Assert.Equal("0", lib.GetSetting("SelectedSD"));

            // The modify dialog is driven through its handlers: SetFile loads the image,
            // writeProtect is ticked, and the OK handler writes the flag into the file, where
            // ffs_media_validate reads it back.
            using (var dlg = new ModifyDiskDialog())
            {
                TestEnv.Call(dlg, "SetFile", card);
                TestEnv.Field<CheckBox>(dlg, "writeProtect").Checked = true;
                TestEnv.Call(dlg, "ok_Click", null, EventArgs.Empty);
                Assert.Equal(card, dlg.FileName);
            }
            Assert.Equal(FS_ERR.F_NO_ERROR, FSCalls.ffs_media_validate(card, out int sector, out bool wp));
            Assert.True(wp);
            // Remounting keeps the CARD.TXT written earlier, and the medium is read-only: creating
            // a folder and formatting both fail with a write-protect error.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.MountSDCard(card));
            Assert.Equal(new[] { "CARD.TXT" }, Refresh(0).Files.Select(f => f.Name));
            Assert.True(lib.GetDir(0).ReadOnly);
            Assert.Equal(FS_ERR.F_ERR_WRITEPROTECT, lib.CreateDir(@"A:\NEW"));
            Assert.Equal(FS_ERR.F_ERR_WRITEPROTECT, lib.QuickFormat(0));
        }

        [Fact]
        public void TheWindowIsDisabledWhileStoppedAndTheInternalDriveKeepsItsFiles()
        {
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.ImportFile(1, @"B:\KEEP.TXT", HostFile("keep.txt", 8)));
            Assert.True(UI<ComboBox>("driveList").Enabled && UI<Panel>("refreshPanel").Enabled);
            // Stopping disables the drive list, the refresh panel and the file list. After Start
            // they are enabled again, and KEEP.TXT on B: has survived the firmware restart.
            Stop();
            Assert.False(UI<ComboBox>("driveList").Enabled || UI<Panel>("refreshPanel").Enabled || UI<DataGridView>("fileList").Enabled);
            Start();
            Assert.True(UI<ComboBox>("driveList").Enabled && UI<Panel>("refreshPanel").Enabled);
            Assert.Equal(new[] { "KEEP.TXT" }, Refresh(1).Files.Select(f => f.Name));
        }

        [Fact]
        public void ACardFileWhoseDateIsOutOfRangeIsListed()
        {
            // A card image in the stand-in's format holding A.TXT, dated in the year 11476.
            var image = new List<byte>(System.Text.Encoding.ASCII.GetBytes("SDIMAGE1"));
            image.AddRange(new byte[8]);
            image.AddRange(BitConverter.GetBytes(1L << 20));
            image.AddRange(new byte[] { 0, 5 });
            image.AddRange(System.Text.Encoding.ASCII.GetBytes("A.TXT"));
            image.AddRange(BitConverter.GetBytes(300000000000L));
            image.AddRange(BitConverter.GetBytes(0));
            string card = Path.Combine(host, "dated.img");
            File.WriteAllBytes(card, image.ToArray());
            // The image is written straight to disk and mounted without FSCalls.CreateNew; the
            // test holds if mounting succeeds and A.TXT is listed, and the date itself is not
            // checked.
            Assert.Equal(FS_ERR.F_NO_ERROR, lib.MountSDCard(card));
            Assert.Equal(new[] { "A.TXT" }, Refresh(0).Files.Select(f => f.Name));
        }
    }
}
