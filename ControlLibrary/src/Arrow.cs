/*
 * Draws a VSwitch as a right-pointing arrow and can block user toggling. OnPaint fills and
 * outlines one seven-point polygon. When ReadOnly is set, OnClick and OnKeyPress skip the base
 * call, so VSwitch's handling of clicks and keys does not run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ControlLibrary
{
    /// <summary>
    /// Arrow-shaped on/off indicator, filled with OnColor when checked and OffColor when not.
    /// Unless ReadOnly, clicking or pressing space toggles it, as with VSwitch.
    /// </summary>
    public class Arrow : VSwitch
    {
        private Color onColor = Color.Red;
        private Color offColor = Color.DarkRed;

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

        [Category("Behavior")]
        public bool ReadOnly { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (!ReadOnly) base.OnClick(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!ReadOnly) base.OnKeyPress(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Using one less than the client size keeps the right and bottom edges of the outline
            // inside the control, and a control 1 pixel or less across draws nothing.
            int w = ClientRectangle.Width - 1, h = ClientRectangle.Height - 1;
            if (w <= 0 || h <= 0) return;
            // The shaft spans the middle half of the height and the head the right half of the
            // width: for a 41×21 control, w=40 and h=20 give (0,5), (20,5), (20,0), (40,10),
            // (20,20), (20,15) and (0,15).
            Point[] arrow =
            {
                new Point(0, h / 4), new Point(w / 2, h / 4), new Point(w / 2, 0), new Point(w, h / 2),
                new Point(w / 2, h), new Point(w / 2, h - h / 4), new Point(0, h - h / 4)
            };
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality;
            Color fill = Checked ? onColor : offColor;
            // A disabled arrow is filled with ControlLight and framed in GrayText whatever its
            // state.
            using (Brush b = new SolidBrush(Enabled ? fill : SystemColors.ControlLight))
            {
                g.FillPolygon(b, arrow);
            }
            using (Pen frame = new Pen(Enabled ? Color.Black : SystemColors.GrayText))
            {
                g.DrawPolygon(frame, arrow);
            }
        }
    }
}
