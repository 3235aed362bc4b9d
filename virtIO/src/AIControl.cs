/*
 * An analog-input row in which a trackbar and a number box edit one shared value, held internally
 * at 16 bits and shown in the number box at a selectable resolution of 8 to 16 bits. The trackbar
 * works on the raw internal value, while the number box shows that value shifted right by
 * internalRes minus resolution. A user edit in either one updates the other and raises
 * ValueChanged once. The do_not_update flag stops code-driven changes to the number box from
 * feeding back through num_ValueChanged.
 */
using System;
using System.Windows.Forms;

namespace virtIO
{
    partial class AIControl : IOControl
    {
        public event EventHandler ValueChanged;
        private int _value;
        /// <summary>
        /// Bit width shown in the number box; AnalogResolution keeps it between 8 and internalRes.
        /// </summary>
        int resolution = 10; // bits
        int internalRes = 16;
        /// <summary>
        /// While true, num_ValueChanged and track_Scroll ignore their events, so code can set the
        /// widgets without rewriting _value or raising ValueChanged.
        /// </summary>
        bool do_not_update = false;

        public AIControl()
        {
            InitializeComponent();

            // Widens the trackbar to the full internal range of 0 to 65535. This must come after
            // InitializeComponent, which creates the trackbar with a smaller maximum.
            track.Maximum = (1 << internalRes) - 1;

            updateMode();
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
                // Values above 65535 are dropped. If the number shown changes, setting num.Value
                // runs num_ValueChanged, which rewrites _value from the number box and raises
                // ValueChanged; at 10 bits, 1000 shows 15 and becomes 960.
                if (value < (1 << internalRes))
                {
                    _value = value;
                    track.Value = value;
                    num.Value = _value >> (internalRes - resolution);
                }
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
                // At 10 bits the shift is 6, so 1023 becomes 65472. 1024 becomes 65536 and is
                // clamped to 65535.
                _value = value << (internalRes - resolution);
                if (_value > (1 << internalRes) - 1) _value = (1 << internalRes) - 1;
                track.Value = _value;
                num.Value = _value >> (internalRes - resolution);
            }
        }

        public int AnalogResolution
        {
            get { return resolution; }
            set
            {
                // Values outside 8 to 16 are ignored and the current resolution stays.
                if (value >= 8 && value <= internalRes)
                {
                        resolution = value;
                        updateMode();
                }
            }
        }
        #endregion Public properties

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            nameLabel.Enabled = Enabled;
            track.Enabled = Enabled;
            num.Enabled = Enabled;
        }

        private void updateMode()
        {
            do_not_update = true;
            // At 10 bits the number box runs 0 to 1023, and one small trackbar step is 64, one
            // step of the shown number.
            num.Maximum = (1 << resolution) - 1;
            num.Value = _value >> (internalRes - resolution);
            track.SmallChange = 1 << (internalRes - resolution);
            do_not_update = false;
        }

        private void num_ValueChanged(object sender, EventArgs e)
        {
            if (!do_not_update)
            {
                // Here the value comes from the number box, so it always lands on a multiple of
                // the step size.
                _value = (int)num.Value << (internalRes - resolution);
                track.Value = _value;
                OnValueChange();
            }
        }

        private void track_Scroll(object sender, EventArgs e)
        {
            if (!do_not_update)
            {
                _value = track.Value;
                // The number box follows without raising ValueChanged a second time.
                do_not_update = true;
                num.Value = _value >> (internalRes - resolution);
                do_not_update = false;
                OnValueChange();
            }
        }

        private void OnValueChange()
        {
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }
    }
}
