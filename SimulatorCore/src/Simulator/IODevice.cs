/*
 * Models one simulated IO module: how many digital, analog, DIP and LED points it has, where its
 * digital and analog points start in a shared global numbering, their current values, and display
 * names for them. Callers set the counts through the constructor or SetCounts, and set the start
 * offsets through SetStart. GetLocalId and GetGlobalId then convert between global ids and indexes
 * local to this device. GetName uses the global form to build keys into the name table supplied by
 * SetNames. ToString and CompareTo give a display label and a sort order by network id and then
 * address.
 */
using System;
using System.Collections.Generic;

namespace Simulator
{
    public class IODevice : IComparable<IODevice>
    {
        /// <summary>
        /// Per-kind point counts; they bound the id conversions below and the analog value arrays.
        /// </summary>
        public int DigInCount = 0;
        public int DigOutCount = 0;
        public int AInCount = 0;
        public int AOutCount = 0;
        public int LedCount = 0;
        /// <summary>
        /// Analog resolutions default to 16 and change only through SetRes.
        /// </summary>
        public int AInRes = 16;
        public int AOutRes = 16;
        public int SwCount = 0;
        public int DipCount = 0;
        /// <summary>
        /// Sentinel compared against netid in ToString; netid itself starts at -1, not at this
        /// value.
        /// </summary>
        public const sbyte INVAL_NETID = 100;

        /// <summary>
        /// Direction of a project's IO entry.
        /// </summary>
        public enum EIODeviceType { OUT = 0, IN = 1 }

        /// <summary>
        /// First global id of each kind on this device; the conversions add or subtract these
        /// offsets.
        /// </summary>
        public int dinStart = 0;
        public int doutStart = 0;
        public int ainStart = 0;
        public int aoutStart = 0;

        /// <summary>
        /// Allocated at the analog counts by the constructor and enlarged by SetCounts; InputVal,
        /// OutputVal, LEDVal and DipVal are plain value fields.
        /// </summary>
        public int[] AInVal;
        public int[] AOutVal;
        public uint InputVal = 0;
        public uint OutputVal = 0;
        public ushort LEDVal = 0;
        public ushort DipVal = 0;

        public string Name = null;
        
        public byte address = 0;
        public sbyte netid = -1;
        public bool inUse = true;

        /// <summary>
        /// Keys pack an IO_TYPES value above bit 16 with an id in the low bits, as GetName builds
        /// them.
        /// </summary>
        Dictionary<int, List<IOName>> IOnames = new Dictionary<int, List<IOName>>();

        /// <summary>
        /// The start offsets stay 0 until SetStart is called, and the dipsw argument is stored in
        /// SwCount.
        /// </summary>
        public IODevice(int digIn, int digOut, int aIn, int aOut, int dipsw, int led)
        {
            DigInCount = digIn;
            DigOutCount = digOut;
            AInCount = aIn;
            AInVal = new int[aIn];
            AOutCount = aOut;
            AOutVal = new int[aOut];
            SwCount = dipsw;
            LedCount = led;
        }

        /// <summary>
        /// The analog arrays only ever grow: lowering a count keeps the old array length, and
        /// values past the new count stay in place.
        /// </summary>
        public void SetCounts(int digIn, int digOut, int aIn, int aOut, int dipsw, int led)
        {
            DigInCount = digIn;
            DigOutCount = digOut;
            if (AInCount < aIn)
            {
                Array.Resize(ref AInVal, aIn);
            }
            AInCount = aIn;

            if (AOutCount < aOut)
            {
                Array.Resize(ref AOutVal, aOut);
            }
            AOutCount = aOut;
            SwCount = dipsw;
            LedCount = led;
        }
        public void SetRes(int aInRes, int aOutRes)
        {
            this.AInRes = aInRes;
            this.AOutRes = aOutRes;
        }

        public void SetStart(int dinStart, int doutStart, int ainStart, int aoutStart)
        {
            this.dinStart = dinStart;
            this.doutStart = doutStart;
            this.ainStart = ainStart;
            this.aoutStart = aoutStart;
        }

        /// <summary>
        /// Returns the index within this device or -1 when the id is outside this device's range,
        /// e.g. ainStart 8 and AInCount 4 map global 10 to 2 and global 12 to -1.
        /// </summary>
        public int GetLocalId(IO_TYPES type, int id)
        {
            switch (type)
            {
                case IO_TYPES.TYPE_AIN:
                    if (id >= ainStart && id < (ainStart + AInCount))
                    {
                        return id - ainStart;
                    }
                    break;
                case IO_TYPES.TYPE_AOUT:
                    if (id >= aoutStart && id < (aoutStart + AOutCount))
                    {
                        return id - aoutStart;
                    }
                    break;
                case IO_TYPES.TYPE_DIN:
                    if (id >= dinStart && id < (dinStart + DigInCount))
                    {
                        return id - dinStart;
                    }
                    break;
                case IO_TYPES.TYPE_DOUT:
                    if (id >= doutStart && id < (doutStart + DigOutCount))
                    {
                        return id - doutStart;
                    }
                    break;

                // DIP and LED ids are not offset, so local and global ids are the same.
                case IO_TYPES.TYPE_DIP:
                    if ((id >= 0) && (id < DipCount))
                    {
                        return id;
                    }
                    break;
                // LED ids 4 to 6 are accepted even when LedCount is smaller.
                case IO_TYPES.TYPE_LED:
                    if ((id >= 0) && ((id < LedCount)
                        || (id >= 4 && id <= 6)))
                    {
                        return id;
                    }
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Reverse of GetLocalId: adds the start offset when the id is below the count, e.g.
        /// dinStart 16 turns local input 3 into 19, otherwise -1.
        /// </summary>
        public int GetGlobalId(IO_TYPES type, int id)
        {
            switch (type)
            {
                case IO_TYPES.TYPE_AIN:
                    if (id < AInCount)
                    {
                        return id + ainStart;
                    }
                    break;
                case IO_TYPES.TYPE_AOUT:
                    if (id < AOutCount)
                    {
                        return id + aoutStart;
                    }
                    break;
                case IO_TYPES.TYPE_DIN:
                    if (id < DigInCount)
                    {
                        return id + dinStart;
                    }
                    break;
                case IO_TYPES.TYPE_DOUT:
                    if (id < DigOutCount)
                    {
                        return id + doutStart;
                    }
                    break;
                case IO_TYPES.TYPE_DIP:
                    if (id < DipCount)
                    {
                        return id;
                    }
                    break;
                case IO_TYPES.TYPE_LED:
                    // Allows three ids beyond LedCount.
                    if (id < LedCount + 3)
                    {
                        return id;
                    }
                    break;
            }

            return -1;
        }

        public void SetNames(Dictionary<int, List<IOName>> names)
        {
            IOnames = names;
        }

        /// <summary>
        /// With any LEDs present the id is used unchanged as the key; otherwise it is first
        /// converted to a global id.
        /// </summary>
        public List<IOName> GetName(IO_TYPES type, int id)
        {
            int newid;
            if (LedCount > 0)
            {
                newid = id;
            }
            else
            {
                newid = GetGlobalId(type, id);
            }

            if (id < 0) return null;

            // The type occupies bit 16 upward and the id the low bits, so the same number under
            // two types gives two different keys.
            int key = ((byte)type << 16) | newid;
            // An empty list counts as no name, so callers get null in both cases.
            if (IOnames.ContainsKey(key) && IOnames[key].Count > 0)
            {
                return IOnames[key];
            }
            return null;
        }

        public class IOName
        {
            public string Name;
            public string Desc;
            public IOName(string name, string desc = null)
            {
                Name = name;
                Desc = desc;
            }
        }

        /// <summary>
        /// Netid is shown one-based: netid 0 and address 5 give "1 - 5".
        /// </summary>
        public override string ToString()
        {
            if (netid == INVAL_NETID)
            {
                return "<Invalid Net> - " + address;
            }
            else if (string.IsNullOrEmpty(Name))
            {
                return string.Format("{0} - {1}", this.netid + 1, this.address);
            }
            else
                return Name;
        }

        /// <summary>
        /// Orders by netid first and address second, so sorted devices group by network; a null
        /// argument throws when other.netid is read.
        /// </summary>
        public int CompareTo(IODevice other)
        {
            if (netid == other.netid)
            {
                return address.CompareTo(other.address);
            }
            else
            {
                return netid.CompareTo(other.netid);
            }
        }
    }
}
