namespace MemoryIO
{
    partial class MemoryControl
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
            this.startValue = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.memoryTable = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.startValue)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // startValue
            // 
            this.startValue.Increment = new decimal(new int[] { 16, 0, 0, 0 });
            this.startValue.Location = new System.Drawing.Point(66, 3);
            this.startValue.Maximum = new decimal(new int[] { 4081, 0, 0, 0 });
            this.startValue.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.startValue.Name = "startValue";
            this.startValue.Size = new System.Drawing.Size(47, 20);
            this.startValue.TabIndex = 3;
            this.startValue.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.startValue.ValueChanged += new System.EventHandler(this.startValue_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "First index:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // memoryTable
            // 
            this.memoryTable.AutoSize = true;
            this.memoryTable.ColumnCount = 2;
            this.memoryTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.memoryTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.memoryTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memoryTable.Location = new System.Drawing.Point(0, 0);
            this.memoryTable.MinimumSize = new System.Drawing.Size(150, 50);
            this.memoryTable.Name = "memoryTable";
            this.memoryTable.RowCount = 8;
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.memoryTable.Size = new System.Drawing.Size(150, 74);
            this.memoryTable.TabIndex = 6;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.startValue);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 74);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(150, 26);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // MemoryControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.memoryTable);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(150, 100);
            this.Size = new System.Drawing.Size(150, 100);
            this.UseVisualStyleBackColor = true;
            ((System.ComponentModel.ISupportInitialize)(this.startValue)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.NumericUpDown startValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TableLayoutPanel memoryTable;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
