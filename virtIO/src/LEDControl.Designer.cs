namespace virtIO
{
    partial class LEDControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.led = new ControlLibrary.LED();
            this.SuspendLayout();
            // 
            // toolTipControl
            // 
            this.toolTipControl.ShowAlways = true;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(20, 2);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 13);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            // 
            // led
            // 
            this.led.ColorA = System.Drawing.Color.Lime;
            this.led.ColorAB = System.Drawing.Color.Orange;
            this.led.ColorB = System.Drawing.Color.Red;
            this.led.ColorOff = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.led.Location = new System.Drawing.Point(2, 2);
            this.led.Name = "led";
            this.led.Size = new System.Drawing.Size(16, 16);
            this.led.TabIndex = 1;
            this.led.TabStop = false;
            this.led.Value = 0;
            // 
            // LEDControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.led);
            this.Controls.Add(this.nameLabel);
            this.Name = "LEDControl";
            this.Size = new System.Drawing.Size(58, 20);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private ControlLibrary.LED led;
    }
}
