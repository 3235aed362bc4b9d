/*
 * Holds one CAN message for XML storage, keeping the numeric ID and raw bytes in
 * serializer-ignored properties while string twins carry them as text. XmlSerializer reads and
 * writes the string forms, whose setters fill the same fields, and ToPacket then builds a
 * PacketData from them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MessageControls
{
    public class LegacyCan
    {
        private uint id;
        private int time;
        private int type;
        private string name;
        private int size;
        private byte[] data;

        [XmlElement(ElementName = "time")]
        public int Time { get => time; set => time = value; }

        [XmlElement(ElementName = "type")]
        public int Type { get => type; set => type = value; }

        [XmlIgnore]
        public uint ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [XmlElement(ElementName = "ID")]
        public string IdStr
        {
            get
            {
                // Uppercase hex without zero padding, so an ID of 255 is written as "0xFF".
                return "0x" + this.id.ToString("X");
            }
            set
            {
                // The converter reads "0x"-prefixed hex or plain decimal; text that fails to
                // convert is ignored and the previous ID stays.
                try
                {
                    this.id = (uint)new UInt32Converter().ConvertFromString(value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get => name; set => name = value; }

        [XmlElement(ElementName = "size")]
        public int Size { get => size; set => size = value; }

        [XmlIgnore]
        public byte[] Data { get => data; set => data = value; }

        [XmlElement(ElementName = "data")]
        public string DataStr
        {
            get
            {
                return Simulator.Common.ToHex(Data, -1);
            }
            set
            {
                Data = Simulator.Common.HexToBytes(value);
            }
        }

        public PacketData ToPacket()
        {
            // Only a Type of 1 marks an extended ID; Time becomes the packet's period.
            return new PacketData(Data, this.Size, true) { Name = this.Name, ExtId = (Type == 1), ID = this.ID, Period = this.Time };
        }

    }
}
