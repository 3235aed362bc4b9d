/*
 * Draws a vertical on/off switch as a bordered rectangle whose knob sits in the top half when
 * checked and in the bottom half otherwise. Clicking or pressing space flips Checked, and its
 * setter repaints the control and raises CheckedChanged. Painting goes through an off-screen
 * bitmap that drawControl fills and OnPaint copies to the screen. Focus changes trigger a repaint
 * because the background color depends on focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ControlLibrary
{
    public class VSwitch : Control
    {
        private Color background = Color.Red;
        private Color switchColor = Color.White;
        /// <summary>
        /// Background fill when the control does not have focus; swActiveBgColor replaces it while
        /// focused.
        /// </summary>
        private Color swBgColor = Color.Gray;
        private Color swActiveBgColor = Color.DarkGray;
        private Boolean _checked = false;
        private Color gradientTop = Color.FromArgb(255, 44, 85, 177);
        private Color gradientBottom = Color.FromArgb(255, 153, 198, 241);

        public VSwitch()
        {
            // Runs first so the designer settings, including the KeyPress handler for space, are
            // in place before styles and event handlers are added.
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            Click += new EventHandler(ClickHandler);
            // UserMouse lets the control handle mouse input itself, and the Click subscription
            // above makes every click toggle Checked.
            SetStyle(ControlStyles.UserMouse, true);
            GotFocus += new EventHandler(VSwitch_GotFocus);
            LostFocus += new EventHandler(VSwitch_LostFocus);
        }

        private void VSwitch_LostFocus(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void VSwitch_GotFocus(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the switch is in the checked state.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Acts only on a real change, so assigning the current value neither repaints nor
                // raises CheckedChanged; handlers run before Refresh forces the synchronous
                // repaint.
                if (_checked != value)
                {
                    _checked = value;
                    Invalidate();

                    // Raise CheckedChanged event
                    OnCheckedChanged(this);
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Occurs when the value of the Checked property changes.
        /// </summary>
        public event EventHandler CheckedChanged;

        // The method that raises the event.
        protected void OnCheckedChanged(object sender)
        {
            // Check if there are any Subscribers
            if (CheckedChanged != null)
            {
                // Raise the Event
                CheckedChanged(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The color to use for the top portion of the gradient fill between GradientTop and GradientBottom.
        /// </summary>
        [Category("Appearance")]
        [Description("The color to use for the top portion of the gradient fill of the component.")]
        public Color GradientTop
        {
            get { return gradientTop; }
            set
            {
                gradientTop = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The color to use for the bottom portion of the gradient fill between GradientTop and GradientBottom.
        /// </summary>
        [Category("Appearance")]
        [Description("The color to use for the bottom portion of the gradient fill of the component.")]
        public Color GradientBottom
        {
            get { return gradientBottom; }
            set
            {
                gradientBottom = value;
                Invalidate();
            }
        }

        private void drawButton(Graphics g, Rectangle r, bool hasFocus)
        {
            using (var buttonBrush = new SolidBrush(switchColor))
            {
                g.FillRectangle(buttonBrush, r);
            }
        }

        private void drawControl(Graphics g)
        {
            Int32 pen_width = 1;
            // Shrinks the client area by one pixel in each direction because DrawRectangle covers
            // Width+1 by Height+1 pixels, which keeps the right and bottom border edges visible.
            Rectangle rc = new Rectangle(
                new Point(ClientRectangle.X, ClientRectangle.Y),
                new Size(ClientRectangle.Width - 1, ClientRectangle.Height - 1));

            // The knob fills half the inset area: for a 30x60 client, rc is 29x59, so the knob is
            // 27 wide and 59/2 - 2 = 27 tall, at y 1 when checked and at y 1 + 29 = 30 when
            // unchecked.
            Rectangle r = new Rectangle(pen_width + rc.X,
                Checked ? pen_width + rc.Y : pen_width + rc.Y + rc.Height / 2,
                rc.Width - pen_width * 2, rc.Height / 2 - pen_width * 2);

            using (var back = new SolidBrush(Focused ? swActiveBgColor : swBgColor))
                g.FillRectangle(back, rc);
            using (var border = new Pen(Color.Black, pen_width))
                g.DrawRectangle(border, rc);

            drawButton(g, r, Focused);
        }

        /// <summary>
        /// Mouse clicks and the space key both use this handler, so both paths go through the
        /// Checked setter and raise CheckedChanged.
        /// </summary>
        private void ClickHandler(object sender, EventArgs e)
        {
            Checked = !Checked;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Visible)
            {
                // Renders into a bitmap of the client size and then copies it unscaled at the
                // origin, so partial drawing stays off the screen; the Graphics and the bitmap are
                // both disposed after each paint.
                Bitmap bmp = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
                Graphics g = Graphics.FromImage(bmp);
                if (g != null)
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    drawControl(g);
                    e.Graphics.DrawImageUnscaled(bmp, 0, 0);
                    g.Dispose();
                }
                bmp.Dispose();
            }
        }

        private void VSwitch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the space character toggles the switch; other keys are left unhandled.
            if (e.KeyChar == ' ')
            {
                ClickHandler(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Switch
            // 
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Switch";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VSwitch_KeyPress);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
