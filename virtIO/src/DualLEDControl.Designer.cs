namespace virtIO
{
    partial class DualLEDControl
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
            this.led = new ControlLibrary.LED();
            this.name1Label = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.led2 = new ControlLibrary.LED();
            this.name2Label = new System.Windows.Forms.Label();
            this.led1 = new ControlLibrary.LED();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // led
            // 
            this.led.ColorA = System.Drawing.Color.Lime;
            this.led.ColorAB = System.Drawing.Color.Orange;
            this.led.ColorB = System.Drawing.Color.Red;
            this.led.ColorOff = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.led.Location = new System.Drawing.Point(0, 8);
            this.led.Margin = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.led.Name = "led";
            this.tableLayoutPanel1.SetRowSpan(this.led, 2);
            this.led.Size = new System.Drawing.Size(20, 20);
            this.led.TabIndex = 1;
            this.led.Value = 0;
            // 
            // name1Label
            // 
            this.name1Label.AutoSize = true;
            this.name1Label.Location = new System.Drawing.Point(36, 3);
            this.name1Label.Margin = new System.Windows.Forms.Padding(3);
            this.name1Label.Name = "name1Label";
            this.name1Label.Size = new System.Drawing.Size(35, 13);
            this.name1Label.TabIndex = 0;
            this.name1Label.Text = "Name";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.led2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.led, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.name1Label, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.name2Label, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.led1, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(74, 37);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // led2
            // 
            this.led2.ColorA = System.Drawing.Color.Lime;
            this.led2.ColorAB = System.Drawing.Color.Orange;
            this.led2.ColorB = System.Drawing.Color.DarkGreen;
            this.led2.ColorOff = System.Drawing.Color.DarkGreen;
            this.led2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.led2.Location = new System.Drawing.Point(20, 22);
            this.led2.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.led2.Name = "led2";
            this.led2.Size = new System.Drawing.Size(10, 13);
            this.led2.TabIndex = 4;
            this.led2.Value = 0;
            // 
            // name2Label
            // 
            this.name2Label.AutoSize = true;
            this.name2Label.Location = new System.Drawing.Point(36, 22);
            this.name2Label.Margin = new System.Windows.Forms.Padding(3);
            this.name2Label.Name = "name2Label";
            this.name2Label.Size = new System.Drawing.Size(35, 13);
            this.name2Label.TabIndex = 2;
            this.name2Label.Text = "Name";
            // 
            // led1
            // 
            this.led1.ColorA = System.Drawing.Color.Red;
            this.led1.ColorAB = System.Drawing.Color.Orange;
            this.led1.ColorB = System.Drawing.Color.DarkGreen;
            this.led1.ColorOff = System.Drawing.Color.DarkRed;
            this.led1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.led1.Location = new System.Drawing.Point(20, 3);
            this.led1.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.led1.Name = "led1";
            this.led1.Size = new System.Drawing.Size(10, 13);
            this.led1.TabIndex = 3;
            this.led1.Value = 0;
            // 
            // DualLEDControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FixedHeight = 37;
            this.Name = "DualLEDControl";
            this.Size = new System.Drawing.Size(74, 37);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label name1Label;
        private ControlLibrary.LED led;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ControlLibrary.LED led2;
        private System.Windows.Forms.Label name2Label;
        private ControlLibrary.LED led1;
    }
}
