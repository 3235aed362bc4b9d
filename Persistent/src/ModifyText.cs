/*
 * Wraps a fixed dialog for entering one persistent string and its slot number. The caller sets
 * Value, Index and MaxIndex before showing it and reads them back after it closes. A negative
 * Index puts the dialog in create mode, where the slot can be chosen; any other value puts it in
 * edit mode, where the slot is fixed. On closing, the typed slot number is taken into the box.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Persistent
{
    internal partial class ModifyText : Form
    {
        public string Value
        {
            get { return this.text.Text; }
            set { this.text.Text = value; }
        }

        private int _index;
        public int Index
        {
            // Reads the box rather than _index, so after the dialog closes this returns the slot
            // the user chose or typed.
            get { return (int)this.indexVal.Value; }
            set
            {
                _index = value;
                // _index keeps the raw value for VisibleChanged, while the box is clamped to at
                // least 1; for example, Index = -1 stores -1 and shows 1.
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
                // For example, MaxIndex = 64 limits the box to 64 and sets the label to "Index
                // number(1..64)".
                this.indexLabel.Text = String.Format("Index number(1..{0})", _maxIndex);
            }
        }

        public ModifyText()
        {
            this.InitializeComponent();
        }

        private void ModifyText_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // The mode is chosen each time the dialog becomes visible, so Index must be set
                // before Show or ShowDialog.
                if (_index < 0)
                {
                    this.Text = "Create New Persistent String";
                    this.indexVal.Enabled = true;
                }
                else
                {
                    this.Text = "Edit Persistent String";
                    this.indexVal.Enabled = false;
                }
            }
        }

        private void ModifyText_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, whether Save or Cancel was pressed, so Index reflects whatever
            // text is in the box.
            TakeTyped(this.indexVal);
        }

        /// <summary>
        /// Mono misses a number typed in a box once the box has shown a number it was given, so
        /// the dialogs take the text when they close, within the box's limits.
        /// </summary>
        internal static void TakeTyped(params NumericUpDown[] boxes)
        {
            foreach (NumericUpDown box in boxes)
            {
                decimal typed;
                // Text that does not parse leaves the box's current Value unchanged.
                if (decimal.TryParse(box.Text, out typed))
                {
                    // Rounds, then clamps; with limits 1..192, "7.6" gives 8, "500" gives 192 and
                    // "0" gives 1, and Math.Round's default half-to-even rule turns "2.5" into 2.
                    box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, Math.Round(typed)));
                }
            }
        }

        private void ModifyText_Activated(object sender, EventArgs e)
        {
            this.text.Focus();
            // Places the caret at the start with nothing selected, so typing does not replace the
            // preset text.
            this.text.Select(0, 0);
        }
    }
}
