/*
 * A row control that shows one satellite's id, elevation, azimuth and SNR, with three linked check
 * boxes: in view, tracking and used. Checking used also checks in view and tracking. Unchecking in
 * view clears tracking and used. Checking tracking checks in view, and unchecking it clears used.
 * The in-view and used handlers keep static totals shared by every row, plus per-system counts on
 * the row's SatelliteType, and they raise TotalInViewChanged or TotalUsedChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GPS
{
    class SatelliteData : UserControl
    {
        /// <summary>
        /// Each instance names a satellite system with the id range allowed for it and running
        /// counts of rows in view and in use. The instances are static, so these counts are shared
        /// by all rows.
        /// </summary>
        public class SatelliteType
        {
            public static SatelliteType GPS = new SatelliteType(1, 32);
            public static SatelliteType SBAS = new SatelliteType(33, 64);
            public static SatelliteType GLONASS = new SatelliteType(65, 96);
            public static SatelliteType GALILEO = new SatelliteType(1, 32);

            public int MinId { get; private set; }
            public int MaxId { get; private set; }
            public int InView { get; internal set; }
            public int InUse { get; internal set; }

            /// <summary>
            /// The constructor is private, so the static fields below are the only instances.
            /// </summary>
            private SatelliteType(int min, int max) 
            {
                this.MinId = min;
                this.MaxId = max;

                this.InView = 0;
                this.InUse = 0;
            }

            public void Reset() 
            {
                this.InView = 0;
                this.InUse = 0;
            }
        }

        public event EventHandler TotalInViewChanged;
        public event EventHandler TotalUsedChanged;


        private SatelliteType satType = SatelliteType.GPS;
        

        private int _index = 1;
        private bool _inView = false;
        private bool _used = false;
        private bool _tracked = false;

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown id;
        private System.Windows.Forms.NumericUpDown el;
        private System.Windows.Forms.NumericUpDown az;
        private System.Windows.Forms.NumericUpDown snr;
        private System.Windows.Forms.CheckBox used;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.CheckBox inView;
        private System.Windows.Forms.CheckBox tracking;

        public SatelliteData()
        {
            InitializeComponent();
        }

        public SatelliteType Type 
        {
            get 
            {
                return this.satType;
            }
            set 
            {
                // A null type is ignored and the current one is kept.
                if (value == null)
                    return;

                // A row counted in view or used moves its counts to the new system.
                if (this._inView)
                {
                    this.satType.InView--;
                    value.InView++;
                }
                if (this._used)
                {
                    this.satType.InUse--;
                    value.InUse++;
                }
                this.satType = value;
                // Minimum is set before Maximum. For example, moving from GPS (1–32) to GLONASS
                // (65–96) first raises the minimum to 65, which also lifts Maximum and the current
                // id to 65, and only then is Maximum set to 96.
                this.id.Minimum = value.MinId;
                this.id.Maximum = value.MaxId;
            }
        }

        /// <summary>
        /// Clears the shared totals and the per-system counts of every system.
        /// </summary>
        public static void Reset() 
        {
            totalInView = 0;
            totalUsed = 0;
            SatelliteType.GPS.Reset();
            SatelliteType.SBAS.Reset();
            SatelliteType.GLONASS.Reset();
            SatelliteType.GALILEO.Reset();
        }

        public int Index
        {
            get 
            {
                return this._index;
            }

            set 
            {
                this._index = value;
                // The index only drives the label; for example, 3 shows "Sat. 3".
                label1.Text = String.Format("Sat. {0}", value);
            }
        }

        public int Id 
        {
            get 
            {
                return (int) this.id.Value;
            }
            set 
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside the id
                // range of the current Type.
                this.id.Value = value;
            }
        }

        public int Elevation 
        {
            get 
            {
                return (int) this.el.Value;
            }
            set 
            {
                // The range is 0–90, set in InitializeComponent, and values outside it throw.
                this.el.Value = value;
            }
        }

        public int Azimuth 
        {
            get 
            {
                return (int) this.az.Value;
            }
            set 
            {
                // The range is 0–359, and values outside it throw.
                this.az.Value = value;
            }
        }

        public int SNR 
        {
            get 
            {
                return (int) this.snr.Value;
            }
            set 
            {
                // The range is 0–99, and values outside it throw.
                this.snr.Value = value;
            }
        }

        public bool InView 
        {
            get 
            {
                return this._inView;
            }
            set 
            {
                // This sets only the check box; its CheckedChanged handler then updates _inView
                // and the counts.
                this.inView.Checked = value;
            }
        }

        public bool Used 
        {
            get 
            {
                return this._used;
            }
            set 
            {
                // This sets only the check box; used_CheckedChanged then updates _used, the counts
                // and the linked boxes.
                this.used.Checked = value;
            }
        }

        public bool Tracked 
        {
            get 
            {
                return this._tracked;
            }
            set {

                // tracking_CheckedChanged then updates _tracked and the linked boxes.
                tracking.Checked = value;
            }
        }

        /// <summary>
        /// Reads the static total, which is the same for every row.
        /// </summary>
        public int TotalInView 
        {
            get 
            {
                return totalInView;
            }
        }

        public int TotalUsed 
        {
            get 
            {
                return totalUsed;
            }
        }

        private static int totalInView = 0;
        private static int totalUsed = 0;

        private void inView_CheckedChanged(object sender, EventArgs e)
        {
            // The handler acts only on a real change, so a row is not counted twice while the
            // linked handlers set each other's boxes.
            if (!_inView.Equals(this.inView.Checked)) 
            {
                this._inView = this.inView.Checked;
                if (this._inView) 
                {
                    this.satType.InView++;
                    totalInView++;
                }
                else 
                {
                    this.satType.InView--;
                    totalInView--;
                    // Clearing in view also clears tracking and used, and the used handler then
                    // lowers the used counts.
                    this.tracking.Checked = false;
                    this.used.Checked = false;               
                }

                if(TotalInViewChanged != null) {
                    TotalInViewChanged(this, EventArgs.Empty);
                }

            }          
        }

        private void used_CheckedChanged(object sender, EventArgs e)
        {
            if (!_used.Equals(this.used.Checked)) 
            {
                this._used = this.used.Checked;
                if (this._used)
                {
                    this.satType.InUse++;
                    totalUsed++;
                    // Used implies in view and tracking. For example, checking used on an empty
                    // row raises TotalUsed to 1, then the in-view handler raises TotalInView to 1
                    // and fires TotalInViewChanged, and only after that does TotalUsedChanged
                    // fire.
                    this.inView.Checked = true;
                    this.tracking.Checked = true;
                }
                else
                {
                    this.satType.InUse--;
                    totalUsed--;
                }

                if(TotalUsedChanged != null) {
                    TotalUsedChanged(this, EventArgs.Empty);
                }
            }
        }

        private void tracking_CheckedChanged(object sender, EventArgs e)
        {
            // The two bools are compared by value, as in the other handlers.
            if (!System.Object.Equals(this._tracked, this.tracking.Checked))
            {
                this._tracked = this.tracking.Checked;
                // Tracking needs in view. Dropping tracking drops used, whose handler lowers the
                // used counts.
                if (this.tracking.Checked)
                    this.inView.Checked = true;
                else 
                    this.used.Checked = false;
            }           
        }

        /// <summary> 
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; base.Dispose disposes the child
            // controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.label1 = new System.Windows.Forms.Label();
            this.id = new System.Windows.Forms.NumericUpDown();
            this.el = new System.Windows.Forms.NumericUpDown();
            this.az = new System.Windows.Forms.NumericUpDown();
            this.snr = new System.Windows.Forms.NumericUpDown();
            this.inView = new System.Windows.Forms.CheckBox();
            this.used = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tracking = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.id)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.el)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.az)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snr)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Sat. 1";
            // 
            // id
            // 
            this.id.Location = new System.Drawing.Point(54, 3);
            this.id.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.id.Name = "id";
            this.id.Size = new System.Drawing.Size(40, 20);
            this.id.TabIndex = 1;
            this.id.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.id.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // el
            // 
            this.el.Location = new System.Drawing.Point(100, 3);
            this.el.Maximum = new decimal(new int[] {
            90,
            0,
            0,
            0});
            this.el.Name = "el";
            this.el.Size = new System.Drawing.Size(40, 20);
            this.el.TabIndex = 2;
            this.el.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // az
            // 
            this.az.Location = new System.Drawing.Point(146, 3);
            this.az.Maximum = new decimal(new int[] {
            359,
            0,
            0,
            0});
            this.az.Name = "az";
            this.az.Size = new System.Drawing.Size(40, 20);
            this.az.TabIndex = 3;
            this.az.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // snr
            // 
            this.snr.Location = new System.Drawing.Point(192, 3);
            this.snr.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.snr.Name = "snr";
            this.snr.Size = new System.Drawing.Size(40, 20);
            this.snr.TabIndex = 4;
            this.snr.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // inView
            // 
            this.inView.AutoSize = true;
            this.inView.Location = new System.Drawing.Point(253, 5);
            this.inView.Margin = new System.Windows.Forms.Padding(18, 5, 18, 5);
            this.inView.Name = "inView";
            this.inView.Size = new System.Drawing.Size(15, 14);
            this.inView.TabIndex = 5;
            this.inView.UseVisualStyleBackColor = true;
            this.inView.CheckedChanged += new System.EventHandler(this.inView_CheckedChanged);
            // 
            // used
            // 
            this.used.AutoSize = true;
            this.used.Location = new System.Drawing.Point(355, 5);
            this.used.Margin = new System.Windows.Forms.Padding(18, 5, 18, 5);
            this.used.Name = "used";
            this.used.Size = new System.Drawing.Size(15, 14);
            this.used.TabIndex = 7;
            this.used.UseVisualStyleBackColor = true;
            this.used.CheckedChanged += new System.EventHandler(this.used_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.id);
            this.flowLayoutPanel1.Controls.Add(this.el);
            this.flowLayoutPanel1.Controls.Add(this.az);
            this.flowLayoutPanel1.Controls.Add(this.snr);
            this.flowLayoutPanel1.Controls.Add(this.inView);
            this.flowLayoutPanel1.Controls.Add(this.tracking);
            this.flowLayoutPanel1.Controls.Add(this.used);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(388, 26);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // tracking
            // 
            this.tracking.AutoSize = true;
            this.tracking.Location = new System.Drawing.Point(304, 5);
            this.tracking.Margin = new System.Windows.Forms.Padding(18, 5, 18, 5);
            this.tracking.Name = "tracking";
            this.tracking.Size = new System.Drawing.Size(15, 14);
            this.tracking.TabIndex = 6;
            this.tracking.UseVisualStyleBackColor = true;
            this.tracking.CheckedChanged += new System.EventHandler(this.tracking_CheckedChanged);
            // 
            // SatelliteData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SatelliteData";
            this.Size = new System.Drawing.Size(388, 26);
            ((System.ComponentModel.ISupportInitialize)(this.id)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.el)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.az)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snr)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
