/*
 * Presents up to four labelled switches as a bit field, where bit i of swState mirrors switch i.
 * User clicks reach DIPSW_CheckedChanged, which sets or clears that switch's bit and raises
 * ValueChanged only when the field changes. Writing Value goes the other way and pushes the bits
 * to the switches through UpdateSW. UpdateSW raises internalChange, so those programmatic toggles
 * neither re-enter the bit logic nor raise ValueChanged. Count hides trailing switches and narrows
 * the mask that Value is read through.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlLibrary
{
    public class DIPSW : UserControl
    {
        const int MAX_SWITCHES = 4;
        VSwitchWithLabel[] switches = new VSwitchWithLabel[MAX_SWITCHES];
        ushort swState = 0;
        /// <summary>
        /// Low bits of the visible switches: with four switches, (1 &lt;&lt; 4) - 1 = 15.
        /// </summary>
        ushort mask = (1 << MAX_SWITCHES) - 1;
        /// <summary>
        /// True only while UpdateSW copies bits to the switches, so the CheckedChanged handler
        /// ignores the toggles this causes.
        /// </summary>
        private bool internalChange = false;
        private System.EventHandler ValueChangedHandler;
        int count = MAX_SWITCHES;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.ComponentModel.IContainer components = null;

        public DIPSW()
        {
            InitializeComponent();

            for (int i = 0; i < MAX_SWITCHES; i++)
            {
                switches[i] = new VSwitchWithLabel();
                switches[i].Text = (i + 1).ToString();
                switches[i].CheckedChanged += new System.EventHandler(this.DIPSW_CheckedChanged);
                // Copies the colour set in InitializeComponent, which ran before these switches
                // existed.
                switches[i].BackColor = this.BackColor;
                flowLayoutPanel1.Controls.Add(switches[i]);
            }
        }

        private void DIPSW_CheckedChanged(object sender, EventArgs e)
        {
            if (!internalChange)
            {
                VSwitchWithLabel sw = (VSwitchWithLabel)sender;
                ushort newVal = swState;
                for (int i = 0; i < MAX_SWITCHES; i++)
                {
                    // The sender is matched by reference to find its bit position. Example: switch
                    // 3 (i = 2) turning on while swState is 1 gives 1 | 4 = 5. A sender not in the
                    // array leaves newVal unchanged, so nothing is raised.
                    if (sw == switches[i])
                    {
                        if (sw.Checked)
                            newVal |= (ushort)(1 << i);
                        else
                            newVal &= (ushort)~(1 << i);
                        break;
                    }
                }
                if (newVal != swState)
                {
                    swState = newVal;
                    OnValueChanged();
                }
            }
        }


        private void UpdateSW()
        {
            internalChange = true;
            for (int i = 0; i < MAX_SWITCHES; i++)
            {
                switches[i].Checked = (swState & (ushort)(1 << i)) != 0;
            }
            internalChange = false;
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                for (int i = 0; i < switches.Length; i++)
                {
                    // InitializeComponent sets BackColor before the constructor fills the array,
                    // so slots can still be null here.
                    if (switches[i] != null)
                    {
                        switches[i].BackColor = value;
                    }
                }
            }
        }
        public ushort Value
        {
            get
            {
                // Bits of hidden switches stay stored but are masked out. Example: swState 13
                // (binary 1101) with Count = 2 reads as 1.
                return (ushort)(swState & mask);
            }
            set
            {
                // The unmasked value is stored, and UpdateSW sets hidden switches too. This path
                // raises no ValueChanged.
                if (value != swState)
                {
                    swState = value;
                    UpdateSW();
                }
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
                for (int i = 0; i < count; i++)
                {
                    switches[i].Visible = true;
                }
                for (int i = count; i < MAX_SWITCHES; i++)
                {
                    switches[i].Visible = false;
                }
                // Example: count = 3 gives (1 << 3) - 1 = 7.
                mask = (ushort)((1 << count) - 1);
            }
        }

        /// <summary>
        /// Reads the switch's Checked directly rather than swState. Ids at or beyond Count read as
        /// false.
        /// </summary>
        public bool GetValue(int id)
        {
            if (id < 0 || id >= count)
                return false;
            return switches[id].Checked;
        }

        /// <summary>
        /// Sets that switch's tooltip. Ids outside the visible range are ignored.
        /// </summary>
        public void SetName(int id, string text)
        {
            if (id >= 0 && id < count)
            {
                switches[id].ToolTip = text;
            }
        }

        public event EventHandler ValueChanged
        {
            add { ValueChangedHandler += value; }
            remove { ValueChangedHandler -= value; }
        }

        protected void OnValueChanged()
        {
            if (ValueChangedHandler != null)
                ValueChangedHandler(this, EventArgs.Empty);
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
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(0, 0);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // DIPSW
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Red;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "DIPSW";
            this.Size = new System.Drawing.Size(0, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
