/*
 * Hosts memory tabs in a tab control whose last page, "+", is never a memory view: selecting it
 * inserts a new MemoryControl tab after the last selected one. The timer refreshes only the
 * selected tab once a second, and only while running and visible; when stopped, the running flag
 * also makes the selected tab read-only. Right-click offers close and add, middle-click closes,
 * and the last remaining memory tab cannot be closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MemoryIO
{
    internal partial class MemForm : Simulator.GuiBaseForm
    {
        /// <summary>
        /// Passed on to every tab created here, which reads and writes through it.
        /// </summary>
        public MIO MemIO;

        private List<MemoryControl> memControls = new List<MemoryControl>();

        private bool running = false;

        public MemForm(MemIO mem)
        {
            this.MemIO = mem;
            this.InitializeComponent();
            // call AddTab
            if (tabControl1.Handle != IntPtr.Zero)
            {
                // With only the "+" page present this inserts at index 0, showing indices 1 to 16.
                AddTab(1, -1);
                tabControl1.SelectedIndex = 0;
            }
        }

        public void SetRunning(bool running)
        {
            this.running = running;
            timer1.Enabled = running && Visible;
            // Only the selected tab is switched here; other tabs take the state when they are
            // selected.
            SetReadOnly(!running);
        }

        private void SetReadOnly(bool ro)
        {
            if (tabControl1.SelectedTab is MemoryControl)
            {
                MemoryControl mc = (MemoryControl)tabControl1.SelectedTab;
                mc.ReadOnly = ro;
            }
        }

        /// <summary>
        /// Index of the last selected page other than "+", or -1 before any.
        /// </summary>
        private int oldTab = -1;

        private void AddTab(int startAddr, int nextToIndex)
        {
            int tabIdx;
            int newAddr;

            var memCtl = new MemoryControl();
            memCtl.MemIO = MemIO;
            memControls.Add(memCtl);

            if (nextToIndex < 0)
            {
                tabIdx = tabControl1.TabCount - 1;
                newAddr = startAddr;
            }
            else
            {
                tabIdx = nextToIndex + 1;
                // A start below 1 means continue after the tab at oldTab: after a tab showing 17 -
                // 32 the new one starts at 33, and anything past the end is clamped by StartValue
                // to 4081.
                if (startAddr < 1 && tabControl1.TabPages[oldTab] is MemoryControl)
                {
                    newAddr = ((MemoryControl)tabControl1.TabPages[oldTab]).StartValue + MemoryControl.SHOWN_ENTRIES;
                }
                else
                {
                    newAddr = startAddr;
                }
            }
            memCtl.StartValue = newAddr;

            tabControl1.TabPages.Insert(tabIdx, memCtl);
            // Mono keeps the selected index on an insert, where Windows moves it with the page it
            // was on: that page is hidden and the new page is selected from none.
            if (tabControl1.SelectedIndex == tabIdx)
            {
                tabControl1.TabPages[tabIdx + 1].Hide();
                tabControl1.SelectedIndex = -1;
            }
            // This raises SelectedIndexChanged, which records the new tab in oldTab and refreshes
            // it.
            tabControl1.SelectedIndex = tabIdx;
        }

        private void CloseTab(TabPage page)
        {
            TabPage keep = tabControl1.SelectedTab;
            tabControl1.TabPages.Remove(page);
            if (page is MemoryControl)
            {
                memControls.Remove((MemoryControl)page);
            }
            // Windows keeps the selected page, or selects the first page when the selected one is
            // closed; Mono keeps the selected index. That page is selected again from none.
            if (keep == page) keep = tabControl1.TabPages[0];
            // Forcing -1 makes the next assignment a real change, so the handler runs and oldTab
            // gets the kept page's index after removal shifted later pages.
            tabControl1.SelectedIndex = -1;
            tabControl1.SelectedTab = keep;
            page.Dispose();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Inserts never go after "+", so it stays last and selecting it means add a tab; the
            // selection inside AddTab re-enters this handler for the new tab.
            if (tabControl1.SelectedIndex == tabControl1.TabPages.Count -1)
            {
                AddTab(-1, oldTab);
            }
            else
            {
                oldTab = tabControl1.SelectedIndex;
            }
            
            if (tabControl1.SelectedTab is MemoryControl)
            {
                MemoryControl mc = (MemoryControl)tabControl1.SelectedTab;
                // Tabs get the running state here because SetRunning only reaches the selected
                // tab.
                mc.ReadOnly = !running;
                mc.UpdateValues();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab is MemoryControl)
            {
                MemoryControl mc = (MemoryControl)tabControl1.SelectedTab;
                mc.UpdateValues();
            }
        }

        /// <summary>
        /// Returns the index of the tab header under the pointer, or -1 when no header contains it.
        /// </summary>
        private int GetTabFromMouse(MouseEventArgs e)
        {
            for (int i = 0; i < tabControl1.TabCount; ++i)
            {
                Rectangle r = tabControl1.GetTabRect(i);
                if (r.Contains(e.Location))
                {
                    return i;
                }
            }
            return -1;
        }
        private void tabControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                int tabIndex = GetTabFromMouse(e);
                // The "+" page gets no menu; Close is disabled at TabCount 2, which leaves one
                // memory tab.
                if (tabIndex >= 0 && tabIndex < tabControl1.TabCount - 1)
                {
                    closeTabToolStripMenuItem.Enabled = tabControl1.TabCount > 2;
                    TabPage page = tabControl1.TabPages[tabIndex];
                    // The clicked page is kept in Tag for the Close handler.
                    contextMenuStrip1.Tag = page;
                    contextMenuStrip1.Show(tabControl1, e.Location);
                }
            }
        }

        private void closeTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TabPage page = (TabPage)contextMenuStrip1.Tag;
            if (tabControl1.TabCount > 2)
            {
                CloseTab(page);
            }
        }

        private void tabControl1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                int tabIndex = GetTabFromMouse(e);
                if (tabIndex >= 0 && tabIndex < tabControl1.TabCount - 1)
                {
                    if (tabControl1.TabCount > 2)
                    {
                        CloseTab(tabControl1.TabPages[tabIndex]);
                    }
                }
            }
        }

        private void addTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Adds after oldTab, the last selected tab rather than the clicked one, continuing
            // after its shown range.
            if (oldTab >= 0 && tabControl1.TabPages[oldTab] is MemoryControl)
            {
                AddTab(((MemoryControl)tabControl1.TabPages[oldTab]).StartValue + MemoryControl.SHOWN_ENTRIES, oldTab);
            }
            else
            {
                AddTab(-1, oldTab);
            }
        }

        private void MemForm_VisibleChanged(object sender, EventArgs e)
        {
            // Stops refreshing while hidden and resumes on show if running.
            timer1.Enabled = running && Visible;
        }
    }
}
