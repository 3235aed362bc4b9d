/*
 * Shows one checkbox for the intrusion state; each change is stored in a volatile field for
 * readers on other threads and sent to the device through Intrusion.SetIntrusion.
 */
using System;
using System.Windows.Forms;

namespace BoardLib
{
    /// <summary>
    /// Whether the board's intrusion detection sees an intrusion; a change goes to the device at
    /// once.
    /// </summary>
    class IntrusionForm : Simulator.GuiBaseForm
    {
        private System.Windows.Forms.CheckBox detected;
        private Intrusion lib;
        // Read off the UI thread when the emulator starts running.
        private volatile bool current;

        /// <summary>
        /// No initial copy is needed here, since the checkbox and current both start false.
        /// </summary>
        public IntrusionForm(Intrusion lib)
        {
            InitializeComponent();
            this.lib = lib;
        }

        public bool Detected
        {
            get { return current; }
        }

        private void detected_CheckedChanged(object sender, EventArgs e)
        {
            current = detected.Checked;
            lib.SetIntrusion(current);
        }

        private void InitializeComponent()
        {
            this.detected = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // detected
            // 
            this.detected.AutoSize = true;
            this.detected.Location = new System.Drawing.Point(12, 12);
            this.detected.Name = "detected";
            this.detected.TabIndex = 0;
            this.detected.Text = "Intrusion detected";
            this.detected.UseVisualStyleBackColor = true;
            this.detected.CheckedChanged += new System.EventHandler(this.detected_CheckedChanged);
            // 
            // IntrusionForm
            // 
            this.ClientSize = new System.Drawing.Size(210, 40);
            this.Controls.Add(this.detected);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "IntrusionForm";
            this.Text = "Intrusion";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
