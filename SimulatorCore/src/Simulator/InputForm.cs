/*
 * A small modal prompt for a single text value. Callers set Message, an optional MsgIcon and an
 * initial Value, show the dialog, and read Value afterwards. Cancel and Escape always close it
 * with DialogResult.Cancel. When it appears, the text is focused and fully selected, so typing
 * replaces it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Asks for one line of text; OK raises ValidatingText, and a handler that cancels it keeps
    /// the dialog open.
    /// </summary>
    public class InputForm : Form
    {
        /// <summary>
        /// Handlers receive this form as sender, so they can read Value. All handlers share one
        /// CancelEventArgs, so each one sees the Cancel flag left by the ones before it.
        /// </summary>
        public event CancelEventHandler ValidatingText;

        private PictureBox icon = new PictureBox();
        private Label message = new Label();
        private TextBox text = new TextBox();
        private Button ok = new Button();
        private Button cancel = new Button();

        public InputForm()
        {
            SuspendLayout();
            // The icon and the message start at the same point. The message covers the icon's spot
            // until MsgIcon shows an icon and moves the message to the right.
            icon.Location = new Point(12, 12);
            icon.Size = new Size(32, 32);
            icon.Visible = false;
            message.Location = new Point(12, 12);
            message.Size = new Size(300, 32);
            text.Location = new Point(12, 50);
            text.Width = 300;
            ok.Text = "OK";
            ok.Location = new Point(156, 80);
            ok.Click += ok_Click;
            cancel.Text = "Cancel";
            cancel.Location = new Point(237, 80);
            cancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { icon, message, text, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(324, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        public string Value
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public string Message
        {
            // This property is write-only. The label has a fixed size of 300 by 32, so text longer
            // than about two lines is cut off.
            set { message.Text = value; }
        }

        public MessageBoxIcon MsgIcon
        {
            set
            {
                Icon ico = null;
                // Only these four cases show an icon, and any other value, such as None, hides it.
                // Hand and Stop share Error's value and show the error icon, while Exclamation and
                // Asterisk match Warning and Information.
                switch (value)
                {
                    case MessageBoxIcon.Error: ico = SystemIcons.Error; break;
                    case MessageBoxIcon.Warning: ico = SystemIcons.Warning; break;
                    case MessageBoxIcon.Information: ico = SystemIcons.Information; break;
                    case MessageBoxIcon.Question: ico = SystemIcons.Question; break;
                }
                icon.Image = ico == null ? null : ico.ToBitmap();
                icon.Visible = ico != null;
                // With an icon, the message starts at 50 (the 32-pixel icon at 12 plus a 6-pixel
                // gap) and shrinks from 300 to 262. Either way, its right edge stays at 312.
                message.Left = ico == null ? 12 : 50;
                message.Width = ico == null ? 300 : 262;
            }
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // Focus is set here because in the constructor the text box is not yet visible and
            // cannot take focus.
            text.Focus();
            text.SelectAll();
        }

        private void ok_Click(object sender, System.EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            ValidatingText?.Invoke(this, args);
            // The OK button has no DialogResult of its own, so the dialog closes only through this
            // assignment. When a handler cancels, the dialog stays open with the typed text for
            // correction.
            if (!args.Cancel)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
