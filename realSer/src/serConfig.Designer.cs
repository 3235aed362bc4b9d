namespace realSer
{
    partial class serConfig
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.refreshPorts = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.realPort = new System.Windows.Forms.ComboBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.refreshPorts);
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.realPort);
            this.contentPanel.Size = new System.Drawing.Size(254, 47);
            // 
            // refreshPorts
            // 
            this.refreshPorts.Location = new System.Drawing.Point(176, 12);
            this.refreshPorts.Name = "refreshPorts";
            this.refreshPorts.Size = new System.Drawing.Size(72, 21);
            this.refreshPorts.TabIndex = 7;
            this.refreshPorts.Text = "Refresh";
            this.refreshPorts.UseVisualStyleBackColor = true;
            this.refreshPorts.Click += new System.EventHandler(this.refreshPorts_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Serial port on PC";
            // 
            // realPort
            // 
            this.realPort.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.realPort.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.realPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.realPort.FormattingEnabled = true;
            this.realPort.Location = new System.Drawing.Point(99, 12);
            this.realPort.Name = "realPort";
            this.realPort.Size = new System.Drawing.Size(71, 21);
            this.realPort.TabIndex = 5;
            this.realPort.SelectedIndexChanged += new System.EventHandler(this.realPort_SelectedIndexChanged);
            // 
            // serConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(254, 76);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "serConfig";
            this.Text = "Configuration";
            this.VisibleChanged += new System.EventHandler(this.serConfig_VisibleChanged);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button refreshPorts;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox realPort;
    }
}
