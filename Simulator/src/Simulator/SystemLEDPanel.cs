/*
 * Shows seven on/off lights in a two-by-two grid of two-light widgets: four user lights in pairs A
 * and B, and three system lights in S1 and S2. Callers write values through SetValue, which stores
 * them in a cache and signals a background thread. That thread marshals UpdateLEDs onto the UI
 * thread to copy the cache into the widgets, then waits for the next signal. The thread lives only
 * while the control is visible: VisibleChanged starts and stops it, and Dispose stops it as well.
 * UpdateIOLock guards the shared flags and is also the monitor the thread waits on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using ControlLibrary;

namespace Simulator
{
    public class SystemLEDPanel : UserControl
    {
        const int                   LED_COUNT =   7;
        private TableLayoutPanel tableLayoutPanel1;
        private BiLedWithLabel s2;
        private BiLedWithLabel ledB;
        private BiLedWithLabel s1;
        private BiLedWithLabel ledA;
        /// <summary>
        /// Flat index map: 0-3 are the user lights, 4-6 the system lights (s2 has only one).
        /// </summary>
        private BiLedWithLabel.ILEDControl[] leds   = new BiLedWithLabel.ILEDControl[LED_COUNT];
        /// <summary>
        /// Last value written for each flat index; SetValue is the only writer, and UpdateLEDs
        /// copies it to the widgets.
        /// </summary>
        private         bool[]      led_cache       = new         bool[LED_COUNT];
        /// <summary>
        /// Names for user lights 0..3 only; null means the light was never named. Entries 4..6 stay
        /// unused.
        /// </summary>
        private       string[]      tooltips        = new       string[LED_COUNT];
        /// <summary>
        /// Starts at 4, matching the designer state with both user pairs visible.
        /// </summary>
        private          int        userCount       = 4;

                  object UpdateIOLock = new object();
                    /// <summary>
                    /// Starts true, so after its first redraw the thread makes one more pass before
                    /// it first waits.
                    /// </summary>
                    bool UpdateIORequested = true;
                    /// <summary>
                    /// True only while StopUpdateTh is pumping messages and waiting for the thread
                    /// to end.
                    /// </summary>
                    bool inStopUpdate = false;
                    /// <summary>
                    /// Loop condition of the refresh thread; only StopUpdateTh clears it, under the
                    /// lock.
                    /// </summary>
                    bool update_th_running = false;
         /// <summary>
         /// Non-null from StartUpdateTh until StopUpdateTh has joined the thread.
         /// </summary>
         private Thread updateTh = null;

        private IContainer components = null;

        public SystemLEDPanel()
        {
            InitializeComponent();

            // Needs the widgets created by InitializeComponent above; s2's second light gets no
            // index.
            leds[0] = ledA.LED1;
            leds[1] = ledA.LED2;
            leds[2] = ledB.LED1;
            leds[3] = ledB.LED2;
            leds[4] = s1.LED1;
            leds[5] = s1.LED2;
            leds[6] = s2.LED1;
        }

        public int UserCount
        {
            get
            {
                return userCount;
            }
            set
            {
                // Accepts 0..4 only; ledA carries user lights 0-1 and ledB lights 2-3, so e.g. a
                // count of 2 shows ledA and hides ledB.
                if (value != userCount && value >= 0 && value <= 4)
                {
                    userCount = value;
                    ledA.Visible = value > 0;
                    // Hiding a pair does not clear its cache entries, so values written earlier
                    // become readable again once the count is raised.
                    ledB.Visible = value > 2;
                }
            }
        }

        public bool GetValue(int idx)
        {
            // User indexes 0..3 are valid only below UserCount; system indexes 4..6 always are.
            // Anything else reads as off.
            if (idx < 0 || (idx >= userCount && (idx < 4 || idx >= LED_COUNT)))
            {
                return false;
            }
            // Example: with UserCount 2, GetValue(2) returns false while GetValue(5) returns the
            // cached system value.
            return led_cache[idx];
        }

        public void SetValue(int idx, bool value)
        {
            // Same index rule as GetValue; out-of-range writes are dropped, and an unchanged value
            // does not wake the refresh thread.
            if (idx >= 0 && (idx < userCount || (idx >= 4 && idx < LED_COUNT)))
            {
                if(led_cache[idx] != value)
                {
                    led_cache[idx] = value;
                    UpdateIO();
                }
            }
        }

        /// <summary>
        /// Only stores the name; UpdateTooltips must be called before it shows. Ids 4..6 are
        /// ignored, so the system tooltips keep their designer text.
        /// </summary>
        public void SetName(int id, string name)
        {
            if (id >= 0 && id < 4)
            {
                tooltips[id] = name;
            }
        }

        public void UpdateTooltips()
        {
            // Pair labels are one-based: ledA shows LED1 and LED2 for indexes 0 and 1, and ledB
            // shows LED3 and LED4 for indexes 2 and 3.
            string format = "LED{0}:\n{1}LED{2}:\n{3}";
            string tooltip;

            // A pair gets a tooltip if either name was set, even to an empty string; the other
            // name then shows blank.
            if (tooltips[0] != null || tooltips[1] != null)
            {
                tooltip = String.Format(
                    format,
                    1, String.IsNullOrEmpty(tooltips[0]) ? "" : tooltips[0],
                    2, String.IsNullOrEmpty(tooltips[1]) ? "" : tooltips[1]);
                ledA.ToolTip = tooltip;
            }
            else
            {
                ledA.ToolTip = null;
            }
            if (tooltips[2] != null || tooltips[3] != null)
            {
                tooltip = String.Format(
                    format,
                    3, String.IsNullOrEmpty(tooltips[2]) ? "" : tooltips[2],
                    4, String.IsNullOrEmpty(tooltips[3]) ? "" : tooltips[3]);
                ledB.ToolTip = tooltip;
            }
            else
            {
                ledB.ToolTip = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. It copies all seven entries, hidden ones
        /// included, and Update repaints at once rather than waiting for the message queue.
        /// </summary>
        private void UpdateLEDs()
        {
            for (int i = 0; i < LED_COUNT; i++)
            {
                leds[i].Value = led_cache[i];
            }
            Update();
        }

        private void SystemLEDPanel_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                StartUpdateTh();
            }
            else
            {
                StopUpdateTh();
            }
        }

        void StartUpdateTh()
        {
            // A stop in progress pumps messages, which can raise VisibleChanged again; this keeps
            // a second thread from starting meanwhile.
            if (inStopUpdate)
            {
                return;
            }
            // A thread is already running.
            if (updateTh != null)
            {
                return;
            }
            lock (UpdateIOLock)
            {
                update_th_running = true;
                updateTh = new Thread(updateIoThread);
                updateTh.IsBackground = true;
                updateTh.Start();
            }
        }

        void StopUpdateTh()
        {
            if (updateTh == null)
            {
                return;
            }
            if (inStopUpdate)
            {
                return;
            }
            lock (UpdateIOLock)
            {
                inStopUpdate = true;
                update_th_running = false;
                // Wakes the thread from Monitor.Wait so it sees the cleared running flag and
                // returns.
                System.Threading.Monitor.PulseAll(UpdateIOLock);
            }
            // DoEvents keeps the UI thread pumping so a pending BeginInvoke of UpdateLEDs can run;
            // blocking in Join alone could wait on a thread that waits on this one.
            while (updateTh.IsAlive)
            {
                Application.DoEvents();
            }
            // The thread has already ended here, so Join returns at once.
            updateTh.Join();
            updateTh = null;
            lock (UpdateIOLock)
            {
                inStopUpdate = false;
            }
        }

        /// <summary>
        /// Only raises the flag and pulses the monitor. With no thread running the flag stays set,
        /// and the thread redraws on start in any case.
        /// </summary>
        void UpdateIO()
        {
            lock (UpdateIOLock)
            {
                UpdateIORequested = true;
                Monitor.PulseAll(UpdateIOLock);
            }
        }

        void updateIoThread()
        {
            while (update_th_running)
            {
                // Marshals the refresh to the UI thread; the 2 second wait keeps the loop from
                // hanging forever if the UI thread is blocked.
                var result = BeginInvoke(new Action(UpdateLEDs));
                // On a timeout EndInvoke is skipped and the loop goes on; the queued UpdateLEDs
                // may still run later.
                if(result.AsyncWaitHandle.WaitOne(2000))
                {
                    EndInvoke(result);
                    result.AsyncWaitHandle.Close();
                }
                // Short pause limits redraws to roughly one per 10 ms under a burst of changes.
                Thread.Sleep(10);

                lock (UpdateIOLock)
                {
                    // Rechecked under the lock so a stop that pulsed before this Wait is not
                    // missed.
                    if (!update_th_running)
                    {
                        return;
                    }
                    // Wait only when no change arrived during the redraw; a request set meanwhile
                    // triggers another pass at once.
                    if (!UpdateIORequested)
                    {
                        Monitor.Wait(UpdateIOLock);
                    }
                    // Cleared after the wait, so the pass that follows covers every change made up
                    // to this point.
                    UpdateIORequested = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Stopped after child components go, so the thread must not outlive the handle used by
            // BeginInvoke.
            StopUpdateTh();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places ledA at column 0 row 0, s1 at 1,0, ledB at 0,1 and s2 at 1,1, and registers the
        /// VisibleChanged handler that starts and stops the refresh thread.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.s2 = new BiLedWithLabel();
            this.ledB = new BiLedWithLabel();
            this.s1 = new BiLedWithLabel();
            this.ledA = new BiLedWithLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.s2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.ledB, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.s1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.ledA, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(84, 44);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // s2
            // 
            this.s2.AutoSize = true;
            this.s2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.s2.LedOn1 = false;
            this.s2.LedOn2 = false;
            this.s2.Location = new Point(42, 25);
            this.s2.Name = "s2";
            this.s2.OffColor = Color.DimGray;
            this.s2.OnColorA = Color.Orange;
            this.s2.OnColorAB = Color.Orange;
            this.s2.OnColorB = Color.Red;
            this.s2.Size = new Size(39, 16);
            this.s2.TabIndex = 5;
            this.s2.TabStop = false;
            this.s2.Text = "S2";
            this.s2.ToolTip = "System LED2";
            // 
            // ledB
            // 
            this.ledB.AutoSize = true;
            this.ledB.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ledB.LedOn1 = false;
            this.ledB.LedOn2 = false;
            this.ledB.Location = new Point(3, 25);
            this.ledB.Name = "b";
            this.ledB.OffColor = Color.DimGray;
            this.ledB.OnColorA = Color.Lime;
            this.ledB.OnColorAB = Color.Orange;
            this.ledB.OnColorB = Color.Red;
            this.ledB.Size = new Size(33, 16);
            this.ledB.TabIndex = 4;
            this.ledB.TabStop = false;
            this.ledB.Text = "B";
            this.ledB.ToolTip = "";
            // 
            // s1
            // 
            this.s1.AutoSize = true;
            this.s1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.s1.LedOn1 = false;
            this.s1.LedOn2 = false;
            this.s1.Location = new Point(42, 3);
            this.s1.Name = "s1";
            this.s1.OffColor = Color.DimGray;
            this.s1.OnColorA = Color.Lime;
            this.s1.OnColorAB = Color.Orange;
            this.s1.OnColorB = Color.Red;
            this.s1.Size = new Size(39, 16);
            this.s1.TabIndex = 3;
            this.s1.TabStop = false;
            this.s1.Text = "S1";
            this.s1.ToolTip = "System LED1";
            // 
            // ledA
            // 
            this.ledA.AutoSize = true;
            this.ledA.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ledA.LedOn1 = false;
            this.ledA.LedOn2 = false;
            this.ledA.Location = new Point(3, 3);
            this.ledA.Name = "a";
            this.ledA.OffColor = Color.DimGray;
            this.ledA.OnColorA = Color.Lime;
            this.ledA.OnColorAB = Color.Orange;
            this.ledA.OnColorB = Color.Red;
            this.ledA.Size = new Size(33, 16);
            this.ledA.TabIndex = 2;
            this.ledA.TabStop = false;
            this.ledA.Text = "A";
            this.ledA.ToolTip = "";
            // 
            // SystemLEDPanel
            // 
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "SystemLEDPanel";
            this.Size = new Size(84, 44);
            this.VisibleChanged += new EventHandler(this.SystemLEDPanel_VisibleChanged);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
