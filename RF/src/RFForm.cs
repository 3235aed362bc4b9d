/*
 * Provides the RF simulator window. Outgoing packets from the send control go to the RFbase
 * library on a new thread each. Incoming packets from the library are queued onto the UI thread
 * and added to the incoming list. Double-clicking a received packet opens a detail dialog whose
 * layout settings are read from and written back to the library's stored settings.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using MessageControls;
using Simulator;

namespace RF
{
    class RFForm : GuiBaseForm
    {
		private RFbase rf;

		public RFForm(RFbase lib)
		{
			InitializeComponent();
            rf = lib;
			messageControl1.SaveFile = Common.GetProfilePath("RF.xml");
		}

		private void messageControl1_SendPacket(object sender, PacketData packet)
		{
			// A fresh thread per packet keeps the UI responsive while SendRF runs the native call.
			Thread thr = new Thread(delegate()
			{
				rf.SendRF(packet.Data, packet.Len, packet.Receiver, packet.Sender);
			});
			thr.Start();
		}

		public void PacketReceived(byte[] data, int len, byte from, byte to)
		{
			// RFRec calls this from the native send callback, so BeginInvoke moves the list update
			// onto the form's UI thread without blocking that caller.
			BeginInvoke((Action)(delegate()
			{
				PacketData packet = new PacketData(data, len, true);
				packet.Sender = from;
				packet.Receiver = to;
				incomingMessages1.AddPacket(packet);
			}));
		}
		public void SetPower(bool powered)
		{
			// Driven by the native open callback and by emulator stop, which passes false.
			messageControl1.EnableSending(powered);
		}
		public void SetAutoSend(bool enabled)
		{
			messageControl1.AutoSenderEnabled = enabled;
		}

		private void incomingMessages1_DoubleClickPacket(object sender, PacketData packet)
		{
			ShowFileDialog dlg = new ShowFileDialog();
			// Settings are loaded before the dialog and saved after it closes, so changes made in
			// it persist under the "showMessage" key.
			dlg.LoadSettings(rf.GetSetting("showMessage"));

			// A receiver of 0 is shown as "Broadcast".
			string txt = string.Format("Sender: {0,12}\nReceiver: {1,10}\n",packet.Sender.ToString(), 
				(packet.Receiver > 0) ? packet.Receiver.ToString() : "Broadcast");

			Common.AddHelpFor(dlg, "150110");
			dlg.ShowDialog(this, "Package", txt, packet.Data, packet.Len);
			rf.SaveSetting("showMessage", dlg.GetSettings());
		}

		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components = null;
		private MessageControl messageControl1;
		private SplitContainer splitContainer1;
		private IncomingMessages incomingMessages1;

		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.incomingMessages1 = new MessageControls.IncomingMessages();
			this.messageControl1 = new MessageControls.MessageControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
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
			this.splitContainer1.Panel1.Controls.Add(this.incomingMessages1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.messageControl1);
			this.splitContainer1.Size = new System.Drawing.Size(656, 244);
			this.splitContainer1.SplitterDistance = 218;
			this.splitContainer1.TabIndex = 0;
			// 
			// incomingMessages1
			// 
			this.incomingMessages1.CheckboxText = "Check";
			this.incomingMessages1.Checked = false;
			this.incomingMessages1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.incomingMessages1.Location = new System.Drawing.Point(0, 0);
			this.incomingMessages1.Name = "incomingMessages1";
			this.incomingMessages1.ShowBroadcast = false;
			this.incomingMessages1.ShowCheckbox = false;
			this.incomingMessages1.ShowFrom = true;
			this.incomingMessages1.ShowID = false;
			this.incomingMessages1.ShowReceiver = true;
			this.incomingMessages1.Size = new System.Drawing.Size(218, 244);
			this.incomingMessages1.TabIndex = 0;
			this.incomingMessages1.Text = "Incoming packages";
			this.incomingMessages1.DoubleClickPacket += new MessageControls.PacketEvent(this.incomingMessages1_DoubleClickPacket);
			// 
			// messageControl1
			// 
			this.messageControl1.AutoSenderEnabled = false;
			this.messageControl1.DefaultBinary = true;
			this.messageControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageControl1.FixedLength = false;
			this.messageControl1.Location = new System.Drawing.Point(0, 0);
			this.messageControl1.ManualSendAlwaysEnabled = false;
			this.messageControl1.MaxLength = 60;
			this.messageControl1.MinimumSize = new System.Drawing.Size(0, 200);
			this.messageControl1.Name = "messageControl1";
			this.messageControl1.PacketName = "Package";
			this.messageControl1.PeriodScale = 1;
			this.messageControl1.SaveFile = null;
			this.messageControl1.ShowBroadcast = false;
			this.messageControl1.ShowCanLegacyFiles = false;
			this.messageControl1.ShowFrom = true;
			this.messageControl1.ShowID = false;
			this.messageControl1.ShowPlainSend = false;
			this.messageControl1.ShowReceiver = true;
			this.messageControl1.Size = new System.Drawing.Size(434, 244);
			this.messageControl1.TabIndex = 0;
			this.messageControl1.Text = "Outgoing packages";
			this.messageControl1.TopicBase = "1501";
			this.messageControl1.SendPacket += new MessageControls.PacketEvent(this.messageControl1_SendPacket);
			// 
			// RFForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(656, 244);
			this.Controls.Add(this.splitContainer1);
			this.MinimumSize = new System.Drawing.Size(500, 240);
			this.Name = "RFForm";
			this.Text = "RF";
			this.TopicId = "150000";
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
