/*
 * A status row with a name label and an LED. Value only stores a number, and UpdateIO copies it to
 * the LED named led, which spans both table rows. Text sets the first name label and reports the
 * width it needs through NeededWidth.
 */
using ControlLibrary;
using System;

namespace virtIO
{
    partial class DualLEDControl : IOControl
    {
        private int _value;

        public DualLEDControl()
        {
            InitializeComponent();
            // The row is display-only, so tabbing skips it.
            TabStop = false;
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
                return name1Label.Text;
            }
            set
            {
                name1Label.Text = value;
                NeededWidth = name1Label.Left + name1Label.Width;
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
#endregion
        public void UpdateIO()
        {
            // Only led is driven here. led1 and led2 keep the values set in the designer.
            led.Value = _value;
        }
    }
}
