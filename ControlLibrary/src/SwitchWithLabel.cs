/*
 * Pairs a Switch with a text label and republishes the switch's state. Clicking the label or this
 * control toggles the switch unless the switch is disabled. Each switch change is raised again as
 * this control's CheckedChanged, with this control as sender. Text and Checked forward straight to
 * the label and the switch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLibrary
{
    public class SwitchWithLabel : UserControl
    {
        private System.Windows.Forms.Label label;
        private Switch switch1;
        private System.ComponentModel.IContainer components = null;

        public SwitchWithLabel()
        {
            InitializeComponent();
        }

        [Bindable(true),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return this.label.Text; }
            set { this.label.Text = value; }
        }

        public bool Checked
        {
            get { return switch1.Checked; }
            set { switch1.Checked = value; }
        }

        /// <summary>
        /// Wired to both the label's Click and this control's Click, so a click on either toggles
        /// the switch, which then fires switch1_CheckedChanged.
        /// </summary>
        private void label_Click(object sender, EventArgs e)
        {
            if (switch1.Enabled)
                switch1.Checked = !switch1.Checked;
        }

        private System.EventHandler CheckedChangedHandler;

        public event System.EventHandler CheckedChanged
        {
            add { CheckedChangedHandler += value; }
            remove { CheckedChangedHandler -= value; }
        }

        /// <summary>
        /// Raises the event again with this control as sender, so handlers see the wrapper instead
        /// of the inner Switch.
        /// </summary>
        private void switch1_CheckedChanged(object sender, EventArgs e)
        {
            this.OnCheckedChanged(e);
        }

        protected void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChangedHandler != null)
                CheckedChangedHandler(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.switch1 = new Switch();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(20, 2);
            this.label.Margin = new System.Windows.Forms.Padding(3);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(28, 13);
            this.label.TabIndex = 1;
            this.label.Text = "Text";
            this.label.Click += new System.EventHandler(this.label_Click);
            // 
            // switch1
            // 
            this.switch1.Checked = false;
            this.switch1.GradientBottom = System.Drawing.SystemColors.ControlDark;
            this.switch1.GradientTop = System.Drawing.SystemColors.ControlLight;
            this.switch1.HighlightColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.switch1.Location = new System.Drawing.Point(2, 2);
            this.switch1.Name = "switch1";
            this.switch1.OffColor = System.Drawing.Color.DarkRed;
            this.switch1.OnColor = System.Drawing.Color.DarkGreen;
            this.switch1.Size = new System.Drawing.Size(15, 15);
            this.switch1.TabIndex = 2;
            this.switch1.Text = "switch1";
            this.switch1.CheckedChanged += new System.EventHandler(this.switch1_CheckedChanged);
            // 
            // SwitchWithLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.label);
            this.Controls.Add(this.switch1);
            this.Name = "SwitchWithLabel";
            this.Size = new System.Drawing.Size(51, 20);
            this.Click += new System.EventHandler(this.label_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
