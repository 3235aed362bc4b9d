/*
 * Keeps the packets in a list whose order matches the rows of the ListView, so a selected row
 * index picks its packet directly. Each change rebuilds every column and row (RefreshList) and
 * then saves the list (ListChanged). Every send, whether from the Send button, the plain-text line
 * or the timer, goes through OnSend, which raises SendPacket. The sending flags may be written
 * from other threads. The UI-thread timer reads them and uses a dictionary keyed by packet to hold
 * each periodic packet's next due time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Simulator;

namespace MessageControls
{
    /// <summary>
    /// The list of outgoing packets: the user adds, edits and removes packets and sends the
    /// selected one (SendPacket). Manual sending needs EnableSending(true) unless
    /// ManualSendAlwaysEnabled; while AutoSenderEnabled too, each packet with a period is sent
    /// again every Period x PeriodScale ms. The list is kept in SaveFile.
    /// </summary>
    public class MessageControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender and the packet to send. With no handler attached,
        /// every send does nothing.
        /// </summary>
        public event PacketEvent SendPacket;

        private GroupBox group = new GroupBox();
        private ListView list = new ListView();
        private FlowLayoutPanel buttons = new FlowLayoutPanel();
        private Button send = new Button { Text = "Send" };
        private Button add = new Button { Text = "Add..." };
        private Button edit = new Button { Text = "Edit..." };
        private Button remove = new Button { Text = "Remove" };
        private Button import = new Button { Text = "Import...", Visible = false };
        private FlowLayoutPanel plainPanel = new FlowLayoutPanel();
        private TextBox plainData = new TextBox { Width = 200 };
        private Button plainSend = new Button { Text = "Send" };
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the periodic sender never runs at the
        /// same time as edits to the packet list.
        /// </summary>
        private System.Windows.Forms.Timer autoTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Index i here is row i of the list view; Selected, RefreshList and add_Click all rely on
        /// this.
        /// </summary>
        private List<PacketData> packets = new List<PacketData>();
        /// <summary>
        /// Holds the time each periodic packet is next due. It is emptied whenever sending or the
        /// auto-sender is off, so turning them back on sends each periodic packet at once.
        /// </summary>
        private Dictionary<PacketData, DateTime> nextSend = new Dictionary<PacketData, DateTime>();
        private string saveFile;
        private bool showID, showFrom, showReceiver;
        /// <summary>
        /// Volatile because EnableSending and AutoSenderEnabled may be called from other threads
        /// while the timer reads the flags on the UI thread.
        /// </summary>
        private volatile bool sendingEnabled, autoSenderEnabled, manualSendAlwaysEnabled;
        private string topicBase;

        public MessageControl()
        {
            list.View = View.Details;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.MultiSelect = false;
            list.Dock = DockStyle.Fill;
            list.SelectedIndexChanged += (s, e) => UpdateButtons();
            list.DoubleClick += edit_Click;
            send.Click += send_Click;
            add.Click += add_Click;
            edit.Click += edit_Click;
            remove.Click += remove_Click;
            import.Click += import_Click;
            plainSend.Click += plainSend_Click;
            buttons.Controls.AddRange(new Control[] { send, add, edit, remove, import });
            buttons.AutoSize = true;
            buttons.Dock = DockStyle.Bottom;
            plainPanel.Controls.AddRange(new Control[] { plainData, plainSend });
            plainPanel.AutoSize = true;
            plainPanel.Dock = DockStyle.Bottom;
            plainPanel.Visible = false;
            group.Dock = DockStyle.Fill;
            group.Controls.AddRange(new Control[] { list, plainPanel, buttons });
            Controls.Add(group);
            Size = new Size(400, 200);
            // A packet is sent on the first tick at or after its due time, so a period shorter
            // than a tick gives at most one send per tick.
            autoTimer.Interval = 10;
            autoTimer.Tick += autoTimer_Tick;
            autoTimer.Enabled = true;
            // Builds the columns even while the list is still empty.
            RefreshList();
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return group.Text; }
            set { group.Text = value; }
        }

        /// <summary>
        /// What a packet is called in the editor's title, e.g. "CAN message".
        /// </summary>
        public string PacketName { get; set; } = "Packet";

        /// <summary>
        /// Caps the length given to plain-text packets, e.g. 12 typed bytes with MaxLength 8 give a
        /// packet of length 8.
        /// </summary>
        public int MaxLength { get; set; } = 8;

        /// <summary>
        /// The data of each packet is MaxLength bytes, of which Len count.
        /// </summary>
        public bool FixedLength { get; set; }

        /// <summary>
        /// New packets start with binary (hex) data rather than text.
        /// </summary>
        public bool DefaultBinary { get; set; }

        /// <summary>
        /// Multiplies a packet's Period to get milliseconds, e.g. Period 5 with PeriodScale 10
        /// gives a send every 50 ms.
        /// </summary>
        public int PeriodScale { get; set; } = 1;

        public bool ShowID
        {
            get { return showID; }
            set { showID = value; RefreshList(); }
        }

        public bool ShowFrom
        {
            get { return showFrom; }
            set { showFrom = value; RefreshList(); }
        }

        public bool ShowReceiver
        {
            get { return showReceiver; }
            set { showReceiver = value; RefreshList(); }
        }

        /// <summary>
        /// The editor offers "Broadcast" (receiver 0).
        /// </summary>
        public bool ShowBroadcast { get; set; }

        /// <summary>
        /// Legacy CAN message files can be imported into the list.
        /// </summary>
        public bool ShowCanLegacyFiles
        {
            get { return import.Visible; }
            set { import.Visible = value; }
        }

        /// <summary>
        /// A line to send typed data at once, without adding it to the list.
        /// </summary>
        public bool ShowPlainSend
        {
            get { return plainPanel.Visible; }
            set { plainPanel.Visible = value; }
        }

        public bool ManualSendAlwaysEnabled
        {
            get { return manualSendAlwaysEnabled; }
            set { manualSendAlwaysEnabled = value; UpdateButtons(); }
        }

        /// <summary>
        /// Help topics: TopicBase + "00" for the list and its editor.
        /// </summary>
        public string TopicBase
        {
            get { return topicBase; }
            set
            {
                topicBase = value;
                // Setting null registers nothing and leaves an earlier registration in place.
                if (value != null) Common.AddHelpFor(this, value + "00");
            }
        }

        /// <summary>
        /// Periodic sending; may be set from any thread.
        /// </summary>
        public bool AutoSenderEnabled
        {
            get { return autoSenderEnabled; }
            set { autoSenderEnabled = value; }
        }

        /// <summary>
        /// The file the list is kept in; setting it loads the list saved there.
        /// </summary>
        public string SaveFile
        {
            get { return saveFile; }
            set
            {
                saveFile = value;
                // A missing file or a null load result gives an empty list. Setting the property
                // loads the file but does not save it.
                packets = (value != null && File.Exists(value) ? Common.LoadData<List<PacketData>>(value) : null) ?? new List<PacketData>();
                RefreshList();
            }
        }

        /// <summary>
        /// Turns sending (manual and periodic) on or off; may be called from any thread.
        /// </summary>
        public void EnableSending(bool enable)
        {
            sendingEnabled = enable;
            // BeginInvoke moves the button update onto the UI thread. Before the handle exists,
            // OnHandleCreated does the update instead.
            if (IsHandleCreated) BeginInvoke(new Action(UpdateButtons));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateButtons();
        }

        private bool ManualSendEnabled
        {
            get { return sendingEnabled || manualSendAlwaysEnabled; }
        }

        private PacketData Selected
        {
            // MultiSelect is off, so there is at most one selected index.
            get { return list.SelectedIndices.Count > 0 ? packets[list.SelectedIndices[0]] : null; }
        }

        private void UpdateButtons()
        {
            send.Enabled = ManualSendEnabled && Selected != null;
            plainSend.Enabled = ManualSendEnabled;
            edit.Enabled = remove.Enabled = Selected != null;
        }

        private void RefreshList()
        {
            // Items.Clear drops the selection, so the index is kept and restored only if it is
            // still in range. After the last of 3 rows is removed, index 2 is not restored.
            int selected = list.SelectedIndices.Count > 0 ? list.SelectedIndices[0] : -1;
            list.BeginUpdate();
            // Columns are rebuilt because the Show properties decide which columns exist. The
            // cells below are added in the same order as the columns.
            list.Columns.Clear();
            list.Items.Clear();
            list.Columns.Add("Name", 100);
            if (showID) list.Columns.Add("ID", 80);
            if (showFrom) list.Columns.Add("From", 45);
            if (showReceiver) list.Columns.Add("Receiver", 60);
            list.Columns.Add("Data", 160);
            list.Columns.Add("Period", 50);
            foreach (PacketData p in packets)
            {
                PacketVisualization pv = new PacketVisualization(p);
                List<string> cells = new List<string> { pv.Name ?? "" };
                if (showID) cells.Add(pv.ID);
                if (showFrom) cells.Add(pv.From);
                if (showReceiver) cells.Add(pv.Receiver);
                cells.Add(pv.DataString);
                cells.Add(pv.Period);
                list.Items.Add(new ListViewItem(cells.ToArray()));
            }
            if (selected >= 0 && selected < list.Items.Count) list.Items[selected].Selected = true;
            list.EndUpdate();
            UpdateButtons();
        }

        /// <summary>
        /// After each change the list is shown again and saved.
        /// </summary>
        private void ListChanged()
        {
            RefreshList();
            // The list is saved only when a file is set.
            if (saveFile != null) Common.SaveData(saveFile, packets);
        }

        private void OnSend(PacketData packet)
        {
            if (SendPacket != null) SendPacket(this, packet);
        }

        private void send_Click(object sender, EventArgs e)
        {
            // Checks again, since the button's enabled state may lag behind a change posted
            // through BeginInvoke.
            if (ManualSendEnabled && Selected != null) OnSend(Selected);
        }

        private void plainSend_Click(object sender, EventArgs e)
        {
            // The typed text is sent at once and never added to the list, e.g. "Hello" gives 5
            // bytes of length 5 when MaxLength is 8.
            byte[] data = Encoding.Default.GetBytes(plainData.Text);
            OnSend(new PacketData(data, Math.Min(data.Length, MaxLength), false));
        }

        private PacketData Edit(PacketData packet)
        {
            using (PacketEditForm dlg = new PacketEditForm(this, packet))
            {
                if (topicBase != null) Common.AddHelpFor(dlg, topicBase + "00");
                // Returns null on cancel, and callers take null to mean nothing changed.
                return dlg.ShowDialog(FindForm()) == DialogResult.OK ? dlg.Packet : null;
            }
        }

        private void add_Click(object sender, EventArgs e)
        {
            // The default name counts the packets already there, e.g. with 2 packets it is "Packet
            // 3". After removals a name can repeat.
            PacketData packet = Edit(new PacketData(new byte[0], 0, DefaultBinary) { Name = PacketName + " " + (packets.Count + 1) });
            if (packet != null)
            {
                packets.Add(packet);
                ListChanged();
                // The row is selected after ListChanged, because rebuilding the list recreates
                // every item.
                list.Items[packets.Count - 1].Selected = true;
            }
        }

        private void edit_Click(object sender, EventArgs e)
        {
            PacketData old = Selected;
            PacketData packet = old == null ? null : Edit(old);
            if (packet != null)
            {
                // The edited packet replaces the old one in the same position, so the row order
                // stays the same.
                packets[packets.IndexOf(old)] = packet;
                ListChanged();
            }
        }

        private void remove_Click(object sender, EventArgs e)
        {
            if (Selected != null)
            {
                // Removes by the selected object, then rebuilds and saves the list.
                packets.Remove(Selected);
                ListChanged();
            }
        }

        private void import_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Import CAN messages";
                dlg.Filter = "CAN message files (*.xml)|*.xml|All files (*.*)|*.*";
                if (dlg.ShowDialog(FindForm()) == DialogResult.OK && !ImportLegacy(dlg.FileName))
                {
                    MessageBox.Show(FindForm(), "Could not read CAN messages from " + dlg.FileName + ".", dlg.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Adds the messages of a legacy CAN message file to the list.
        /// </summary>
        internal bool ImportLegacy(string file)
        {
            // A null load result returns false with the list untouched, and import_Click then
            // shows a warning.
            List<LegacyCan> messages = Common.LoadData<List<LegacyCan>>(file);
            if (messages == null) return false;
            // Imported packets are appended after the existing ones, and the list is saved once
            // for the whole batch.
            packets.AddRange(messages.Select(m => m.ToPacket()));
            ListChanged();
            return true;
        }

        /// <summary>
        /// Sends each packet with a period at once and then every period, while both sending and
        /// the auto-sender are on.
        /// </summary>
        private void autoTimer_Tick(object sender, EventArgs e)
        {
            // Clearing here is what makes re-enabling send each periodic packet on the next tick.
            if (!sendingEnabled || !autoSenderEnabled)
            {
                nextSend.Clear();
                return;
            }
            DateTime now = DateTime.Now;
            // Iterates over a copy so that a SendPacket handler changing the list cannot break the
            // enumeration.
            foreach (PacketData p in packets.ToArray())
            {
                DateTime next;
                // A packet with Period 0 or less is never sent automatically. One with no due time
                // yet is sent at once.
                if (p.Period > 0 && (!nextSend.TryGetValue(p, out next) || now >= next))
                {
                    // The next due time counts from this tick, not from the previous due time, so
                    // late ticks shift the schedule: with period 100 and a tick at 105 ms, the
                    // next send is due at 205 ms.
                    nextSend[p] = now.AddMilliseconds(p.Period * PeriodScale);
                    OnSend(p);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed here so it stops ticking. The child controls added to Controls
            // are disposed by the base class.
            if (disposing) autoTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
