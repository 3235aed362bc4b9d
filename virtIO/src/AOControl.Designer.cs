namespace virtIO
{
    partial class AOControl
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
            this.valueBar = new System.Windows.Forms.ProgressBar();
            this.valueLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // toolTipControl
            // 
            this.toolTipControl.ShowAlways = true;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(190, 3);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 13);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            // 
            // valueBar
            // 
            this.valueBar.Location = new System.Drawing.Point(3, 3);
            this.valueBar.Maximum = 4096;
            this.valueBar.Name = "valueBar";
            this.valueBar.Size = new System.Drawing.Size(137, 13);
            this.valueBar.TabIndex = 1;
            // 
            // valueLabel
            // 
            this.valueLabel.Location = new System.Drawing.Point(146, 3);
            this.valueLabel.Name = "valueLabel";
            this.valueLabel.Size = new System.Drawing.Size(38, 14);
            this.valueLabel.TabIndex = 2;
            this.valueLabel.Text = "0";
            // 
            // AOControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valueLabel);
            this.Controls.Add(this.valueBar);
            this.Controls.Add(this.nameLabel);
            this.Name = "AOControl";
            this.Size = new System.Drawing.Size(228, 20);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.ProgressBar valueBar;
        private System.Windows.Forms.Label valueLabel;
    }
}
