using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ControlLibrary
{
    /// <summary>
    /// Round lamp with four states: 0 off, 1 A, 2 B, 3 both. Each state is prerendered into its own
    /// bitmap, so painting is a single blit.
    /// </summary>
    public class LED : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private int _val;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        
        /// <summary>
        /// Indexed by state. The setColor method replaces the light and darkdark entries with
        /// shades derived from the dark colour.
        /// </summary>
        private Color[] lightColors = { Color.Black, Color.Red, Color.Green, Color.Yellow };
        private Color[] darkColors = { Color.Black, Color.DarkRed, Color.DarkGreen, Color.Orange };
        private Color[] darkDarkColors = { Color.Black, Color.DarkRed, Color.DarkGreen, Color.Orange };
        private Bitmap[] offScreenBmp = new Bitmap[4];

        public LED()
        {
            // This call is required by the designer.
            InitializeComponent();
            components = null;
            // Add any initialization after the InitializeComponent() call.

            this._val = 0;

            // Double buffering, plus no separate background erase, avoids flicker. ResizeRedraw
            // repaints after every size change.
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);

            this.TabStop = false;
            // The state bitmaps are drawn at the starting size too, so a paint before any resize
            // has them.
            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Only this state's bitmap is rebuilt, at the current client size. The getters return the
        /// colour as given, which is stored in darkColors.
        /// </summary>
        private void setColor(int id, Color col)
        {
            lightColors[id] = ControlPaint.Light(col);
            darkColors[id] = col;
            darkDarkColors[id] = ControlPaint.DarkDark(col);

            offScreenBmp[id]?.Dispose();
            offScreenBmp[id] = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            Graphics g = Graphics.FromImage(offScreenBmp[id]);
            if (g == null)
                return;

            g.SmoothingMode = SmoothingMode.HighQuality;
            drawControl(g, id);
            g.Dispose();
        }

        public Color ColorOff {
            get { return darkColors[0]; }
            set { setColor(0, value); Invalidate(); }
        }

        public Color ColorA { 
            get { return darkColors[1]; }
            set { setColor(1, value); Invalidate(); }
        }
        public Color ColorB {
            get { return darkColors[2]; }
            set { setColor(2, value); Invalidate(); }
        }
        public Color ColorAB {
            get { return darkColors[3]; }
            set { setColor(3, value); Invalidate(); }
        }

        public int Value
        {
            get
            {
                return _val;
            }
            set
            {
                // Values outside 0..3 are ignored and leave the current state unchanged.
                if (value < 0 || value > 3)
                    return;

                if (_val != value)
                {
                    _val = value;
                    Invalidate();
                }
            }
        }
        

        private void drawControl(Graphics g, int state)
        {
            // For a 13x13 control: diameter 12 and ring width 12/100+1 = 1. The outer circle is
            // then (1,1,10,10) and the inner gloss circle is (1,1,6,6), where 2*12/3 = 8 and 8 - 2
            // = 6.
            int diameter = Math.Min(ClientRectangle.Width, ClientRectangle.Height)-1;
            int glassRingWidth = diameter / 100 + 1;
            Rectangle outerCircle = new Rectangle(glassRingWidth, glassRingWidth, diameter - (2 * glassRingWidth), diameter - (2 * glassRingWidth));
            Rectangle highlightCircle = new Rectangle(0, 0, diameter, diameter);
            Rectangle innerCircle = new Rectangle(glassRingWidth, glassRingWidth, ((2 * diameter) / 3) - 2 * glassRingWidth, ((2 * diameter) / 3) - 2 * glassRingWidth);

            using (var back = new SolidBrush(darkDarkColors[state]))
                g.FillEllipse(back, highlightCircle);         // fill background
            using (var ring = new SolidBrush(darkColors[state]))
                g.FillEllipse(ring, outerCircle);     // this becomes the ring around the colour

            GraphicsPath oPath = new GraphicsPath();                // this creates a path containing the ellipse
            oPath.AddEllipse(outerCircle);

            PathGradientBrush oBrush = new PathGradientBrush(oPath); // this creates a brush that is used to make the colour
            oBrush.CenterColor = lightColors[state];            // this is the pure colour in the middle
            // The gradient fades the light colour to fully transparent at the rim, so the darker
            // ring shows through at the edge.
            oBrush.SurroundColors = new Color[] { Color.FromArgb(0, lightColors[state]) };  // this is the edge of the colour
            g.FillEllipse(oBrush, outerCircle);     // this paints it

            GraphicsPath clip = new GraphicsPath();  // this is the cut out for the images that shouldn't go past the ring
            clip.AddEllipse(outerCircle);
            // Keeps the gloss inside the outer circle.
            g.SetClip(clip);

            // the gloss effect is dependant upon how the light is hitting the colour fading to transparent (i.e. no light) in various places
            GraphicsPath gPath = new GraphicsPath();
            gPath.AddEllipse(innerCircle);
            PathGradientBrush gloss = new PathGradientBrush(gPath);
            // this gives out most of the light for this shape
            gloss.CenterColor = Color.FromArgb(180, 255, 255, 255);
            gloss.SurroundColors = new Color[] { Color.FromArgb(0, 255, 255, 255) };
            g.FillEllipse(gloss, innerCircle);
            gloss.Dispose();
            gPath.Dispose();
            clip.Dispose();
            oBrush.Dispose();
            oPath.Dispose();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Every state bitmap depends on the client size, so all four are redrawn at the new
            // size.
            for (int i = 0; i < 4; i++)
            {
                this.offScreenBmp[i]?.Dispose();
                this.offScreenBmp[i] = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
                Graphics graphic = Graphics.FromImage(this.offScreenBmp[i]);
                if (graphic == null)
                    return;

                graphic.SmoothingMode = SmoothingMode.HighQuality;
                drawControl(graphic, i);
                graphic.Dispose();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Visible)
                return;

            // Draws the prebuilt bitmap for the current state. These bitmaps come only from
            // OnResize or the colour setters.
            e.Graphics.DrawImageUnscaled(this.offScreenBmp[_val], 0, 0);
        }
    }
}
