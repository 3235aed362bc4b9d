/*
 * Builds a modal editor from an existing packet and shows only the rows that the owning
 * MessageControl's Show flags allow. The fields are filled only after the layout is built, in an
 * order that keeps the change handlers from undoing the loaded values. OK parses the data, cuts it
 * to the owner's MaxLength or pads it to that length, and stores a new packet in Packet. If the
 * data fails to parse, the dialog stays open with a warning.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ControlLibrary;

namespace MessageControls
{
    /// <summary>
    /// Edits one outgoing packet: name, CAN ID or sender and receiver (as the MessageControl shows
    /// them), data as hex bytes or text of at most MaxLength bytes, and the repeat period.
    /// </summary>
    internal class PacketEditForm : Form
    {
        private const int STD_ID_MAX = 0x7FF, EXT_ID_MAX = 0x1FFFFFFF;

        private MessageControl owner;
        private TableLayoutPanel table = new TableLayoutPanel();
        private TextBox name = new TextBox();
        private NumberField id = new NumberField();
        private CheckBox extId = new CheckBox();
        private NumberField from = new NumberField();
        private NumberField receiver = new NumberField();
        private CheckBox broadcast = new CheckBox();
        private TextBox data = new TextBox();
        private CheckBox binary = new CheckBox();
        private NumberField period = new NumberField();

        /// <summary>
        /// Mono's NumericUpDown can miss a typed change of its text, so the text is read again
        /// when the value is taken.
        /// </summary>
        private class NumberField : HexNumericUpDown
        {
            public decimal TypedValue
            {
                get
                {
                    ValidateEditText();
                    return Value;
                }
            }
        }

        public PacketEditForm(MessageControl owner, PacketData packet)
        {
            this.owner = owner;
            Text = owner.PacketName;
            table.AutoSize = true;
            table.ColumnCount = 3;
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(6);
            id.Hexadecimal = true;
            id.Width = 100;
            extId.Text = "Extended ID";
            extId.CheckedChanged += extId_CheckedChanged;
            // Both values become bytes in ok_Click, so 255 keeps the casts lossless.
            from.Maximum = receiver.Maximum = 255;
            broadcast.Text = "Broadcast";
            broadcast.CheckedChanged += (s, e) => receiver.Enabled = !broadcast.Checked;
            name.Width = data.Width = 260;
            binary.Text = "Binary (hex)";
            binary.CheckedChanged += binary_CheckedChanged;
            // A NumericUpDown throws when Value is set above Maximum, so the loaded period is
            // clamped with Math.Min further down.
            period.Maximum = 3600000;
            period.Width = 100;
            // Each row fills all three table columns, so every label lines up with its field.
            AddRow("Name:", name, null, true);
            AddRow("ID:", id, extId, owner.ShowID);
            AddRow("From:", from, null, owner.ShowFrom);
            AddRow("Receiver:", receiver, owner.ShowBroadcast ? broadcast : null, owner.ShowReceiver);
            AddRow("Data:", data, binary, true);
            AddRow("Period (x" + owner.PeriodScale + " ms, 0 = off):", period, null, true);
            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += ok_Click;
            AddRow("", ok, cancel, true);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            name.Text = packet.Name;
            extId.Checked = packet.ExtId;
            // It is called directly because setting Checked to false, the default, raises no
            // event. Maximum and HexFormat must match the ID kind before id.Value is set.
            extId_CheckedChanged(extId, EventArgs.Empty);
            // For example, ID 0x800 with ExtId false exceeds the 0x7FF maximum and is shown as
            // 0x7FF.
            id.Value = Math.Min(packet.ID, id.Maximum);
            from.Value = packet.Sender;
            receiver.Value = packet.Receiver;
            // Setting this also disables the receiver field through the handler; a receiver of 0
            // counts as broadcast only when the owner shows that option.
            broadcast.Checked = owner.ShowBroadcast && packet.Receiver == 0;
            binary.Checked = packet.Binary;
            // This is set after binary.Checked because that change runs binary_CheckedChanged,
            // which converts whatever text the box holds.
            data.Text = new PacketVisualization(packet).DataString;
            period.Value = Math.Min(packet.Period, period.Maximum);
        }

        private void AddRow(string label, Control field, Control extra, bool visible)
        {
            // A hidden row adds no controls, but its field keeps the value loaded from the packet,
            // and that value still goes into Packet.
            if (!visible) return;
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(field);
            if (extra != null) extra.AutoSize = true;
            // The empty label fills the third cell so that the next row starts in column one.
            table.Controls.Add(extra ?? new Label { AutoSize = true });
        }

        /// <summary>
        /// The edited packet, set when OK finds the data valid.
        /// </summary>
        public PacketData Packet { get; private set; }

        /// <summary>
        /// The result is null only when the hex text fails to parse; text mode takes the bytes of
        /// Encoding.Default.
        /// </summary>
        private byte[] ParseData(bool asBinary)
        {
            try
            {
                return asBinary ? Simulator.Common.HexToBytes(data.Text) : Encoding.Default.GetBytes(data.Text);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A standard CAN ID has 11 bits, an extended one 29.
        /// </summary>
        private void extId_CheckedChanged(object sender, EventArgs e)
        {
            id.Maximum = extId.Checked ? EXT_ID_MAX : STD_ID_MAX;
            id.HexFormat = extId.Checked ? "0x{0:X8}" : "0x{0:X3}";
        }

        private void binary_CheckedChanged(object sender, EventArgs e)
        {
            // The typed data is kept and shown in the other form.
            byte[] bytes = ParseData(!binary.Checked);
            // If the old text does not parse, it is left unchanged, but the checkbox still
            // switches.
            if (bytes != null)
            {
                // For example, the text "AB" becomes "41 42" when switching to hex, and switching
                // back turns it into "AB" again.
                data.Text = new PacketVisualization(new PacketData(bytes, bytes.Length, binary.Checked)).DataString;
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            byte[] bytes = ParseData(binary.Checked);
            if (bytes == null)
            {
                MessageBox.Show(this, "The data must be hex bytes, such as 01 A2 FF.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // For example, 10 parsed bytes with a MaxLength of 8 give a len of 8, and the last two
            // bytes are dropped.
            int len = Math.Min(bytes.Length, owner.MaxLength);
            if (owner.FixedLength)
            {
                // The data of a fixed length packet is always MaxLength bytes, zero-filled after len.
                FixedByteProvider fixedData = new FixedByteProvider(owner.MaxLength);
                fixedData.WriteRange(bytes, len);
                bytes = fixedData.CloneData();
            }
            else
            {
                // Without a fixed length, Data is exactly len bytes long.
                Array.Resize(ref bytes, len);
            }
            // The number fields are read through TypedValue so that a value typed but not yet
            // committed is the one used.
            Packet = new PacketData(bytes, len, binary.Checked)
            {
                Name = name.Text,
                ID = (uint)id.TypedValue,
                ExtId = extId.Checked,
                Sender = (byte)from.TypedValue,
                Receiver = broadcast.Checked ? (byte)0 : (byte)receiver.TypedValue,
                Period = (int)period.TypedValue
            };
            // Setting DialogResult closes the modal form with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
