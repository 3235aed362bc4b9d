using System;

namespace MessageControls
{
    /// <summary>
    /// Raised with the packet a control sends or the user picks.
    /// </summary>
    public delegate void PacketEvent(object sender, PacketData packet);

    /// <summary>
    /// One message: a CAN frame (ID, extended ID) or a radio package (sender, receiver), with its
    /// data bytes of which Len count, and for an outgoing one a name and a repeat period (0 = none).
    /// Saved with the outgoing list as XML.
    /// </summary>
    public class PacketData
    {
        public string Name { get; set; }
        public uint ID { get; set; }
        public bool ExtId { get; set; }
        public byte Sender { get; set; }
        public byte Receiver { get; set; }
        public bool Binary { get; set; }
        public byte[] Data { get; set; }
        public int Len { get; set; }
        public int Period { get; set; }

        public PacketData()
        {
            Data = new byte[0];
        }

        public PacketData(byte[] data, int len, bool binary)
        {
            Data = data;
            Len = len;
            Binary = binary;
        }
    }
}
