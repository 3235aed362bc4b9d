/*
 * Terminal for one simulated serial port. The device's thread calls OpenPort, ClosePort, SetReg
 * and AddData, which update the register array at once and queue display work through OnUI. The
 * firmware reads registers back through GetReg without touching the UI. From the UI, the CTS, DSR
 * and DCD boxes write their registers directly, and typed or auto-sent text goes to the device
 * through SendDelegate.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Simulator;
using VComCommon;

namespace virtSer
{
	/// <summary>
	/// Terminal on one simulated serial port: shows what the device writes and how it opened the
	/// port, and sends the user's text to the device. The registers of PortRegConsts are kept here,
	/// so the firmware's thread reads them without waiting for the UI.
	/// </summary>
	public class SerForm : GuiBaseForm
	{
		public delegate void sendDelegate(sbyte port, byte[] data, int length);
		public sendDelegate SendDelegate;

		/// <summary>
		/// Sized so every index up to VCOM_REG_TXISR fits. SetReg ignores higher ids and GetReg
		/// returns 0 for them.
		/// </summary>
		private readonly uint[] regs = new uint[SerCalls.PortRegConsts.VCOM_REG_TXISR + 1];
		/// <summary>
		/// Volatile because the device's thread writes it while the UI thread and CanSend read it.
		/// </summary>
		private volatile bool isOpen = false;
		private bool autoSend = false;
		private sbyte portNumber;
		private string settings = "";

		private Label portLabel;
		private TextBox received;
		private GroupBox linesBox;
		private CheckBox cts, dsr, dcd, dtr, rts;
		private TextBox sendText;
		private CheckBox lineEnd;
		private Button sendButton;
		private CheckBox autoCheck;
		private NumericUpDown period;
		private Timer autoTimer;

		public SerForm()
		{
			InitializeComponent();
			ShowSettings();
		}

		public sbyte PortNumber
		{
			get { return portNumber; }
			set
			{
				portNumber = value;
				Text = "Serial port " + portNumber;
			}
		}

		/// <summary>
		/// Shows the modem lines: CTS, DSR and DCD are set by the user for the device to read, DTR
		/// and RTS show what the device set.
		/// </summary>
		public bool HasControlSignals
		{
			set { linesBox.Visible = value; }
		}

		public bool IsOpen
		{
			get { return isOpen; }
		}

		/// <summary>
		/// With handshaking on, the device takes data only while it holds RTS on.
		/// </summary>
		public bool CanSend
		{
			// With handshake 0 an open port is enough; with handshake 1 and RTS 0, CanSend is
			// false.
			get { return isOpen && (regs[SerCalls.PortRegConsts.VCOM_REG_HANDSHAKE] == 0 || regs[SerCalls.PortRegConsts.VCOM_REG_UART_RTS] != 0); }
		}

		public void OpenPort(int baud, sbyte bit, sbyte parity, sbyte stopbit, sbyte rs485, sbyte sys_open)
		{
			regs[SerCalls.PortRegConsts.VCOM_REG_BAUDRATE] = (uint)baud;
			// Any parity other than 0 is even parity, as on the PC port.
			settings = string.Format("{0}{1}{2}{3}{4}", bit, parity == 0 ? "N" : "E", stopbit, rs485 != 0 ? ", RS485" : "", sys_open == 1 ? ", system" : "");
			isOpen = true;
			OnUI(ShowSettings);
		}

		public void ClosePort()
		{
			isOpen = false;
			OnUI(ShowSettings);
		}

		/// <summary>
		/// Auto-send runs only while enabled here (while the device runs) and checked by the user.
		/// </summary>
		public void SetAutoSend(bool enabled)
		{
			OnUI(() =>
			{
				autoSend = enabled;
				// Recomputes the timer so that both this flag and the user's check box must be
				// set.
				UpdateAutoSend(null, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Bytes the device wrote; printable text is shown as it is, other bytes as &lt;XX&gt;.
		/// </summary>
		public void AddData(byte[] data)
		{
			// Text is built on the calling thread, so only the append runs on the UI thread. For
			// example, bytes 0x41 0x00 show as "A<00>".
			StringBuilder sb = new StringBuilder(data.Length);
			foreach (byte b in data)
			{
				if ((b >= 0x20 && b < 0x7F) || b == '\r' || b == '\n' || b == '\t')
					sb.Append((char)b);
				else
					sb.AppendFormat("<{0:X2}>", b);
			}
			OnUI(() => received.AppendText(sb.ToString()));
		}

		public void SetReg(byte regid, uint value)
		{
			if (regid >= regs.Length) return;
			regs[regid] = value;
			OnUI(ShowSettings);
		}

		public int GetReg(byte regid)
		{
			// The unchecked cast turns register values above int.MaxValue negative.
			return regid < regs.Length ? (int)regs[regid] : 0;
		}

		private void OnUI(Action action)
		{
			// BeginInvoke queues the action without waiting, so a device thread is not held up by
			// the UI.
			if (IsDisposed) return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}

		private void ShowSettings()
		{
			// Called from the constructor too, where isOpen is still false, so the label starts as
			// "Closed".
			portLabel.Text = isOpen ? string.Format("Open: {0} baud, {1}{2}", regs[SerCalls.PortRegConsts.VCOM_REG_BAUDRATE], settings,
				regs[SerCalls.PortRegConsts.VCOM_REG_HANDSHAKE] != 0 ? ", handshake" : "") : "Closed";
			dtr.Checked = regs[SerCalls.PortRegConsts.VCOM_REG_UART_DTR] != 0;
			rts.Checked = regs[SerCalls.PortRegConsts.VCOM_REG_UART_RTS] != 0;
			sendButton.Enabled = isOpen;
		}

		private void Send()
		{
			byte[] data = Encoding.Default.GetBytes(sendText.Text + (lineEnd.Checked ? "\r\n" : ""));
			// With empty text and CR LF unchecked, nothing is sent.
			if (data.Length > 0 && SendDelegate != null)
				SendDelegate(portNumber, data, data.Length);
		}

		private void UpdateAutoSend(object sender, EventArgs e)
		{
			// The period's minimum of 100 keeps the interval positive.
			autoTimer.Interval = (int)period.Value;
			autoTimer.Enabled = autoSend && autoCheck.Checked;
		}

		private void line_CheckedChanged(object sender, EventArgs e)
		{
			regs[SerCalls.PortRegConsts.VCOM_REG_UART_CTS] = cts.Checked ? 1u : 0u;
			regs[SerCalls.PortRegConsts.VCOM_REG_UART_DSR] = dsr.Checked ? 1u : 0u;
			regs[SerCalls.PortRegConsts.VCOM_REG_UART_DCD] = dcd.Checked ? 1u : 0u;
		}

		private CheckBox AddLine(string name, bool byUser, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = name;
			// DTR and RTS cannot be toggled by the user and get no handler, so only the device's
			// registers change them.
			box.AutoCheck = byUser;
			box.Location = new Point(10, y);
			box.Size = new Size(60, 20);
			if (byUser)
				box.CheckedChanged += line_CheckedChanged;
			linesBox.Controls.Add(box);
			return box;
		}

		private void InitializeComponent()
		{
			portLabel = new Label();
			received = new TextBox();
			linesBox = new GroupBox();
			Panel sendPanel = new Panel();
			sendText = new TextBox();
			lineEnd = new CheckBox();
			sendButton = new Button();
			autoCheck = new CheckBox();
			period = new NumericUpDown();
			Label ms = new Label();
			autoTimer = new Timer();
			SuspendLayout();

			portLabel.Dock = DockStyle.Top;
			portLabel.Height = 22;
			portLabel.TextAlign = ContentAlignment.MiddleLeft;

			received.Dock = DockStyle.Fill;
			received.Multiline = true;
			received.ReadOnly = true;
			received.BackColor = SystemColors.Window;
			received.ScrollBars = ScrollBars.Vertical;
			received.Font = new Font("Courier New", 9F);

			linesBox.Dock = DockStyle.Right;
			linesBox.Width = 80;
			linesBox.Text = "Lines";
			linesBox.Visible = false;
			cts = AddLine("CTS", true, 20);
			dsr = AddLine("DSR", true, 42);
			dcd = AddLine("DCD", true, 64);
			dtr = AddLine("DTR", false, 96);
			rts = AddLine("RTS", false, 118);

			sendPanel.Dock = DockStyle.Bottom;
			sendPanel.Size = new Size(390, 60);
			sendText.Location = new Point(6, 6);
			sendText.Size = new Size(300, 20);
			sendText.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			sendButton.Text = "Send";
			sendButton.Location = new Point(312, 4);
			sendButton.Size = new Size(70, 24);
			sendButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			sendButton.Click += (s, e) => Send();
			lineEnd.Text = "CR LF";
			lineEnd.Checked = true;
			lineEnd.Location = new Point(6, 32);
			lineEnd.Size = new Size(70, 22);
			autoCheck.Text = "Auto-send every";
			autoCheck.Location = new Point(90, 32);
			autoCheck.Size = new Size(120, 22);
			autoCheck.CheckedChanged += UpdateAutoSend;
			period.Location = new Point(212, 33);
			period.Size = new Size(70, 20);
			period.Minimum = 100;
			period.Maximum = 60000;
			period.Increment = 100;
			period.Value = 1000;
			period.ValueChanged += UpdateAutoSend;
			ms.Text = "ms";
			ms.Location = new Point(286, 36);
			ms.AutoSize = true;
			autoTimer.Tick += (s, e) => Send();
			Disposed += (s, e) => autoTimer.Dispose();
			sendPanel.Controls.AddRange(new Control[] { sendText, sendButton, lineEnd, autoCheck, period, ms });

			ClientSize = new Size(390, 300);
			MinimumSize = new Size(300, 200);
			Controls.Add(received);
			Controls.Add(linesBox);
			Controls.Add(portLabel);
			Controls.Add(sendPanel);
			AcceptButton = sendButton;
			ActiveControl = sendText;
			ResumeLayout(false);
		}
	}
}
