using System.Windows.Forms;

namespace Simulator
{
    /// <summary>
    /// Base of every library window. Closing the window only hides it, so the library can show
    /// the same window again.
    /// </summary>
    public class GuiBaseForm : Form
    {
        private string topicId;

        /// <summary>
        /// The help topic F1 opens for this window.
        /// </summary>
        public string TopicId
        {
            get { return topicId; }
            set
            {
                topicId = value;
                Common.AddHelpFor(this, value);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
