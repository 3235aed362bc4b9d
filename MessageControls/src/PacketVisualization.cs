using System;
using System.Text;

namespace MessageControls
{
    /// <summary>
    /// A packet as the lists show it: CAN ID in hex (eight digits when extended), sender and
    /// receiver, and the data of its length as hex bytes or as text.
    /// </summary>
    public class PacketVisualization
    {
        public PacketVisualization(PacketData packet)
        {
            Packet = packet;
        }

        public PacketData Packet { get; private set; }

        public string Name
        {
            get { return Packet.Name; }
        }

        public string ID
        {
            get { return "0x" + Packet.ID.ToString(Packet.ExtId ? "X8" : "X3"); }
        }

        public string From
        {
            get { return Packet.Sender.ToString(); }
        }

        public string Receiver
        {
            get { return Packet.Receiver.ToString(); }
        }

        public bool Broadcast
        {
            get { return Packet.Receiver == 0; }
        }

        public string DataString
        {
            get
            {
                int len = Math.Min(Packet.Len, Packet.Data.Length);
                if (len == 0) return "";
                return Packet.Binary ? BitConverter.ToString(Packet.Data, 0, len).Replace('-', ' ') : Encoding.Default.GetString(Packet.Data, 0, len);
            }
        }

        public string Period
        {
            get { return Packet.Period > 0 ? Packet.Period.ToString() : ""; }
        }
    }
}
