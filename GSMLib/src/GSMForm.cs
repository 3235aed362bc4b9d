/*
 * Builds a two-sided window that mirrors a simulated modem, with SIM cards and network settings on
 * the left and SMS and a voice call to the device on the right. User edits go straight to the GSM
 * object through control event handlers. The library drives the window through the public methods,
 * most of which route their work through Post so it runs on the window's thread. Fill sets the
 * updating flag around changes the library makes, so the handlers that test it do not echo the
 * value back. The ICCID and IMSI texts are mirrored into arrays, and the library reads those
 * arrays through GetICCID and GetIMSI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Simulator;

namespace GSMLib
{
    /// <summary>
    /// The GSM window: the SIM cards, the network the modem sees, SMS to and from the device and
    /// calls to it. The library's calls that come from the firmware's threads are posted to the
    /// window's thread.
    /// </summary>
    internal class GSMForm : GuiBaseForm
    {
        GSM gsm;
        // Set while the library fills a control, so that the change is not sent back to it.
        bool updating;
        /// <summary>
        /// Set by SetAutoSend and read on every timer tick, so repeated sending can be switched on
        /// and off without touching the timer.
        /// </summary>
        volatile bool autoSend;
        /// <summary>
        /// Copies of the ICCID and IMSI boxes, one slot per SIM, kept current by the boxes'
        /// TextChanged handlers.
        /// </summary>
        string[] iccid = { "", "" };
        string[] imsi = { "", "" };

        /// <summary>
        /// Indexed by status number: the selected index of statusBox is the value SetStatus
        /// receives.
        /// </summary>
        static readonly string[] statusNames = { "Not registered", "Registered (home)", "Searching", "Denied", "Unknown", "Registered (roaming)" };
        /// <summary>
        /// Indexed by the bit of the network mask; any bit past this table is shown as "Type n".
        /// </summary>
        static readonly string[] networkNames = { "2G", "3G", "4G" };

        public GSMForm(GSM gsm)
        {
            this.gsm = gsm;
            InitializeComponent();
            // The controls exist by now, so the current status is shown at once; later changes go
            // through Post because they may arrive on another thread.
            gsm.CallStatusChanged += status => Post(() => ShowCallStatus(status));
            ShowCallStatus(gsm.CallStatus);
        }

        void Post(Action action)
        {
            // A disposed window cannot be invoked on, so late calls are dropped.
            if (IsDisposed)
                return;
            // BeginInvoke queues the action without waiting; on the window's own thread the action
            // runs at once.
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        void Fill(Action action)
        {
            // While the action runs, handlers that test updating do not send the change back to
            // the library.
            updating = true;
            action();
            updating = false;
        }

        #region Calls of the library
        public void SetDualSim(bool dual)
        {
            // Shows or hides the whole second SIM row: check box, ICCID box and IMSI box.
            simPresent[1].Visible = iccidBox[1].Visible = imsiBox[1].Visible = dual;
        }

        public void SetVoiceSupport(bool voice)
        {
            callGroup.Visible = voice;
        }

        public void ShowAntenna(bool show)
        {
            antennaLabel.Visible = show;
        }

        /// <summary>
        /// One check box per network type the modem knows (bits of mask), all available at first.
        /// </summary>
        public void SetNetworkTypes(int mask)
        {
            networksPanel.Controls.Clear();
            // Only the low eight bits are checked. For mask 5 (bits 0 and 2), two boxes appear:
            // "2G" with Tag 1 and "4G" with Tag 4.
            for (int bit = 0; bit < 8; bit++)
            {
                if ((mask & (1 << bit)) == 0)
                    continue;
                // Checked is set in the initializer before the handler is attached, so building
                // the boxes sends nothing to the library.
                CheckBox box = new CheckBox { Text = bit < networkNames.Length ? networkNames[bit] : "Type " + (bit + 1), Tag = 1 << bit, Checked = true, AutoSize = true };
                box.CheckedChanged += (s, e) => gsm.SetAvailableNetworks(NetworkMask());
                networksPanel.Controls.Add(box);
            }
        }

        /// <summary>
        /// ORs together the Tags of the checked boxes; only bits 0 to 7 are used, so the byte cast
        /// loses nothing. With "2G" and "4G" checked the result is 5.
        /// </summary>
        byte NetworkMask()
        {
            int mask = 0;
            foreach (CheckBox box in networksPanel.Controls)
                if (box.Checked)
                    mask |= (int)box.Tag;
            return (byte)mask;
        }

        public void SetCallerID(string id)
        {
            Fill(() => callerIdBox.Text = id);
        }

        public void SetDefaultPhoneNumber(string number)
        {
            Fill(() => numberBox.Text = number);
        }

        public void SetICCID(int sim, string value)
        {
            // TextChanged still copies the text into iccid, so GetICCID returns it, but the
            // updating flag stops it from being sent back.
            Fill(() => iccidBox[sim].Text = value);
        }

        public void SetSIMPresent(int sim, bool present)
        {
            Fill(() => simPresent[sim].Checked = present);
        }

        /// <summary>
        /// Repeated sending (Auto) works only while the firmware runs.
        /// </summary>
        public void SetAutoSend(bool enabled)
        {
            // Only a flag is written here, and the timer reads it on the window's thread, so
            // nothing is posted.
            autoSend = enabled;
        }

        public bool Powered
        {
            set
            {
                Post(() =>
                {
                    powerLabel.Text = value ? "Modem on" : "Modem off";
                    // Read again after a power change, because the library decides which SIM is
                    // selected.
                    ShowSelectedSIM();
                });
            }
        }

        /// <summary>
        /// The modem was powered on: it is told what the window shows.
        /// </summary>
        public void UpdateData()
        {
            // Sends every network value the window shows, so the modem starts with the settings on
            // screen.
            Post(() =>
            {
                gsm.SetSignal((int)signalBox.Value);
                gsm.SetStatus(statusBox.SelectedIndex);
                gsm.SetProvider((int)providerBox.Value);
                gsm.SetMast((ushort)cellBox.Value, (ushort)lacBox.Value);
                gsm.SetAvailableNetworks(NetworkMask());
            });
        }

        public void SetAntenna(bool antenna)
        {
            Post(() => antennaLabel.Text = antenna ? "Antenna connected" : "No antenna");
        }

        public void SetProvider(int plmn)
        {
            // NumericUpDown throws on a value outside Minimum..Maximum, so the PLMN is clamped
            // first: -5 becomes 0 and 1234567 becomes 999999.
            Post(() => Fill(() => providerBox.Value = Math.Max(providerBox.Minimum, Math.Min(providerBox.Maximum, plmn))));
        }

        public string GetICCID(int sim)
        {
            return iccid[sim];
        }

        public string GetIMSI(int sim)
        {
            return imsi[sim];
        }

        public void AddPDU(string number, byte[] data, int len, byte dcs)
        {
            // The time stamp is taken when the library reports the message, before it is posted to
            // the list.
            GSM.PDUMessage pdu = new GSM.PDUMessage { time = DateTime.Now.TimeOfDay, number = number, data = data, len = len, dcs = dcs };
            Post(() => receivedList.Items.Add(pdu));
        }

        public void AddSMS(string number, string text)
        {
            GSM.SMSMessage sms = new GSM.SMSMessage { time = DateTime.Now.TimeOfDay, number = number, message = text };
            Post(() => receivedList.Items.Add(sms));
        }

        public void UpdatePending(int count)
        {
            pendingLabel.Text = "Pending: " + count;
        }

        /// <summary>
        /// The device calls: the phone rings until it is answered (Call) or rejected (Hang up).
        /// </summary>
        public void IncomingCall(string number)
        {
            Post(() => callLabel.Text = "Ringing: " + number);
        }

        public void PlayDTMF(int dtmf)
        {
            Post(() => dtmfLabel.Text += (char)dtmf);
        }
        #endregion

        void ShowSelectedSIM()
        {
            int sim = gsm.GetSelectedSIM();
            // A number above zero names a SIM; zero or less means none is selected.
            simLabel.Text = sim > 0 ? "SIM " + sim + " in use" : "No SIM in use";
        }

        void ShowCallStatus(GSM.CallStatusEnum status)
        {
            // HANGUP is tested as a bit, so any status that carries it counts as idle. Idle is
            // tested first, so such a status shows "No call" even when IN_CALL is also set.
            bool idle = (status & GSM.CallStatusEnum.HANGUP) != 0 || status == GSM.CallStatusEnum.None;
            bool inCall = (status & GSM.CallStatusEnum.IN_CALL) != 0;
            // A new call to the device starts with an empty DTMF line.
            if (status == GSM.CallStatusEnum.CALL_RTCU)
                dtmfLabel.Text = "";
            callLabel.Text = idle ? "No call" : inCall ? "In call" : status == GSM.CallStatusEnum.CALL_RTCU ? "Calling the device" : "Ringing";
            // Only a status of exactly INCOMING labels the button "Answer"; the button still runs
            // Call, which passes the caller ID to MakeCall.
            callButton.Text = status == GSM.CallStatusEnum.INCOMING ? "Answer" : "Call";
            hangupButton.Enabled = !idle;
            keypad.Enabled = inCall;
        }

        void Send()
        {
            // Plain text is sent as typed; with PDU checked, the message box must hold hex digits.
            if (!pduCheck.Checked)
            {
                gsm.SendSMS(numberBox.Text, messageBox.Text);
                return;
            }
            try
            {
                byte[] data = Common.HexToBytes(messageBox.Text);
                gsm.SendPDU(numberBox.Text, data, data.Length);
            }
            catch (FormatException)
            {
                // Bad hex is reported in the pending label and nothing is sent; the next
                // UpdatePending call overwrites the message.
                pendingLabel.Text = "A PDU is hex digits";
            }
        }

        void Call()
        {
            int res = gsm.MakeCall(callerIdBox.Text);
            // A non-zero result is shown with its code; otherwise the label is left to the
            // status-change events.
            if (res != 0)
                callLabel.Text = "Call refused (" + res + ")";
        }

        #region Layout
        /// <summary>
        /// Two slots per array, one for each SIM; SetDualSim shows or hides the second.
        /// </summary>
        CheckBox[] simPresent = new CheckBox[2];
        TextBox[] iccidBox = new TextBox[2];
        TextBox[] imsiBox = new TextBox[2];
        Label powerLabel, simLabel, antennaLabel, pendingLabel, callLabel, dtmfLabel;
        NumericUpDown signalBox, providerBox, cellBox, lacBox, autoSeconds;
        ComboBox statusBox;
        FlowLayoutPanel networksPanel, keypad;
        TextBox numberBox, messageBox, callerIdBox;
        CheckBox pduCheck, autoCheck;
        ListBox receivedList;
        Button callButton, hangupButton;
        GroupBox callGroup;
        Timer autoTimer;

        /// <summary>
        /// Columns size to their content, and added controls fill the cells row by row, starting a
        /// new row after each set of "columns" cells.
        /// </summary>
        static TableLayoutPanel NewTable(int columns)
        {
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = columns, Dock = DockStyle.Fill };
            for (int i = 0; i < columns; i++)
                table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            return table;
        }

        /// <summary>
        /// Groups dock to the top, and the last group added to a panel is docked first, so it ends
        /// up highest.
        /// </summary>
        static GroupBox NewGroup(string text, int height, params Control[] content)
        {
            GroupBox group = new GroupBox { Text = text, Height = height, Dock = DockStyle.Top, Padding = new Padding(6) };
            group.Controls.AddRange(content);
            return group;
        }

        static Label NewLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        static NumericUpDown NewNumber(int max, EventHandler changed)
        {
            NumericUpDown box = new NumericUpDown { Maximum = max, Width = 80 };
            box.ValueChanged += changed;
            return box;
        }

        /// <summary>
        /// Does not start a new row: cells wrap by the column count, so empty labels act as
        /// placeholders.
        /// </summary>
        static void AddRow(TableLayoutPanel table, params Control[] controls)
        {
            table.Controls.AddRange(controls);
        }

        /// <summary>
        /// The modem and SIM state, the SIM cards and the network, on the left.
        /// </summary>
        Control LeftSide()
        {
            powerLabel = NewLabel("Modem off");
            simLabel = NewLabel("No SIM in use");
            antennaLabel = NewLabel("");
            FlowLayoutPanel modem = new FlowLayoutPanel { Dock = DockStyle.Fill };
            modem.Controls.AddRange(new Control[] { powerLabel, simLabel, antennaLabel });

            TableLayoutPanel sims = NewTable(3);
            AddRow(sims, new Label(), NewLabel("ICCID"), NewLabel("IMSI"));
            for (int i = 0; i < 2; i++)
            {
                // A fresh copy on each pass; without it the lambdas would share the loop variable
                // i and all see 2 once the loop ends.
                int sim = i;
                simPresent[i] = new CheckBox { Text = "SIM " + (i + 1), AutoSize = true };
                simPresent[i].CheckedChanged += (s, e) =>
                {
                    // Changes made through SetSIMPresent are not sent back to the library.
                    if (updating) return;
                    gsm.SetSimPresent(sim, simPresent[sim].Checked);
                    ShowSelectedSIM();
                };
                iccidBox[i] = new TextBox { Width = 140, MaxLength = 20 };
                iccidBox[i].TextChanged += (s, e) =>
                {
                    // The mirror is updated even during Fill, so GetICCID sees values the library
                    // set; only user edits reach gsm.
                    iccid[sim] = iccidBox[sim].Text;
                    if (!updating) gsm.SetICCID((byte)sim, iccid[sim]);
                };
                imsiBox[i] = new TextBox { Width = 140, MaxLength = 15 };
                // The IMSI is only mirrored; the library reads it with GetIMSI.
                imsiBox[i].TextChanged += (s, e) => imsi[sim] = imsiBox[sim].Text;
                AddRow(sims, simPresent[i], iccidBox[i], imsiBox[i]);
            }

            TableLayoutPanel net = NewTable(2);
            signalBox = NewNumber(31, (s, e) => gsm.SetSignal((int)signalBox.Value));
            statusBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
            statusBox.Items.AddRange(statusNames);
            // Set before the handler is attached, so nothing is sent while building; UpdateData
            // sends the value when the modem is powered.
            statusBox.SelectedIndex = 1;
            statusBox.SelectedIndexChanged += (s, e) => gsm.SetStatus(statusBox.SelectedIndex);
            providerBox = NewNumber(999999, (s, e) => { if (!updating) gsm.SetProvider((int)providerBox.Value); });
            // Both boxes send the cell and the LAC together, and the 65535 maximum keeps the
            // ushort casts lossless. The lambda reads lacBox, which is assigned on the next line,
            // only when it runs.
            cellBox = NewNumber(ushort.MaxValue, (s, e) => gsm.SetMast((ushort)cellBox.Value, (ushort)lacBox.Value));
            lacBox = NewNumber(ushort.MaxValue, (s, e) => gsm.SetMast((ushort)cellBox.Value, (ushort)lacBox.Value));
            networksPanel = new FlowLayoutPanel { Width = 200, Height = 26 };
            AddRow(net, NewLabel("Signal (0-31)"), signalBox, NewLabel("Status"), statusBox, NewLabel("Provider (PLMN)"), providerBox,
                NewLabel("Cell ID"), cellBox, NewLabel("LAC"), lacBox, NewLabel("Networks"), networksPanel);

            Panel left = new Panel { Dock = DockStyle.Left, Width = 400 };
            left.Controls.Add(NewGroup("Network", 230, net));
            left.Controls.Add(NewGroup("SIM cards", 110, sims));
            left.Controls.Add(NewGroup("Modem", 50, modem));
            return left;
        }

        /// <summary>
        /// SMS to and from the device and the call, on the right.
        /// </summary>
        Control RightSide()
        {
            TableLayoutPanel sms = NewTable(3);
            numberBox = new TextBox { Width = 160 };
            numberBox.TextChanged += (s, e) => { if (!updating) gsm.SetDefaultPhoneNumber(numberBox.Text); };
            messageBox = new TextBox { Width = 200, MaxLength = 320 };
            pduCheck = new CheckBox { Text = "PDU (hex)", AutoSize = true };
            pendingLabel = NewLabel("Pending: 0");
            autoCheck = new CheckBox { Text = "Auto, every (s)", AutoSize = true };
            autoSeconds = new NumericUpDown { Minimum = 1, Maximum = 3600, Value = 10, Width = 60 };
            // 10000 ms matches the 10 seconds shown in autoSeconds.
            autoTimer = new Timer { Interval = 10000 };
            // The timer is not in a container, so it is disposed here along with the window.
            Disposed += (s, e) => autoTimer.Dispose();
            // This Forms timer ticks on the window's thread. A send happens only while Auto is
            // checked (timer enabled) and the library allows it (autoSend).
            autoTimer.Tick += (s, e) => { if (autoSend) Send(); };
            autoCheck.CheckedChanged += (s, e) => autoTimer.Enabled = autoCheck.Checked;
            // Seconds become milliseconds; the 3600 maximum gives 3,600,000 ms, well within int.
            autoSeconds.ValueChanged += (s, e) => autoTimer.Interval = (int)autoSeconds.Value * 1000;
            // Twelve controls make four rows of three: From/number/PDU, Message/text/Send,
            // pending/Clear pending/blank, and Auto/seconds/blank.
            AddRow(sms, NewLabel("From"), numberBox, pduCheck, NewLabel("Message"), messageBox, NewButton("Send", (s, e) => Send()),
                pendingLabel, NewButton("Clear pending", (s, e) => gsm.ClearPending()), new Label(), autoCheck, autoSeconds, new Label());
            // Docked at the bottom of the SMS group. It is added after the table, so it is docked
            // first and the table fills the space above it.
            receivedList = new ListBox { Dock = DockStyle.Bottom, Height = 110, HorizontalScrollbar = true };
            AddRow(sms, NewLabel("Received from the device"), NewButton("Clear list", (s, e) => receivedList.Items.Clear()));

            TableLayoutPanel call = NewTable(3);
            callerIdBox = new TextBox { Width = 160, MaxLength = 20 };
            callerIdBox.TextChanged += (s, e) => { if (!updating) gsm.SetCallerID(callerIdBox.Text); };
            callButton = NewButton("Call", (s, e) => Call());
            hangupButton = NewButton("Hang up", (s, e) => gsm.Hangup());
            callLabel = NewLabel("");
            dtmfLabel = NewLabel("");
            keypad = new FlowLayoutPanel { Width = 130, Height = 124 };
            // Each key is 36 + 2×2 = 40 pixels wide, so the 130-pixel panel holds three per row.
            // The twelve keys make four rows of 30 pixels, which fit its 124-pixel height.
            foreach (char key in "123456789*0#")
            {
                Button button = new Button { Text = key.ToString(), Size = new Size(36, 26), Margin = new Padding(2) };
                // The foreach variable is a new one on each pass, so each button sends its own
                // key.
                button.Click += (s, e) => gsm.SendDTMF(key);
                keypad.Controls.Add(button);
            }
            AddRow(call, NewLabel("Caller ID"), callerIdBox, new Label(), callButton, hangupButton, callLabel, keypad, NewLabel("DTMF from the device:"), dtmfLabel);
            // Kept in a field so SetVoiceSupport can hide it.
            callGroup = NewGroup("Call the device", 210, call);

            Panel right = new Panel { Dock = DockStyle.Fill };
            right.Controls.Add(callGroup);
            right.Controls.Add(NewGroup("SMS to the device", 290, sms, receivedList));
            return right;
        }

        /// <summary>
        /// The right side fills and is added first, so the left side, added last, is docked first
        /// and takes 400 pixels on the left.
        /// </summary>
        private void InitializeComponent()
        {
            Controls.Add(RightSide());
            Controls.Add(LeftSide());
            ClientSize = new Size(860, 510);
            Text = "GSM";
        }
        #endregion
    }
}
