/*
 * Lets the user pick which PC serial port backs a simulated port; the chosen name, or null for
 * none, is read and written through RealPort. The list is rebuilt from SerialPort.GetPortNames
 * plus a "(None)" entry whenever the form is shown or Refresh is clicked. Selection changes copy
 * the chosen name back into portName.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using Simulator;
using Unclassified.Util;

namespace realSer
{
    partial class serConfig : ConfigForm
    {

        /// <summary>
        /// List entry standing for no port; it maps to a null portName.
        /// </summary>
        private const string NoPort = "(None)";

        private string portName = null;

        public string RealPort
        {
            get { return portName; }
            set
            {
                portName = value;
                realPort.SelectedItem = value;
            }
        }

        public serConfig()
        {
            InitializeComponent();
            Common.AddHelpFor(this, "140100");
        }

        private void updatePortList()
        {
            List<string> names;

            realPort.Items.Clear();
            names = new List<string>(SerialPort.GetPortNames());
            names.Add(NoPort);
            // Natural sorting applied here
            names.Sort(NaturalSort.NatCompare);
            realPort.Items.AddRange(names.ToArray());
        }

        private void refreshPorts_Click(object sender, EventArgs e)
        {
            updatePortList();
            realPort.SelectedItem = (portName == null) ? NoPort : portName;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            updatePortList();
            realPort.SelectedItem = (portName == null) ? NoPort : portName;
        }

        /// <summary>
        /// A null selection, as when updatePortList clears the items, leaves portName unchanged, so
        /// the current choice survives a refresh.
        /// </summary>
        private void realPort_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (realPort.SelectedItem != null)
            {
                if(realPort.SelectedItem.Equals(NoPort))
                {
                    portName = null;
                }
                else
                {
                    portName = (string)realPort.SelectedItem;
                }
            }

        }

        private void serConfig_VisibleChanged(object sender, EventArgs e)
        {
            if(Visible)
            {
                Text = "Configuration of serial port";
            }
        }

    }
}
