/*
 * A single LED with a name label, used as one output line. Value only stores a number, and the LED
 * shows it only when UpdateIO runs, so callers set values first and then redraw together. Color
 * reads and writes the LED's ColorA. Text sets the label and reports the width it needs through
 * NeededWidth.
 */
using ControlLibrary;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace virtIO
{
    partial class LEDControl : IOControl
    {
        private int _value;

        public LEDControl()
        {
            InitializeComponent();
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
                // Width reaches the label's right edge, so a longer name asks for more room.
                NeededWidth = nameLabel.Left + nameLabel.Width;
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
                _value = value;
            }
        }
        public Color Color
        {
            get
            {
                return led.ColorA;
            }
            set
            {
                led.ColorA = value;
            }
        }

        #endregion Public properties

        public void UpdateIO()
        {
            // Pushes the stored value to the LED; until this runs, the LED keeps showing the
            // earlier value.
            led.Value = _value;
        }
    }
}
