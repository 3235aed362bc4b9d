/*
 * Keeps a column of analog output controls inside the IOPanel frame and passes values, the analog
 * resolution and UpdateIO calls through to them by index. The base MaxCount setter only raises
 * MaxCountChanged, so the handler here must call SetControls for a new count to take effect; Count
 * and VisibleCount then decide which controls are enabled or shown.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace virtIO
{
    class AOPanel : IOPanel
    {
        AOControl[] controls = null;
        private System.ComponentModel.IContainer components = null;

        public AOPanel()
        {
            InitializeComponent();
            controls = new AOControl[0];
            this.SetControls(controls);
            this.MaxCountChanged += new CountEventHandler(AOPanel_MaxCountChanged);
        }

        /// <summary>
        /// A new count, say 4 after 0, discards the old controls and builds four at value 0 with
        /// the current resolution; SetControls then makes MaxCount 4, labels them and clamps Count
        /// and VisibleCount. An equal count keeps the existing controls and their values.
        /// </summary>
        void AOPanel_MaxCountChanged(int newCount)
        {
            if (newCount != controls.Length)
            {
                controls = new AOControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new AOControl();
                    controls[i].AnalogResolution = analogResolution;
                    controls[i].Value = 0;
                }
                SetControls(controls);
            }
        }

        /// <summary>
        /// Indices outside the current controls read as 0 instead of throwing.
        /// </summary>
        public int GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                return controls[idx].Value;
            }
            return 0;
        }

        public void SetValue(int idx, int value)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                controls[idx].Value = value;
            }
        }

        public void UpdateIO()
        {
            foreach (AOControl control in controls)
            {
                control.UpdateIO();
            }
        }

        /// <summary>
        /// Default given to every control the count handler builds.
        /// </summary>
        int analogResolution = 10;
        public int AnalogResolution
        {
            get
            {
                return analogResolution;
            }
            set
            {
                this.analogResolution = value;
                // Controls already built get the new resolution at once, not only the ones created
                // later.
                foreach (AOControl control in this.controls)
                {
                    control.AnalogResolution = analogResolution;
                }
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
            this.SuspendLayout();
            // 
            // AOPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "AOPanel";
            this.ResumeLayout(false);
        }
    }
}
