/*
 * Shows the device's gateway parameters, which can be edited only while EnableEdit(true) is in
 * effect. Each enable reads the parameters again through ReadParams. WriteParams parses the crypt
 * key and sends all the values in one SetGWParams call. The status label reports the result of
 * every read and write, and the Ethernet checkbox passes each change straight to SetEthLink.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Simulator;

namespace Network
{
    /// <summary>
    /// The network window: the device's gateway parameters, read and written while the firmware
    /// runs, and the Ethernet cable.
    /// </summary>
    internal class NetworkForm : GuiBaseForm
    {
        Network lib;

        public NetworkForm(Network lib)
        {
            this.lib = lib;
            InitializeComponent();
            // InitializeComponent has already attached the handler, so a true value here also
            // calls SetEthLink(true).
            ethCheck.Checked = lib.GetEthLink();
            // The form starts locked until the firmware is reported to be running.
            EnableEdit(false);
        }

        /// <summary>
        /// Shows the Ethernet cable switch (only when the firmware has Ethernet).
        /// </summary>
        public void ShowEth(bool show)
        {
            ethCheck.Visible = show;
        }

        /// <summary>
        /// The gateway can be edited only while the firmware runs; the parameters are read each
        /// time it starts. Called from any thread.
        /// </summary>
        public void EnableEdit(bool enable)
        {
            // Calls that arrive after the window has closed are ignored.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // The call is re-run asynchronously on the UI thread, so the caller does not wait
                // for the read.
                BeginInvoke(new Action<bool>(EnableEdit), enable);
                return;
            }
            gwGroup.Enabled = enable;
            status.Text = enable ? "" : "The device is stopped";
            if (enable)
                ReadParams();
        }

        void ReadParams()
        {
            bool enabled;
            ushort port, connAttempts, sendReqs, timeout, alive;
            string addr, key;
            byte[] cryptKey;
            // On failure the boxes keep their earlier values.
            if (!lib.GetGWParams(out enabled, out port, out connAttempts, out sendReqs, out timeout, out alive, out addr, out key, out cryptKey))
            {
                status.Text = "Reading the gateway parameters failed";
                return;
            }
            enabledCheck.Checked = enabled;
            portBox.Value = port;
            connBox.Value = connAttempts;
            sendBox.Value = sendReqs;
            timeoutBox.Value = timeout;
            aliveBox.Value = alive;
            addrBox.Text = addr;
            keyBox.Text = key;
            cryptBox.Text = Common.ToHex(cryptKey, -1);
            status.Text = "Read from the device";
        }

        void WriteParams()
        {
            byte[] cryptKey;
            try
            {
                // A bad key stops the write before anything is sent to the device.
                cryptKey = Common.HexToBytes(cryptBox.Text);
            }
            catch (FormatException)
            {
                status.Text = "The crypt key must be hex digits";
                return;
            }
            // The casts cannot overflow because Number caps every box at ushort.MaxValue. A
            // refusal with a key under 16 bytes is reported as a key length problem.
            if (lib.SetGWParams(enabledCheck.Checked, (ushort)portBox.Value, (ushort)connBox.Value, (ushort)sendBox.Value,
                (ushort)timeoutBox.Value, (ushort)aliveBox.Value, addrBox.Text, keyBox.Text, cryptKey))
                status.Text = "Written to the device";
            else
                status.Text = cryptKey.Length < 16 ? "Refused: the crypt key needs 16 bytes (32 hex digits)" : "Writing failed";
        }

        #region Layout
        GroupBox gwGroup;
        CheckBox enabledCheck, ethCheck;
        NumericUpDown portBox, connBox, sendBox, timeoutBox, aliveBox;
        TextBox addrBox, keyBox, cryptBox;
        Label status;
        TableLayoutPanel table;

        /// <summary>
        /// Adds the label and the control to the next two cells of the two-column table and returns
        /// the control, so the caller can assign it to a field.
        /// </summary>
        T Row<T>(string label, T control) where T : Control
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            return control;
        }

        NumericUpDown Number(string label)
        {
            return Row(label, new NumericUpDown { Maximum = ushort.MaxValue, Width = 80 });
        }

        private void InitializeComponent()
        {
            table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(4) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            enabledCheck = Row("Gateway", new CheckBox { Text = "Enabled", AutoSize = true });
            addrBox = Row("Address", new TextBox { Width = 220 });
            portBox = Number("Port");
            keyBox = Row("Key", new TextBox { Width = 220 });
            cryptBox = Row("Crypt key (hex)", new TextBox { Width = 220, MaxLength = 64 });
            connBox = Number("Max. connection attempts");
            sendBox = Number("Max. send requests");
            timeoutBox = Number("Response timeout (s)");
            aliveBox = Number("Keep alive (s)");
            Button read = new Button { Text = "Read" };
            Button write = new Button { Text = "Write" };
            read.Click += (s, e) => ReadParams();
            write.Click += (s, e) => WriteParams();
            table.Controls.AddRange(new Control[] { read, write });

            gwGroup = new GroupBox { Text = "Gateway", Dock = DockStyle.Fill };
            gwGroup.Controls.Add(table);
            ethCheck = new CheckBox { Text = "Ethernet cable connected", Dock = DockStyle.Top, Height = 28, Padding = new Padding(8, 0, 0, 0) };
            ethCheck.CheckedChanged += (s, e) => lib.SetEthLink(ethCheck.Checked);
            status = new Label { Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(8, 0, 0, 0) };

            Controls.Add(gwGroup);
            Controls.Add(ethCheck);
            Controls.Add(status);
            ClientSize = new Size(420, 360);
            MinimumSize = new Size(300, 300);
            Text = "Network";
        }
        #endregion
    }
}
