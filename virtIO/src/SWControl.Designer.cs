namespace virtIO
{
    partial class SWControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.switchWithLabel1 = new ControlLibrary.SwitchWithLabel();
            this.SuspendLayout();
            // 
            // toolTipControl
            // 
            this.toolTipControl.ShowAlways = true;
            // 
            // switchWithLabel1
            // 
            this.switchWithLabel1.AutoSize = true;
            this.switchWithLabel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.switchWithLabel1.Checked = false;
            this.switchWithLabel1.Location = new System.Drawing.Point(0, 0);
            this.switchWithLabel1.Name = "switchWithLabel1";
            this.switchWithLabel1.Size = new System.Drawing.Size(60, 20);
            this.switchWithLabel1.TabIndex = 0;
            this.switchWithLabel1.Text = "switch";
            this.switchWithLabel1.CheckedChanged += new System.EventHandler(this.switchWithLabel1_CheckedChanged);
            // 
            // SWControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.switchWithLabel1);
            this.Name = "SWControl";
            this.Size = new System.Drawing.Size(63, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ControlLibrary.SwitchWithLabel switchWithLabel1;
    }
}
