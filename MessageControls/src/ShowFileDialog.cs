using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace MessageControls
{
    /// <summary>
    /// Modal view of a byte buffer: a description above, the bytes as hex (with offsets and their
    /// printable characters) on the left and as text on the right. The window size and the split
    /// are kept as a settings string (GetSettings/LoadSettings).
    /// </summary>
    public class ShowFileDialog : Form
    {
        private Label description = new Label();
        private SplitContainer split = new SplitContainer();
        // A list of lines: a text box of thousands of lines takes Mono many seconds to lay out.
        private ListBox hexView = new ListBox();
        private TextBox textView = new TextBox();
        private Button close = new Button();

        public ShowFileDialog()
        {
            SuspendLayout();
            Font mono = new Font(FontFamily.GenericMonospace, 9F);
            description.Dock = DockStyle.Top;
            description.AutoSize = true;
            description.Font = mono;
            description.Padding = new Padding(3);
            textView.Multiline = true;
            textView.ReadOnly = true;
            textView.ScrollBars = ScrollBars.Both;
            textView.WordWrap = false;
            foreach (Control view in new Control[] { hexView, textView })
            {
                view.Font = mono;
                view.Dock = DockStyle.Fill;
            }
            hexView.IntegralHeight = false;
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(hexView);
            split.Panel2.Controls.Add(textView);
            close.Text = "Close";
            close.DialogResult = DialogResult.Cancel;
            close.Dock = DockStyle.Bottom;
            Controls.AddRange(new Control[] { split, description, close });
            CancelButton = close;
            ActiveControl = close;
            ClientSize = new Size(720, 360);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "File";
            ResumeLayout(false);
            PerformLayout();
            split.SplitterDistance = 500;
        }

        public string Description
        {
            get { return description.Text; }
            set { description.Text = value; }
        }

        /// <summary>
        /// Shows the first len bytes of data.
        /// </summary>
        public void SetData(byte[] data, int len)
        {
            hexView.BeginUpdate();
            hexView.Items.Clear();
            for (int line = 0; line < len; line += 16)
            {
                StringBuilder hex = new StringBuilder();
                StringBuilder chars = new StringBuilder();
                hex.AppendFormat("{0:X4}  ", line);
                for (int i = line; i < line + 16; i++)
                {
                    hex.Append(i < len ? data[i].ToString("X2") + " " : "   ");
                    if (i < len) chars.Append(data[i] >= 0x20 && data[i] < 0x7F ? (char)data[i] : '.');
                }
                hexView.Items.Add(hex.Append(' ').Append(chars).ToString());
            }
            hexView.EndUpdate();
            // Line breaks of the text are kept; other control characters and bytes that are no text
            // are shown as dots.
            StringBuilder text = new StringBuilder(Encoding.Default.GetString(data, 0, len).Replace("\r\n", "\n"));
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsControl(text[i]) && text[i] != '\n' && text[i] != '\t' || text[i] == '\uFFFD') text[i] = '.';
            }
            shownText = text.ToString().Replace("\n", "\r\n");
            if (Visible) textView.Text = shownText;
        }

        private string shownText;

        // The text is set once the window has its size: Mono lays a long text out again at each
        // change of the box's size.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            textView.Text = shownText;
        }

        public DialogResult ShowDialog(IWin32Window owner, string title, string description, byte[] data, int len)
        {
            Text = title;
            Description = description;
            SetData(data, len);
            return ShowDialog(owner);
        }

        /// <summary>
        /// The layout as "width;height;split".
        /// </summary>
        public string GetSettings()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", Width, Height, split.SplitterDistance);
        }

        /// <summary>
        /// Applies a layout written by GetSettings; null or unreadable text keeps the default one.
        /// </summary>
        public void LoadSettings(string settings)
        {
            string[] parts = (settings ?? "").Split(';');
            int width, height, splitter;
            if (parts.Length == 3 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
                && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out splitter))
            {
                Size = new Size(width, height);
                split.SplitterDistance = splitter;
            }
        }
    }
}
