/*
 * A configuration window in which Save, Cancel, Enter, Escape and the title-bar close box all end
 * in a call to the owning library manager's CloseConfig, with save true only for Save. A close
 * started by the user is cancelled, so what happens to the window is left to the manager. The
 * Library link is set when a library registers the form through AddConfigForm. Without that link,
 * or while the library has no stored manager, the buttons do nothing.
 */
using System;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Base of a library's configuration window: the subclass fills contentPanel; Save and Cancel
    /// below it close the configuration through the host, which then checks it again.
    /// </summary>
    public class ConfigForm : Form
    {
        protected Panel contentPanel;
        private FlowLayoutPanel buttonPanel;
        private Button saveButton;
        private Button cancelButton;

        public string Bus { get; set; }

        internal GuiLibBase Library { get; set; }

        public ConfigForm()
        {
            contentPanel = new Panel();
            buttonPanel = new FlowLayoutPanel();
            saveButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            contentPanel.Dock = DockStyle.Fill;
            buttonPanel.Dock = DockStyle.Bottom;
            // With right-to-left flow, the first button added (Cancel) sits at the right edge and
            // Save sits to its left.
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Height = 29;
            cancelButton.Text = "Cancel";
            cancelButton.Click += (s, e) => CloseConfig(false);
            saveButton.Text = "Save";
            saveButton.Click += (s, e) => CloseConfig(true);
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(saveButton);
            // contentPanel is added before buttonPanel. WinForms docks controls from the end of
            // the collection, so the bottom strip is laid out first and the Fill panel gets only
            // the space above it.
            Controls.Add(contentPanel);
            Controls.Add(buttonPanel);
            AcceptButton = saveButton;
            CancelButton = cancelButton;
            ShowInTaskbar = false;
            ResumeLayout(false);
        }

        private void CloseConfig(bool save)
        {
            if (Library != null && Library.storedManager != null)
            {
                // A Bus set on the form takes precedence over the library's own bus.
                Library.storedManager.CloseConfig(Bus ?? Library.Bus, Library.LibName, save);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only closes started by the user are cancelled here. Closes from code, from shutdown
            // or from an owner closing are left as the base handling decided.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                CloseConfig(false);
            }
        }
    }
}
