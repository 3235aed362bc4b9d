/*
 * Shows CAN packets sent by the emulated program in a bound grid and passes packets built in the
 * outgoing message editor to virtCAN for injection. AddPacket may be called off the UI thread, so
 * it queues the grid update with BeginInvoke. The monitor-mode checkbox drives WriteEnabled, which
 * virtCAN reads for each packet to decide whether to refuse it; refused packets arrive with Period
 * 1 and are shaded gray.
 */
using System;
using System.Windows.Forms;
using MessageControls;
using System.ComponentModel;
using System.Drawing;

namespace CAN
{
    /// <summary>
    /// Formu sisaldab CAN-puhvri infot
    /// </summary>
    internal partial class CanForm : Simulator.GuiBaseForm
    {

        virtCAN can;
        bool monitorMode = false;

        /// <summary>
        /// Data source for the grid; each PacketVisualization supplies the ID and DataString
        /// properties named by the designer's columns.
        /// </summary>
        BindingList<PacketVisualization> incomingList = new BindingList<PacketVisualization>();

        /// <summary>
        /// Uus CAN-vorm
        /// </summary>
        public CanForm(virtCAN can)
        {
            InitializeComponent();
            this.can = can;

            // Turned off so that only the three designer columns appear, not one column per public
            // property of PacketVisualization.
            incomingListView.AutoGenerateColumns = false;
            incomingListView.DataSource = incomingList;
            monitorCheck.Checked = monitorMode;

            messageControl1.SaveFile = Simulator.Common.GetProfilePath("CAN.xml");
        }

        /// <summary>
        /// lisab pakett listi
        /// </summary>
        private void AddPacketToList(PacketData pd)
        {
            incomingList.Add(new PacketVisualization(pd));
            // Mono does not size AllCells columns again when a bound row is added.
            incomingListView.AutoResizeColumn(idCol.Index);
            incomingListView.AutoResizeColumn(dataCol.Index);

            // Period is used as a flag here: virtCAN sets it to 1 when monitor mode refused the
            // packet.
            if (pd.Period == 1)
            {
                // A bound row is appended at the end, so index Count - 1 is the packet just added.
                incomingListView.Rows[incomingList.Count - 1].DefaultCellStyle.BackColor = Color.LightGray;
            }
        }

        private void messageControl1_SendPacket(object sender, PacketData packet)
        {
            can.InjectMessage(packet);
        }

        public void AddPacket(PacketData pd)
        {
            // Packets that arrive after the form is closed are dropped, because BeginInvoke needs
            // a live window handle.
            if (this.IsDisposed)
                return;
            BeginInvoke(new Action(() => AddPacketToList(pd)));
        }

        internal void SetPower(bool power)
        {
            messageControl1.EnableSending(power);
        }

        public void SetAutoSend(bool enabled)
        {
            messageControl1.AutoSenderEnabled = enabled;
        }

        /// <summary>
        /// False while monitor mode is checked.
        /// </summary>
        public bool WriteEnabled
        {
            get { return !monitorMode; }
        }

        private void monitorCheck_CheckedChanged(object sender, EventArgs e)
        {
            monitorMode = monitorCheck.Checked;
        }

        private void clearIncoming_Click(object sender, EventArgs e)
        {
            incomingList.Clear();
        }
    }
}
