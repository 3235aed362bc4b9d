namespace MemoryIO
{
    partial class MemoryEntry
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
            this.idLabel = new System.Windows.Forms.Label();
            this.valueBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // idLabel
            // 
            this.idLabel.Location = new System.Drawing.Point(0, 3);
            this.idLabel.Name = "idLabel";
            this.idLabel.Size = new System.Drawing.Size(38, 16);
            this.idLabel.TabIndex = 0;
            this.idLabel.Text = "1:";
            this.idLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // valueBox
            // 
            this.valueBox.Location = new System.Drawing.Point(40, 1);
            this.valueBox.Name = "valueBox";
            this.valueBox.Size = new System.Drawing.Size(82, 20);
            this.valueBox.TabIndex = 1;
            this.valueBox.Text = "0";
            this.valueBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.valueBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.valueBox_KeyDown);
            this.valueBox.Leave += new System.EventHandler(this.valueBox_Leave);
            // 
            // MemoryEntry
            // 
            this.Controls.Add(this.idLabel);
            this.Controls.Add(this.valueBox);
            this.Margin = new System.Windows.Forms.Padding(1);
            this.Name = "MemoryEntry";
            this.Size = new System.Drawing.Size(124, 22);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label idLabel;
        private System.Windows.Forms.TextBox valueBox;
    }
}
