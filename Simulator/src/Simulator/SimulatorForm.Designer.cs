namespace Simulator
{
    partial class SimulatorForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulatorForm));
            this.stopButton = new System.Windows.Forms.Button();
            this.restartButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.resetAndHaltPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.resetButton = new System.Windows.Forms.Button();
            this.haltButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.dipsw1 = new ControlLibrary.DIPSW();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.libTable = new System.Windows.Forms.TableLayoutPanel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopExecutionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.windowMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysOntopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetLayoutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.appStatus = new System.Windows.Forms.Label();
            this.targetType = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.infoTable = new System.Windows.Forms.TableLayoutPanel();
            this.serialLbl = new System.Windows.Forms.Label();
            this.serialNumber = new System.Windows.Forms.Label();
            this.targetName = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.crashEmulatorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.physLEDs = new Simulator.SystemLEDPanel();
            this.groupBox1.SuspendLayout();
            this.resetAndHaltPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.infoTable.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // stopButton
            // 
            this.stopButton.Enabled = false;
            this.stopButton.Location = new System.Drawing.Point(87, 6);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(75, 26);
            this.stopButton.TabIndex = 1;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // restartButton
            // 
            this.restartButton.Location = new System.Drawing.Point(6, 6);
            this.restartButton.Name = "restartButton";
            this.restartButton.Size = new System.Drawing.Size(75, 26);
            this.restartButton.TabIndex = 0;
            this.restartButton.Text = "Load && Run";
            this.restartButton.UseVisualStyleBackColor = true;
            this.restartButton.Click += new System.EventHandler(this.restartButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.Controls.Add(this.resetAndHaltPanel);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox1.Location = new System.Drawing.Point(0, 222);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(237, 96);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Execution";
            // 
            // resetAndHaltPanel
            // 
            this.resetAndHaltPanel.Controls.Add(this.resetButton);
            this.resetAndHaltPanel.Controls.Add(this.haltButton);
            this.resetAndHaltPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.resetAndHaltPanel.Location = new System.Drawing.Point(3, 66);
            this.resetAndHaltPanel.Margin = new System.Windows.Forms.Padding(0);
            this.resetAndHaltPanel.Name = "resetAndHaltPanel";
            this.resetAndHaltPanel.Size = new System.Drawing.Size(231, 27);
            this.resetAndHaltPanel.TabIndex = 1;
            // 
            // resetButton
            // 
            this.resetButton.Enabled = false;
            this.resetButton.Location = new System.Drawing.Point(3, 3);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(75, 23);
            this.resetButton.TabIndex = 0;
            this.resetButton.Text = "Reset";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            this.resetButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.resetButton_MouseDown);
            this.resetButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.resetButton_MouseUp);
            // 
            // haltButton
            // 
            this.haltButton.Location = new System.Drawing.Point(84, 3);
            this.haltButton.Name = "haltButton";
            this.haltButton.Size = new System.Drawing.Size(75, 23);
            this.haltButton.TabIndex = 1;
            this.haltButton.Text = "Halt";
            this.haltButton.UseVisualStyleBackColor = true;
            this.haltButton.Click += new System.EventHandler(this.haltButton_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.physLEDs, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dipsw1, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(231, 50);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // dipsw1
            // 
            this.dipsw1.AutoSize = true;
            this.dipsw1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dipsw1.BackColor = System.Drawing.Color.Red;
            this.dipsw1.Count = 4;
            this.dipsw1.Location = new System.Drawing.Point(93, 3);
            this.dipsw1.Name = "dipsw1";
            this.dipsw1.Size = new System.Drawing.Size(64, 36);
            this.dipsw1.TabIndex = 1;
            this.dipsw1.Value = ((ushort)(0));
            this.dipsw1.ValueChanged += new System.EventHandler(this.dipsw1_ValueChanged);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.restartButton);
            this.flowLayoutPanel2.Controls.Add(this.stopButton);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 318);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Padding = new System.Windows.Forms.Padding(3);
            this.flowLayoutPanel2.Size = new System.Drawing.Size(237, 38);
            this.flowLayoutPanel2.TabIndex = 4;
            // 
            // libTable
            // 
            this.libTable.AutoSize = true;
            this.libTable.ColumnCount = 1;
            this.libTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.libTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.libTable.Location = new System.Drawing.Point(0, 100);
            this.libTable.MinimumSize = new System.Drawing.Size(270, 0);
            this.libTable.Name = "libTable";
            this.libTable.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.libTable.RowCount = 1;
            this.libTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.libTable.Size = new System.Drawing.Size(237, 122);
            this.libTable.TabIndex = 2;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.deviceMenu,
            this.windowMenu});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(237, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.toolStripSeparator2,
            this.runToolStripMenuItem,
            this.stopExecutionToolStripMenuItem,
            this.toolStripSeparator1,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.fileToolStripMenuItem.Text = "&Project";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.openToolStripMenuItem.Text = "&Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(190, 6);
            // 
            // runToolStripMenuItem
            // 
            this.runToolStripMenuItem.Name = "runToolStripMenuItem";
            this.runToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.runToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.runToolStripMenuItem.Text = "&Load && Run";
            this.runToolStripMenuItem.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // stopExecutionToolStripMenuItem
            // 
            this.stopExecutionToolStripMenuItem.Name = "stopExecutionToolStripMenuItem";
            this.stopExecutionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.stopExecutionToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.stopExecutionToolStripMenuItem.Text = "&Stop execution";
            this.stopExecutionToolStripMenuItem.Click += new System.EventHandler(this.stopExecutionToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(190, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.closeToolStripMenuItem.Text = "&Exit";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // deviceMenu
            // 
            this.deviceMenu.Name = "deviceMenu";
            this.deviceMenu.Size = new System.Drawing.Size(68, 20);
            this.deviceMenu.Text = "&Devices...";
            this.deviceMenu.Click += new System.EventHandler(this.deviceMenu_Click);
            // 
            // windowMenu
            // 
            this.windowMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alwaysOntopToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.resetLayoutToolStripMenuItem1,
            this.settingsToolStripMenuItem,
            this.toolStripSeparator3,
            this.aboutToolStripMenuItem,
            this.crashEmulatorToolStripMenuItem});
            this.windowMenu.Name = "windowMenu";
            this.windowMenu.Size = new System.Drawing.Size(63, 20);
            this.windowMenu.Text = "&Window";
            // 
            // alwaysOntopToolStripMenuItem
            // 
            this.alwaysOntopToolStripMenuItem.CheckOnClick = true;
            this.alwaysOntopToolStripMenuItem.Name = "alwaysOntopToolStripMenuItem";
            this.alwaysOntopToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.alwaysOntopToolStripMenuItem.Text = "Keep on &top";
            this.alwaysOntopToolStripMenuItem.Visible = false;
            this.alwaysOntopToolStripMenuItem.Click += new System.EventHandler(this.alwaysOntopToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.saveToolStripMenuItem.Text = "(Save layout)";
            this.saveToolStripMenuItem.Visible = false;
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // resetLayoutToolStripMenuItem1
            // 
            this.resetLayoutToolStripMenuItem1.Name = "resetLayoutToolStripMenuItem1";
            this.resetLayoutToolStripMenuItem1.Size = new System.Drawing.Size(163, 22);
            this.resetLayoutToolStripMenuItem1.Text = "&Reset layout";
            this.resetLayoutToolStripMenuItem1.Click += new System.EventHandler(this.resetLayoutToolStripMenuItem1_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.settingsToolStripMenuItem.Text = "&Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(160, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "RTCU Files|*.prj;*.vsx;*.rpc|RTCU VPL programs|*.vsx|RTCU Projects|*.prj";
            // 
            // appStatus
            // 
            this.appStatus.AutoEllipsis = true;
            this.appStatus.AutoSize = true;
            this.infoTable.SetColumnSpan(this.appStatus, 2);
            this.appStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.appStatus.Location = new System.Drawing.Point(3, 41);
            this.appStatus.Margin = new System.Windows.Forms.Padding(3);
            this.appStatus.Name = "appStatus";
            this.appStatus.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.appStatus.Size = new System.Drawing.Size(225, 13);
            this.appStatus.TabIndex = 1;
            this.appStatus.Text = "Unknown application";
            // 
            // targetType
            // 
            this.targetType.AutoSize = true;
            this.targetType.Dock = System.Windows.Forms.DockStyle.Top;
            this.targetType.Location = new System.Drawing.Point(3, 3);
            this.targetType.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.targetType.Name = "targetType";
            this.targetType.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.targetType.Size = new System.Drawing.Size(41, 13);
            this.targetType.TabIndex = 0;
            this.targetType.Text = "Target";
            // 
            // infoTable
            // 
            this.infoTable.AutoSize = true;
            this.infoTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.infoTable.ColumnCount = 2;
            this.infoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.infoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.infoTable.Controls.Add(this.targetType, 0, 0);
            this.infoTable.Controls.Add(this.appStatus, 0, 2);
            this.infoTable.Controls.Add(this.serialLbl, 0, 1);
            this.infoTable.Controls.Add(this.serialNumber, 1, 1);
            this.infoTable.Controls.Add(this.targetName, 1, 0);
            this.infoTable.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoTable.Location = new System.Drawing.Point(3, 16);
            this.infoTable.Name = "infoTable";
            this.infoTable.RowCount = 3;
            this.infoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.infoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.infoTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.infoTable.Size = new System.Drawing.Size(231, 57);
            this.infoTable.TabIndex = 5;
            // 
            // serialLbl
            // 
            this.serialLbl.AutoSize = true;
            this.serialLbl.Dock = System.Windows.Forms.DockStyle.Top;
            this.serialLbl.Location = new System.Drawing.Point(3, 22);
            this.serialLbl.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.serialLbl.Name = "serialLbl";
            this.serialLbl.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.serialLbl.Size = new System.Drawing.Size(41, 13);
            this.serialLbl.TabIndex = 2;
            this.serialLbl.Text = "Serial:";
            // 
            // serialNumber
            // 
            this.serialNumber.AutoSize = true;
            this.serialNumber.Dock = System.Windows.Forms.DockStyle.Top;
            this.serialNumber.Location = new System.Drawing.Point(44, 22);
            this.serialNumber.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.serialNumber.Name = "serialNumber";
            this.serialNumber.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.serialNumber.Size = new System.Drawing.Size(184, 13);
            this.serialNumber.TabIndex = 3;
            this.serialNumber.Text = "000000000";
            // 
            // targetName
            // 
            this.targetName.AutoSize = true;
            this.targetName.Dock = System.Windows.Forms.DockStyle.Top;
            this.targetName.Location = new System.Drawing.Point(44, 3);
            this.targetName.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.targetName.Name = "targetName";
            this.targetName.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.targetName.Size = new System.Drawing.Size(184, 13);
            this.targetName.TabIndex = 4;
            this.targetName.Text = "Name";
            // 
            // groupBox2
            // 
            this.groupBox2.AutoSize = true;
            this.groupBox2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox2.Controls.Add(this.infoTable);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 24);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(237, 76);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Device";
            // 
            // crashEmulatorToolStripMenuItem
            // 
            this.crashEmulatorToolStripMenuItem.Name = "crashEmulatorToolStripMenuItem";
            this.crashEmulatorToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.crashEmulatorToolStripMenuItem.Text = "(Crash Emulator)";
            this.crashEmulatorToolStripMenuItem.Visible = false;
            this.crashEmulatorToolStripMenuItem.Click += new System.EventHandler(this.crashEmulatorToolStripMenuItem_Click);
            // 
            // physLEDs
            // 
            this.physLEDs.AutoSize = true;
            this.physLEDs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.physLEDs.Location = new System.Drawing.Point(3, 3);
            this.physLEDs.Name = "physLEDs";
            this.physLEDs.Size = new System.Drawing.Size(84, 44);
            this.physLEDs.TabIndex = 0;
            this.physLEDs.UserCount = 4;
            // 
            // SimulatorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(237, 356);
            this.Controls.Add(this.libTable);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(200, 38);
            this.Name = "SimulatorForm";
            this.Text = "Emulator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimulatorForm_FormClosing);
            this.Load += new System.EventHandler(this.SimulatorForm_Load);
            this.Move += new System.EventHandler(this.SimulatorForm_Move);
            this.Resize += new System.EventHandler(this.SimulatorForm_Resize);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.resetAndHaltPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.infoTable.ResumeLayout(false);
            this.infoTable.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
