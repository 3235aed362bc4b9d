/*
 * Holds a column of DOControls, rebuilt in full whenever MaxCount changes, and exposes their
 * stored values by index for IDOPanel. Values written with SetValue appear only after UpdateIO,
 * which pushes each control's value to its arrow.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace virtIO
{
    class DOPanel : IOPanel, IOPanel.IDOPanel
    {
        DOControl[] controls = null;
        private System.ComponentModel.IContainer components = null;

        public DOPanel()
        {
            InitializeComponent();
            controls = new DOControl[0];
            this.SetControls(controls);
            this.MaxCountChanged += new CountEventHandler(DOPanel_MaxCountChanged);
        }

        /// <summary>
        /// A changed count drops all stored values, since the new controls start false; the same
        /// count keeps the old controls untouched.
        /// </summary>
        void DOPanel_MaxCountChanged(int newCount)
        {
            if (newCount != controls.Length)
            {
                controls = new DOControl[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    controls[i] = new DOControl();
                    controls[i].Value = false;
                }
                SetControls(controls);
            }
        }

        /// <summary>
        /// Returns the stored value, which may not yet be shown; out-of-range indices give false.
        /// </summary>
        public bool GetValue(int idx)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                return controls[idx].Value;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range indices are ignored without error.
        /// </summary>
        public void SetValue(int idx, bool value)
        {
            if (idx >= 0 && idx < controls.Length)
            {
                controls[idx].Value = value;
            }
        }

        public void UpdateIO()
        {
            foreach (DOControl control in controls)
            {
                control.UpdateIO();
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
            // DOPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "DOPanel";
            this.ResumeLayout(false);
        }
    }
}
