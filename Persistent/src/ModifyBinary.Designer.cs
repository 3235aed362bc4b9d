namespace PersistentData
{
    partial class ModifyBinary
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SaveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.hexBox = new Be.Windows.Forms.HexBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.indexLabel = new System.Windows.Forms.Label();
            this.indexVal = new System.Windows.Forms.NumericUpDown();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.sizeVal = new System.Windows.Forms.NumericUpDown();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.indexVal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeVal)).BeginInit();
            this.SuspendLayout();
            // 
            // SaveButton
            // 
            this.SaveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.SaveButton.Location = new System.Drawing.Point(243, 3);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(75, 23);
            this.SaveButton.TabIndex = 0;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(324, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // hexBox
            // 
            this.hexBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hexBox.Location = new System.Drawing.Point(10, 10);
            this.hexBox.Name = "hexBox";
            this.hexBox.Size = new System.Drawing.Size(382, 244);
            this.hexBox.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.cancelButton);
            this.flowLayoutPanel1.Controls.Add(this.SaveButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 291);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(402, 29);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.hexBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10);
            this.panel1.Size = new System.Drawing.Size(402, 264);
            this.panel1.TabIndex = 0;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.indexLabel);
            this.flowLayoutPanel2.Controls.Add(this.indexVal);
            this.flowLayoutPanel2.Controls.Add(this.sizeLabel);
            this.flowLayoutPanel2.Controls.Add(this.sizeVal);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 264);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(402, 27);
            this.flowLayoutPanel2.TabIndex = 1;
            // 
            // indexLabel
            // 
            this.indexLabel.AutoSize = true;
            this.indexLabel.Location = new System.Drawing.Point(3, 3);
            this.indexLabel.Margin = new System.Windows.Forms.Padding(3);
            this.indexLabel.Name = "indexLabel";
            this.indexLabel.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.indexLabel.Size = new System.Drawing.Size(89, 16);
            this.indexLabel.TabIndex = 0;
            this.indexLabel.Text = "Index number(1..)";
            // 
            // indexVal
            // 
            this.indexVal.Location = new System.Drawing.Point(98, 3);
            this.indexVal.Maximum = new decimal(new int[] {
            192,
            0,
            0,
            0});
            this.indexVal.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.indexVal.Name = "indexVal";
            this.indexVal.Size = new System.Drawing.Size(88, 20);
            this.indexVal.TabIndex = 1;
            this.indexVal.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // sizeLabel
            // 
            this.sizeLabel.AutoSize = true;
            this.sizeLabel.Location = new System.Drawing.Point(192, 3);
            this.sizeLabel.Margin = new System.Windows.Forms.Padding(3);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.sizeLabel.Size = new System.Drawing.Size(69, 16);
            this.sizeLabel.TabIndex = 2;
            this.sizeLabel.Text = "Size(1..255)";
            // 
            // sizeVal
            // 
            this.sizeVal.Location = new System.Drawing.Point(267, 3);
            this.sizeVal.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.sizeVal.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sizeVal.Name = "sizeVal";
            this.sizeVal.Size = new System.Drawing.Size(60, 20);
            this.sizeVal.TabIndex = 3;
            this.sizeVal.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sizeVal.ValueChanged += new System.EventHandler(this.sizeVal_ValueChanged);
            // 
            // ModifyBinary
            // 
            this.AcceptButton = this.SaveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(402, 320);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ModifyBinary";
            this.Text = "Modify binary";
            this.Activated += new System.EventHandler(this.ModifyBinary_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ModifyBinary_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.ModifyBinary_VisibleChanged);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.indexVal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeVal)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.Button cancelButton;
        private Be.Windows.Forms.HexBox hexBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label indexLabel;
        private System.Windows.Forms.NumericUpDown indexVal;
        private System.Windows.Forms.Label sizeLabel;
        private System.Windows.Forms.NumericUpDown sizeVal;
    }
}
