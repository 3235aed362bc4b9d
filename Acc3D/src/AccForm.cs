/*
 * Provides the window through which the user sends acceleration values, acceleration events, shock
 * events and vibration requests to the owning Acc object. The owner drives the window through
 * SetSupport, SetOpen, the Set*Enabled methods, SetResolution and VibrationEnabled. Most of these
 * queue their control changes onto the UI thread with BeginInvoke and record the enabled state in
 * shared flags. The click handlers disable the send buttons, run the send on a worker thread while
 * pumping messages, then restore the buttons from those flags.
 */
using System;
using System.Windows.Forms;

namespace Acc3D
{
	class AccForm : Simulator.GuiBaseForm
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button setAcc;
		private AccControl accControl1;
		private System.Windows.Forms.GroupBox group2;
		private AccControl accEvent;
		private System.Windows.Forms.Button sendAccEvent;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button sendShock;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.CheckBox xShock;
		private System.Windows.Forms.CheckBox yShock;
		private System.Windows.Forms.CheckBox zShock;
		private System.Windows.Forms.FlowLayoutPanel accPanel;
		private System.Windows.Forms.Button makeVibr;
		private System.Windows.Forms.GroupBox vibrationPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		/// <summary>
		/// Owner that receives every send; it is assigned once, in the constructor.
		/// </summary>
		private Acc acc;
		/// <summary>
		/// These flags mirror what the owner last allowed, so DisableButtons(true) can restore
		/// buttons after a send without remembering their earlier state.
		/// </summary>
		private bool shockEnabled    = false;
		private bool accEventEnabled = false;
		private bool accOpen = false;
		private bool vibrationEnabled = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AccForm(Acc owner)
		{
			InitializeComponent();
			// Mono sizes an AutoSize group box from the bounds its docked children already have,
			// so each layout pass grows it: the groups keep their designed size, in one column.
			groupBox1.AutoSize = group2.AutoSize = groupBox2.AutoSize = false;
			accPanel.WrapContents = false;

			acc = owner;
			// The starting value is (0, 0, -1000), and it is sent as the startup acceleration on
			// open.
			accControl1.Value = new Vector(0, 0, -1000);
		}

		/// <summary>
		/// Unlike the other setters, this changes the controls directly rather than queuing the
		/// change through BeginInvoke.
		/// </summary>
		public void SetSupport(bool acc, bool vibr)
		{
			accPanel.Visible = acc;
			vibrationPanel.Visible = vibr;
			// The title lists only the features that are visible, and it is empty if neither is
			// supported.
			if (acc && vibr)
			{
				this.Text = "Accelerometer/Vibration";
			}
			else if (acc)
			{
				this.Text = "Accelerometer";
			}
			else if (vibr)
			{
				this.Text = "Vibration";
			}
			else
			{
				this.Text = "";
			}
		}

		public bool VibrationEnabled
		{
			get { return vibrationEnabled; }
			set
			{
				// The field is stored even without a window handle, so a later SetOpen still uses
				// it.
				vibrationEnabled = value;
				// BeginInvoke needs a window handle, so before the handle exists only the field is
				// updated.
				if(!IsDisposed && IsHandleCreated)
					BeginInvoke(new System.Action(delegate() { makeVibr.Enabled = !accOpen && vibrationEnabled; }));
			}
		}

		/// <summary>
		/// Only setAcc and makeVibr follow the open state directly; the event buttons depend on
		/// their own flags, which closing clears.
		/// </summary>
		public void SetOpen(bool open)
		{
			if (IsDisposed) return;
			// The UI update is queued, so the startup value below may be sent before the buttons
			// change.
			BeginInvoke(new System.Action(delegate()
			{
				// Clearing the flags here keeps DisableButtons(true) from re-enabling event
				// buttons after the sensor closes.
				if (!open)
				{
					sendAccEvent.Enabled = false;
					sendShock.Enabled    = false;
					accEventEnabled      = false;
					shockEnabled         = false;
				}
				setAcc.Enabled = open;
				accOpen = open;
				// Vibration can be triggered only while the sensor is closed and vibration is
				// enabled.
				makeVibr.Enabled = !open && vibrationEnabled;
			}));

			if (open)
			{
				// This runs on the caller's thread right away, using the value currently shown in
				// accControl1.
				acc.SetStartupAccInternal(accControl1.Value);
			}
		}

		/// <summary>
		/// The flag is kept alongside the button so that a send in progress restores the button to
		/// this value when it finishes.
		/// </summary>
		public void SetAccEventEnabled(bool enabled)
		{
			if (IsDisposed) return;
			BeginInvoke(new System.Action(delegate()
			{
				sendAccEvent.Enabled = enabled;
				accEventEnabled        = enabled;
			}));
		}

		public void SetShockEventEnabled(bool enabled)
		{
			if (IsDisposed) return;
			BeginInvoke(new System.Action(delegate()
			{
				sendShock.Enabled = enabled;
				shockEnabled        = enabled;
			}));
		}

		/// <summary>
		/// sens becomes the step size of both controls, and res sets their range.
		/// </summary>
		public void SetResolution(int sens, int res)
		{
			BeginInvoke(new System.Action(delegate()
			{
				// res is scaled by 1000 to match the control range; res 2 gives MaxRange 2000.
				// Both controls share the same range and step.
				int r = res * 1000;
				accControl1.MaxRange = r;
				accControl1.StepSize = sens;
				accEvent.MaxRange    = r;
				accEvent.StepSize    = sens;
			}));
		}

		/// <summary>
		/// With false, all three send buttons are disabled; with true, each is restored from its
		/// flag. makeVibr is not touched in either case.
		/// </summary>
		private void DisableButtons(bool reenable)
		{
			if (reenable)
			{
				sendAccEvent.Enabled = accEventEnabled;
				sendShock.Enabled    = shockEnabled;
				setAcc.Enabled       = accOpen;
			}
			else
			{
				sendAccEvent.Enabled = false;
				sendShock.Enabled    = false;
				setAcc.Enabled       = false;
			}
		}

		private void setAcc_Click(object sender, EventArgs e)
		{
			// All send buttons are disabled first because the DoEvents loop keeps handling clicks
			// while the worker runs.
			DisableButtons(false);
			// The send runs on a worker thread and the loop pumps messages until it ends, so the
			// window keeps repainting and queued BeginInvoke updates from the owner run during the
			// send.
			System.Threading.Thread t = new System.Threading.Thread(delegate()
			{
				acc.SendAcc(accControl1.Value);
			});
			t.Start();
			while (t.IsAlive)
			{
				Application.DoEvents();
			}
			// The loop has already seen the thread end, so this returns at once.
			t.Join();
			// Buttons are restored from the flags rather than from their earlier state, so
			// Set*Enabled or SetOpen calls made during the send take effect.
			DisableButtons(true);
			// Focus goes back to the button just used, because disabling it moved focus away.
			setAcc.Focus();
		}

		private void sendShock_Click(object sender, EventArgs e)
		{
			DisableButtons(false);
			System.Threading.Thread t = new System.Threading.Thread(delegate()
			{
				// The three axis boxes are read when the worker runs; any combination, including
				// none checked, is passed on unchanged.
				acc.SendShockEvent(xShock.Checked, yShock.Checked, zShock.Checked);
			});
			t.Start();
			while (t.IsAlive)
			{
				Application.DoEvents();
			}
			t.Join();
			DisableButtons(true);
			sendShock.Focus();
		}

		private void sendAccEvent_Click(object sender, EventArgs e)
		{
			DisableButtons(false);
			System.Threading.Thread t = new System.Threading.Thread(delegate()
			{
				// The event uses the value in accEvent, which is separate from the acceleration
				// set through accControl1.
				acc.SendAccEvent(accEvent.Value);
			});
			t.Start();
			while (t.IsAlive)
			{
				Application.DoEvents();
			}		
			t.Join();
			DisableButtons(true);
			sendAccEvent.Focus();
		}

		private void makeVibr_Click(object sender, EventArgs e)
		{
			// Vibration is sent directly on the UI thread, with no buttons disabled, unlike the
			// other sends.
			acc.SendVibration();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit Dispose, not from a finalizer
			// call.
			if (disposing && components != null)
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
        	this.groupBox1 = new System.Windows.Forms.GroupBox();
        	this.setAcc = new System.Windows.Forms.Button();
        	this.group2 = new System.Windows.Forms.GroupBox();
        	this.sendAccEvent = new System.Windows.Forms.Button();
        	this.groupBox2 = new System.Windows.Forms.GroupBox();
        	this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
        	this.xShock = new System.Windows.Forms.CheckBox();
        	this.yShock = new System.Windows.Forms.CheckBox();
        	this.zShock = new System.Windows.Forms.CheckBox();
        	this.sendShock = new System.Windows.Forms.Button();
        	this.accPanel = new System.Windows.Forms.FlowLayoutPanel();
        	this.makeVibr = new System.Windows.Forms.Button();
        	this.vibrationPanel = new System.Windows.Forms.GroupBox();
        	this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        	this.accControl1 = new Acc3D.AccControl();
        	this.accEvent = new Acc3D.AccControl();
        	this.groupBox1.SuspendLayout();
        	this.group2.SuspendLayout();
        	this.groupBox2.SuspendLayout();
        	this.flowLayoutPanel1.SuspendLayout();
        	this.accPanel.SuspendLayout();
        	this.vibrationPanel.SuspendLayout();
        	this.tableLayoutPanel1.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// groupBox1
        	// 
        	this.groupBox1.AutoSize = true;
        	this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.groupBox1.Controls.Add(this.accControl1);
        	this.groupBox1.Controls.Add(this.setAcc);
        	this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
        	this.groupBox1.Location = new System.Drawing.Point(3, 3);
        	this.groupBox1.Name = "groupBox1";
        	this.groupBox1.Size = new System.Drawing.Size(209, 124);
        	this.groupBox1.TabIndex = 0;
        	this.groupBox1.TabStop = false;
        	this.groupBox1.Text = "Acceleration";
        	// 
        	// setAcc
        	// 
        	this.setAcc.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.setAcc.Enabled = false;
        	this.setAcc.Location = new System.Drawing.Point(3, 98);
        	this.setAcc.Name = "setAcc";
        	this.setAcc.Size = new System.Drawing.Size(203, 23);
        	this.setAcc.TabIndex = 1;
        	this.setAcc.Text = "Set acceleration";
        	this.setAcc.UseVisualStyleBackColor = true;
        	this.setAcc.Click += new System.EventHandler(this.setAcc_Click);
        	// 
        	// group2
        	// 
        	this.group2.AutoSize = true;
        	this.group2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.group2.Controls.Add(this.accEvent);
        	this.group2.Controls.Add(this.sendAccEvent);
        	this.group2.Dock = System.Windows.Forms.DockStyle.Top;
        	this.group2.Location = new System.Drawing.Point(3, 133);
        	this.group2.Name = "group2";
        	this.group2.Size = new System.Drawing.Size(209, 124);
        	this.group2.TabIndex = 1;
        	this.group2.TabStop = false;
        	this.group2.Text = "Accelerometer Event";
        	// 
        	// sendAccEvent
        	// 
        	this.sendAccEvent.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.sendAccEvent.Enabled = false;
        	this.sendAccEvent.Location = new System.Drawing.Point(3, 98);
        	this.sendAccEvent.Name = "sendAccEvent";
        	this.sendAccEvent.Size = new System.Drawing.Size(203, 23);
        	this.sendAccEvent.TabIndex = 0;
        	this.sendAccEvent.Text = "Send event";
        	this.sendAccEvent.UseVisualStyleBackColor = true;
        	this.sendAccEvent.Click += new System.EventHandler(this.sendAccEvent_Click);
        	// 
        	// groupBox2
        	// 
        	this.groupBox2.AutoSize = true;
        	this.groupBox2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.groupBox2.Controls.Add(this.flowLayoutPanel1);
        	this.groupBox2.Controls.Add(this.sendShock);
        	this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
        	this.groupBox2.Location = new System.Drawing.Point(3, 263);
        	this.groupBox2.Name = "groupBox2";
        	this.groupBox2.Size = new System.Drawing.Size(209, 65);
        	this.groupBox2.TabIndex = 2;
        	this.groupBox2.TabStop = false;
        	this.groupBox2.Text = "Shock Event";
        	// 
        	// flowLayoutPanel1
        	// 
        	this.flowLayoutPanel1.AutoSize = true;
        	this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.flowLayoutPanel1.Controls.Add(this.xShock);
        	this.flowLayoutPanel1.Controls.Add(this.yShock);
        	this.flowLayoutPanel1.Controls.Add(this.zShock);
        	this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
        	this.flowLayoutPanel1.Name = "flowLayoutPanel1";
        	this.flowLayoutPanel1.Size = new System.Drawing.Size(203, 23);
        	this.flowLayoutPanel1.TabIndex = 0;
        	// 
        	// xShock
        	// 
        	this.xShock.AutoSize = true;
        	this.xShock.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        	this.xShock.Location = new System.Drawing.Point(3, 3);
        	this.xShock.Name = "xShock";
        	this.xShock.Size = new System.Drawing.Size(36, 17);
        	this.xShock.TabIndex = 0;
        	this.xShock.Text = "X:";
        	this.xShock.UseVisualStyleBackColor = true;
        	// 
        	// yShock
        	// 
        	this.yShock.AutoSize = true;
        	this.yShock.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        	this.yShock.Location = new System.Drawing.Point(45, 3);
        	this.yShock.Name = "yShock";
        	this.yShock.Size = new System.Drawing.Size(36, 17);
        	this.yShock.TabIndex = 1;
        	this.yShock.Text = "Y:";
        	this.yShock.UseVisualStyleBackColor = true;
        	// 
        	// zShock
        	// 
        	this.zShock.AutoSize = true;
        	this.zShock.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        	this.zShock.Location = new System.Drawing.Point(87, 3);
        	this.zShock.Name = "zShock";
        	this.zShock.Size = new System.Drawing.Size(36, 17);
        	this.zShock.TabIndex = 2;
        	this.zShock.Text = "Z:";
        	this.zShock.UseVisualStyleBackColor = true;
        	// 
        	// sendShock
        	// 
        	this.sendShock.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.sendShock.Enabled = false;
        	this.sendShock.Location = new System.Drawing.Point(3, 39);
        	this.sendShock.Name = "sendShock";
        	this.sendShock.Size = new System.Drawing.Size(203, 23);
        	this.sendShock.TabIndex = 1;
        	this.sendShock.Text = "Send event";
        	this.sendShock.UseVisualStyleBackColor = true;
        	this.sendShock.Click += new System.EventHandler(this.sendShock_Click);
        	// 
        	// accPanel
        	// 
        	this.accPanel.AutoSize = true;
        	this.accPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.accPanel.Controls.Add(this.groupBox1);
        	this.accPanel.Controls.Add(this.group2);
        	this.accPanel.Controls.Add(this.groupBox2);
        	this.accPanel.Dock = System.Windows.Forms.DockStyle.Top;
        	this.accPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
        	this.accPanel.Location = new System.Drawing.Point(3, 3);
        	this.accPanel.Name = "accPanel";
        	this.accPanel.Size = new System.Drawing.Size(226, 331);
        	this.accPanel.TabIndex = 0;
        	// 
        	// makeVibr
        	// 
        	this.makeVibr.AutoSize = true;
        	this.makeVibr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.makeVibr.Dock = System.Windows.Forms.DockStyle.Top;
        	this.makeVibr.Enabled = false;
        	this.makeVibr.Location = new System.Drawing.Point(3, 16);
        	this.makeVibr.MinimumSize = new System.Drawing.Size(100, 23);
        	this.makeVibr.Name = "makeVibr";
        	this.makeVibr.Size = new System.Drawing.Size(220, 23);
        	this.makeVibr.TabIndex = 2;
        	this.makeVibr.Text = "Make vibration";
        	this.makeVibr.UseVisualStyleBackColor = true;
        	this.makeVibr.Click += new System.EventHandler(this.makeVibr_Click);
        	// 
        	// vibrationPanel
        	// 
        	this.vibrationPanel.AutoSize = true;
        	this.vibrationPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.vibrationPanel.Controls.Add(this.makeVibr);
        	this.vibrationPanel.Dock = System.Windows.Forms.DockStyle.Top;
        	this.vibrationPanel.Location = new System.Drawing.Point(3, 340);
        	this.vibrationPanel.MinimumSize = new System.Drawing.Size(150, 30);
        	this.vibrationPanel.Name = "vibrationPanel";
        	this.vibrationPanel.Size = new System.Drawing.Size(226, 42);
        	this.vibrationPanel.TabIndex = 3;
        	this.vibrationPanel.TabStop = false;
        	this.vibrationPanel.Text = "Vibration";
        	// 
        	// tableLayoutPanel1
        	// 
        	this.tableLayoutPanel1.AutoSize = true;
        	this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.tableLayoutPanel1.ColumnCount = 1;
        	this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        	this.tableLayoutPanel1.Controls.Add(this.accPanel, 0, 0);
        	this.tableLayoutPanel1.Controls.Add(this.vibrationPanel, 0, 1);
        	this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        	this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        	this.tableLayoutPanel1.RowCount = 2;
        	this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        	this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        	this.tableLayoutPanel1.Size = new System.Drawing.Size(232, 418);
        	this.tableLayoutPanel1.TabIndex = 4;
        	// 
        	// accControl1
        	// 
        	this.accControl1.AutoSize = true;
        	this.accControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.accControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.accControl1.Location = new System.Drawing.Point(3, 16);
        	this.accControl1.MaxRange = 16000;
        	this.accControl1.Name = "accControl1";
        	this.accControl1.Size = new System.Drawing.Size(203, 82);
        	this.accControl1.StepSize = 1;
        	this.accControl1.TabIndex = 0;
        	// 
        	// accEvent
        	// 
        	this.accEvent.AutoSize = true;
        	this.accEvent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.accEvent.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.accEvent.Location = new System.Drawing.Point(3, 16);
        	this.accEvent.MaxRange = 16000;
        	this.accEvent.Name = "accEvent";
        	this.accEvent.Size = new System.Drawing.Size(203, 82);
        	this.accEvent.StepSize = 1;
        	this.accEvent.TabIndex = 0;
        	// 
        	// AccForm
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.AutoSize = true;
        	this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.ClientSize = new System.Drawing.Size(232, 418);
        	this.Controls.Add(this.tableLayoutPanel1);
        	this.Name = "AccForm";
        	this.Text = "Accelerometer/Vibration";
        	this.TopicId = "40000";
        	this.groupBox1.ResumeLayout(false);
        	this.groupBox1.PerformLayout();
        	this.group2.ResumeLayout(false);
        	this.group2.PerformLayout();
        	this.groupBox2.ResumeLayout(false);
        	this.groupBox2.PerformLayout();
        	this.flowLayoutPanel1.ResumeLayout(false);
        	this.flowLayoutPanel1.PerformLayout();
        	this.accPanel.ResumeLayout(false);
        	this.accPanel.PerformLayout();
        	this.vibrationPanel.ResumeLayout(false);
        	this.vibrationPanel.PerformLayout();
        	this.tableLayoutPanel1.ResumeLayout(false);
        	this.tableLayoutPanel1.PerformLayout();
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }
        #endregion
    }
 }
