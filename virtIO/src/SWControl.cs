/*
 * A labelled switch as an I/O control: Value is the switch's checked state, and its CheckedChanged
 * is passed on as ValueChanged with this control as sender. Renaming sets NeededWidth from the
 * switch's right edge, and enabling or disabling the control carries over to the switch.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace virtIO
{
    partial class SWControl : IOControl
    {
        public SWControl()
        {
            InitializeComponent();
        }
        //Declare event that will be fired when Value changes.
        public event EventHandler ValueChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        EditorBrowsable(EditorBrowsableState.Always),
        Bindable(true),
        Browsable(true)]
        public override string Text
        {
            get
            {
                return switchWithLabel1.Text;
            }
            set
            {
                switchWithLabel1.Text = value;
                NeededWidth = this.switchWithLabel1.Left + this.switchWithLabel1.Width;
            }
        }

        public bool Value
        {
            get
            {
                return this.switchWithLabel1.Checked;
            }
            set
            {
                this.switchWithLabel1.Checked = value;
            }
        }

        /// <summary>
        /// Passing Enabled on makes switches in the panel's disabled range appear disabled as well.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.switchWithLabel1.Enabled = this.Enabled;
        }

        private void switchWithLabel1_CheckedChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(this, e);
            }
        }

    }
}
