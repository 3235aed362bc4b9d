/*
 * Gives the user a view onto the DataLogger's log. SetRunning can be called from any thread; it
 * enables the controls and a one-second count refresh only while the device runs. Fetch copies the
 * filter inputs and calls FetchLog on a background thread, and the result comes back through
 * BeginInvoke to ShowEntries. fetchThread also serves as the busy flag: while it is set, the
 * Fetch, Clear and Destroy buttons stay disabled and the count is not refreshed.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Simulator;

namespace DataLogger
{
    /// <summary>
    /// The data logger window: the record count of the device's log, its entries fetched with an
    /// optional tag and time filter on a worker thread, and Clear and Destroy. Usable only while
    /// the firmware runs.
    /// </summary>
    internal class DataForm : GuiBaseForm
    {
        DataLogger lib;
        bool running;
        Thread fetchThread;

        public DataForm(DataLogger lib)
        {
            this.lib = lib;
            InitializeComponent();
            SetRunning(false);
        }

        /// <summary>
        /// Called from any thread.
        /// </summary>
        public void SetRunning(bool run)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Re-posts the same call to the UI thread and returns, so every field and control
                // change below happens there.
                BeginInvoke(new Action<bool>(SetRunning), run);
                return;
            }
            running = run;
            refreshTimer.Enabled = run;
            UpdateButtons();
            if (run)
                ShowCount();
            else
                countLabel.Text = "Records: - (the device is stopped)";
        }

        void UpdateButtons()
        {
            bool idle = fetchThread == null;
            fetchButton.Enabled = clearButton.Enabled = destroyButton.Enabled = running && idle;
            // Cancel stays enabled while a fetch is under way, even if the device has stopped in
            // the meantime.
            cancelButton.Enabled = !idle;
        }

        void ShowCount()
        {
            int cur, max;
            // When the count can't be read, the label keeps its previous text.
            if (running && fetchThread == null && lib.FetchRecordNum(out cur, out max))
                countLabel.Text = string.Format("Records: {0} of {1}", cur, max);
        }

        void Fetch()
        {
            // The filter values are read here on the UI thread because the worker must not touch
            // the controls.
            bool byTag = tagCheck.Checked, byTime = timeCheck.Checked;
            // tagBox is limited to the sbyte range, so the cast keeps its value.
            sbyte tag = (sbyte)tagBox.Value;
            DateTime start = startPicker.Value, end = endPicker.Value;
            status.Text = "Fetching...";
            fetchThread = new Thread(() =>
            {
                int cols;
                DataLogger.LogEntry[] entries = lib.FetchLog(byTag, tag, byTime, start, end, out cols);
                if (!IsDisposed)
                    BeginInvoke(new Action(() => ShowEntries(entries, cols)));
            });
            fetchThread.IsBackground = true;
            fetchThread.Start();
            UpdateButtons();
        }

        void ShowEntries(DataLogger.LogEntry[] entries, int cols)
        {
            // Cleared before UpdateButtons and ShowCount, which both check it.
            fetchThread = null;
            UpdateButtons();
            ShowCount();
            grid.DataSource = entries;
            if (entries == null)
            {
                status.Text = "The start of the time range must be before its end";
                return;
            }
            // Only the first cols value columns are shown: cols=3 shows V1 to V3 and hides V4 to
            // V8.
            for (int i = 0; i < valueColumns.Length; i++)
                valueColumns[i].Visible = i < cols;
            status.Text = entries.Length + " entries";
        }

        void Clear(bool destroy)
        {
            bool done = destroy ? lib.DestroyLog() : lib.ClearLog();
            if (done)
                grid.DataSource = null;
            status.Text = done ? (destroy ? "Log destroyed" : "Log cleared") : "The device refused";
            ShowCount();
        }

        #region Layout
        Label countLabel, status;
        CheckBox tagCheck, timeCheck;
        NumericUpDown tagBox;
        DateTimePicker startPicker, endPicker;
        Button fetchButton, cancelButton, clearButton, destroyButton;
        DataGridView grid;
        DataGridViewTextBoxColumn[] valueColumns = new DataGridViewTextBoxColumn[8];
        System.Windows.Forms.Timer refreshTimer;

        static DataGridViewTextBoxColumn Column(string property, string format = null)
        {
            // DataPropertyName binds the column to the LogEntry property of the same name, and
            // with AutoGenerateColumns off only these columns appear.
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = property, Width = 70 };
            col.DefaultCellStyle.Format = format;
            return col;
        }

        static Button NewButton(string text, EventHandler click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        private void InitializeComponent()
        {
            countLabel = new Label { AutoSize = true, Margin = new Padding(3, 6, 20, 3) };
            tagCheck = new CheckBox { Text = "Tag", AutoSize = true };
            tagBox = new NumericUpDown { Minimum = sbyte.MinValue, Maximum = sbyte.MaxValue, Width = 50 };
            timeCheck = new CheckBox { Text = "From", AutoSize = true };
            startPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 150, Value = DateTime.Today };
            endPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 150, Value = DateTime.Today.AddDays(1) };
            fetchButton = NewButton("Fetch", (s, e) => Fetch());
            cancelButton = NewButton("Cancel", (s, e) => lib.CancelFetch());
            clearButton = NewButton("Clear", (s, e) => Clear(false));
            destroyButton = NewButton("Destroy", (s, e) => Clear(true));

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { countLabel, clearButton, destroyButton });
            top.SetFlowBreak(destroyButton, true);
            top.Controls.AddRange(new Control[] { tagCheck, tagBox, timeCheck, startPicker, new Label { Text = "to", AutoSize = true, Margin = new Padding(3, 6, 3, 3) }, endPicker, fetchButton, cancelButton });

            grid = new DataGridView
            {
                Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, RowHeadersVisible = false,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false
            };
            grid.Columns.Add(Column("Date", "yyyy-MM-dd"));
            grid.Columns.Add(Column("Time"));
            grid.Columns.Add(Column("Tag"));
            for (int i = 0; i < valueColumns.Length; i++)
            {
                valueColumns[i] = Column("V" + (i + 1));
                grid.Columns.Add(valueColumns[i]);
            }
            status = new Label { Dock = DockStyle.Bottom, Height = 22 };
            refreshTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            Disposed += (s, e) => refreshTimer.Dispose();
            refreshTimer.Tick += (s, e) => ShowCount();

            Controls.Add(grid);
            Controls.Add(top);
            Controls.Add(status);
            ClientSize = new Size(680, 400);
            Text = "Data logger";
        }
        #endregion
    }
}
