namespace virtIO
{
    partial class DIControl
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
            this.valueBox = new ControlLibrary.Arrow();
            this.nameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // valueBox
            // 
            this.valueBox.BackColor = System.Drawing.Color.Transparent;
            this.valueBox.Checked = false;
            this.valueBox.Location = new System.Drawing.Point(2, 2);
            this.valueBox.Name = "valueBox";
            this.valueBox.OffColor = System.Drawing.Color.FromArgb(64, 0, 0);
            this.valueBox.OnColor = System.Drawing.Color.Red;
            this.valueBox.ReadOnly = false;
            this.valueBox.Size = new System.Drawing.Size(16, 16);
            this.valueBox.TabIndex = 1;
            this.valueBox.CheckedChanged += new System.EventHandler(this.valueBox_CheckedChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(20, 2);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 13);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            this.nameLabel.Click += new System.EventHandler(this.nameLabel_Click);
            // 
            // DIControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valueBox);
            this.Controls.Add(this.nameLabel);
            this.Name = "DIControl";
            this.Size = new System.Drawing.Size(58, 20);
            this.Click += new System.EventHandler(this.nameLabel_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ControlLibrary.Arrow valueBox;
        private System.Windows.Forms.Label nameLabel;
    }
}
