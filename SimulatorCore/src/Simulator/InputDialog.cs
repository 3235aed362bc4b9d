/*
 * Wraps an InputForm in a small dialog API: text, message, title and icon set through write-only
 * properties are passed on to the form, Show opens the form modally, and Value then reads back the
 * entered text. The form's ValidatingText event is raised again as Validating with this wrapper as
 * the sender, so a handler can cancel through the shared CancelEventArgs.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Simulator
{
    public class InputDialog
    {
        public event CancelEventHandler Validating;
        /// <summary>
        /// One form instance is created per wrapper and reused across Show calls, so settings and
        /// Value carry over between them.
        /// </summary>
        InputForm form = new InputForm();
        public InputDialog()
        {
            form.ValidatingText += new CancelEventHandler(form_ValidatingText);
        }
        /// <summary>
        /// The same event args object is passed on, so a Cancel set by a subscriber reaches the
        /// form.
        /// </summary>
        void form_ValidatingText(object sender, CancelEventArgs e)
        {
            if (Validating != null)
                Validating(this, e);
        }

        public string Value
        {
            get
            {
                return form.Value;
            }
            set
            {
                form.Value = value;
            }
        }
        public string Message
        {
            set
            {
                form.Message = value;
            }
        }
        public string Title
        {
            set
            {
                form.Text = value;
            }
        }
        public MessageBoxIcon Icon
        {
            set
            {
                form.MsgIcon = value;
            }
        }

        public DialogResult Show(IWin32Window owner)
        {
            return form.ShowDialog(owner);
        }
        public DialogResult Show()
        {
            return form.ShowDialog();
        }
    }
}
