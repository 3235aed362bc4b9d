using System;
using System.Drawing;
using System.Windows.Forms;

namespace FS
{
    /// <summary>
    /// Progress of an import, export or delete job: a line per step and a bar. The job's worker
    /// thread reports through AddProgress, Done and Canceled; the window stays open after the end
    /// until the user closes it. Cancel (or closing the window) while the job runs raises OnCancel.
    /// </summary>
    internal class FileProgressDialog : Form
    {
        public event EventHandler OnCancel;

        private ListBox lines = new ListBox();
        private ProgressBar bar = new ProgressBar();
        private Button button = new Button();
        private bool finished = false;

        public FileProgressDialog()
        {
            lines.Dock = DockStyle.Fill;
            lines.HorizontalScrollbar = true;
            bar.Dock = DockStyle.Bottom;
            button.Text = "Cancel";
            button.Dock = DockStyle.Bottom;
            button.Click += button_Click;
            Controls.AddRange(new Control[] { lines, bar, button });
            ClientSize = new Size(420, 220);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public void Setup(string title, int total)
        {
            Text = title;
            bar.Maximum = Math.Max(total, 1);
        }

        public void AddProgress(string line, int value)
        {
            Post(() =>
            {
                lines.Items.Add(line);
                bar.Value = Math.Min(Math.Max(value, 0), bar.Maximum);
            });
        }

        public void Done(string line)
        {
            Finish(line, true);
        }

        public void Canceled(string line)
        {
            Finish(line, false);
        }

        private void Finish(string line, bool done)
        {
            Post(() =>
            {
                finished = true;
                lines.Items.Add(line);
                if (done) bar.Value = bar.Maximum;
                button.Text = "Close";
                button.Enabled = true;
            });
        }

        /// <summary>
        /// Runs on the window's thread, in the order of the calls.
        /// </summary>
        private void Post(Action a)
        {
            if (!IsDisposed) BeginInvoke(new Action(() =>
            {
                a();
                lines.TopIndex = lines.Items.Count - 1;
            }));
        }

        private void button_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!finished && e.CloseReason == CloseReason.UserClosing)
            {
                // The job ends first; it reports the cancel, and then the window may close.
                e.Cancel = true;
                button.Enabled = false;
                OnCancel?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
