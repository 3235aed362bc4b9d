/*
 * Wraps a VSwitch with a label underneath and exposes its Checked state, the label's Text and one
 * shared tooltip. The switch's CheckedChanged is forwarded as this control's event. Clicking the
 * label flips Checked through the switch, so a label click goes the same way as setting Checked
 * from code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLibrary
{
    /// <summary>
    /// One DIP switch: a VSwitch with its label below. CheckedChanged is raised with this control
    /// as sender.
    /// </summary>
    public class VSwitchWithLabel : UserControl
    {
        private Label label;
        private VSwitch switch1;
        private ToolTip toolTip1;
        private IContainer components = null;

        public event EventHandler CheckedChanged;

        public VSwitchWithLabel()
        {
            // components is made first because the tooltip registers itself with it and is
            // disposed through it in Dispose.
            components = new Container();
            label = new Label();
            switch1 = new VSwitch();
            toolTip1 = new ToolTip(components);
            SuspendLayout();
            switch1.Location = new Point(3, 3);
            switch1.Size = new Size(13, 26);
            switch1.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, e);
            label.AutoSize = true;
            // The label starts at y=32, 3 pixels below the switch's bottom edge at 3+26=29.
            label.Location = new Point(3, 32);
            label.Text = "1";
            // A disabled switch ignores label clicks too.
            label.Click += (s, e) => { if (switch1.Enabled) Checked = !Checked; };
            Controls.Add(switch1);
            Controls.Add(label);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Margin = new Padding(0);
            ResumeLayout(false);
            PerformLayout();
        }

        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public bool Checked
        {
            get { return switch1.Checked; }
            set { switch1.Checked = value; }
        }

        /// <summary>
        /// Shown over the switch and its label; null removes it.
        /// </summary>
        public string ToolTip
        {
            // The value is read back from this control only; the setter puts the same text on all
            // three.
            get { return toolTip1.GetToolTip(this); }
            set
            {
                toolTip1.SetToolTip(this, value);
                toolTip1.SetToolTip(label, value);
                toolTip1.SetToolTip(switch1, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
