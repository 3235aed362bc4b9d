/*
 * Shows the board temperature in °C, from -40 to 125 and starting at 25; each change is stored in
 * current and passed to BoardLib.SetTemperature, and GetTemperature returns the stored value to
 * callers on other threads.
 */
using System;
using System.Windows.Forms;

namespace BoardLib
{
    /// <summary>
    /// The temperature the board measures, in °C; a change goes to the device at once.
    /// </summary>
    class BoardForm : Simulator.GuiBaseForm
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown temperature;
        private BoardLib lib;
        // Kept apart from the input, because the value is read off the UI thread when the
        // emulator starts running.
        private volatile short current;

        public BoardForm(BoardLib lib)
        {
            InitializeComponent();
            this.lib = lib;
            // Copies the starting value here because the designer sets Value to 25 before
            // attaching the handler, so the handler has not run yet.
            current = (short)temperature.Value;
        }

        public Int16 GetTemperature()
        {
            return current;
        }

        private void temperature_ValueChanged(object sender, EventArgs e)
        {
            current = (short)temperature.Value;
            lib.SetTemperature(current);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.temperature = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.temperature)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 14);
            this.label1.Name = "label1";
            this.label1.Text = "Temperature (°C):";
            // 
            // temperature
            // 
            this.temperature.Location = new System.Drawing.Point(120, 12);
            this.temperature.Minimum = -40;
            this.temperature.Maximum = 125;
            this.temperature.Name = "temperature";
            this.temperature.Size = new System.Drawing.Size(70, 20);
            this.temperature.TabIndex = 0;
            this.temperature.Value = 25;
            this.temperature.ValueChanged += new System.EventHandler(this.temperature_ValueChanged);
            // 
            // BoardForm
            // 
            this.ClientSize = new System.Drawing.Size(210, 44);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.temperature);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "BoardForm";
            this.Text = "Temperature";
            ((System.ComponentModel.ISupportInitialize)(this.temperature)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
