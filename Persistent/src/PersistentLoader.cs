using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using PersistentData;
using ControlLibrary;

namespace Persistent
{
    /// <summary>
    /// Main loader control for persistent memory.
    /// </summary>
    internal partial class PersistentLoader : UserControl
    {
        public delegate void EntryChangedDelegate(PersistentEntry entry);

        /// <summary>
        /// Internal memory type.
        /// </summary>
        private MemoryType memoryType;

        /// <summary>
        /// Gets or sets the type of the memory.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public MemoryType Type
        {
            get { return memoryType; }
            set { memoryType = value; }
        }

        /// <summary>
        /// Gets or sets the indexed range of memory.
        /// </summary>
        /// <value>
        /// The maximum range.
        /// </value>
        public uint MaxRange
        {
            get { return _maxRange; }
            set
            {
                _maxRange = value;
                // Threadsafe call to UpdateRange
                if (InvokeRequired)
                {
                    // UpdateRange touches controls and replaces dt and data, so it must run on the
                    // UI thread.
                    Invoke(new Action(UpdateRange));
                }
                else
                {
                    UpdateRange();
                }
            }
        }

        /// <summary>
        /// Updates <see cref="MaxRange" />.
        /// </summary>
        private void UpdateRange()
        {
            modifyText.MaxIndex = (int)_maxRange;
            modifyBin.MaxIndex = (int)_maxRange;
            UpdateGrid();
            // A range of 0 leaves nothing to show. The grid and buttons are disabled, and the
            // create handlers return early.
            dataGridView1.Enabled = _maxRange != 0;
            eraseButton.Enabled = _maxRange != 0;
            fetchButton.Enabled = _maxRange != 0;
        }

        /// <summary>
        /// Binding source for the console's data
        /// </summary>
        private BindingSource bindingSource = new BindingSource();


        /// <summary>
        /// Null whenever no update thread is running.
        /// </summary>
        private Thread updThread = null;

        /// <summary>
        /// Stored indexed range of memory.
        /// </summary>
        private uint _maxRange = 5;

        /// <summary>
        /// Loop condition of UpdateThread. Clearing it through AutoUpdate ends the thread.
        /// </summary>
        private bool autoUpdate = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentLoader"/> class.
        /// </summary>
        public PersistentLoader()
        {
            modifyText = new ModifyText();
            modifyBin = new ModifyBinary();
            InitializeComponent();
            // Under Mono the auto-sized button panel takes no height from its anchored buttons.
            panel1.MinimumSize = new System.Drawing.Size(0, panel2.Bottom + panel2.Top);
            // Rows whose Contents is null are hidden. Set before the first UpdateGrid so unfetched
            // and erased entries never show.
            bindingSource.Filter = "[Contents] IS NOT Null";
            UpdateGrid();
        }

        /// <summary>
        /// Rebuilds the data table and the cached entries for the indexed range.
        /// </summary>
        private void UpdateGrid()
        {
            // Rebuilds everything for indices 1.._maxRange, e.g. _maxRange 5 gives rows Num 1..5
            // and data[0..4]. All Contents start null, so every row is hidden until entries
            // arrive.
            dt = new DataTable();
            dt.Columns.Add("Num", typeof(uint));
            dt.Columns.Add("Contents", typeof(string));
            data = new PersistentEntry[_maxRange];
            for (int i = 0; i < _maxRange; i++)
            {
                data[i] = new PersistentEntry();
                data[i].index = (uint)(i + 1);
                dt.Rows.Add(new object[] { (uint)(i + 1), null });
            }
            bindingSource.DataSource = dt;
            if (bindingSource.DataSource != null)
            {
                dataGridView1.DataSource = bindingSource;
                SetColumns();
            }
        }

        private void SetColumns()
        {
            // Grid columns exist only after binding has generated them. Column 0 is Num and
            // column 1 is Contents.
            if (dataGridView1.Columns.Count >= 2)
            {
                dataGridView1.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridView1.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
                dataGridView1.Columns[0].Frozen = true;
                dataGridView1.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dataGridView1.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this console is automatically updated on the fly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this console is automatically updated; otherwise, <c>false</c>.
        /// </value>
        public bool AutoUpdate
        {
            get { return autoUpdate; }
            set
            {
                if (value != autoUpdate)
                {
                    autoUpdate = value;
                    if (value)
                    {
                        updThread = new Thread(UpdateThread);
                        updThread.Name = "PersistentUpdateThread";
                        updThread.Start();
                    }
                    else
                    {
                        if (updThread != null)
                        {
                            lock (updateQueueLock)
                            {
                                // Wakes the worker at once so it sees autoUpdate == false instead
                                // of sleeping out its 2000 ms wait. autoUpdate must be cleared
                                // before this pulse.
                                Monitor.PulseAll(updateQueueLock);
                            }
                            // The worker may be blocked in Invoke waiting for the UI thread.
                            // Pumping messages here lets that call finish, where a plain Join on
                            // the UI thread could wait forever.
                            while (updThread.IsAlive)
                            {
                                Application.DoEvents();
                            }
                            updThread.Join(2000);
                            updThread = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when <see cref="fetchButton"/> is clicked.  Invokes <see cref="FetchAll"/>.
        /// </summary>
        private void fetchButton_Click(object sender, EventArgs e)
        {
            FetchAll(true);
        }

        /// <summary>
        /// Fetches the entire indexed range and updates <see cref="data"/> and the users.
        /// </summary>
        /// <param name="uiThread">if set to <c>true</c> this function is being called from the UI thread.</param>
        private void FetchAll(bool uiThread)
        {
            // Reads indices 1.._maxRange. A null result leaves the grid unchanged.
            PersistentEntry[] entries = PersistentMem.ReadMemory(uiThread, Type, 1, _maxRange);
            if (entries != null)
            {
                UpdateEntries(entries);
            }
        }

        /// <summary>
        /// Delegate that defines the invoke call for <see cref="UpdateEntries"/>
        /// </summary>
        /// <param name="entries"></param>
        private delegate void UpdateEntriesDelegate(PersistentEntry[] entries);

        /// <summary>
        /// Update <see cref="data"/> and users with the new entry information.
        /// </summary>
        /// <param name="entries">Array of entries that are to be updated</param>
        private void UpdateEntries(PersistentEntry[] entries)
        {
            if (InvokeRequired)
            {
                // The update is posted asynchronously, so Fetch() can return before the grid shows
                // the fetched entries.
                BeginInvoke(new UpdateEntriesDelegate(UpdateEntries), new object[] { entries });
            }
            else
            {
                if (entries != null)
                {
                    bindingSource.RaiseListChangedEvents = false;
                    foreach (PersistentEntry pe in entries)
                    {
                        // dt.Rows is not filtered, so row index - 1 always belongs to entry index,
                        // even while the binding filter hides empty rows.
                        dt.Rows[(int)(pe.index - 1)][1] = pe.Contents;
                        data[pe.index - 1] = pe;
                    }
                    bindingSource.RaiseListChangedEvents = true;
                    bindingSource.ResetBindings(false);
                    CheckColWidth();
                }
            }
        }

        /// <summary>
        /// Fetches all entries in the persistent memory
        /// </summary>
        public void Fetch()
        {
            FetchAll(false);
        }

        /// <summary>
        /// Invoked when <see cref="eraseButton" /> is clicked.  Confirms erase request with the user
        /// then invokes <see cref="PersistentAccess.EraseMemory" />.  Invokes <see cref="UpdateGrid" /> if
        /// the memory was erased successfully.
        /// </summary>
        private void eraseButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure that you want to erase all entries?", "Erase entries",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Erases indices 1.._maxRange. On success the grid is rebuilt with empty rows,
                // which the filter hides.
                if (PersistentMem.EraseMemory(true, Type, 1, _maxRange))
                {
                    UpdateGrid();
                }
            }
        }

        /// <summary>
        /// Invoked when a cell context menu is needed.
        /// </summary>
        private void dataGridView1_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
        {
            Console.WriteLine("Context: {0}, row {1}", sender, e.RowIndex);
            if (e.RowIndex < 0) return; // only rows context menus
            e.ContextMenuStrip = rowContext;
        }

        /// <summary>
        /// Invoked when <see cref="modifyToolStripMenuItem"/> is clicked in the data grid context menu.
        /// </summary>
        private void modifyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1) return; // Only modify one at a time
            // Num holds the entry index, so minus 1 gives its slot in data. The unboxing cast
            // relies on the Num column being typed uint.
            uint i = (uint)dataGridView1.SelectedRows[0].Cells[0].Value - 1;
            PersistentEntry pe = data[i];
            if (pe == null) // Row has no data!!!
            {
            }
            else if (pe.type == PersistentEntryType.TEXT)
            {
                ModifyTextEntry(pe);
            }
            else if (pe.type == PersistentEntryType.BINARY)
            {
                ModifyBinEntry(pe);
            }
        }

        /// <summary>
        /// Modifies the entry.
        /// </summary>
        /// <param name="pe">The entry to be modified.</param>
        private void ModifyTextEntry(PersistentEntry pe)
        {
            // Text entries are converted with the system default ANSI code page in both
            // directions.
            modifyText.Value = Encoding.Default.GetString(pe.data);
            modifyText.Index = (int)pe.index;

            if (modifyText.ShowDialog(FindForm()) == DialogResult.OK)
            {
                byte[] data = Encoding.Default.GetBytes(modifyText.Value);
                pe.len = (byte)data.Length;
                pe.data = data;
                pe.DataChanged();
                // The grid is only refreshed if the device write reports success.
                if (PersistentMem.WriteMemory(true, Type, pe.index, 1, new PersistentEntry[] { pe }))
                {
                    EntryChanged(pe);
                }
            }
        }

        private void ModifyBinEntry(PersistentEntry pe)
        {
            modifyBin.SetData(pe.data, pe.len);
            modifyBin.Index = (int)pe.index;

            if (modifyBin.ShowDialog(FindForm()) == DialogResult.OK)
            {
                pe.len = modifyBin.DataSize;
                pe.data = modifyBin.GetData();
                pe.DataChanged();
                if (PersistentMem.WriteMemory(true, Type, pe.index, 1, new PersistentEntry[] { pe }))
                {
                    EntryChanged(pe);
                }
            }
        }

        private void CreateTextEntry()
        {
            modifyText.Value = "";
            modifyText.Index = -1;  // Trigger index editability

            if (modifyText.ShowDialog(FindForm()) == DialogResult.OK)
            {
                PersistentEntry pe = new PersistentEntry();
                pe.type = PersistentEntryType.TEXT;
                // With Index set to -1 the dialog lets the user pick the index. The chosen value
                // is read back here, and EntryChanged ignores it if it is outside 1..MaxRange.
                pe.index = (uint)modifyText.Index;
                byte[] dat = Encoding.Default.GetBytes(modifyText.Value);
                pe.len = (byte)dat.Length;
                pe.data = dat;
                pe.DataChanged();
                if (PersistentMem.WriteMemory(true, Type, pe.index, 1, new PersistentEntry[] { pe }))
                {
                    EntryChanged(pe);
                }
            }
        }

        private void CreateBinEntry()
        {
            // New binary entries open with a data size of 1 and no data.
            modifyBin.SetData(null, 1);
            modifyBin.Index = -1;

            if (modifyBin.ShowDialog(FindForm()) == DialogResult.OK)
            {
                PersistentEntry pe = new PersistentEntry();
                pe.type = PersistentEntryType.BINARY;
                pe.index = (uint)modifyBin.Index;
                pe.len = modifyBin.DataSize;
                pe.data = modifyBin.GetData();
                pe.DataChanged();
                if (PersistentMem.WriteMemory(true, Type, pe.index, 1, new PersistentEntry[] { pe }))
                {
                    EntryChanged(pe);
                }
            }
        }

        private void createNewTextEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_maxRange == 0) return; // Dirty hack to avoid contextmenu
            CreateTextEntry();
        }

        private void createBinaryEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_maxRange == 0) return; // Dirty hack to avoid contextmenu
            CreateBinEntry();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1) return; // Only modify one at a time

            uint i = (uint)dataGridView1.SelectedRows[0].Cells[0].Value - 1;
            PersistentEntry pe = data[i];
            if (MessageBox.Show("Are you sure that you want to delete the selected entry?", "Delete entry",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DeleteRow(pe);
            }
        }

        private void DeleteRow(PersistentEntry pe)
        {
            if (PersistentMem.EraseMemory(true, Type, pe.index, 1))
            {
                // Only the cached length is cleared. The row is then refreshed through
                // EntryChanged.
                pe.len = 0;
                EntryChanged(pe);
            }
        }

        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex != -1 && e.RowIndex != -1 && e.Button == MouseButtons.Right)
            {
                DataGridViewCell clickedCell = (sender as DataGridView)[e.ColumnIndex, e.RowIndex];

                // Check if the row of the cell clicked on is already selected.
                if (!clickedCell.Selected)
                {
                    // only do this if the cell is not already selected.
                    clickedCell.DataGridView.ClearSelection();
                    clickedCell.DataGridView.CurrentCell = clickedCell;
                    clickedCell.Selected = true;
                }
            }
        }

        private void dataGridView1_RowContextMenuStripNeeded(object sender, DataGridViewRowContextMenuStripNeededEventArgs e)
        {
            Console.WriteLine("Context!");
        }

        private Queue<PersistentEntry> queuedUpdates = new Queue<PersistentEntry>();
        object updateQueueLock = new object();

        /// <summary>
        /// Background loop that moves queued entries onto the UI thread in batches. It runs only
        /// while autoUpdate is true. The 2000 ms wait timeout lets the loop recheck autoUpdate even
        /// when nothing pulses the lock.
        /// </summary>
        private void UpdateThread()
        {
            Queue<PersistentEntry> q = null;

            while (autoUpdate)
            {
                lock (updateQueueLock)
                {
                    Monitor.Wait(updateQueueLock, 2000);

                    if (queuedUpdates.Count > 0)
                    {
                        // The whole queue is swapped out under the lock, and the old one is
                        // drained outside it. Producers in EntryChanged can keep enqueueing into
                        // the fresh queue while the UI thread applies this batch.
                        q = queuedUpdates;
                        queuedUpdates = new Queue<PersistentEntry>();
                    }
                    else
                    {
                        q = null;
                    }
                }

                if (q != null && autoUpdate)
                {
                    if (!IsDisposed)
                    {
                        try
                        {
                            // Invoke is synchronous, so the next batch is not taken until the UI
                            // thread has applied this one. If the control is disposed between the
                            // IsDisposed check and the call, the exception is swallowed and the
                            // loop ends once autoUpdate is false.
                            Invoke(new UpdateQueueDelegate(UpdateQueue), new object[] { q });
                        }
                        catch (ObjectDisposedException)
                        {
                            // Ignore this shutdown error
                        }
                    }
                }
            }
        }

        private delegate void UpdateQueueDelegate(Queue<PersistentEntry> queue);
        private void UpdateQueue(Queue<PersistentEntry> queue)
        {
            // Batches larger than 20 suppress per-row list notifications and rebind once at the
            // end. Smaller batches notify row by row.
            if (queue.Count > 20)
            {
                bindingSource.RaiseListChangedEvents = false;
            }
            // Stops applying as soon as AutoUpdate is turned off. The rest of this batch is
            // discarded with the queue.
            while (queue.Count > 0 && autoUpdate)
            {
                PersistentEntry p = queue.Dequeue();
                UpdateEntry(p, true);
            }
            // This is true only if notifications were suppressed above, so ResetBindings runs once
            // per large batch.
            if (!bindingSource.RaiseListChangedEvents)
            {
                bindingSource.RaiseListChangedEvents = true;
                bindingSource.ResetBindings(false);
            }
            CheckColWidth();
        }

        /// <summary>
        /// When batch is true the column width check is skipped. UpdateQueue runs it once after the
        /// whole batch.
        /// </summary>
        private void UpdateEntry(PersistentEntry pe, bool batch = false)
        {
            int i = (int)pe.index - 1;
            dt.Rows[i][1] = pe.Contents;
            data[i] = pe;

            if (!batch) CheckColWidth();
        }

        private void CheckColWidth()
        {
            if (dataGridView1.ColumnCount < 2) return;
            DataGridViewColumn c = dataGridView1.Columns[1];

            // Switches the contents column between Fill and DisplayedCells. DisplayedCells is used
            // once its preferred width exceeds the space left beside the Num column, so the grid
            // can scroll horizontally. For example, a 553 px grid with a 40 px Num column and a 0
            // px divider switches above 513 px.
            if (c.GetPreferredWidth(DataGridViewAutoSizeColumnMode.DisplayedCells, true) > dataGridView1.Width - c.DividerWidth - dataGridView1.Columns[0].Width)
            {
                // FillContent mirrors the current mode, so AutoSizeMode is only assigned on a
                // change.
                if (FillContent)
                {
                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                    FillContent = false;
                }
            }
            else
            {
                if (!FillContent)
                {
                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    FillContent = true;
                }
            }
        }

        public void EntryChanged(PersistentEntry entry)
        {
            // Indices outside 1..MaxRange are dropped, because index - 1 addresses dt.Rows and
            // data directly.
            if (entry.index < 1 || entry.index > MaxRange) return;

            // Off the UI thread, entries are only queued. They reach the grid when UpdateThread
            // runs, and stay queued while AutoUpdate is off.
            if (InvokeRequired)
            {
                lock (updateQueueLock)
                {
                    queuedUpdates.Enqueue(entry);
                    Monitor.PulseAll(updateQueueLock);
                }
            }
            else
                UpdateEntry(entry);
        }

        private void dataGridView1_Resize(object sender, EventArgs e)
        {
            CheckColWidth();
        }

        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Mono makes the columns again when the grid is first shown, without their modes.
            if (dataGridView1.Columns.Count >= 2 && dataGridView1.Columns[1].AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet)
            {
                SetColumns();
                FillContent = true;
            }
            CheckColWidth();
        }

        /// <summary>
        /// True while the contents column is in Fill mode.
        /// </summary>
        private bool FillContent = true;

        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView1.SelectedRows.Count != 1) return; // Only modify one at a time
            uint i = (uint)dataGridView1.SelectedRows[0].Cells[0].Value - 1;
            PersistentEntry pe = data[i];
            if (pe == null) // Row has no data!!!
            {
            }
            else if (pe.type == PersistentEntryType.TEXT)
            {
                ModifyTextEntry(pe);
            }
            else if (pe.type == PersistentEntryType.BINARY)
            {
                ModifyBinEntry(pe);
            }
        }

        /// <summary>
        /// Stuff to be done when Enabled status changes.
        /// </summary>
        private void PersistentLoader_EnabledChanged(object sender, EventArgs e)
        {
            fetchButton.Enabled = Enabled;
            eraseButton.Enabled = Enabled;
            dataGridView1.Enabled = Enabled;
            // Disabling the control ends the update thread, which may pump messages while it
            // waits. Enabling starts a new thread.
            AutoUpdate = Enabled; // shuts down update thread presently
        }

    }
}
