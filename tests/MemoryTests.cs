using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MemoryIO;
using Simulator;
using Xunit;

namespace Tests
{
    public class MemoryTests
    {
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
            box.Modified = true;
            TestEnv.Call(entry, "valueBox_KeyDown", box, new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void MemoryWindowWritesACellReadsItBackAndIsReadOnlyWhenStopped()
        {
            var manager = NewManager();
            var mem = new MemIO();
            mem.InitLibrary(1, new Dictionary<string, string>(), manager);
            mem.run_library();
            var tabs = TestEnv.Field<TabControl>(TestEnv.Field<MemForm>(mem, "form"), "tabControl1");
            var page = (MemoryControl)tabs.SelectedTab;
            Assert.Equal("1 - 16", page.Text);
            var entries = TestEnv.Field<MemoryEntry[]>(page, "memoryEntries");

            Type(entries[2], "-7");
            entries[2].Value = 0;
            page.UpdateValues();
            Assert.Equal(-7, entries[2].Value);
            Assert.False(page.ReadOnly);

            // "+" adds the next 16 cells; the last cell is 4096.
            tabs.SelectedIndex = tabs.TabCount - 1;
            var next = (MemoryControl)tabs.SelectedTab;
            Assert.Equal("17 - 32", next.Text);
            Assert.Equal(0, mem.Write(4096, 0xFFFFFFFF));
            next.StartValue = 4081;
            next.UpdateValues();
            Assert.Equal(-1, TestEnv.Field<MemoryEntry[]>(next, "memoryEntries")[15].Value);

            manager.OnLibraryEvent(LibraryEvents.STOP, 0);
            Assert.True(next.ReadOnly);
            mem.StopLibrary();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void ACellRaisesValueChangedOnlyForANewNumberTheUserEnters()
        {
            var entry = new MemoryEntry();
            int raised = 0;
            entry.ValueChanged += (s, e) => raised++;
            entry.Value = 5;
            Type(entry, "5");
            Type(entry, "x");
            Assert.Equal(0, raised);
            Assert.Equal("5", TestEnv.Field<TextBox>(entry, "valueBox").Text);
            Type(entry, "4294967295");
            Assert.Equal(1, raised);
            Assert.Equal(-1, entry.Value);
        }
    }
}
