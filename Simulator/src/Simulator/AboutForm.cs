using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Name, version and copyright of the program.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)asm.GetCustomAttribute(typeof(AssemblyCopyrightAttribute));
            Label info = new Label();
            info.Location = new Point(12, 12);
            info.Size = new Size(260, 60);
            info.Text = string.Format("{0}\nVersion {1}\n{2}", Application.ProductName, asm.GetName().Version,
                copyright == null ? "" : copyright.Copyright);
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(197, 80);
            Controls.Add(info);
            Controls.Add(ok);
            // Enter and Esc both press OK, so either key closes the dialog with an OK result.
            AcceptButton = ok;
            CancelButton = ok;
            ClientSize = new Size(284, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About";
        }
    }
}
