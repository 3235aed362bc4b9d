namespace virtIO
{
    partial class IOControl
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
            this.components = new System.ComponentModel.Container();
            this.toolTipControl = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // toolTipControl
            // 
            this.toolTipControl.ShowAlways = true;
            // 
            // IOControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.MinimumSize = new System.Drawing.Size(20, 20);
            this.Name = "IOControl";
            this.Size = new System.Drawing.Size(20, 20);
            this.ResumeLayout(false);
        }

        protected internal System.Windows.Forms.ToolTip toolTipControl;
    }
}
