/*
 * Backs a hex editor view with a byte buffer whose length stays fixed: bytes can be overwritten
 * one at a time or all at once, but never inserted or deleted. Each write raises Changed and sets
 * a dirty flag that the viewer clears through ApplyChanges, while SetData swaps in a new array and
 * also raises LengthChanged.
 */
using System;
using Be.Windows.Forms;

namespace ControlLibrary
{
    public class FixedByteProvider : IByteProvider
    {
        private byte[] data;
        private int length;
        /// <summary>
        /// Starts true, so a new provider reports changes before ApplyChanges has ever been called;
        /// OnChanged sets it again after every write.
        /// </summary>
        private bool _hasChanges = true;

        public FixedByteProvider(int size)
        {
            this.data = new byte[size];
            this.length = size;
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than a copy, so later changes to that
        /// array show through; len becomes the reported Length.
        /// </summary>
        public void SetData(byte[] data, int len)
        {
            this.data = data;
            this.length = len;
            OnChanged(new BytesChangedEventArgs(0L, 0));
            OnLengthChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Copies at most Length bytes and zeroes the rest: with Length 16, len 10 copies 10 bytes
        /// and clears 6, while len 20 copies 16 and clears none.
        /// </summary>
        public void WriteRange(byte[] data, int len)
        {
            int copyLen = len > this.Length ? (int)this.Length : len;
            Array.Copy(data, this.data, copyLen);
            Array.Clear(this.data, copyLen, this.length - copyLen);
            OnChanged(new BytesChangedEventArgs(0L, 0));
        }

        public byte[] CloneData()
        {
            return (byte[])this.data.Clone();
        }

        void OnChanged(BytesChangedEventArgs e)
        {
            this._hasChanges = true;
            if (Changed != null)
                Changed(this, e);
        }

        void OnLengthChanged(EventArgs e)
        {
            if (LengthChanged != null)
                LengthChanged(this, e);
        }

        public byte ReadByte(long index)
        {
            return data[index];
        }

        /// <summary>
        /// Out-of-range indexes are ignored without raising Changed.
        /// </summary>
        public void WriteByte(long index, byte value)
        {
            if (index >= 0 && index < data.Length)
            {
                data[index] = value;
                OnChanged(new BytesChangedEventArgs(index));
            }
        }

        public void InsertBytes(long index, byte[] bs)
        {
            // not implemented
        }

        public void DeleteBytes(long index, long length)
        {
            // not implemented
        }

        public long Length
        {
            get { return this.length; }
        }

        public event EventHandler LengthChanged;

        public bool HasChanges()
        {
            return _hasChanges;
        }

        public void ApplyChanges()
        {
            _hasChanges = false;
        }

        public event EventHandler Changed;

        public bool SupportsWriteByte()
        {
            return true;
        }

        public bool SupportsInsertBytes()
        {
            return false;
        }

        public bool SupportsDeleteBytes()
        {
            return false;
        }

        public class BytesChangedEventArgs : EventArgs
        {
            public long index;
            public int length = 1;

            public BytesChangedEventArgs(long index, int length = 1)
            {
                this.index = index;
                this.length = length;
            }
        }
    }
}
