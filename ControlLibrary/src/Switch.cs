/*
 * Paints a VSwitch as a square with a vertical gradient from GradientTop to GradientBottom, an
 * inset round lamp whose colour follows Checked, and an outline. Setting any of the three colours
 * repaints it, and toggling itself is left to VSwitch.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ControlLibrary
{
    /// <summary>
    /// Small on/off switch: a gradient body with a lamp in OnColor when checked and OffColor when
    /// not, framed in HighlightColor while it has the focus. Clicking or pressing space toggles
    /// it, as with VSwitch.
    /// </summary>
    public class Switch : VSwitch
    {
        private Color onColor = Color.Green;
        private Color offColor = Color.Red;
        private Color highlightColor = Color.Blue;

        [Category("Appearance")]
        public Color OnColor
        {
            get { return onColor; }
            set { onColor = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Color OffColor
        {
            get { return offColor; }
            set { offColor = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Color HighlightColor
        {
            get { return highlightColor; }
            set { highlightColor = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width and height are one less than the client size so that DrawRectangle's right and
            // bottom edges stay inside the control.
            Rectangle rc = new Rectangle(0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
            if (rc.Width <= 0 || rc.Height <= 0) return;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality;
            using (Brush body = new LinearGradientBrush(rc, GradientTop, GradientBottom, LinearGradientMode.Vertical))
            {
                g.FillRectangle(body, rc);
            }
            // The lamp sits 3 pixels in from each side: a 20×20 control gives rc 19×19 and a 13×13
            // lamp at (3,3).
            Rectangle lamp = Rectangle.Inflate(rc, -3, -3);
            Color lampColor = Checked ? onColor : offColor;
            // When disabled, the lamp keeps its state colour but is drawn much lighter with
            // ControlPaint.LightLight.
            using (Brush b = new SolidBrush(Enabled ? lampColor : ControlPaint.LightLight(lampColor)))
            {
                g.FillEllipse(b, lamp);
            }
            using (Pen frame = new Pen(Focused ? highlightColor : Color.Black))
            {
                g.DrawRectangle(frame, rc);
            }
        }
    }
}
