/*
 * A digital input control: a clickable arrow holds the boolean Value, a label holds the name, and
 * changes of the arrow's checked state are reported through ValueChanged with this control as
 * sender. Clicking the label or the control's own surface toggles the arrow while it is enabled,
 * and Ignition shows the name in italics.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace virtIO
{
    public partial class DIControl : IOControl
    {
        public event EventHandler ValueChanged;
        /// <summary>
        /// Backing field for Ignition; false matches the regular font the label starts with.
        /// </summary>
        bool ign = false;
        public DIControl()
        {
            InitializeComponent();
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
                // The minimum width follows the label's right edge so the whole name stays visible
                // after a rename.
                this.NeededWidth = nameLabel.Left + nameLabel.Width;
            }
        }
        
        public bool Value
        {
            get
            {
                return this.valueBox.Checked;
            }
            set
            {
                this.valueBox.Checked = value;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.nameLabel.Enabled = this.Enabled;
            this.valueBox.Enabled = this.Enabled;
        }

        public bool Ignition
        {
            get
            {
                return ign;
            }
            set
            {
                // Only a real change builds a new Font, so repeated sets leave the label as it is.
                if (value != ign)
                {
                    ign = value;
                    if (value)
                        nameLabel.Font = new Font(nameLabel.Font, FontStyle.Italic);
                    else
                        nameLabel.Font = new Font(nameLabel.Font, FontStyle.Regular);
                }
            }
        }

        private void valueBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged.Invoke(this, e);
        }

        /// <summary>
        /// The designer wires this to both the label's and the control's own Click.
        /// </summary>
        private void nameLabel_Click(object sender, EventArgs e)
        {
            if (this.valueBox.Enabled)
                this.valueBox.Checked = !this.valueBox.Checked;
        }
    }
}
