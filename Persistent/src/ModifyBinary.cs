using System;
using System.Windows.Forms;
using ControlLibrary;

namespace PersistentData
{
    /// <summary>
    /// Creates or changes a binary entry: its bytes in a hex box and their number (1..255).
    /// </summary>
    internal partial class ModifyBinary : Form
    {
        /// <summary>
        /// The bytes shown; the first DataSize of them are the entry's. Bytes past the size are
        /// kept, so making the entry shorter and longer again brings them back.
        /// </summary>
        private byte[] buffer = new byte[byte.MaxValue];
        private FixedByteProvider provider = new FixedByteProvider(byte.MaxValue);

        private int _index;
        /// <summary>
        /// As in ModifyText: a negative value opens the dialog to create an entry, with the index
        /// chosen by the user.
        /// </summary>
        public int Index
        {
            get { return (int)this.indexVal.Value; }
            set
            {
                _index = value;
                this.indexVal.Value = _index < 1 ? 1 : _index;
            }
        }

        private int _maxIndex = 192;
        public int MaxIndex
        {
            get { return _maxIndex; }
            set
            {
                _maxIndex = value;
                this.indexVal.Maximum = _maxIndex;
                this.indexLabel.Text = String.Format("Index number(1..{0})", _maxIndex);
            }
        }

        public byte DataSize
        {
            get { return (byte)this.sizeVal.Value; }
        }

        public ModifyBinary()
        {
            this.InitializeComponent();
            this.hexBox.ByteProvider = provider;
        }

        /// <summary>
        /// Shows a copy of the first len bytes of data (zeros for null), so Cancel leaves the
        /// entry as it was.
        /// </summary>
        public void SetData(byte[] data, int len)
        {
            Array.Clear(buffer, 0, buffer.Length);
            if (data != null)
            {
                Array.Copy(data, buffer, Math.Min(len, data.Length));
            }
            this.sizeVal.Value = len;
            provider.SetData(buffer, len);
        }

        /// <summary>
        /// A copy of the entry's DataSize bytes.
        /// </summary>
        public byte[] GetData()
        {
            byte[] data = provider.CloneData();
            Array.Resize(ref data, DataSize);
            return data;
        }

        private void sizeVal_ValueChanged(object sender, EventArgs e)
        {
            provider.SetData(buffer, DataSize);
        }

        private void ModifyBinary_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (_index < 0)
                {
                    this.Text = "Create New Persistent Binary";
                    this.indexVal.Enabled = true;
                }
                else
                {
                    this.Text = "Edit Persistent Binary";
                    this.indexVal.Enabled = false;
                }
            }
        }

        private void ModifyBinary_FormClosing(object sender, FormClosingEventArgs e)
        {
            Persistent.ModifyText.TakeTyped(this.indexVal, this.sizeVal);
        }

        private void ModifyBinary_Activated(object sender, EventArgs e)
        {
            this.hexBox.Focus();
        }
    }
}
