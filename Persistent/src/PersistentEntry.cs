using System;
using System.Text;

namespace Persistent
{
    public class PersistentEntry : IComparable<PersistentEntry>
    {
        public uint index = 0;
        public PersistentEntryType type;
        public byte len = 0;
        public byte[] data = null;
        private bool dataChanged = false;
        private string _str = null;

        public uint Num { get { return index; } }

        public string Contents { get { return len > 0 ? ToString() : null; } }

        /// <summary>
        /// Callers must call this after changing data, len or type, because ToString otherwise
        /// keeps returning the cached _str.
        /// </summary>
        public void DataChanged()
        {
            dataChanged = true;
        }

        public override string ToString()
        {
            if(_str == null || dataChanged)
            {
                // Returns early without clearing dataChanged, so the text is rebuilt on every call
                // until data is set.
                if (data == null)
                {
                    _str = "* Invalid data *";
                    return _str;
                }
                // Text entries decode the whole data array with the system default encoding,
                // regardless of len.
                if (type == PersistentEntryType.TEXT)
                    _str = String.Format("[{0}]", Encoding.Default.GetString(data));
                else if (type == PersistentEntryType.BINARY)
                {
                    // Each byte takes two hex digits plus a space, so len 3 with bytes 0A 1B FF
                    // gives "0A 1B FF ".
                    StringBuilder s = new StringBuilder(len*3);
                    for (int i = 0; i < len; i++)
                    {
                        s.Append(data[i].ToString("X2"));
                        s.Append(' ');
                    }
                    _str = String.Format("[Len={0,3}::{1}]", len, s.ToString());
                }
                else
                    _str = "Unknown type";
                dataChanged = false;
            }
            return _str;
        }

        // compare on key
        public int CompareTo(PersistentEntry other)
        {
            // Entries are ordered by index alone.
            return index.CompareTo(other.index);
        }
    }
}
