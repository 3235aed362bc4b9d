/*
 * Base for the single I/O controls: fixes their height, keeps them at least as wide as their
 * content needs and reports that size as the preferred size for the panel's flow layout.
 * Subclasses set NeededWidth when their text changes, and the ToolTip text is applied to the
 * control and all its children so hovering anywhere on it shows the tip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace virtIO
{
    public partial class IOControl : UserControl
    {
        /// <summary>
        /// Position of the control in its panel; DIPanel sets it and reports it back on changes.
        /// </summary>
        public int ID = 0;

        public IOControl()
        {
            InitializeComponent();
        }

        int fixedHeight = 20;
        public int FixedHeight
        {
            get 
            { 
                return this.fixedHeight; 
            }
            set 
            { 
                fixedHeight = value;
                this.MinimumSize = new System.Drawing.Size(this.neededWidth, this.fixedHeight);
            }
        }
        
        int neededWidth = 20;
        protected int NeededWidth
        {
            get
            {
                return this.neededWidth;
            }

            set
            {
                this.neededWidth = value;
                this.MinimumSize = new System.Drawing.Size(this.neededWidth, this.fixedHeight);
            }
        }
        /// <summary>
        /// Any requested height becomes FixedHeight, and a width below NeededWidth is raised to
        /// NeededWidth plus the horizontal padding; for NeededWidth 55 and padding 3 on each side,
        /// a request of 40 becomes 61.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if ((specified & BoundsSpecified.Height) == BoundsSpecified.Height)
            {
                height = this.FixedHeight;
            }
            if ((specified & BoundsSpecified.Width) == BoundsSpecified.Width)
            {
                if (width < this.neededWidth)
                {
                    width = this.neededWidth + this.Padding.Left + this.Padding.Right;
                }
            }
            base.SetBoundsCore(x, y, width, height, specified);            
        }
        /// <summary>
        /// Always reports true and ignores the setter, so auto-sizing cannot be turned off.
        /// </summary>
        public override bool AutoSize
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        /// <summary>
        /// The proposed size is ignored; NeededWidth 55, padding 3 on each side and FixedHeight 20
        /// give 61 by 20.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(this.neededWidth + this.Padding.Left + this.Padding.Right, this.fixedHeight);
        }

        string toolTip = null;
        /// <summary>
        /// Recurses through the whole child tree so the tip also appears over the label or switch
        /// inside.
        /// </summary>
        private void SetToolTip(Control control, string tip)
        {
            toolTipControl.SetToolTip(control, tip);
            foreach (Control c in control.Controls)
            {
                SetToolTip(c, tip);
            }
        }
        public string ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                toolTip = value;
                // A null tip is passed on as an empty string, while the getter still returns null.
                SetToolTip(this, value == null ? "" : value);
            }
        }
    }
}
