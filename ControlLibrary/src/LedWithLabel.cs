/*
 * Pairs an LED with a text label, mapping Text onto the label and OnColor and OffColor onto the
 * LED; LedOn stores the state and sets the LED's Value to 1 or 0.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLibrary
{
    /// <summary>
    /// Labelled lamp driven by one signal: OnColor when LedOn, OffColor otherwise. LedOn may be
    /// set from any thread; the lamp is then changed on the UI thread.
    /// </summary>
    public class LedWithLabel : UserControl
    {
        bool ledOn = false;
        private LED led;
        private System.Windows.Forms.Label label;

        public LedWithLabel()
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

        public Color OnColor
        {
            get { return this.led.ColorA; }
            set { this.led.ColorA = value; }
        }

        public Color OffColor
        {
            get { return this.led.ColorOff; }
            set { this.led.ColorOff = value; }
        }

        public bool LedOn
        {
            get { return ledOn; }
            set
            {
                ledOn = value;
                // InvokeRequired is false while no handle exists, so before the handle is made the
                // LED is set directly on the caller's thread.
                if (InvokeRequired && IsHandleCreated)
                {
                    // The queued call reads ledOn when it runs, not when it was queued, so several
                    // quick sets all end on the latest value.
                    BeginInvoke(new Action(() => this.led.Value = ledOn ? 1 : 0));
                }
                else
                {
                    this.led.Value = ledOn ? 1 : 0;
                }
            }
        }

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.led = new LED();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(16, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(28, 13);
            this.label.TabIndex = 1;
            this.label.Text = "Text";
            // 
            // led
            // 
            this.led.ColorA = System.Drawing.Color.Lime;
            this.led.ColorOff = System.Drawing.Color.Black;
            this.led.Location = new System.Drawing.Point(0, 0);
            this.led.Name = "led";
            this.led.Size = new System.Drawing.Size(13, 13);
            this.led.TabIndex = 0;
            this.led.TabStop = false;
            this.led.Value = 0;
            // 
            // LedWithLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.label);
            this.Controls.Add(this.led);
            this.Name = "LedWithLabel";
            this.Size = new System.Drawing.Size(47, 16);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
