/*
 * A fixed dialog that edits the vprogPort setting in a spin box limited to 0–65535, the range of a
 * TCP port. OK writes the value back, saves the settings at once and then closes with
 * DialogResult.OK. Cancel and Escape close it without writing anything.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// The program's own settings: the TCP port of the programming link. OK saves them.
    /// </summary>
    public class SettingsForm : Form
    {
        private NumericUpDown port = new NumericUpDown();

        public SettingsForm()
        {
            Label label = new Label();
            label.Text = "Programming port (TCP):";
            label.Location = new Point(12, 14);
            label.AutoSize = true;
            port.Location = new Point(160, 12);
            port.Width = 80;
            port.Minimum = 0;
            port.Maximum = 65535;
            // The stored port must lie within the Minimum and Maximum set just above, because
            // NumericUpDown rejects a Value outside that range with an exception.
            port.Value = Properties.Settings.Default.vprogPort;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(84, 48);
            ok.Click += (s, e) =>
            {
                // The cast truncates the decimal Value to an int. Saving happens before
                // DialogResult is set, and setting DialogResult is what closes the modal dialog.
                Properties.Settings.Default.vprogPort = (int)port.Value;
                Properties.Settings.Default.Save();
                DialogResult = DialogResult.OK;
            };
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(165, 48);
            cancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { label, port, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(252, 83);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Settings";
        }
    }
}
