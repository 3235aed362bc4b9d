namespace CAN
{
    partial class CanForm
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
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.incomingListView = new System.Windows.Forms.DataGridView();
            this.idCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.spacerCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.clearIncoming = new System.Windows.Forms.Button();
            this.monitorCheck = new System.Windows.Forms.CheckBox();
            this.messageControl1 = new MessageControls.MessageControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.incomingListView)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.messageControl1);
            this.splitContainer1.Size = new System.Drawing.Size(632, 254);
            this.splitContainer1.SplitterDistance = 210;
            this.splitContainer1.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.incomingListView);
            this.groupBox1.Controls.Add(this.flowLayoutPanel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(210, 254);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Incoming messages";
            // 
            // incomingListView
            // 
            this.incomingListView.AllowUserToAddRows = false;
            this.incomingListView.AllowUserToDeleteRows = false;
            this.incomingListView.AllowUserToResizeColumns = false;
            this.incomingListView.AllowUserToResizeRows = false;
            this.incomingListView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.incomingListView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.idCol,
            this.dataCol,
            this.spacerCol});
            this.incomingListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.incomingListView.Location = new System.Drawing.Point(3, 16);
            this.incomingListView.MultiSelect = false;
            this.incomingListView.Name = "incomingListView";
            this.incomingListView.ReadOnly = true;
            this.incomingListView.RowHeadersVisible = false;
            this.incomingListView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.incomingListView.Size = new System.Drawing.Size(204, 206);
            this.incomingListView.TabIndex = 0;
            // 
            // idCol
            // 
            this.idCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.idCol.DataPropertyName = "ID";
            this.idCol.HeaderText = "ID";
            this.idCol.Name = "idCol";
            this.idCol.ReadOnly = true;
            this.idCol.Width = 43;
            // 
            // dataCol
            // 
            this.dataCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataCol.DataPropertyName = "DataString";
            this.dataCol.HeaderText = "Data";
            this.dataCol.Name = "dataCol";
            this.dataCol.ReadOnly = true;
            this.dataCol.Width = 55;
            // 
            // spacerCol
            // 
            this.spacerCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.spacerCol.HeaderText = "";
            this.spacerCol.Name = "spacerCol";
            this.spacerCol.ReadOnly = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.clearIncoming);
            this.flowLayoutPanel1.Controls.Add(this.monitorCheck);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 222);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(204, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // clearIncoming
            // 
            this.clearIncoming.Location = new System.Drawing.Point(126, 3);
            this.clearIncoming.Name = "clearIncoming";
            this.clearIncoming.Size = new System.Drawing.Size(75, 23);
            this.clearIncoming.TabIndex = 1;
            this.clearIncoming.Text = "Clear";
            this.clearIncoming.UseVisualStyleBackColor = true;
            this.clearIncoming.Click += new System.EventHandler(this.clearIncoming_Click);
            // 
            // monitorCheck
            // 
            this.monitorCheck.AutoSize = true;
            this.monitorCheck.Location = new System.Drawing.Point(30, 3);
            this.monitorCheck.Name = "monitorCheck";
            this.monitorCheck.Size = new System.Drawing.Size(90, 17);
            this.monitorCheck.TabIndex = 0;
            this.monitorCheck.Text = "Monitor mode";
            this.monitorCheck.UseVisualStyleBackColor = true;
            this.monitorCheck.CheckedChanged += new System.EventHandler(this.monitorCheck_CheckedChanged);
            // 
            // messageControl1
            // 
            this.messageControl1.AutoSenderEnabled = false;
            this.messageControl1.DefaultBinary = true;
            this.messageControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageControl1.FixedLength = true;
            this.messageControl1.Location = new System.Drawing.Point(0, 0);
            this.messageControl1.ManualSendAlwaysEnabled = false;
            this.messageControl1.MaxLength = 8;
            this.messageControl1.MinimumSize = new System.Drawing.Size(0, 200);
            this.messageControl1.Name = "messageControl1";
            this.messageControl1.PacketName = "CAN message";
            this.messageControl1.PeriodScale = 1;
            this.messageControl1.SaveFile = null;
            this.messageControl1.ShowBroadcast = false;
            this.messageControl1.ShowCanLegacyFiles = true;
            this.messageControl1.ShowFrom = false;
            this.messageControl1.ShowID = true;
            this.messageControl1.ShowPlainSend = false;
            this.messageControl1.ShowReceiver = false;
            this.messageControl1.Size = new System.Drawing.Size(418, 254);
            this.messageControl1.TabIndex = 0;
            this.messageControl1.Text = "Outgoing messages";
            this.messageControl1.TopicBase = "501";
            this.messageControl1.SendPacket += new MessageControls.PacketEvent(this.messageControl1_SendPacket);
            // 
            // CanForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 254);
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(500, 240);
            this.Name = "CanForm";
            this.Text = "CAN";
            this.TopicId = "50000";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.incomingListView)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private MessageControls.MessageControl messageControl1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView incomingListView;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button clearIncoming;
        private System.Windows.Forms.CheckBox monitorCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn idCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn spacerCol;
    }
}
