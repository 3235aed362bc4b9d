/*
 * A digital output control whose Value is only stored until UpdateIO copies it to the read-only
 * arrow, so several outputs set one after another appear on screen at the same UpdateIO call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace virtIO
{
    partial class DOControl : IOControl
    {
        /// <summary>
        /// The value waiting to be shown.
        /// </summary>
        bool _value;
        public DOControl()
        {
            InitializeComponent();
            // Output controls take no keyboard focus, like their arrow.
            this.TabStop = false;
        }

        [Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always),
        Bindable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                return nameLabel.Text;
            }
            set
            {
                nameLabel.Text = value;
                // Minimum width tracks the label's right edge so the name is not clipped.
                this.NeededWidth = nameLabel.Left + nameLabel.Width;
            }
        }

        public bool Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.nameLabel.Enabled = this.Enabled;
            this.valueBox.Enabled = this.Enabled;
        }

        /// <summary>
        /// Until this runs, reading Value gives the new value while the arrow still shows the old
        /// one.
        /// </summary>
        public void UpdateIO()
        {
            this.valueBox.Checked = this._value;
        }
    }
}
