using System;
using System.Windows.Forms;

namespace MemoryIO
{
    /// <summary>
    /// One memory cell: its number and its value as a signed 32-bit number. ValueChanged is raised
    /// only when the user enters a new value (Enter or leaving the box), not when Value is set.
    /// </summary>
    internal partial class MemoryEntry : UserControl
    {
        public event EventHandler ValueChanged;

        private int id;
        private int value;

        public MemoryEntry()
        {
            InitializeComponent();
        }

        public int Id
        {
            get { return id; }
            set
            {
                id = value;
                idLabel.Text = value + ":";
            }
        }

        /// <summary>
        /// A value that has not changed leaves text the user is typing in place.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                if (this.value != value || !valueBox.Modified)
                {
                    this.value = value;
                    valueBox.Text = value.ToString();
                    valueBox.Modified = false;
                }
            }
        }

        public bool ReadOnly
        {
            get { return valueBox.ReadOnly; }
            set { valueBox.ReadOnly = value; }
        }

        /// <summary>
        /// Takes a signed or an unsigned 32-bit number; 4294967295 is the cell value -1. Any other
        /// text brings the old value back.
        /// </summary>
        private void Commit()
        {
            if (!valueBox.Modified) return;
            valueBox.Modified = false;
            long parsed;
            if (long.TryParse(valueBox.Text, out parsed) && parsed >= int.MinValue && parsed <= uint.MaxValue
                && unchecked((int)parsed) != value)
            {
                value = unchecked((int)parsed);
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
            valueBox.Text = value.ToString();
        }

        private void valueBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                Commit();
            }
        }

        private void valueBox_Leave(object sender, EventArgs e)
        {
            Commit();
        }
    }
}
