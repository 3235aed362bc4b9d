/*
 * Shows the state of a simulated power manager in a Windows Forms window and forwards the user's
 * changes to it. The constructor stores the manager, builds the controls and sends the initial
 * voltage. Load sizes the wake-source grid from the sources the manager reports and copies its
 * supply flags. Each time the window becomes visible, FetchValues reloads the battery level,
 * voltage and flags. User input goes to the manager through change handlers, and the manager's
 * calls back into the public Set methods marshal UI updates onto the UI thread. Writing a control
 * value raises its handler, which sends the value back to the manager, so loading and saving pass
 * through the same handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ControlLibrary;
using Simulator;

namespace PwrMan
{
    /// <summary>
    /// Process outgoing power management commands
    /// </summary>
    internal class PwrForm : GuiBaseForm
    {
        /// <summary>
        /// No. of wakeup signal inputs
        /// </summary>
        private const int PWR_WAKE_INPUT_COUNT = 5;

        /// <summary>
        /// The manager that every handler and Set method calls. It is set once in the constructor
        /// and never replaced.
        /// </summary>
        PwrMan pwr;

        /// <summary>
        /// AC supply selected? 
        /// </summary>
        bool acEnabled = false; // DEFAULT=false

        /// <summary>
        /// User modified "runOnBattery" check box by clicking it?
        /// "false" indicates that setting is modified by
        /// software.
        /// </summary>
        bool userModRunOnBattery = true; // DEFAULT=true

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pwr">Reference to power manager module</param>
        public PwrForm(PwrMan pwr)
        {
            // This must be assigned before UpdateSupplyVoltage and before any handler that calls
            // into the manager.
            this.pwr = pwr;
            // The designer code sets Checked and Value on the check boxes and voltage box before
            // it attaches their handlers, so no handler runs here. The manager first gets the
            // voltage from the call below, where the designer's 12.0 V is sent as 120.
            InitializeComponent();

            // Update description values shown in GUI
            UpdateSupplyVoltage();
        }

        /// <summary>
        /// Update control visibility depending on
        /// available wakeup sources.
        /// </summary>
        /// <param name="sources">Available sources</param>
        void UpdateControls(Simulator.WakeSources sources)
        {
            // Each LED is shown only if the manager reports its source. The LedOn states are set
            // separately in SetWakeupSources.
            wakeIgn.Visible = sources.HasFlag(WakeSources.PM_IGNITION);
            wakeDi1.Visible = sources.HasFlag(WakeSources.PM_DI1);
            wakeDi2.Visible = sources.HasFlag(WakeSources.PM_DI2);
            wakeDi3.Visible = sources.HasFlag(WakeSources.PM_DI3);
            wakeDi4.Visible = sources.HasFlag(WakeSources.PM_DI4);
            wakeVibr.Visible = sources.HasFlag(WakeSources.PM_VIBRATION);
            
            wakePwrF.Visible = sources.HasFlag(WakeSources.PM_POWERFAIL);
            wakePwrA.Visible = sources.HasFlag(WakeSources.PM_POWERAPPLY);
            wakeTime.Visible = sources.HasFlag(WakeSources.PM_TIME);
            wakeGSM.Visible = sources.HasFlag(WakeSources.PM_GSM);
            wakeCAN.Visible = sources.HasFlag(WakeSources.PM_CAN);

            wakeSer0.Visible = sources.HasFlag(WakeSources.PM_SER0);
            wakeSer1.Visible = sources.HasFlag(WakeSources.PM_SER1);
            wakeGps.Visible = sources.HasFlag(WakeSources.PM_GPS);
            wakeIntr.Visible = sources.HasFlag(WakeSources.PM_INTRUSION);
            wakeDisplayKey.Visible = sources.HasFlag(WakeSources.PM_DISPLAYKEY);

            wakeRF.Visible = sources.HasFlag(WakeSources.PM_RF);

            // The visible controls are counted to size a two-column grid. The TopDown flow wraps
            // into a second column once the height limit set below is reached.
            int count = 0;
            // Only the LED controls placed in the layout are counted, so the row count follows the
            // sources that were shown above.
            foreach (Control ui in wakeFlowLayout.Controls)
            {
                if (ui.Visible)
                    count++;
            }

            // The row height is taken from the first control in the layout, whether or not it is
            // visible. With the designer's 16-pixel LEDs and default 3-pixel margins a row is 16 +
            // 6 = 22. For 16 visible sources the height is 22 * ((16 + 1) / 2) + 3 = 22 * 8 + 3 =
            // 179. For 5 sources it is 22 * 3 + 3 = 69, because the integer division rounds odd
            // counts up.
            if (count > 0)
            {
                // Height of a single row of controls
                int height = wakeFlowLayout.Controls[0].Height +
                    wakeFlowLayout.Controls[0].Margin.Vertical;

                // Total height
                int totalHeight = height * ((count + 1) / 2) +
                    wakeFlowLayout.Margin.Vertical;

                // A width of 0 leaves the width unconstrained.
                wakeFlowLayout.MaximumSize = new Size(0, totalHeight); // Set height constraint
            }
            else
            {
                // A maximum size of 0 means no limit, which does no harm when there are no visible
                // sources.
                wakeFlowLayout.MaximumSize = new Size(0, 0);
            }

            // The track bar runs from 0 to 100, and setting Value outside that range throws.
            batteryLevel.Value = pwr.BatteryLevel;
        }

        /// <summary>
        /// AC supply option available? Shows or hides the
        /// external AC check box.
        /// </summary>
        public bool AcEnabled
        {
            get { return acEnabled; }
            // The setter changes only the local field and the check box's visibility. It does not
            // change pwr.AcSupply.
            set
            {
                // The field keeps the setting even while the check box is hidden.
                acEnabled = value;
                extAc.Visible = acEnabled;
            }
        }

        /// <summary>
        /// Temporary method to process time-out.
        /// </summary>
        void TimeWakeUp()
        {
            // A timer wake-up carries no input ID or value, so both are 0.
            pwr.PowerEvent(this, PWR_ISR_TYPES.PM_ISR_TIMEOUT,0,0);
        }

        /// <summary>
        /// Set connector names
        /// </summary>
        /// <param name="dictionary">Names</param>
        internal void SetNames(Dictionary<int, List<IODevice.IOName>> dictionary)
        {
        }

        /// <summary>
        /// Time-out button pressed.
        /// </summary>
        private void timeWakeButton_Click(object sender, EventArgs e)
        {
            // The button is enabled only while the time source is set in SetWakeupSources, so this
            // is sent only then.
            TimeWakeUp();
        }

        /// <summary>
        /// Notifier for digital inputs
        /// </summary>
        /// <param name="id">Input ID</param>
        /// <param name="value">Value</param>
        void diPanel1_ValueChanged(int id, bool value)
        {
            // The manager receives the input level as 1 or 0.
            pwr.PowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN, id, value ? 1 : 0);
        }

        /// <summary>
        /// Set digital input value.
        /// </summary>
        /// <param name="id">Input id</param>
        /// <param name="val">Value</param>
        internal void SetInput(int id, bool val)
        {
        }

        /// <summary>
        /// Get name of power state
        /// </summary>
        string PowerStateName(pm_pwr_event ev)
        {
            // Maps a manager state to the text shown in the status label.
            switch (ev)
            {
                // PM_SLEEP_READY is shown as "Running", not under its own name.
                case pm_pwr_event.PM_SLEEP_READY: return "Running";
                case pm_pwr_event.PM_SLEEP_SHUTDOWN: return "Shutdown";
                case pm_pwr_event.PM_SLEEP_POWERDOWN: return "Power down";
                case pm_pwr_event.PM_SLEEP_RESET: return "Reset";
                case pm_pwr_event.PM_SLEEP_WAITEVENT: return "Wait event";
                case pm_pwr_event.PM_SLEEP_STOPPED: return "Stopped";
                // Any state without a case is shown as "Unknown" rather than throwing.
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Set status text.
        /// </summary>
        /// <param name="e">Power state</param>
        public void SetStatus(pm_pwr_event e)
        {
            // This is called from threads other than the UI thread, so the label is updated there
            // asynchronously.
            if (InvokeRequired)
            {
                // The lambda captures e, so the queued update shows the state passed in even if
                // later calls follow before it runs.
                BeginInvoke((Action)(() =>
                    {
                        statusLabel.Text = PowerStateName(e);
                    }
                ));
            }
            else
            {
                statusLabel.Text = PowerStateName(e);
            }
        }

        /// <summary>
        /// Set wakeup time in seconds.
        /// </summary>
        /// <param name="time">Time in seconds</param>
        public void SetWakeTime(UInt32 time)
        {
            // BeginInvoke always queues the update, even on the UI thread. It needs the window
            // handle to exist, and the label changes only after this method returns.
            this.BeginInvoke((Action)(() =>
                {
                    // For example, 30 is shown as "30 sec".
                    timeoutLabel.Text = time.ToString() + " sec";
                }));
        }

        /// <summary>
        /// Set wakeup time of day.
        /// </summary>
        /// <param name="time">Wakeup time; DateTime.MaxValue if not active</param>
        public void SetWakeTime(DateTime time)
        {
            // Like the seconds overload, this always queues the update and needs the window handle
            // to exist.
            this.BeginInvoke((Action)(() =>
                {
                    // DateTime.MaxValue marks a time-of-day wake-up that is not active.
                    if (time == DateTime.MaxValue)
                        timeoutLabel.Text = "Not active";
                    else
                        timeoutLabel.Text = "Wakeup at " + time.ToString();
                }));
        }

        /// <summary>
        /// Set wakeup sources indicator.
        /// </summary>
        public void SetWakeupSources(WakeSources sources)
        {
            // Update wakeup sources
            wakeIgn.LedOn = sources.HasFlag(WakeSources.PM_IGNITION);
            // Unlike the button and label below, the LED states are set on whatever thread calls
            // this method, with no marshalling.
            wakeDi1.LedOn = sources.HasFlag(WakeSources.PM_DI1);
            wakeDi2.LedOn = sources.HasFlag(WakeSources.PM_DI2);
            wakeDi3.LedOn = sources.HasFlag(WakeSources.PM_DI3);
            wakeDi4.LedOn = sources.HasFlag(WakeSources.PM_DI4);
            wakeVibr.LedOn = sources.HasFlag(WakeSources.PM_VIBRATION);

            wakePwrF.LedOn = sources.HasFlag(WakeSources.PM_POWERFAIL);
            wakePwrA.LedOn = sources.HasFlag(WakeSources.PM_POWERAPPLY);
            wakeTime.LedOn = sources.HasFlag(WakeSources.PM_TIME);
            wakeGSM.LedOn = sources.HasFlag(WakeSources.PM_GSM);
            wakeCAN.LedOn = sources.HasFlag(WakeSources.PM_CAN);

            wakeSer0.LedOn = sources.HasFlag(WakeSources.PM_SER0);
            wakeSer1.LedOn = sources.HasFlag(WakeSources.PM_SER1);
            wakeGps.LedOn = sources.HasFlag(WakeSources.PM_GPS);
            wakeIntr.LedOn = sources.HasFlag(WakeSources.PM_INTRUSION);
            wakeDisplayKey.LedOn = sources.HasFlag(WakeSources.PM_DISPLAYKEY);

            wakeRF.LedOn = sources.HasFlag(WakeSources.PM_RF);

            // The button and label are changed on the UI thread. A caller on another thread
            // continues before they are updated.
            if (InvokeRequired)
            {
                // The lambda captures sources, so the queued update uses the flags from this call.
                BeginInvoke((Action)(() =>
                {
                    timeWakeButton.Enabled = sources.HasFlag(WakeSources.PM_TIME);
                    // When time is not a wake source, the label is reset because no countdown or
                    // wake time applies.
                    if (!sources.HasFlag(WakeSources.PM_TIME))
                        timeoutLabel.Text = "Not active";
                }
                ));
            }
            else
            {
                timeWakeButton.Enabled = sources.HasFlag(WakeSources.PM_TIME);
                // Same logic as the queued branch, run directly when the caller is already on the
                // UI thread.
                if (!sources.HasFlag(WakeSources.PM_TIME))
                    timeoutLabel.Text = "Not active";
            }
        }

        /// <summary>
        /// Batter charging enabled?
        /// </summary>
        /// <param name="enabled">Enabled?</param>
        public void ChargeEnabled(bool enabled)
        {
            // Set on the calling thread, with no marshalling.
            ledChgEna.LedOn = enabled;
        }

        /// <summary>
        /// Battery is charging.
        /// </summary>
        public void SetCharging(bool charging)
        {
            // Set on the calling thread. EnableRTControls also turns this LED off when battery
            // controls are disabled.
            batCharging.LedOn = charging;
        }

        /// <summary>
        /// Runs on a user drag and whenever code sets batteryLevel.Value in UpdateControls,
        /// FetchValues or SetBatteryLevel. Each time, the level goes back to the manager.
        /// </summary>
        private void batteryLevel_ValueChanged(object sender, EventArgs e)
        {
            // The track bar range of 0 to 100 always fits in an sbyte.
            sbyte value = (sbyte)batteryLevel.Value;
            // A level of 75 is shown as "75 %".
            batLevelStatus.Text = string.Format("{0} %", value);
            pwr.SetBatteryLevel(value);
        }

        /// <summary>
        /// The value is applied later on the UI thread. A value outside 0 to 100 throws there,
        /// inside the queued delegate, not in the caller.
        /// </summary>
        public void SetBatteryLevel(int val)
        {
            // The new value raises batteryLevel_ValueChanged, which writes the level back to the
            // power manager. This only happens when the value differs.
            this.BeginInvoke( (Action)(() =>
                {
                    batteryLevel.Value = val; // Set new value
                }));
        }


        /// <summary>
        /// Every change of the voltage box, by user or by FetchValues, resends the voltage at once.
        /// </summary>
        private void dcVoltage_ValueChanged(object sender, EventArgs e)
        {
            UpdateSupplyVoltage();
        }

        /// <summary>
        /// Runs once, before the window is first shown.
        /// </summary>
        private void PwrForm_Load(object sender, EventArgs e)
        {
            // This also loads the battery level into the track bar, which raises
            // batteryLevel_ValueChanged if the level differs.
            UpdateControls(pwr.GetAvailableWakeSources());

            // Assigning Checked raises CheckedChanged only when the value differs. That handler
            // writes the same value back and resends the voltage.
            extDC.Checked = pwr.DcSupply;
            extAc.Checked = pwr.AcSupply;
        }

        /// <summary>
        /// The flag is stored first, so the voltage sent next goes with the new DC state.
        /// </summary>
        private void extDC_CheckedChanged(object sender, EventArgs e)
        {
            pwr.DcSupply = extDC.Checked;
            UpdateSupplyVoltage();
        }

        /// <summary>
        /// Same order as the DC handler: flag first, then voltage.
        /// </summary>
        private void extAc_CheckedChanged(object sender, EventArgs e)
        {
            pwr.AcSupply = extAc.Checked;
            UpdateSupplyVoltage();
        }

        private void UpdateSupplyVoltage()
        {
            // Reads the voltage box at call time. The constructor, the voltage and supply
            // handlers, and UpdateSupply all reach the manager through this method.
            decimal voltage = dcVoltage.Value;
            // The manager takes the supply voltage in tenths of a volt, so 12.0 V is sent as 120
            // and the 40 V maximum as 400. The control has one decimal place, so the product is
            // always a whole number and the cast drops nothing.
            pwr.SetSupplyVoltage((UInt16)(voltage * 10));
        }

        /// <summary>
        /// VisibleChanged also fires when the window is hidden. Nothing is reloaded then.
        /// </summary>
        private void PwrForm_VisibleChanged(object sender, EventArgs e)
        {
            // Values are reloaded each time the window is shown, so it reflects changes made while
            // it was hidden.
            if (Visible)
            {
                // Runs on the UI thread here, which FetchValues needs because it sets controls
                // directly.
                FetchValues();
            }
        }

        /// <summary>
        /// The check box starts disabled in the designer. The user can change it only after
        /// EnableRTControls(true).
        /// </summary>
        private void runOnBattery_CheckedChanged(object sender, EventArgs e)
        {
            // The manager is updated before the notice is shown, so the new setting is stored even
            // while the modal box is open.
            pwr.SetRunOnBattery(runOnBattery.Checked);
            // This is false only while SetRunOnBattery applies a value from software. The manager
            // is updated in both cases.
            if (userModRunOnBattery)
            {
                // The box is modal to this window and blocks the UI thread until it is closed.
                MessageBox.Show(this, Common.RESET_TO_APPLY_CHANGES, "Power manager",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Process configuration change
        /// </summary>
        /// <param name="bat">Run on battery?</param>
        public void SetRunOnBattery(bool bat)
        {
            // Update check box without showing the reset notice
            this.Invoke( (Action)(() =>
                {
                    // Setting Checked raises CheckedChanged synchronously only when the value
                    // changes. Clearing the flag first makes that handler forward the value
                    // without showing the reset notice. Restoring it afterwards keeps the notice
                    // for clicks by the user.
                    userModRunOnBattery = false;
                    // If bat equals the current state, no CheckedChanged fires and the manager is
                    // not called again.
                    runOnBattery.Checked = bat;
                    // Restored at once so the next click by the user shows the notice again.
                    userModRunOnBattery = true;
                }));
        }

        /// <summary>
        /// <ul>
        /// <li>Enables/disables battery charging/use checkbox</li>
        /// <li>Resets battery charge indicator if disabling
        ///     battery usage</li>
        /// <li>Call "update supply" to update pwr manager with
        ///     settings.</li>
        /// </ul>
        /// </summary>
        /// <param name="enabled">Enabled?</param>
        public void EnableRTControls(bool enabled)
        {
            // Invoke blocks the caller until the controls and the manager's supply settings are
            // updated.
            this.Invoke((Action)(() =>
            {
                // Enabling or disabling only affects whether the user can click the check box. Its
                // checked state is kept.
                runOnBattery.Enabled = enabled;
                // The charging LED is cleared only when disabling. When enabling, it stays off
                // until SetCharging is called.
                if (!enabled)
                    batCharging.LedOn = false;
                // This pushes the current check boxes and voltage to the manager, so it matches
                // the window after the change.
                UpdateSupply();
            }));
        }

        /// <summary>
        /// Fetch battery level, supply voltage and DC/AC
        /// supply states from  the power manager and update
        /// controls. Used for restoring window controls values
        /// when loading power manager.
        /// </summary>
        public void FetchValues()
        {
            // Each assignment here raises its change handler when the value differs, so the
            // manager gets the same values back. The level goes through batteryLevel_ValueChanged,
            // the voltage through UpdateSupplyVoltage, and the flags through their CheckedChanged
            // handlers.
            batteryLevel.Value = pwr.BatteryLevel;
            // This is the inverse of UpdateSupplyVoltage: 120 becomes 12.0 V. NumericUpDown throws
            // if the result is outside 0 to 40, so the manager must keep its voltage in that
            // range.
            dcVoltage.Value = (decimal)(pwr.SupplyVoltage / 10.0);
            // The DC flag is applied before the AC flag. Each handler resends the voltage after
            // storing its flag.
            extDC.Checked = pwr.DcSupply;
            extAc.Checked = pwr.AcSupply;
        }

        /// <summary>
        /// Update power manager supply status with current
        /// GUI control settings.
        /// </summary>
        public void UpdateSupply()
        {
            // The DC and AC states are set before the voltage. Each UpdateSupplyVoltage call then
            // sees the final supply flags.
            pwr.DcSupply = extDC.Checked;
            // Setting these properties directly does not change the check boxes, so no
            // CheckedChanged handler runs.
            pwr.AcSupply = extAc.Checked;
            // Sent once, after both flags are final.
            UpdateSupplyVoltage();
        }

        /// <summary>
        /// Controls created in InitializeComponent. The code above reads and writes them by these
        /// fields.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox supplyGroup;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Range 0 to 40 with one decimal place, starting at 12. UpdateSupplyVoltage and
        /// FetchValues convert between this value and tenths of a volt.
        /// </summary>
        private System.Windows.Forms.NumericUpDown dcVoltage;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private ControlLibrary.LedWithLabel ledChgEna;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// UpdateControls uses Controls[0] of this panel, wakeIgn, as the row-height reference. Its
        /// children are added in the order they appear below.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel wakeFlowLayout;
        private ControlLibrary.LedWithLabel wakeVibr;
        private ControlLibrary.LedWithLabel wakeDisplayKey;
        private ControlLibrary.LedWithLabel wakeGps;
        private ControlLibrary.LedWithLabel wakeIntr;
        private ControlLibrary.LedWithLabel wakeSer0;
        private ControlLibrary.LedWithLabel wakeSer1;
        private ControlLibrary.LedWithLabel wakeRF;
        private ControlLibrary.LedWithLabel wakeGSM;
        private ControlLibrary.LedWithLabel wakeCAN;
        private ControlLibrary.LedWithLabel wakePwrF;
        private ControlLibrary.LedWithLabel wakePwrA;
        private ControlLibrary.LedWithLabel wakeIgn;
        private ControlLibrary.LedWithLabel wakeDi1;
        private ControlLibrary.LedWithLabel wakeDi2;
        private ControlLibrary.LedWithLabel wakeDi3;
        private ControlLibrary.LedWithLabel wakeDi4;
        private System.Windows.Forms.GroupBox groupBox4;
        private ControlLibrary.LedWithLabel wakeTime;
        private System.Windows.Forms.Label timeoutLabel;
        private System.Windows.Forms.Button timeWakeButton;
        private System.Windows.Forms.Panel batLevelPanel;
        /// <summary>
        /// Range 0 to 100, set in InitializeComponent. batteryLevel_ValueChanged casts the value to
        /// sbyte on that basis.
        /// </summary>
        private System.Windows.Forms.TrackBar batteryLevel;
        private System.Windows.Forms.Label batLevelStatus;
        private System.Windows.Forms.CheckBox extDC;
        private ControlLibrary.LedWithLabel batCharging;
        private System.Windows.Forms.CheckBox extAc;
        private System.Windows.Forms.CheckBox runOnBattery;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container exists only if the designer created components that need
            // it.
            if (disposing && (components != null))
            {
                // Disposes the designer's component container when disposing is true and the
                // container was created.
                components.Dispose();
            }
            // The base Form disposal also handles the child controls, so they need no separate
            // cleanup here.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Component designer generated initialization method
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.wakeFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.wakeIgn = new ControlLibrary.LedWithLabel();
            this.wakeDi1 = new ControlLibrary.LedWithLabel();
            this.wakeDi2 = new ControlLibrary.LedWithLabel();
            this.wakeDi3 = new ControlLibrary.LedWithLabel();
            this.wakeDi4 = new ControlLibrary.LedWithLabel();
            this.wakePwrF = new ControlLibrary.LedWithLabel();
            this.wakePwrA = new ControlLibrary.LedWithLabel();
            this.wakeGSM = new ControlLibrary.LedWithLabel();
            this.wakeVibr = new ControlLibrary.LedWithLabel();
            this.wakeDisplayKey = new ControlLibrary.LedWithLabel();
            this.wakeGps = new ControlLibrary.LedWithLabel();
            this.wakeIntr = new ControlLibrary.LedWithLabel();
            this.wakeSer0 = new ControlLibrary.LedWithLabel();
            this.wakeSer1 = new ControlLibrary.LedWithLabel();
            this.wakeRF = new ControlLibrary.LedWithLabel();
            this.wakeCAN = new ControlLibrary.LedWithLabel();
            this.statusLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.supplyGroup = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.extDC = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.dcVoltage = new System.Windows.Forms.NumericUpDown();
            this.extAc = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.runOnBattery = new System.Windows.Forms.CheckBox();
            this.ledChgEna = new ControlLibrary.LedWithLabel();
            this.batCharging = new ControlLibrary.LedWithLabel();
            this.batLevelPanel = new System.Windows.Forms.Panel();
            this.batteryLevel = new System.Windows.Forms.TrackBar();
            this.batLevelStatus = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.wakeTime = new ControlLibrary.LedWithLabel();
            this.timeoutLabel = new System.Windows.Forms.Label();
            this.timeWakeButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.wakeFlowLayout.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.supplyGroup.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dcVoltage)).BeginInit();
            this.groupBox6.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.batLevelPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.batteryLevel)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.Controls.Add(this.wakeFlowLayout);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(144, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.groupBox1.Size = new System.Drawing.Size(239, 227);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Wake sources";
            // 
            // wakeFlowLayout
            // 
            this.wakeFlowLayout.AutoSize = true;
            this.wakeFlowLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeFlowLayout.Controls.Add(this.wakeIgn);
            this.wakeFlowLayout.Controls.Add(this.wakeDi1);
            this.wakeFlowLayout.Controls.Add(this.wakeDi2);
            this.wakeFlowLayout.Controls.Add(this.wakeDi3);
            this.wakeFlowLayout.Controls.Add(this.wakeDi4);
            this.wakeFlowLayout.Controls.Add(this.wakePwrF);
            this.wakeFlowLayout.Controls.Add(this.wakePwrA);
            this.wakeFlowLayout.Controls.Add(this.wakeGSM);
            this.wakeFlowLayout.Controls.Add(this.wakeVibr);
            this.wakeFlowLayout.Controls.Add(this.wakeDisplayKey);
            this.wakeFlowLayout.Controls.Add(this.wakeGps);
            this.wakeFlowLayout.Controls.Add(this.wakeIntr);
            this.wakeFlowLayout.Controls.Add(this.wakeSer0);
            this.wakeFlowLayout.Controls.Add(this.wakeSer1);
            this.wakeFlowLayout.Controls.Add(this.wakeRF);
            this.wakeFlowLayout.Controls.Add(this.wakeCAN);
            this.wakeFlowLayout.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.wakeFlowLayout.Location = new System.Drawing.Point(3, 16);
            this.wakeFlowLayout.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.wakeFlowLayout.MaximumSize = new System.Drawing.Size(0, 200);
            this.wakeFlowLayout.Name = "wakeFlowLayout";
            this.wakeFlowLayout.Size = new System.Drawing.Size(214, 198);
            this.wakeFlowLayout.TabIndex = 0;
            // 
            // wakeIgn
            // 
            this.wakeIgn.AutoSize = true;
            this.wakeIgn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeIgn.LedOn = false;
            this.wakeIgn.Location = new System.Drawing.Point(3, 3);
            this.wakeIgn.Name = "wakeIgn";
            this.wakeIgn.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeIgn.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeIgn.Size = new System.Drawing.Size(59, 16);
            this.wakeIgn.TabIndex = 0;
            this.wakeIgn.TabStop = false;
            this.wakeIgn.Text = "Ignition";
            // 
            // wakeDi1
            // 
            this.wakeDi1.AutoSize = true;
            this.wakeDi1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeDi1.LedOn = false;
            this.wakeDi1.Location = new System.Drawing.Point(3, 25);
            this.wakeDi1.Name = "wakeDi1";
            this.wakeDi1.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeDi1.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeDi1.Size = new System.Drawing.Size(90, 16);
            this.wakeDi1.TabIndex = 1;
            this.wakeDi1.TabStop = false;
            this.wakeDi1.Text = "Digital Input 1";
            // 
            // wakeDi2
            // 
            this.wakeDi2.AutoSize = true;
            this.wakeDi2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeDi2.LedOn = false;
            this.wakeDi2.Location = new System.Drawing.Point(3, 47);
            this.wakeDi2.Name = "wakeDi2";
            this.wakeDi2.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeDi2.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeDi2.Size = new System.Drawing.Size(90, 16);
            this.wakeDi2.TabIndex = 2;
            this.wakeDi2.TabStop = false;
            this.wakeDi2.Text = "Digital Input 2";
            // 
            // wakeDi3
            // 
            this.wakeDi3.AutoSize = true;
            this.wakeDi3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeDi3.LedOn = false;
            this.wakeDi3.Location = new System.Drawing.Point(3, 69);
            this.wakeDi3.Name = "wakeDi3";
            this.wakeDi3.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeDi3.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeDi3.Size = new System.Drawing.Size(90, 16);
            this.wakeDi3.TabIndex = 3;
            this.wakeDi3.TabStop = false;
            this.wakeDi3.Text = "Digital Input 3";
            // 
            // wakeDi4
            // 
            this.wakeDi4.AutoSize = true;
            this.wakeDi4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeDi4.LedOn = false;
            this.wakeDi4.Location = new System.Drawing.Point(3, 91);
            this.wakeDi4.Name = "wakeDi4";
            this.wakeDi4.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeDi4.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeDi4.Size = new System.Drawing.Size(90, 16);
            this.wakeDi4.TabIndex = 4;
            this.wakeDi4.TabStop = false;
            this.wakeDi4.Text = "Digital Input 4";
            // 
            // wakePwrF
            // 
            this.wakePwrF.AutoSize = true;
            this.wakePwrF.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakePwrF.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakePwrF.LedOn = false;
            this.wakePwrF.Location = new System.Drawing.Point(3, 113);
            this.wakePwrF.Name = "wakePwrF";
            this.wakePwrF.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakePwrF.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakePwrF.Size = new System.Drawing.Size(90, 16);
            this.wakePwrF.TabIndex = 5;
            this.wakePwrF.TabStop = false;
            this.wakePwrF.Text = "Power Fail";
            // 
            // wakePwrA
            // 
            this.wakePwrA.AutoSize = true;
            this.wakePwrA.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakePwrA.LedOn = false;
            this.wakePwrA.Location = new System.Drawing.Point(3, 135);
            this.wakePwrA.Name = "wakePwrA";
            this.wakePwrA.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakePwrA.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakePwrA.Size = new System.Drawing.Size(84, 16);
            this.wakePwrA.TabIndex = 6;
            this.wakePwrA.TabStop = false;
            this.wakePwrA.Text = "Power Apply";
            // 
            // wakeGSM
            // 
            this.wakeGSM.AutoSize = true;
            this.wakeGSM.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeGSM.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeGSM.LedOn = false;
            this.wakeGSM.Location = new System.Drawing.Point(3, 157);
            this.wakeGSM.Name = "wakeGSM";
            this.wakeGSM.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeGSM.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeGSM.Size = new System.Drawing.Size(90, 16);
            this.wakeGSM.TabIndex = 7;
            this.wakeGSM.TabStop = false;
            this.wakeGSM.Text = "GSM";
            // 
            // wakeVibr
            // 
            this.wakeVibr.AutoSize = true;
            this.wakeVibr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeVibr.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeVibr.LedOn = false;
            this.wakeVibr.Location = new System.Drawing.Point(3, 179);
            this.wakeVibr.Name = "wakeVibr";
            this.wakeVibr.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeVibr.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeVibr.Size = new System.Drawing.Size(90, 16);
            this.wakeVibr.TabIndex = 8;
            this.wakeVibr.TabStop = false;
            this.wakeVibr.Text = "Vibration";
            // 
            // wakeDisplayKey
            // 
            this.wakeDisplayKey.AutoSize = true;
            this.wakeDisplayKey.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeDisplayKey.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeDisplayKey.LedOn = false;
            this.wakeDisplayKey.Location = new System.Drawing.Point(99, 3);
            this.wakeDisplayKey.Name = "wakeDisplayKey";
            this.wakeDisplayKey.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeDisplayKey.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeDisplayKey.Size = new System.Drawing.Size(112, 16);
            this.wakeDisplayKey.TabIndex = 9;
            this.wakeDisplayKey.TabStop = false;
            this.wakeDisplayKey.Text = "Display Key";
            // 
            // wakeGps
            // 
            this.wakeGps.AutoSize = true;
            this.wakeGps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeGps.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeGps.LedOn = false;
            this.wakeGps.Location = new System.Drawing.Point(99, 25);
            this.wakeGps.Name = "wakeGps";
            this.wakeGps.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeGps.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeGps.Size = new System.Drawing.Size(112, 16);
            this.wakeGps.TabIndex = 10;
            this.wakeGps.TabStop = false;
            this.wakeGps.Text = "GPS Fix";
            // 
            // wakeIntr
            // 
            this.wakeIntr.AutoSize = true;
            this.wakeIntr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeIntr.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeIntr.LedOn = false;
            this.wakeIntr.Location = new System.Drawing.Point(99, 47);
            this.wakeIntr.Name = "wakeIntr";
            this.wakeIntr.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeIntr.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeIntr.Size = new System.Drawing.Size(112, 16);
            this.wakeIntr.TabIndex = 11;
            this.wakeIntr.TabStop = false;
            this.wakeIntr.Text = "Intrusion detection";
            // 
            // wakeSer0
            // 
            this.wakeSer0.AutoSize = true;
            this.wakeSer0.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeSer0.LedOn = false;
            this.wakeSer0.Location = new System.Drawing.Point(99, 69);
            this.wakeSer0.Name = "wakeSer0";
            this.wakeSer0.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeSer0.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeSer0.Size = new System.Drawing.Size(81, 16);
            this.wakeSer0.TabIndex = 12;
            this.wakeSer0.TabStop = false;
            this.wakeSer0.Text = "Serial port 0";
            // 
            // wakeSer1
            // 
            this.wakeSer1.AutoSize = true;
            this.wakeSer1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeSer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeSer1.LedOn = false;
            this.wakeSer1.Location = new System.Drawing.Point(99, 91);
            this.wakeSer1.Name = "wakeSer1";
            this.wakeSer1.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeSer1.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeSer1.Size = new System.Drawing.Size(112, 16);
            this.wakeSer1.TabIndex = 13;
            this.wakeSer1.TabStop = false;
            this.wakeSer1.Text = "Serial port 1";
            // 
            // wakeRF
            // 
            this.wakeRF.AutoSize = true;
            this.wakeRF.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeRF.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeRF.LedOn = false;
            this.wakeRF.Location = new System.Drawing.Point(99, 113);
            this.wakeRF.Name = "wakeRF";
            this.wakeRF.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeRF.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeRF.Size = new System.Drawing.Size(112, 16);
            this.wakeRF.TabIndex = 14;
            this.wakeRF.TabStop = false;
            this.wakeRF.Text = "RF";
            // 
            // wakeCAN
            // 
            this.wakeCAN.AutoSize = true;
            this.wakeCAN.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeCAN.Dock = System.Windows.Forms.DockStyle.Top;
            this.wakeCAN.LedOn = false;
            this.wakeCAN.Location = new System.Drawing.Point(99, 135);
            this.wakeCAN.Name = "wakeCAN";
            this.wakeCAN.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeCAN.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeCAN.Size = new System.Drawing.Size(112, 16);
            this.wakeCAN.TabIndex = 15;
            this.wakeCAN.TabStop = false;
            this.wakeCAN.Text = "CAN";
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusLabel.Location = new System.Drawing.Point(0, 0);
            this.statusLabel.Margin = new System.Windows.Forms.Padding(3);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(49, 15);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Stopped";
            this.statusLabel.UseCompatibleTextRendering = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.supplyGroup, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox4, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 15);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(0, 250);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(386, 313);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // supplyGroup
            // 
            this.supplyGroup.AutoSize = true;
            this.supplyGroup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.supplyGroup.Controls.Add(this.flowLayoutPanel2);
            this.supplyGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.supplyGroup.Location = new System.Drawing.Point(3, 3);
            this.supplyGroup.Name = "supplyGroup";
            this.tableLayoutPanel1.SetRowSpan(this.supplyGroup, 2);
            this.supplyGroup.Size = new System.Drawing.Size(135, 307);
            this.supplyGroup.TabIndex = 0;
            this.supplyGroup.TabStop = false;
            this.supplyGroup.Text = "Supply";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.extDC);
            this.flowLayoutPanel2.Controls.Add(this.panel2);
            this.flowLayoutPanel2.Controls.Add(this.extAc);
            this.flowLayoutPanel2.Controls.Add(this.groupBox6);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(129, 288);
            this.flowLayoutPanel2.TabIndex = 0;
            // 
            // extDC
            // 
            this.extDC.AutoSize = true;
            this.extDC.Checked = true;
            this.extDC.CheckState = System.Windows.Forms.CheckState.Checked;
            this.extDC.Location = new System.Drawing.Point(3, 3);
            this.extDC.Name = "extDC";
            this.extDC.Size = new System.Drawing.Size(82, 17);
            this.extDC.TabIndex = 0;
            this.extDC.Text = "External DC";
            this.extDC.UseVisualStyleBackColor = true;
            this.extDC.CheckedChanged += new System.EventHandler(this.extDC_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.dcVoltage);
            this.panel2.Location = new System.Drawing.Point(3, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(123, 23);
            this.panel2.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Voltage";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dcVoltage
            // 
            this.dcVoltage.DecimalPlaces = 1;
            this.dcVoltage.Location = new System.Drawing.Point(63, 1);
            this.dcVoltage.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.dcVoltage.Name = "dcVoltage";
            this.dcVoltage.Size = new System.Drawing.Size(57, 20);
            this.dcVoltage.TabIndex = 1;
            this.dcVoltage.Value = new decimal(new int[] {
            12,
            0,
            0,
            0});
            this.dcVoltage.ValueChanged += new System.EventHandler(this.dcVoltage_ValueChanged);
            // 
            // extAc
            // 
            this.extAc.AutoSize = true;
            this.extAc.Checked = true;
            this.extAc.CheckState = System.Windows.Forms.CheckState.Checked;
            this.extAc.Location = new System.Drawing.Point(3, 55);
            this.extAc.Name = "extAc";
            this.extAc.Size = new System.Drawing.Size(81, 17);
            this.extAc.TabIndex = 2;
            this.extAc.Text = "External AC";
            this.extAc.UseVisualStyleBackColor = true;
            this.extAc.CheckedChanged += new System.EventHandler(this.extAc_CheckedChanged);
            // 
            // groupBox6
            // 
            this.groupBox6.AutoSize = false;
            this.groupBox6.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox6.Controls.Add(this.flowLayoutPanel3);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox6.Location = new System.Drawing.Point(3, 75);
            this.groupBox6.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Padding = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.groupBox6.Size = new System.Drawing.Size(123, 133);
            this.groupBox6.TabIndex = 3;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Battery";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.Controls.Add(this.runOnBattery);
            this.flowLayoutPanel3.Controls.Add(this.ledChgEna);
            this.flowLayoutPanel3.Controls.Add(this.batCharging);
            this.flowLayoutPanel3.Controls.Add(this.batLevelPanel);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 13);
            this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(117, 117);
            this.flowLayoutPanel3.TabIndex = 0;
            // 
            // runOnBattery
            // 
            this.runOnBattery.AutoSize = true;
            this.runOnBattery.Dock = System.Windows.Forms.DockStyle.Top;
            this.runOnBattery.Enabled = false;
            this.runOnBattery.Location = new System.Drawing.Point(3, 3);
            this.runOnBattery.Name = "runOnBattery";
            this.runOnBattery.Size = new System.Drawing.Size(103, 17);
            this.runOnBattery.TabIndex = 0;
            this.runOnBattery.Text = "Battery backup";
            this.runOnBattery.UseVisualStyleBackColor = true;
            this.runOnBattery.CheckedChanged += new System.EventHandler(this.runOnBattery_CheckedChanged);
            // 
            // ledChgEna
            // 
            this.ledChgEna.AutoSize = true;
            this.ledChgEna.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ledChgEna.LedOn = true;
            this.ledChgEna.Location = new System.Drawing.Point(3, 26);
            this.ledChgEna.Name = "ledChgEna";
            this.ledChgEna.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.ledChgEna.OnColor = System.Drawing.Color.Lime;
            this.ledChgEna.Size = new System.Drawing.Size(103, 16);
            this.ledChgEna.TabIndex = 1;
            this.ledChgEna.TabStop = false;
            this.ledChgEna.Text = "Charger enabled";
            // 
            // batCharging
            // 
            this.batCharging.AutoSize = true;
            this.batCharging.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.batCharging.LedOn = false;
            this.batCharging.Location = new System.Drawing.Point(3, 48);
            this.batCharging.Name = "batCharging";
            this.batCharging.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.batCharging.OnColor = System.Drawing.Color.Yellow;
            this.batCharging.Size = new System.Drawing.Size(67, 16);
            this.batCharging.TabIndex = 2;
            this.batCharging.TabStop = false;
            this.batCharging.Text = "Charging";
            // 
            // batLevelPanel
            // 
            this.batLevelPanel.AutoSize = true;
            this.batLevelPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.batLevelPanel.Controls.Add(this.batteryLevel);
            this.batLevelPanel.Controls.Add(this.batLevelStatus);
            this.batLevelPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.batLevelPanel.Location = new System.Drawing.Point(3, 70);
            this.batLevelPanel.MinimumSize = new System.Drawing.Size(103, 0);
            this.batLevelPanel.Name = "batLevelPanel";
            this.batLevelPanel.Size = new System.Drawing.Size(103, 44);
            this.batLevelPanel.TabIndex = 3;
            // 
            // batteryLevel
            // 
            this.batteryLevel.AutoSize = false;
            this.batteryLevel.Dock = System.Windows.Forms.DockStyle.Top;
            this.batteryLevel.Location = new System.Drawing.Point(0, 13);
            this.batteryLevel.Maximum = 100;
            this.batteryLevel.Name = "batteryLevel";
            this.batteryLevel.Size = new System.Drawing.Size(103, 31);
            this.batteryLevel.TabIndex = 1;
            this.batteryLevel.TickFrequency = 10;
            this.batteryLevel.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.batteryLevel.ValueChanged += new System.EventHandler(this.batteryLevel_ValueChanged);
            // 
            // batLevelStatus
            // 
            this.batLevelStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.batLevelStatus.Location = new System.Drawing.Point(0, 0);
            this.batLevelStatus.Margin = new System.Windows.Forms.Padding(3);
            this.batLevelStatus.Name = "batLevelStatus";
            this.batLevelStatus.Size = new System.Drawing.Size(103, 13);
            this.batLevelStatus.TabIndex = 0;
            this.batLevelStatus.Text = "0 %";
            this.batLevelStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // groupBox4
            // 
            this.groupBox4.AutoSize = true;
            this.groupBox4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox4.Controls.Add(this.wakeTime);
            this.groupBox4.Controls.Add(this.timeoutLabel);
            this.groupBox4.Controls.Add(this.timeWakeButton);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Location = new System.Drawing.Point(144, 236);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.groupBox4.Size = new System.Drawing.Size(239, 74);
            this.groupBox4.TabIndex = 2;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Time";
            // 
            // wakeTime
            // 
            this.wakeTime.AutoSize = true;
            this.wakeTime.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.wakeTime.LedOn = false;
            this.wakeTime.Location = new System.Drawing.Point(6, 0);
            this.wakeTime.Name = "wakeTime";
            this.wakeTime.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.wakeTime.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.wakeTime.Size = new System.Drawing.Size(48, 16);
            this.wakeTime.TabIndex = 0;
            this.wakeTime.TabStop = false;
            this.wakeTime.Text = "Time";
            // 
            // timeoutLabel
            // 
            this.timeoutLabel.AutoSize = true;
            this.timeoutLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.timeoutLabel.Location = new System.Drawing.Point(84, 24);
            this.timeoutLabel.Name = "timeoutLabel";
            this.timeoutLabel.Size = new System.Drawing.Size(58, 15);
            this.timeoutLabel.TabIndex = 2;
            this.timeoutLabel.Text = "Not active";
            this.timeoutLabel.UseCompatibleTextRendering = true;
            // 
            // timeWakeButton
            // 
            this.timeWakeButton.Enabled = false;
            this.timeWakeButton.Location = new System.Drawing.Point(3, 19);
            this.timeWakeButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.timeWakeButton.Name = "timeWakeButton";
            this.timeWakeButton.Size = new System.Drawing.Size(75, 23);
            this.timeWakeButton.TabIndex = 1;
            this.timeWakeButton.Text = "Wake-up";
            this.timeWakeButton.UseVisualStyleBackColor = true;
            this.timeWakeButton.Click += new System.EventHandler(this.timeWakeButton_Click);
            // 
            // PwrForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(386, 328);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PwrForm";
            this.Text = "Power Management";
            this.TopicId = "130000";
            this.Load += new System.EventHandler(this.PwrForm_Load);
            this.VisibleChanged += new System.EventHandler(this.PwrForm_VisibleChanged);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.wakeFlowLayout.ResumeLayout(false);
            this.wakeFlowLayout.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.supplyGroup.ResumeLayout(false);
            this.supplyGroup.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dcVoltage)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.batLevelPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.batteryLevel)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
