namespace virtIO
{
    partial class AIControl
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
            this.track = new System.Windows.Forms.TrackBar();
            this.nameLabel = new System.Windows.Forms.Label();
            this.num = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.track)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.num)).BeginInit();
            this.SuspendLayout();
            // 
            // toolTipControl
            // 
            this.toolTipControl.ShowAlways = true;
            // 
            // track
            // 
            this.track.AutoSize = false;
            this.track.Location = new System.Drawing.Point(3, 0);
            this.track.Maximum = 4095;
            this.track.Name = "track";
            this.track.Size = new System.Drawing.Size(120, 20);
            this.track.TabIndex = 1;
            this.track.TickFrequency = 256;
            this.track.TickStyle = System.Windows.Forms.TickStyle.None;
            this.track.Value = 512;

            this.track.Scroll += new System.EventHandler(this.track_Scroll);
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
            // num
            // 
            this.num.AutoSize = true;
            this.num.Location = new System.Drawing.Point(122, 0);
            this.num.Maximum = new decimal(new int[] {
            4096,
            0,
            0,
            0});
            this.num.Name = "num";
            this.num.Size = new System.Drawing.Size(60, 20);
            this.num.TabIndex = 2;

            this.num.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // AIControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.num);
            this.Controls.Add(this.track);
            this.Controls.Add(this.nameLabel);
            this.Name = "AIControl";
            this.Size = new System.Drawing.Size(228, 20);
            ((System.ComponentModel.ISupportInitialize)(this.track)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.num)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TrackBar track;
        private System.Windows.Forms.NumericUpDown num;
    }
}
