namespace virtIO
{
    partial class DOControl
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
            this.nameLabel = new System.Windows.Forms.Label();
            this.valueBox = new ControlLibrary.Arrow();
            this.SuspendLayout();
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
            // valueBox
            // 
            this.valueBox.BackColor = System.Drawing.Color.Transparent;
            this.valueBox.Checked = false;
            this.valueBox.Location = new System.Drawing.Point(2, 2);
            this.valueBox.Name = "valueBox";
            this.valueBox.OffColor = System.Drawing.Color.FromArgb(0, 64, 0);
            this.valueBox.OnColor = System.Drawing.Color.Lime;
            this.valueBox.ReadOnly = true;
            this.valueBox.Size = new System.Drawing.Size(16, 16);
            this.valueBox.TabIndex = 1;
            this.valueBox.TabStop = false;
            // 
            // DOControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valueBox);
            this.Controls.Add(this.nameLabel);
            this.Name = "DOControl";
            this.Size = new System.Drawing.Size(64, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label nameLabel;
        private ControlLibrary.Arrow valueBox;
    }
}
