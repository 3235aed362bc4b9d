/*
 * Hosts the terminal panel for one emulated serial port. Text written to the port arrives through
 * AddText and is posted to the UI thread with BeginInvoke. SendMdt then buffers it until a newline
 * completes a command, and each complete line goes to the panel. Strings the panel raises travel
 * the other way: they are framed with a leading "$" and a trailing newline, then passed to
 * SendDelegate with the port number. The powered flag, changed through MdtPower, gates both
 * directions, and power-off puts the panel in standby and clears it.
 */
using System;
using System.Windows.Forms;
using NavGui.Gui;
using Simulator;

namespace virtMdt
{
    internal partial class mdtForm : GuiBaseForm
    {
        #region Delegates
        public delegate void sendDelegate(sbyte port, byte[] data, int len);
        public delegate void stringDelegate(string str);
        #endregion
        #region private data
        private NavGui.Gui.MDTPanel mdtPanel;
        private System.ComponentModel.IContainer components = null;
        private stringDelegate addTextDelegate;
        /// <summary>
        /// Holds received text that has no newline yet, so it carries over to the next SendMdt
        /// call.
        /// </summary>
        private string mdtBuffer = "";
        private bool powered = false;
        #endregion

        #region public
        public sendDelegate SendDelegate;
        #endregion

        public mdtForm()
        {
            InitializeComponent();
            addTextDelegate = new stringDelegate(SendMdt);
            // The handle is created here so that BeginInvoke in AddText and SetMDTPower can post
            // to the form before it is first shown.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }

            mdtPanel.SetPowerText("(I)");
        }

        public void SendMdt(string mdt)
        {
            if (!powered) return;

            mdtBuffer += mdt;
            if (mdtBuffer.IndexOf('\n') >= 0)
            {
                // Example: "A\nB\nC" splits into three parts, "A" and "B" are trimmed and handled,
                // and "C" stays buffered. Text ending in "\n" leaves an empty last part, so the
                // buffer becomes "".
                string [] cmdList = mdtBuffer.Split('\n');
                for (int i = 0; i < cmdList.Length-1; ++i)
                {
                    string cmd = cmdList[i].Trim();
                    mdtPanel.HandleCommand(cmd);
                }
                mdtBuffer = cmdList[cmdList.Length - 1];
            }
        }

        public void AddText(String str)
        {
            if (!mdtPanel.IsDisposed)
            {
                // BeginInvoke queues SendMdt on the UI thread and returns at once, so the caller
                // does not wait for the panel.
                BeginInvoke(addTextDelegate, new object[] { str });
            }
        }

        void mdtForm_Load(object sender, EventArgs e)
        {
        }

        public void Stop()
        {
            mdtPanel.Clear();
        }

        sbyte portNumber;
        public sbyte PortNumber
        {
            get { return portNumber; }
            set
            {
                portNumber = value;
                // Setting the port number also retitles the window.
                Text = "MDT on Serial port " + portNumber;
            }
        }
        void mdtPanel_SendString(string str)
        {
            if (!powered) return;
            byte[] data = System.Text.Encoding.Default.GetBytes("$" + str + "\n");
            // Example: panel string "X" is sent as the bytes of "$X\n", three bytes long in the
            // default encoding.
            SendDelegate(PortNumber, data, data.Length);
        }

        private void mdtForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
                mdtPanel.StartBlinking();
            else
                mdtPanel.StopBlinking();
        }

        public bool MdtPower
        {
            get
            {
                return powered;
            }
            set
            {
                SetMDTPower(value);
            }
        }

        private void SetMDTPower(bool power)
        {
            if (power)
            {
                // The panel leaves the standby that power-off set.
                if (InvokeRequired)
                    BeginInvoke(new Action(() => { mdtPanel.Standby = false; }));
                else
                    mdtPanel.Standby = false;
                powered = true;
            }
            else
            {
                // Panel changes must happen on the UI thread, but the flag and buffer are reset
                // right away, so later input is ignored even before the queued clear runs. The
                // queued clear empties the buffer again, after any chunk the UI thread was
                // appending meanwhile.
                if (InvokeRequired)
                    BeginInvoke(new Action(
                        () => { mdtPanel.Standby = true; mdtPanel.Clear(); mdtBuffer = ""; }
                    ));
                else
                {
                    mdtPanel.Standby = true;
                    mdtPanel.Clear();
                }
                powered = false;
                mdtBuffer = "";
            }
        }
    }
}
