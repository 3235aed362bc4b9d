/*
 * Shows one two-colour LED beside a text label and keeps two on/off flags that together pick the
 * LED's colour. Each flag write recomputes the LED's Value from both flags: LedOn1, LedOn2, SetLed
 * and the ILEDControl views all do this. The flags hold the state and the LED only displays it.
 * LED1 and LED2 each carry a fixed index and call back into GetLed and SetLed, which gives callers
 * a handle to a single LED.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLibrary
{
    public class BiLedWithLabel : UserControl
    {
        /// <summary>
        /// led1 adds 1 and led2 adds 2 to the LED Value. The LED shows 0 as off, 1 as ColorA, 2 as
        /// ColorB and 3 as ColorAB.
        /// </summary>
        bool led1 = false, led2 = false;
        LedControl ledC1;
        LedControl ledC2;
        private LED led;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components = null;

        public BiLedWithLabel()
        {
            InitializeComponent();
            ledC1 = new LedControl(this, 0);
            ledC2 = new LedControl(this, 1);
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

        /// <summary>
        /// These colour properties and OffColor pass straight through to the LED, whose setters
        /// redraw its cached image for that state.
        /// </summary>
        public Color OnColorA
        {
            get { return this.led.ColorA; }
            set { this.led.ColorA = value; }
        }

        public Color OnColorB
        {
            get { return this.led.ColorB; }
            set { this.led.ColorB = value; }
        }

        public Color OnColorAB
        {
            get { return this.led.ColorAB; }
            set { this.led.ColorAB = value; }
        }

        public Color OffColor
        {
            get { return this.led.ColorOff; }
            set { this.led.ColorOff = value; }
        }

        public bool LedOn1
        {
            get { return led1; }
            set { led1 = value; this.led.Value = (led1 ? 1 : 0) + (led2 ? 2 : 0); }
        }

        public bool LedOn2
        {
            get { return led2; }
            set { led2 = value; this.led.Value = (led1 ? 1 : 0) + (led2 ? 2 : 0); }
        }

        public ILEDControl LED1
        {
            get { return ledC1; }
        }


        public ILEDControl LED2
        {
            get { return ledC2; }
        }

        public void SetLed(int id, bool val)
        {
            if (id == 0)
                this.led1 = val;
            else if (id == 1)
                this.led2 = val;
            // This line also runs for an id other than 0 or 1. The flags are then unchanged, so
            // the same Value is written again. Example: led1 false and led2 true give 0 + 2 = 2,
            // the ColorB state.
            this.led.Value = (led1 ? 1 : 0) + (led2 ? 2 : 0);
        }

        /// <summary>
        /// Ids other than 0 and 1 read as off instead of failing.
        /// </summary>
        public bool GetLed(int id)
        {
            if (id == 0)
                return led1;
            else if (id == 1)
                return led2;
            else
                return false;
        }

        public String ToolTip
        {
            get
            {
                return toolTip1.GetToolTip(this);
            }
            // The tip is attached to the label and the LED as well as to this control, so hovering
            // over any of them shows it. The getter reads back only this control's entry.
            set
            {
                toolTip1.SetToolTip(this, value);
                toolTip1.SetToolTip(label, value);
                toolTip1.SetToolTip(led, value);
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label = new System.Windows.Forms.Label();
            this.led = new LED();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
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
            this.led.ColorA = System.Drawing.Color.DarkRed;
            this.led.ColorAB = System.Drawing.Color.Orange;
            this.led.ColorB = System.Drawing.Color.DarkGreen;
            this.led.ColorOff = System.Drawing.Color.Black;
            this.led.Location = new System.Drawing.Point(0, 0);
            this.led.Name = "led";
            this.led.Size = new System.Drawing.Size(13, 13);
            this.led.TabIndex = 0;
            this.led.TabStop = false;
            this.led.Value = 0;
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // BiLedWithLabel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.label);
            this.Controls.Add(this.led);
            this.Name = "BiLedWithLabel";
            this.Size = new System.Drawing.Size(47, 16);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Index 0 maps to led1 and index 1 to led2. The object keeps no state of its own, so reads
        /// reflect the parent's current flags.
        /// </summary>
        private class LedControl : ILEDControl
        {
            BiLedWithLabel led;
            int index;

            public LedControl(BiLedWithLabel led, int index)
            {
                this.led = led;
                this.index = index;
            }

            public bool Value
            {
                get
                {
                    return led.GetLed(index);
                }
                set
                {
                    led.SetLed(index, value);
                }
            }
        }

        public interface ILEDControl
        {
            bool Value
            {
                get;
                set;
            }
        }
    }
}
