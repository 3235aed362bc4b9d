/*
 * Shows received packets in a read-only, single-selection grid bound to a BindingList, inside a
 * titled group box with an optional check box below it. Its columns are declared by hand and bound
 * to properties of PacketVisualization; the Show* properties only toggle their visibility.
 * AddPacket wraps each packet, resizes the content-sized columns and scrolls to the new row. A
 * double-click on a row hands that row's packet to DoubleClickPacket.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MessageControls
{
    /// <summary>
    /// The list of received packets; the Show* properties pick its columns. Double-clicking a row
    /// raises DoubleClickPacket with its packet.
    /// </summary>
    public class IncomingMessages : UserControl
    {
        public event PacketEvent DoubleClickPacket;

        private GroupBox group = new GroupBox();
        private DataGridView grid = new DataGridView();
        private CheckBox check = new CheckBox();
        /// <summary>
        /// Adding to the bound list adds a grid row, and row indexes follow the list's positions,
        /// which the double-click handler relies on.
        /// </summary>
        private BindingList<PacketVisualization> packets = new BindingList<PacketVisualization>();
        /// <summary>
        /// Kept so the Show* properties can toggle these columns.
        /// </summary>
        private DataGridViewColumn idCol, fromCol, receiverCol, broadcastCol;

        public IncomingMessages()
        {
            // Only the five columns declared below are shown, each filled from the property named
            // by its DataPropertyName.
            grid.AutoGenerateColumns = false;
            // Set before the columns are added: Mono sizes the columns over the new-row line too.
            grid.AllowUserToAddRows = false;
            idCol = AddColumn(new DataGridViewTextBoxColumn(), "ID", "ID");
            fromCol = AddColumn(new DataGridViewTextBoxColumn(), "From", "From");
            receiverCol = AddColumn(new DataGridViewTextBoxColumn(), "Receiver", "Receiver");
            broadcastCol = AddColumn(new DataGridViewCheckBoxColumn(), "Broadcast", "Broadcast");
            // The data column takes whatever width the content-sized columns leave.
            AddColumn(new DataGridViewTextBoxColumn(), "DataString", "Data").AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.DataSource = packets;
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.CellDoubleClick += grid_CellDoubleClick;
            check.Dock = DockStyle.Bottom;
            check.Visible = false;
            group.Dock = DockStyle.Fill;
            group.Controls.Add(grid);
            // Added after the grid, the check box is docked first, so it takes the bottom strip
            // and the grid fills the rest.
            group.Controls.Add(check);
            Controls.Add(group);
            Size = new Size(200, 200);
        }

        private DataGridViewColumn AddColumn(DataGridViewColumn col, string property, string header)
        {
            col.DataPropertyName = property;
            col.HeaderText = header;
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            grid.Columns.Add(col);
            return col;
        }

        /// <summary>
        /// UserControl hides Text from the designer; these attributes show it again and save it, so
        /// the group title can be set there.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return group.Text; }
            set { group.Text = value; }
        }

        public bool ShowID
        {
            get { return idCol.Visible; }
            set { idCol.Visible = value; }
        }

        public bool ShowFrom
        {
            get { return fromCol.Visible; }
            set { fromCol.Visible = value; }
        }

        public bool ShowReceiver
        {
            get { return receiverCol.Visible; }
            set { receiverCol.Visible = value; }
        }

        public bool ShowBroadcast
        {
            get { return broadcastCol.Visible; }
            set { broadcastCol.Visible = value; }
        }

        public bool ShowCheckbox
        {
            get { return check.Visible; }
            set { check.Visible = value; }
        }

        public string CheckboxText
        {
            get { return check.Text; }
            set { check.Text = value; }
        }

        public bool Checked
        {
            get { return check.Checked; }
            set { check.Checked = value; }
        }

        /// <summary>
        /// Adds a packet at the end of the list (on the UI thread).
        /// </summary>
        public void AddPacket(PacketData packet)
        {
            packets.Add(new PacketVisualization(packet));
            // Mono does not size AllCells columns again when a bound row is added.
            foreach (DataGridViewColumn col in grid.Columns)
            {
                if (col.AutoSizeMode == DataGridViewAutoSizeColumnMode.AllCells) grid.AutoResizeColumn(col.Index);
            }
            // After the Add the count is at least one, so Count - 1 is the new row and the grid
            // scrolls to it.
            grid.FirstDisplayedScrollingRowIndex = packets.Count - 1;
        }

        private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row -1 is the header, so header double-clicks are ignored; with no subscriber
            // nothing happens.
            if (e.RowIndex >= 0 && DoubleClickPacket != null)
            {
                DoubleClickPacket(this, packets[e.RowIndex].Packet);
            }
        }
    }
}
