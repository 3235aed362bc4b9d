/*
 * An analog-output row that shows a value as a progress bar over the full 16-bit range and as a
 * number label scaled to 8 to 16 bits. Setting Value or ScaledValue only stores the number.
 * UpdateIO must be called to redraw, and it skips the redraw when the value is unchanged since the
 * last call. old_value starts at -1, which no stored value can equal, so the first UpdateIO always
 * draws.
 */
using System;

namespace virtIO
{
    partial class AOControl : IOControl
    {
        private int _value;

        int resolution = 10; // bits
        int internalRes = 16;
        int old_value = -1;

        public AOControl()
        {
            InitializeComponent();

            // Sets the bar's range to 0 to 65535, after InitializeComponent has created it with a
            // smaller maximum.
            valueBar.Maximum = (1 << internalRes) - 1;

            // The row is display-only, so tabbing skips it.
            this.TabStop = false;
        }
        public int AnalogResolution
        {
            get { return resolution; }
            set
            {
                    if (value >= 8 && value <= internalRes)
                    {
                        resolution = value;
                        updateMode();
                    }
            }
        }

        private void updateMode()
        {
            // The label is redrawn at the new resolution even when the value stays the same.
            old_value = -1;
            UpdateIO();
        }
        #region Public properties
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override String Text
        {
            get
            {
                return nameLabel.Text;
            }
            set
            {
                nameLabel.Text = value;
                // The minimum width reaches the label's right edge, and the height stays at the
                // base control's FixedHeight.
                MinimumSize = new System.Drawing.Size(nameLabel.Left + nameLabel.Width,
                    FixedHeight);
            }
        }
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Clamps to 0 to 65535. This must run after the constructor has widened
                // valueBar.Maximum.
                if (value < 0) _value = 0;
                else if (value > valueBar.Maximum) _value = valueBar.Maximum;
                else _value = value;
            }
        }
        public int ScaledValue
        {
            get
            {
                return _value >> (internalRes - resolution);
            }
            set
            {
                // At 10 bits the shift is 6, so 1023 becomes 65472 and 1024 is clamped to 65535.
                // Negative input is not clamped here.
                _value = value << (internalRes - resolution);
                if (_value > (1 << internalRes) - 1) _value = (1 << internalRes) - 1;
            }
        }
        #endregion Public properties

        public void UpdateIO()
        {
            if (old_value != _value) // only update if the value has changed
            {
                old_value = _value;
                // The bar is first set to a neighbouring value and then to the target. At the top
                // value 65535 the neighbour is 65534, so the step stays within range.
                if (_value < valueBar.Maximum) valueBar.Value = _value + 1;
                else valueBar.Value = _value - 1;
                valueBar.Value = _value;
                // The label shows the scaled value; at 10 bits, 65472 is shown as 1023.
                valueLabel.Text = (_value >> (internalRes - resolution)).ToString();
            }
        }
    }
}
