/*
 * Simulates the power supply, battery and power manager of an emulated device, linking GUI
 * controls and stored settings to native functions that are looked up by name. InitLibrary runs
 * first: it binds the native entry points, applies settings and registers the power-manager
 * callbacks. run_library then registers the battery callbacks and subscribes to IOCore signal
 * writes. Power-down requests from the native side set powerDownMode, the wake-source mask and the
 * wake reason. manager_PowerEvent reads that shared state to decide whether an incoming event
 * wakes the device, and SetInterrupts later delivers the recorded reason. Supply changes pass
 * through UpdatePowerFail, which raises a power-fail event only when the computed state flips.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Simulator;

namespace PwrMan
{
    /// <summary>
    /// The library exposes a single instance: GetInstance returns this object for index 0 and null
    /// for every other index.
    /// </summary>
    public class PwrMan : Simulator.GuiLibBase, ILibLoader
    {
        #region Define DLL functions

        /// <summary>
        /// Holds the native battery entry points as static delegates. Init fills them by exported
        /// name and Clear resets them to null, so any call made through them after Clear fails on a
        /// null delegate.
        /// </summary>
        class BatCalls
        {
            public static DelegateDefines.bat_setBatteryLevel setBatteryLevel;
            public static DelegateDefines.bat_setSupplyVoltage setSupplyVoltage;
            public static DelegateDefines.bat_registerHandler registerHandler;

            public static void Init()
            {
                setBatteryLevel = Common.FindFunction<DelegateDefines.bat_setBatteryLevel>("bat_setBatteryLevel");
                setSupplyVoltage = Common.FindFunction<DelegateDefines.bat_setSupplyVoltage>("bat_setSupplyVoltage");
                registerHandler = Common.FindFunction<DelegateDefines.bat_registerHandler>("bat_registerHandler");
            }

            /// <summary>
            /// StopLibrary calls this. SetSupplyVoltage tests setSupplyVoltage for null, so after a
            /// stop it skips the native call but still updates the power-fail signal.
            /// </summary>
            public static void Clear()
            {
                setBatteryLevel = null;
                setSupplyVoltage = null;
                registerHandler = null;
            }

            public class DelegateDefines
            {
                /// <summary>
                /// Cdecl has to match the calling convention of the native exports. SetLastError
                /// makes the runtime keep the native error code, which Marshal.GetLastWin32Error
                /// can read.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void bat_setBatteryLevel(sbyte level);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void bat_setSupplyVoltage(ushort voltage);
                /// <summary>
                /// The native side keeps the three callback pointers passed here and calls back
                /// into ChargeEnabled, ApplyBatteryLevel and BatInitHandler.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void bat_registerHandler(bat_notifyChargeEnabledHandler chrgEna, bat_notifyBatteryLevelHandler batLevel, bat_initHandler init_handler);
            }

            /// <summary>
            /// These delegates are implemented in managed code and invoked from native code, so
            /// they also use Cdecl.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void bat_notifyChargeEnabledHandler(bool enabled);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void bat_notifyBatteryLevelHandler(sbyte level);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void bat_initHandler();

        }

        /// <summary>
        /// Holds the native power-manager entry points, bound by exported name in Init. StopLibrary
        /// does not clear this set.
        /// </summary>
        class PMCalls
        {
            public static DelegateDefines.pm_set_interrupt pm_set_interrupt;
            public static DelegateDefines.pm_break_sleep pm_break_sleep;
            public static DelegateDefines.pm_set_notify pm_set_notify;
            public static DelegateDefines.persistentSaveData persistentSaveData;
            public static DelegateDefines.pmBatteryOperation pmBatteryOperation;

            public static void Init()
            {
                pm_set_interrupt = Common.FindFunction<DelegateDefines.pm_set_interrupt>("pm_set_interrupt");
                pm_break_sleep = Common.FindFunction<DelegateDefines.pm_break_sleep>("pm_break_sleep");
                pm_set_notify = Common.FindFunction<DelegateDefines.pm_set_notify>("pm_set_notify");
                persistentSaveData = Common.FindFunction<DelegateDefines.persistentSaveData>("persistentSaveData");
                pmBatteryOperation = Common.FindFunction<DelegateDefines.pmBatteryOperation>("pmBatteryOperation");
            }

            public static void Clear()
            {
                pm_set_interrupt = null;
                pm_break_sleep = null;
                pm_set_notify = null;
                persistentSaveData = null;
                pmBatteryOperation = null;
            }

            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void pm_set_interrupt(uint isr);
                /// <summary>
                /// Registers four callbacks: event notification (pm_eventNotif), wake-source
                /// selection, wake time and the run-on-battery flag.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void pm_set_notify(pmEventNotification handler, pmSelectEvents select, pmWakeTime wake, pmRunOnBattery bat);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void pm_break_sleep();
                /// <summary>
                /// SetRunOnBattery calls this with type 1, index 26 and a 3-byte unmanaged buffer
                /// together with its size.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void persistentSaveData(int type, int index, IntPtr pdata, int sofdata);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate bool pmBatteryOperation();
            }

            /// <summary>
            /// pm_eventNotif implements this delegate and returns 0 in every case.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate byte pmEventNotification(int eventId, uint parm1, uint parm2);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void pmSelectEvents(uint event1, uint event2);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void pmWakeTime(uint time);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void pmRunOnBattery(bool bat);
        }

        #endregion

        #region Members

        /// <summary>
        /// These delegate instances are kept in fields because native code holds only raw function
        /// pointers. If the instances were not referenced, the garbage collector could free them
        /// while native code still calls them.
        /// </summary>
        BatCalls.bat_notifyChargeEnabledHandler chgrHandler;
        BatCalls.bat_initHandler bat_init_handler;
        BatCalls.bat_notifyBatteryLevelHandler batLevelHandler;

        PwrForm form;

        /// <summary>
        /// These are kept alive for the same reason: pm_set_notify hands them to native code.
        /// </summary>
        PMCalls.pmEventNotification pmEventNotificationHandler;
        PMCalls.pmSelectEvents pmSelectEventsHandler;
        PMCalls.pmWakeTime pmWakeTimeHandler;
        PMCalls.pmRunOnBattery pmRunOnBatteryHandler;

        /// <summary>
        /// Set by run_library and cleared by StopLibrary. SetBatteryLevel forwards to native code
        /// only while this is true.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// Mirrors the native run-on-battery flag. SetRunOnBattery and pmRunOnBattery both return
        /// early when the new value equals it.
        /// </summary>
        private bool runOnBattery = false;

        private bool _batPresent = false;

        /// <summary>
        /// True from a POWERDOWN or SHUTDOWN notification until WAITEVENT, READY or RESET. While it
        /// is true, manager_PowerEvent treats events as wake candidates and does not forward them
        /// to native code.
        /// </summary>
        private bool powerDownMode = false;
        private WakeSources powerDownWakeSources = WakeSources.PM_NONE;
        /// <summary>
        /// Recorded when a wake is triggered. SetInterrupts sends it to native code when the
        /// manager raises ApplyWakeInterrupts.
        /// </summary>
        private PWR_ISR_TYPES powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
        /// <summary>
        /// Set when a WAITEVENT arrives with a non-zero parm2. manager_EmuStopping uses it to break
        /// the native sleep before stopping.
        /// </summary>
        private bool suspended = false;

        /// <summary>
        /// Serialises the manager calls DoPowerdown, OnEmuSetRunning and DoReset, which run on
        /// separate threads or inside native callbacks.
        /// </summary>
        private object thLock = new object();

        #endregion

        public PwrMan() : base()
        {
            IntId = 10;
            Bus = "pwr";
            LibName = "pwrman";
        }

        public GuiLib GetInstance(ushort config, int idx)
        {
            switch (idx)
            {
                case 0:
                    return this;
                default:
                    return null;
            }
        }

        private bool extDcOn = true;
        private bool extAcOn = false;
        private bool extPwrOn = true;     // Is the PWR_OK in the external power supply in

        /// <summary>
        /// The default level holds until the batLevel setting or the GUI changes it.
        /// manager_EmuStopping saves it back to settings.
        /// </summary>
        private sbyte _batteryLevel = 80;
        /// <summary>
        /// Stays 0 unless bit 0x2 of config enables AC in InitLibrary.
        /// </summary>
        private ushort acVoltage = 0;
        /// <summary>
        /// UpdatePowerFail treats a DC voltage below 80 as a failing DC supply, so the default of
        /// 120 counts as healthy.
        /// </summary>
        private ushort _supplyVoltage = 120;

        /// <summary>
        /// Each run re-registers the battery callbacks and forces extPwrOn back to true. Removing
        /// the handler before adding it keeps repeated runs from subscribing it twice.
        /// </summary>
        public override int run_library()
        {
            running = true;
            extPwrOn = true;

            chgrHandler = new BatCalls.bat_notifyChargeEnabledHandler(ChargeEnabled);
            bat_init_handler = new BatCalls.bat_initHandler(BatInitHandler);
            batLevelHandler = new BatCalls.bat_notifyBatteryLevelHandler(ApplyBatteryLevel);
            BatCalls.registerHandler(chgrHandler, batLevelHandler, bat_init_handler);

            form.SetNames(IOCore.Instance.GetIONames());
            IOCore.Instance.InternalWritten -= Instance_InternalWritten;
            IOCore.Instance.InternalWritten += new IOCore.IntWrittenHandler(Instance_InternalWritten);
            return 0;
        }

        /// <summary>
        /// Reacts to two IOCore internal signal ids. Id 261 mirrors the charging state to the form,
        /// and id 263 sets extPwrOn and recomputes the power-fail state.
        /// </summary>
        private void Instance_InternalWritten(int id, bool val)
        {
            if (id == 261)
            {
                Console.WriteLine("Charging: {0}", val);
                // The write can arrive on a non-UI thread. BeginInvoke queues the form update on
                // the form's thread without blocking the caller.
                if (form.InvokeRequired)
                {
                    form.BeginInvoke(new Action(() => form.SetCharging(val)));
                }
                else
                {
                    form.SetCharging(val);
                }
            }
            if (id == 263)
            {
                extPwrOn = val;
                UpdatePowerFail();
            }
        }
        
        /// <summary>
        /// Creates the form, hooks the manager events, binds native functions, applies settings,
        /// then registers the power-manager callbacks before handing over to the base class.
        /// </summary>
        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new PwrForm(this);
            AddGUIForm(form);
            manager.PowerEvent += new PowerEventDelegate(manager_PowerEvent);
            manager.ApplyWakeInterrupts += new Action(SetInterrupts);
            manager.EmuRunning += new Action(manager_EmuRunning);
            manager.EmuStopping += new Action(manager_EmuStopping);

            //Battery is always present
            BatPresent = true;

            BatCalls.Init();
            PMCalls.Init();

            // Bit 0x2 of config enables the AC input and bit 0x4 picks its voltage. For example,
            // config 0x6 gives 240 and config 0x2 gives 160. Without bit 0x2, AC is disabled and
            // forced off.
            if ((config & 0x2) != 0)
            {
                form.AcEnabled = true;
                acVoltage = (ushort)((config & 0x4) != 0 ? 240 : 160);
                if (settings.ContainsKey("ACOn"))
                {
                    // If the value fails to parse, extAcOn keeps its default of false.
                    if (bool.TryParse(settings["ACOn"], out bool acOn)) extAcOn = acOn;
                }
            }
            else
            {
                form.AcEnabled = false;
                AcSupply = false;
            }

            if (settings.ContainsKey("batLevel"))
            {
                // A value outside the sbyte range fails to parse and is ignored. No 0–100 check is
                // applied here: the level only updates the form, and BatInitHandler later sends it
                // to native code.
                if (sbyte.TryParse(settings["batLevel"], out sbyte level))
                {
                    _batteryLevel = level;
                    ApplyBatteryLevel(_batteryLevel);
                }
            }

            if (settings.ContainsKey("DCOn"))
            {
                // If DCOn or DCVoltage fails to parse, the matching default stays in place.
                if (bool.TryParse(settings["DCOn"], out bool dcOn)) extDcOn = dcOn;
            }

            if (settings.ContainsKey("DCVoltage"))
            {
                if (ushort.TryParse(settings["DCVoltage"], out ushort voltage)) _supplyVoltage = voltage;
            }

            form.FetchValues();

            // The handlers are stored in fields before registration so they outlive this method
            // (see the fields above).
            pmEventNotificationHandler = new PMCalls.pmEventNotification(pm_eventNotif);
            pmSelectEventsHandler = new PMCalls.pmSelectEvents(pmSelectEvents);
            pmWakeTimeHandler = new PMCalls.pmWakeTime(pmWakeTime);
            pmRunOnBatteryHandler = new PMCalls.pmRunOnBattery(pmRunOnBattery);
            PMCalls.pm_set_notify(pmEventNotificationHandler, pmSelectEventsHandler, pmWakeTimeHandler, pmRunOnBatteryHandler);

            return base.InitLibrary(config, settings, manager);
        }

        /// <summary>
        /// When emulation starts, reads the run-on-battery flag from native code and enables the
        /// form controls that only apply while running.
        /// </summary>
        private void manager_EmuRunning()
        {
            runOnBattery = PMCalls.pmBatteryOperation();
            form.SetRunOnBattery(runOnBattery);
            form.EnableRTControls(true);
        }

        /// <summary>
        /// If the device is suspended in WAITEVENT, the sleep is broken first. The current battery
        /// level is then saved to settings.
        /// </summary>
        private void manager_EmuStopping()
        {
            if (suspended)
            {
                PMCalls.pm_break_sleep();
            }
            form.EnableRTControls(false);
            storedSettings["batLevel"] = _batteryLevel.ToString();
        }

        public override void StopLibrary()
        {
            base.StopLibrary();
            running = false;
            BatCalls.Clear();
        }

        /// <summary>
        /// Raises a power event through the manager. InitLibrary subscribed manager_PowerEvent to
        /// the manager's PowerEvent, and UpdatePowerFail reports power-fail changes through this
        /// method.
        /// </summary>
        internal void PowerEvent(object sender, PWR_ISR_TYPES type, int arg1, int arg2)
        {
            if (storedManager != null)
            {
                storedManager.OnPowerEvent(sender, type, arg1, arg2);
            }
        }
        /// <summary>
        /// Handles events in two modes. In power-down mode an event can only wake the device, and
        /// only when its wake source is selected. Otherwise, input events update the form and other
        /// types go to native code as interrupts.
        /// </summary>
        void manager_PowerEvent(object sender, PWR_ISR_TYPES type, int arg1, int arg2)
        {
            Console.WriteLine("PWR EV: {0}: ({1}, {2})", type, arg1, arg2);
            if (powerDownMode)
            {
                switch (type)
                {
                    case PWR_ISR_TYPES.PWR_ISR_BAT_LOW:
                        if ((powerDownWakeSources & WakeSources.BatLow) != 0)
                        {
                            powerDownWakeReason = PWR_ISR_TYPES.PWR_ISR_BAT_LOW;
                            storedManager.DoWakePowerDown(true);
                        }
                        break;
                    // A timeout wakes the device only when arg1 is 0. With any other arg1 only the
                    // reason is recorded, and no wake is triggered.
                    case PWR_ISR_TYPES.PM_ISR_TIMEOUT:
                        if ((powerDownWakeSources & WakeSources.PM_TIME) != 0)
                        {
                            powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_TIMEOUT;
                            if (arg1 == 0)
                            {
                                storedManager.DoWakePowerDown(true);
                            }
                        }
                        break;
                    // Candidates are checked in this order: ignition, TPA key, ASC key, and the
                    // first match stops the check. Example: if GetIgn returns 3, event (3, 1)
                    // wakes through ignition. Event (0, x) wakes through TPA only if bit 0x4 of
                    // the DIP value is set.
                    case PWR_ISR_TYPES.PM_ISR_DIN:
                        ushort dipVal = Simulator.IOCore.Instance.GetOnboard().DipVal;
                        if ((powerDownWakeSources & WakeSources.PM_IGNITION) != 0)
                        {
                            if (arg1 == Simulator.IOCore.Instance.GetIgn() && arg2 != 0)
                            {
                                powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                                storedManager.DoWakePowerDown(true);
                                break;
                            }
                        }
                        if ((powerDownWakeSources & WakeSources.TpaKey) != 0) 
                        {
                            if (arg1 == 0 && (dipVal & 0x4) != 0)
                            {
                                powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                                storedManager.DoWakePowerDown(true);
                                break;
                            }
                        }
                        if ((powerDownWakeSources & WakeSources.AscKey) != 0) 
                        {
                            if (arg1 == 1 && (dipVal & 0x8) != 0)
                            {
                                powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                                storedManager.DoWakePowerDown(true);
                                break;
                            }
                        }
                        break;
                    // UpdatePowerFail passes arg1 = 1 when power fails and 0 when it returns, so
                    // only a return of power can wake the device here.
                    case PWR_ISR_TYPES.PM_ISR_PF:
                        if ((powerDownWakeSources & WakeSources.PM_POWERAPPLY) != 0 && arg1 == 0)
                        {
                            powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                            storedManager.DoWakePowerDown(true);
                        }
                        break;
                    // Housekeeping wakes the device whatever the wake-source mask holds, which is
                    // how a shutdown with no sources can still end.
                    case PWR_ISR_TYPES.HOUSEKEEPING_INT:
                        powerDownWakeReason = PWR_ISR_TYPES.HOUSEKEEPING_INT;
                        storedManager.DoWakePowerDown(true);
                        break;
                    case PWR_ISR_TYPES.PM_STOPPED:
                        form.SetStatus(pm_pwr_event.PM_SLEEP_STOPPED);
                        storedManager.OnPowerStateChanged(pm_pwr_event.PM_SLEEP_STOPPED);
                        break;
                }
                // Returning here keeps events in power-down mode from reaching native code as
                // interrupts.
                return;
            }
            switch (type)
            {
                case PWR_ISR_TYPES.PM_ISR_DIN:
                    form.SetInput(arg1, arg2!=0);
                    break;
                case PWR_ISR_TYPES.PM_STOPPED:
                    form.SetStatus(pm_pwr_event.PM_SLEEP_STOPPED);
                    storedManager.OnPowerStateChanged(pm_pwr_event.PM_SLEEP_STOPPED);
                    break;
                default:
                    // The enum value is passed to native code as the interrupt number.
                    PMCalls.pm_set_interrupt((uint)type);
                    break;
            }
        }

        /// <summary>
        /// This delivers the reason recorded at wake-up. PM_ISR_NONE means the wake was not tied
        /// to a specific interrupt type.
        /// </summary>
        private void SetInterrupts()
        {
            PMCalls.pm_set_interrupt((uint)powerDownWakeReason);
        }

        
        /// <summary>
        /// Native code calls this for every power-manager state change. After adjusting state, it
        /// reports the final event, which may have been rewritten, to both the form and the
        /// manager.
        /// </summary>
        private byte pm_eventNotif(int eventID, uint parm1, uint parm2)
        {
            pm_pwr_event pmEvent = (pm_pwr_event)eventID;
            Console.WriteLine("PM event: {0}: {1}, {2}", pmEvent, parm1, parm2);

            switch (pmEvent)
            {
                // When parm2 is non-zero the device stays suspended. Otherwise the suspension is
                // cleared and the event is reported onward as PM_SLEEP_READY.
                case pm_pwr_event.PM_SLEEP_WAITEVENT:
                    powerDownMode = false;
                    if (parm2 != 0)
                    {
                        suspended = true;
                    }
                    else
                    {
                        suspended = false;
                        form.SetWakeupSources(WakeSources.PM_NONE);
                        pmEvent = pm_pwr_event.PM_SLEEP_READY;
                    }
                    break;
                // A shutdown powers down with no wake sources and no wake time, so only events
                // handled unconditionally, such as housekeeping, can end it.
                case pm_pwr_event.PM_SLEEP_SHUTDOWN:
                    powerDownWakeSources = WakeSources.PM_NONE;
                    powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                    form.SetWakeupSources(powerDownWakeSources);
                    powerDownMode = true;
                    form.SetWakeTime(DateTime.MaxValue);
                    // DoPowerdown runs on a new thread so this native callback can return at once.
                    // thLock keeps it from overlapping a reset or a resume.
                    new Thread(() =>
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(thLock, ref lockTaken);
                            storedManager.DoPowerdown(DateTime.MaxValue);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(thLock);
                        }
                    }).Start();
                    break;
                // Wake sources come from the bits of parm1: 4 adds ignition, 8 adds battery low,
                // 0x10 adds the TPA key and 0x20 adds the ASC key. Power apply is always included.
                case pm_pwr_event.PM_SLEEP_POWERDOWN:
                    powerDownWakeSources = WakeSources.PM_POWERAPPLY;
                    if ((parm1 & 4) != 0) powerDownWakeSources |= WakeSources.PM_IGNITION;
                    if ((parm1 & 8) != 0) powerDownWakeSources |= WakeSources.BatLow;
                    if ((parm1 & 0x10) != 0) powerDownWakeSources |= WakeSources.TpaKey;
                    if ((parm1 & 0x20) != 0) powerDownWakeSources |= WakeSources.AscKey;
                    DateTime wakeTime;
                    // Bit 1 is checked before bit 2, so when both are set the value is read as
                    // seconds. Example: parm1 = 0x05 and parm2 = 30 give power apply, ignition and
                    // a timed wake 30 seconds from now.
                    if ((parm1 & 1) != 0 && parm2 != 0)
                    {
                        wakeTime = DateTime.Now.AddSeconds(parm2);
                        powerDownWakeSources |= WakeSources.PM_TIME;
                    }
                    else if ((parm1 & 2) != 0 && parm2 != 0)
                    {
                        wakeTime = DateTime.Now.AddMinutes(parm2);
                        powerDownWakeSources |= WakeSources.PM_TIME;
                    }
                    else
                    {
                        // With no timed wake, MaxValue acts as "never", and PM_TIME stays out of
                        // the mask.
                        wakeTime = DateTime.MaxValue;
                    }
                    powerDownWakeReason = PWR_ISR_TYPES.PM_ISR_NONE;
                    form.SetWakeupSources(powerDownWakeSources);
                    powerDownMode = true;
                    form.SetWakeTime(wakeTime);
                    new Thread(() =>
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(thLock, ref lockTaken);
                            storedManager.DoPowerdown(wakeTime);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(thLock);
                        }
                    }).Start();
                    break;
                // Unlike the other branches, OnEmuSetRunning runs on the calling thread. It waits
                // on thLock if a power-down or reset thread is still holding it.
                case pm_pwr_event.PM_SLEEP_READY:
                    powerDownMode = false;
                    form.SetWakeupSources(WakeSources.PM_NONE);
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(thLock, ref lockTaken);
                            storedManager.OnEmuSetRunning(true);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(thLock);
                        }
                    }
                    break;
                case pm_pwr_event.PM_SLEEP_RESET:
                    powerDownMode = false;
                    new Thread(() =>
                    {
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(thLock, ref lockTaken);
                            storedManager.DoReset();
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(thLock);
                        }
                    }).Start();
                    
                    break;
            }
            // Reports pmEvent, which may have been changed from WAITEVENT to READY above.
            form.SetStatus(pmEvent);
            storedManager.OnPowerStateChanged(pmEvent);

            return 0;
        }

        /// <summary>
        /// Passes the raw native time value to the form.
        /// </summary>
        private void pmWakeTime(uint time)
        {
            form.SetWakeTime(time);
        }

        private void pmSelectEvents(uint event1, uint event2)
        {
            form.SetWakeupSources((WakeSources)event1);
        }

        internal WakeSources GetAvailableWakeSources()
        {
            return storedManager.AvailableWakeSources;
        }

        private void ChargeEnabled(bool enabled)
        {
            form.ChargeEnabled(enabled);
        }

        /// <summary>
        /// Called by native code once the battery model is initialised. It pushes the stored level
        /// so the native side matches the GUI and the settings.
        /// </summary>
        private void BatInitHandler()
        {
            UpdateStatus();

            //ensure that the battery level value is correctly set
            BatCalls.setBatteryLevel(_batteryLevel);

            form.UpdateSupply();
        }

        public bool BatPresent
        {
            get { return _batPresent; }
            set { _batPresent = value; }
        }

        public sbyte BatteryLevel
        {
            get { return _batteryLevel; }
        }

        /// <summary>
        /// Levels outside 0–100 are ignored, so 101 or -1 leaves the stored level unchanged. While
        /// not running, the level is only stored, and BatInitHandler sends it on the next
        /// initialisation.
        /// </summary>
        public void SetBatteryLevel(sbyte level)
        {
            if ((level >= 0) && (level <= 100))
            {
                _batteryLevel = level;
                if (running)
                {
                    BatCalls.setBatteryLevel(_batteryLevel);
                }
            }
        }

        /// <summary>
        /// Native code reports a level here. Only the form is updated; _batteryLevel stays as it
        /// was.
        /// </summary>
        private void ApplyBatteryLevel(sbyte level)
        { 
            form.SetBatteryLevel(level);
        }

        public void UpdateStatus()
        {
            if (running)
            {
                UInt16 v = 0;
                if (_batPresent) v |= 0x1;
            }
        }

        public ushort SupplyVoltage
        {
            get { return _supplyVoltage; }
        }

        /// <summary>
        /// Writes the AC state to internal signal 6. It is saved to settings only when settings
        /// exist and AC is enabled for this configuration.
        /// </summary>
        public Boolean AcSupply
        {
            get { return extAcOn; }
            set
            {
                extAcOn = value;
                IOCore.Instance.SetInternalSignal(6, extAcOn);
                if ((storedSettings != null) && form.AcEnabled)
                {
                    storedSettings["ACOn"] = extAcOn.ToString();
                }
            }
        }

        /// <summary>
        /// Recomputes the power-fail signal and saves the new state when settings exist.
        /// </summary>
        public Boolean DcSupply
        {
            get { return extDcOn; }
            set
            {
                extDcOn = value;
                UpdatePowerFail();
                if ((storedSettings != null))
                {
                    storedSettings["DCOn"] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Picks the voltage that native code sees: 0 with no supply, the DC value with DC only,
        /// acVoltage with AC only, and the higher of the two with both. For example, AC at 240 with
        /// DC at 120 gives 240.
        /// </summary>
        public void SetSupplyVoltage(ushort voltage)
        {
            if ((storedSettings != null) && (_supplyVoltage != voltage))
            {
                storedSettings["DCVoltage"] = voltage.ToString();
            }
            _supplyVoltage = voltage;

            // After StopLibrary has cleared this delegate, the native call is skipped. The stored
            // value and the power-fail state are still updated.
            if (BatCalls.setSupplyVoltage != null)
            {
                if (!extAcOn && !extDcOn)
                {
                    BatCalls.setSupplyVoltage(0);
                }
                else if (!extAcOn)
                {
                    BatCalls.setSupplyVoltage(_supplyVoltage);
                }
                else if (!extDcOn)
                {
                    BatCalls.setSupplyVoltage(acVoltage);
                }
                else
                {
                    BatCalls.setSupplyVoltage((acVoltage > _supplyVoltage) ? acVoltage : _supplyVoltage);
                }
            }

            UpdatePowerFail();
        }

        public void SetRunOnBattery(bool bat)
        {
            if (bat == runOnBattery) return;
            runOnBattery = bat;

            // The write runs on a background thread; runOnBattery already holds the request, so
            // a second one made before this save returns is not taken for a repeat. The
            // unmanaged buffer is freed only after that call has completed.
            Thread t = new Thread(() =>
            {
                // Builds the 3-byte record: all zeros when battery operation is off, and a fixed
                // three-byte value when it is on.
                byte[] bytes = new byte[3];
                if (!bat)
                {
                    bytes[0] = 0;
                    bytes[1] = 0;
                    bytes[2] = 0;
                }
                else
                {
                    bytes[0] = 0x52;
                    bytes[1] = 0x55;
                    bytes[2] = 0x4E;
                }
                // The bytes are copied into unmanaged memory because the native save function
                // takes a raw pointer and a size.
                IntPtr ptr = Marshal.AllocHGlobal(3);
                Marshal.Copy(bytes, 0, ptr, 3);
                Common.MpkEnter();
                PMCalls.persistentSaveData(1, 26, ptr, 3);
                Common.MpkExit();
                Marshal.FreeHGlobal(ptr);
            });
            t.Start();
        }

        /// <summary>
        /// Native code reports the flag here. If it matches what SetRunOnBattery just stored, the
        /// method returns early and the form is not updated again.
        /// </summary>
        private void pmRunOnBattery(bool bat)
        {
            if (bat == runOnBattery) return;

            runOnBattery = bat;
            form.SetRunOnBattery(bat);
        }

        /// <summary>
        /// Starts true, so if the first UpdatePowerFail finds healthy power it raises a power-fail
        /// event with arg1 = 0.
        /// </summary>
        private bool oldPowerFail = true;
        private void UpdatePowerFail()
        {
            // Power fails when AC is off and DC is either off or below 80, and extPwrOn being
            // false forces a failure. Example: AC off with DC at 120 is healthy, AC off with DC at
            // 70 fails, and AC on is healthy whatever the DC state.
            bool powFail = ((!extDcOn || (_supplyVoltage < 80)) && !extAcOn);
            powFail = !extPwrOn ? true : powFail;
            IOCore.Instance.SetInternalSignal(4, powFail);
            
            // A power-fail event is raised only on a change: arg1 is 1 when power fails and 0 when
            // it returns.
            if (oldPowerFail != powFail)
            {
                PowerEvent(this, PWR_ISR_TYPES.PM_ISR_PF, (powFail) ? 1 : 0, 0);
                oldPowerFail = powFail;
            }
        }
    }
}
