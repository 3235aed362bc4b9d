/*
 * Runs the memory window and the persistent memory library against the firmware library loaded
 * through a host LibraryManager, and checks what each one writes, reads back and shows. Most tests
 * drive the WinForms controls through their private fields and handlers, using TestEnv.Field and
 * TestEnv.Call, so that typing, key presses and tab changes act as they would for a user. A test
 * that loads the firmware ends by stopping its library and then calling Common.UnloadSingleLib, in
 * that order. Each persistent test passes its own device serial, so the memory files it saves stay
 * apart from those of the other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MemoryIO;
using Persistent;
using PersistentData;
using Simulator;
using Xunit;

namespace Tests
{
    public class MemoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the test environment is set up again
        /// before each one.
        /// </summary>
        public MemoryTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// The host's library manager, with the firmware stand-in of the tests' folder loaded.
        /// </summary>
        private static LibraryManager NewManager()
        {
            var manager = new LibraryManager();
            TestEnv.Init();
            // The assertion fails the test at once if the firmware library can't be loaded, rather
            // than letting a later call fail.
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            return manager;
        }

        /// <summary>
        /// What the user does in a cell: types the text and presses Enter.
        /// </summary>
        private static void Type(MemoryEntry entry, string text)
        {
            var box = TestEnv.Field<TextBox>(entry, "valueBox");
            box.Text = text;
            // Set after Text, so the box counts as edited the way typing would leave it.
            box.Modified = true;
            // The Enter handler is called directly, with the box as its sender, in the same way
            // the key event would call it.
            TestEnv.Call(entry, "valueBox_KeyDown", box, new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void MemoryWindowWritesACellReadsItBackAndIsReadOnlyWhenStopped()
        {
            var manager = NewManager();
            var mem = new MemIO();
            mem.InitLibrary(1, new Dictionary<string, string>(), manager);
            mem.run_library();
            var form = TestEnv.Field<MemForm>(mem, "form");
            var tabs = TestEnv.Field<TabControl>(form, "tabControl1");
            // The first page covers cells 1 to 16, so entries[2] is cell 3.
            var page = (MemoryControl)tabs.SelectedTab;
            Assert.Equal("1 - 16", page.Text);
            var entries = TestEnv.Field<MemoryEntry[]>(page, "memoryEntries");

            Type(entries[2], "-7");
            // The cell is zeroed only on screen, so the -7 that UpdateValues then shows can only
            // have come back from device memory.
            entries[2].Value = 0;
            page.UpdateValues();
            Assert.Equal(-7, entries[2].Value);
            Assert.False(page.ReadOnly);

            // "+" adds the next 16 cells; the last cell is 4096.
            tabs.SelectedIndex = tabs.TabCount - 1;
            var next = (MemoryControl)tabs.SelectedTab;
            Assert.Equal("17 - 32", next.Text);
            // A return of 0 is what this test expects from a write to the highest cell.
            Assert.Equal(0, mem.Write(4096, 0xFFFFFFFF));
            // With 4081 as the first cell, slot 15 is cell 4081 + 15 = 4096, and 0xFFFFFFFF read
            // as a signed 32-bit value is -1.
            next.StartValue = 4081;
            next.UpdateValues();
            Assert.Equal(-1, TestEnv.Field<MemoryEntry[]>(next, "memoryEntries")[15].Value);
            // Closing the selected page selects the first one.
            TestEnv.Call(form, "CloseTab", next);
            Assert.Same(page, tabs.SelectedTab);

            // The stop event is enough to turn the page read-only, even though the library has not
            // been stopped yet.
            manager.OnLibraryEvent(LibraryEvents.EV_STOP, 0);
            Assert.True(page.ReadOnly);
            mem.StopLibrary();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void ACellRaisesValueChangedOnlyForANewNumberTheUserEnters()
        {
            var entry = new MemoryEntry();
            int raised = 0;
            entry.ValueChanged += (s, e) => raised++;
            // Setting Value in code raises nothing, and typing the same 5 again raises nothing
            // either.
            entry.Value = 5;
            Type(entry, "5");
            // Text that is not a number is refused, and the box goes back to showing the last
            // value.
            Type(entry, "x");
            Assert.Equal(0, raised);
            Assert.Equal("5", TestEnv.Field<TextBox>(entry, "valueBox").Text);
            // 4294967295 is 0xFFFFFFFF, which is accepted and stored as the signed value -1, so it
            // raises the event exactly once.
            Type(entry, "4294967295");
            Assert.Equal(1, raised);
            Assert.Equal(-1, entry.Value);
        }

        /// <summary>
        /// The three persistent memory kinds that the loops below run through.
        /// </summary>
        private static readonly MemoryType[] Types = { MemoryType.FLASH, MemoryType.FRAM, MemoryType.XFLASH };

        /// <summary>
        /// The persistent memory library of a new device, as the host starts it.
        /// </summary>
        private static PersistentManager NewPersistent(LibraryManager manager, uint serial)
        {
            // The profile path must point to the new device before the library starts, because it
            // saves to that path and loads from it.
            Common.SetProfilePath(TestEnv.NewDevice(serial));
            var persistent = new PersistentManager();
            persistent.InitLibrary(1, new Dictionary<string, string>(), manager);
            return persistent;
        }

        private static PersistentEntry Entry(uint index, PersistentEntryType type, byte[] data)
        {
            // len is kept as a byte, so it matches data.Length only for data of up to 255 bytes.
            return new PersistentEntry { index = index, type = type, len = (byte)data.Length, data = data };
        }

        private static string[] Shown(PersistentEntry[] entries)
        {
            // Each entry is printed as its index followed by its own text, for example "2
            // [hello]".
            return entries.Select(e => e.index + " " + e).ToArray();
        }

        [Fact]
        public void PersistentEntriesOfEachKindAreKeptThroughStopAndLoad()
        {
            var manager = NewManager();
            var persistent = NewPersistent(manager, 123999711);
            foreach (MemoryType type in Types)
            {
                uint last = persistent.PersistentSize(type);
                // Each kind gets text at index 2 and binary data at its last index, plus text at
                // index 3 that is erased again, so only 2 and the last index should survive.
                Assert.True(persistent.WriteMemory(false, type, 2, 1, new[] { Entry(2, PersistentEntryType.TEXT, Encoding.ASCII.GetBytes("hello")) }));
                Assert.True(persistent.WriteMemory(false, type, last, 1, new[] { Entry(last, PersistentEntryType.BINARY, new byte[] { 0x0A, 0xFF }) }));
                Assert.True(persistent.WriteMemory(false, type, 3, 1, new[] { Entry(3, PersistentEntryType.TEXT, new byte[] { 0x41 }) }));
                Assert.True(persistent.EraseMemory(false, type, 3, 1));
            }
            // The stop event saves the memory files; three files are checked, one for each kind.
            manager.OnLibraryEvent(LibraryEvents.EV_STOP, 0);
            foreach (string file in new[] { "memory_s.bin", "memory_0.bin", "memory_1.bin" })
            {
                Assert.True(File.Exists(Common.GetProfilePath(file)));
            }

            // Erase All, then the files bring the entries back.
            foreach (MemoryType type in Types)
            {
                // Erasing from 1 to the full size empties the kind, which the next line confirms
                // before the files are loaded back.
                Assert.True(persistent.EraseMemory(false, type, 1, persistent.PersistentSize(type)));
                Assert.Empty(persistent.ReadMemory(false, type, 1, persistent.PersistentSize(type)));
            }
            Assert.True(persistent.Load(Common.GetProfilePath("memory")));
            foreach (MemoryType type in Types)
            {
                uint last = persistent.PersistentSize(type);
                // Binary data is shown as its length followed by its hex bytes, for example "[Len=
                // 2::0A FF ]".
                Assert.Equal(new[] { "2 [hello]", last + " [Len=  2::0A FF ]" }, Shown(persistent.ReadMemory(false, type, 1, last)));
            }
            persistent.StopLibrary();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void PersistentWindowShowsTheEntriesAndTheDialogsTheRangeWhileRunning()
        {
            var manager = NewManager();
            var persistent = NewPersistent(manager, 123999712);
            // The entry is written before the emulation runs, and the window must still show it
            // once running starts.
            Assert.True(persistent.WriteMemory(false, MemoryType.XFLASH, 1000, 1, new[] { Entry(1000, PersistentEntryType.TEXT, Encoding.ASCII.GetBytes("far")) }));
            var form = TestEnv.Field<PersistForm>(persistent, "form");
            var loader = TestEnv.Field<PersistentLoader>(form, "xflashLoader");
            // The loader stays disabled until the emulation runs.
            Assert.False(loader.Enabled);

            manager.OnEmuSetRunning(true);
            // Running enables the loader asynchronously, and sets its range to 1024 for XFLASH,
            // which both edit dialogs share as their highest index.
            Assert.True(TestEnv.WaitFor(() => loader.Enabled && loader.MaxRange == 1024));
            Assert.Equal(1024, TestEnv.Field<ModifyText>(loader, "modifyText").MaxIndex);
            Assert.Equal(1024, TestEnv.Field<ModifyBinary>(loader, "modifyBin").MaxIndex);
            var grid = TestEnv.Field<DataGridView>(loader, "dataGridView1");
            Assert.True(TestEnv.WaitFor(() => grid.Rows.Count == 1));
            Assert.Equal("[far]", grid.Rows[0].Cells[1].Value);
            // Column 1 is expected to fill the remaining width only once the form with this page
            // selected is shown.
            TestEnv.Field<TabControl>(form, "tabControl1").SelectedIndex = 2;
            form.Show();
            Assert.True(TestEnv.WaitFor(() => grid.Columns[1].AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill && grid.Columns[1].Width > 300));

            manager.OnEmuSetRunning(false);
            // Stopping the run disables the loader and also turns off its automatic updates.
            Assert.True(TestEnv.WaitFor(() => !loader.Enabled && !loader.AutoUpdate));
            persistent.StopLibrary();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void EachKindIsNumberedFromOneToItsSizeAndNotificationsFromZero()
        {
            var manager = NewManager();
            var persistent = NewPersistent(manager, 123999713);
            foreach (MemoryType type in Types)
            {
                uint size = persistent.PersistentSize(type);
                Assert.NotNull(persistent.ReadMemory(false, type, size, 1));
                // Indices run from 1 to size: reading at size works, while reading at size + 1
                // gives null.
                Assert.Null(persistent.ReadMemory(false, type, size + 1, 1));
                // Two entries starting at size would reach size + 1, so the whole write is
                // refused.
                Assert.False(persistent.WriteMemory(false, type, size, 2, new[] { Entry(size, PersistentEntryType.TEXT, new byte[] { 0x41 }) }));
            }

            var form = TestEnv.Field<PersistForm>(persistent, "form");
            // The form is set up first, because the notifications below store their results in the
            // data arrays of its loaders.
            form.InitPersist();
            // The three bytes are copied with no terminator, since the length is passed
            // separately; the block is freed once all calls are done.
            IntPtr data = Marshal.AllocHGlobal(3);
            Marshal.Copy(Encoding.ASCII.GetBytes("RUN"), 0, data, 3);
            // Only the third call, with kind 1 and a zero third argument, is accepted (return 0);
            // the first and the second argument changes give 2 and 1.
            Assert.Equal((byte)2, TestEnv.Call(persistent, "persistNotification", 3, 26, 0, data, 3));
            Assert.Equal((byte)1, TestEnv.Call(persistent, "persistNotification", 1, 26, 2, data, 3));
            Assert.Equal((byte)0, TestEnv.Call(persistent, "persistNotification", 1, 26, 0, data, 3));
            Marshal.FreeHGlobal(data);
            var fram = TestEnv.Field<PersistentEntry[]>(TestEnv.Field<PersistentLoader>(form, "framLoader"), "data");
            Assert.Equal("[RUN]", fram[26].Contents);
            // Notifications count from zero, so notification index 26 fills array slot 26, which
            // holds the entry numbered 27.
            Assert.Equal(27u, fram[26].index);
            persistent.StopLibrary();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void BinaryDialogEditsACopyOfTheBytesInItsSize()
        {
            using (var dialog = new ModifyBinary())
            {
                byte[] original = { 1, 2, 3 };
                dialog.SetData(original, 3);
                var hexBox = TestEnv.Field<Be.Windows.Forms.HexBox>(dialog, "hexBox");
                // 'a' and 'F' fill both hex digits of the first byte, making 0xAF. 'x' is not hex
                // and is ignored. '7' then replaces the high digit of 0x02, giving 0x72.
                TestEnv.Call(hexBox, "OnKeyPress", new KeyPressEventArgs('a'));
                TestEnv.Call(hexBox, "OnKeyPress", new KeyPressEventArgs('F'));
                TestEnv.Call(hexBox, "OnKeyPress", new KeyPressEventArgs('x'));
                TestEnv.Call(hexBox, "OnKeyPress", new KeyPressEventArgs('7'));
                // Raising the size to 5 pads the data with two zero bytes.
                TestEnv.Field<NumericUpDown>(dialog, "sizeVal").Value = 5;
                Assert.Equal(5, dialog.DataSize);
                Assert.Equal(new byte[] { 0xAF, 0x72, 3, 0, 0 }, dialog.GetData());
                // The array passed to SetData stays unchanged, which shows that the dialog edits a
                // copy.
                Assert.Equal(new byte[] { 1, 2, 3 }, original);
            }
        }

        [Fact]
        public void AnIndexTypedOutsideTheRangeIsTakenAtTheRangesEndOnSave()
        {
            using (var dialog = new ModifyText())
            {
                dialog.MaxIndex = 10;
                dialog.Index = -1;
                var box = TestEnv.Field<NumericUpDown>(dialog, "indexVal");
                box.Text = "5";
                // An index typed inside the range is read back at once.
                Assert.Equal(5, dialog.Index);
                box.Text = "50";
                TestEnv.Call(dialog, "ModifyText_FormClosing", dialog, new FormClosingEventArgs(CloseReason.None, false));
                // 50 is above MaxIndex, so the closing handler clamps it to 10.
                Assert.Equal(10, dialog.Index);
            }
        }

        /// <summary>
        /// Matches the persistentSaveData export of the firmware library: kind, index, data pointer
        /// and size, using the cdecl convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SaveData(int type, int index, IntPtr data, int size);

        [Fact]
        public void ARecordTheDeviceSavesShowsInThePersistentWindow()
        {
            var manager = NewManager();
            var persistent = NewPersistent(manager, 123999714);
            // The flash is prepared from the profile's memory files before the firmware starts.
            Simulator.flash.FlashPrepare.Init();
            Simulator.flash.FlashPrepare.LoadFlash(Common.GetProfilePath("memory"));
            FWCalls.Init();
            // RtcuStart runs on its own thread; RtcuStop followed by Join below waits for it to
            // return.
            var run = new System.Threading.Thread(() => FWCalls.RtcuStart());
            run.Start();
            manager.OnEmuSetRunning(true);

            IntPtr data = Marshal.AllocHGlobal(3);
            Marshal.Copy(Encoding.ASCII.GetBytes("RUN"), 0, data, 3);
            // The device itself saves kind 1, index 26, which the window shows in the FRAM
            // loader's slot 26 as binary data.
            Common.FindFunction<SaveData>("persistentSaveData")(1, 26, data, 3);
            Marshal.FreeHGlobal(data);
            var fram = TestEnv.Field<PersistentLoader>(TestEnv.Field<PersistForm>(persistent, "form"), "framLoader");
            // The window updates asynchronously, so the test waits for the change.
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<PersistentEntry[]>(fram, "data")[26].Contents == "[Len=  3::52 55 4E ]"));

            FWCalls.RtcuStop();
            run.Join();
            manager.OnEmuSetRunning(false);
            persistent.StopLibrary();
            Common.UnloadSingleLib();
        }
    }
}
