/*
 * Exercises the IO and power management plug-ins in two ways: through the main window (Open,
 * LoadAndRun, Close), by clicking its buttons and setting panel values, and through a bare
 * LibraryManager (Load, Unload), whose power-down and wake hooks only record requests. Most access
 * into the plug-ins goes through TestEnv reflection helpers, chained by the small accessors from
 * the manager down to single controls. The firmware's debug output arrives through a native print
 * callback into the shared log list, which tests clear and then poll with Logged. Each test uses a
 * serial of its own, and Open or Load must run before any accessor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ControlLibrary;
using Simulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The IO and power management plug-ins in the main window, run against the firmware stand-in.
    /// The plug-ins are loaded from a modules folder of their own, as the program loads bin/modules/,
    /// and reached through reflection only, so their types stay the ones the host loaded.
    /// </summary>
    public class IoPowerTests
    {
        /// <summary>
        /// Native print callback: a pointer to the text, its length in bytes, and a third value the
        /// tests ignore.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PrintCb(IntPtr msg, int len, int linsec);
        /// <summary>
        /// Signature of the native registerGUI export, which takes the print callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void RegisterGui(PrintCb cb);

        /// <summary>
        /// Folder the plug-ins are copied into and that both the window's manager and the test's
        /// own manager use as LibraryPath.
        /// </summary>
        static readonly string Modules = Path.Combine(TestEnv.Home, "modules");
        /// <summary>
        /// The 4096-byte file that LoadAndRun hands to SetFile.
        /// </summary>
        static readonly string App = Path.Combine(TestEnv.Home, "app.vsx");
        /// <summary>
        /// Firmware messages in arrival order; every access locks it, because the print callback
        /// adds lines while the test thread reads or clears them.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds its pointer; a
        /// delegate held only by a local could be collected and the callback would then fail.
        /// </summary>
        PrintCb print;

        public IoPowerTests()
        {
            TestEnv.Init();
            // Resets the saved last device and project so each test starts from the same settings.
            Simulator.Properties.Settings.Default.LastDevice = 0;
            Simulator.Properties.Settings.Default.LastProject = "";
            // The copy runs only when the folder is missing, so later tests in the same home reuse
            // the copied plug-ins and App.
            if (!Directory.Exists(Modules))
            {
                Directory.CreateDirectory(Modules);
                // GetFileName flattens "modules/areas.xml" to areas.xml at the top of Modules,
                // next to the libraries.
                foreach (string f in new[] { "PwrMan.dll", "PwrMan.xml", "virtIO.dll", "virtIO.xml", "modules/areas.xml" })
                {
                    File.Copy(Path.Combine(TestEnv.Bin, f), Path.Combine(Modules, Path.GetFileName(f)));
                }
                File.WriteAllBytes(App, new byte[4096]);
            }
        }

        /// <summary>
        /// The main window with the device (a new one unless fresh is false) loaded as Devices... >
        /// Load does, the firmware's debug messages collected in log.
        /// </summary>
        SimulatorForm Open(uint serial, bool fresh = true)
        {
            // D9 pads the serial to nine digits, e.g. 42 becomes "000000042"; the test serials
            // already have nine digits.
            string dir = Path.Combine(TestEnv.Devices, serial.ToString("D9"));
            // With fresh false the folder and its saved window state survive, which is how the
            // first test checks what comes back after a restart.
            if (fresh && Directory.Exists(dir)) Directory.Delete(dir, true);
            if (fresh) TestEnv.NewDevice(serial);
            var form = new SimulatorForm();
            TestEnv.Init();
            // The private targets and deviceFolder fields are set before Show and LoadDevice so
            // both run against the test's targets.xml and device folder.
            typeof(SimulatorForm).GetField("targets", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(form, Common.LoadData<Simulator.data.Targets>(Path.Combine(TestEnv.Bin, "targets.xml")));
            typeof(SimulatorForm).GetField("deviceFolder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, TestEnv.Devices);
            // LibraryPath has to point at Modules before LoadDevice, or the plug-ins would not be
            // found there.
            Man(form).LibraryPath = Modules;
            form.Show();
            // The test stops here unless LoadDevice reports OK.
            Assert.Equal(LibraryManager.LoadError.OK, TestEnv.Call(form, "LoadDevice", serial));
            // PtrToStringAnsi with an explicit length reads exactly len bytes, so the firmware
            // text needs no terminator.
            print = (msg, len, sec) => { lock (log) log.Add(Marshal.PtrToStringAnsi(msg, len)); };
            // The callback is registered only after the device and its libraries are loaded.
            Common.FindFunction<RegisterGui>("registerGUI")(print);
            return form;
        }

        static void Close(SimulatorForm form)
        {
            // Deselects the device through SelectDevice with null before the window closes.
            TestEnv.Call(form, "SelectDevice", (Simulator.data.Device)null);
            form.Close();
        }

        /// <summary>
        /// The device's libraries loaded by a library manager of the test's own, which records the
        /// power-down and wake requests that the main window would carry out.
        /// </summary>
        LibraryManager Load(uint serial, List<string> requests, Dictionary<string, string> pwrSettings = null)
        {
            // Unlike Open, Load always starts from a newly created device folder.
            string dir = Path.Combine(TestEnv.Devices, serial.ToString("D9"));
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            TestEnv.NewDevice(serial);
            var man = new LibraryManager();
            TestEnv.Init();
            man.LibraryPath = Modules;
            var targets = Common.LoadData<Simulator.data.Targets>(Path.Combine(TestEnv.Bin, "targets.xml"));
            // Target 1 matches targets.Get(1) in the SetDevice call below.
            var dev = new Simulator.data.Device { target = 1, Name = "Test", Serial = serial };
            Assert.Equal(LibraryManager.LoadError.OK, man.SetDevice(dev, TestEnv.Devices, targets.Get(1)));
            // Optional settings become the config of a pwr/pwrman library entry added to
            // AppSettings before LoadLibraries, so the plug-in finds them when it loads.
            if (pwrSettings != null)
            {
                var lib = new Library { bus = "pwr", name = "pwrman" };
                foreach (var kv in pwrSettings) lib.config[kv.Key] = kv.Value;
                man.AppSettings.AddLibrary(lib);
            }
            Assert.True(man.LoadLibraries(serial));
            // Both instances are enabled after loading; the tests below rely on the IO and power
            // plug-ins being active.
            man.EnableInstance("IO", "virtio", true);
            man.EnableInstance("pwr", "pwrman", true);
            // Power-down requests are recorded as "down " plus the wake time in round-trip "o"
            // format and reported as carried out; PowerDownWakes parses the time back after the
            // five-character prefix.
            man.DoPowerDownEvent = time => { lock (requests) requests.Add("down " + time.ToString("o")); return true; };
            // A wake request is recorded as the plain word "wake".
            man.DoWakePowerDownEvent = resume => { lock (requests) requests.Add("wake"); return true; };
            print = (msg, len, sec) => { lock (log) log.Add(Marshal.PtrToStringAnsi(msg, len)); };
            Common.FindFunction<RegisterGui>("registerGUI")(print);
            return man;
        }

        static void Unload(LibraryManager man)
        {
            // Libraries are unloaded before the device is closed.
            man.UnloadLibraries();
            man.CloseDevice();
        }

        /// <summary>
        /// The window's private libMan field.
        /// </summary>
        static LibraryManager Man(SimulatorForm form) => TestEnv.Field<LibraryManager>(form, "libMan");
        static GuiLib Lib(SimulatorForm form, string bus, string name) => Lib(Man(form), bus, name);
        /// <summary>
        /// GetGUILib is reached by reflection and its result cast to GuiLib.
        /// </summary>
        static GuiLib Lib(LibraryManager man, string bus, string name) => (GuiLib)TestEnv.Call(man, "GetGUILib", bus, name);
        /// <summary>
        /// The plug-in window, held in the GuiLib's private form field.
        /// </summary>
        static Form Window(SimulatorForm form, string bus, string name) => TestEnv.Field<Form>(Lib(form, bus, name), "form");
        static T Control<T>(SimulatorForm form, string bus, string name, string control) => TestEnv.Field<T>(Window(form, bus, name), control);
        static string Status(SimulatorForm form) => Control<Label>(form, "pwr", "pwrman", "statusLabel").Text;
        static Button Button(SimulatorForm form, string name) => TestEnv.Field<Button>(form, name);
        /// <summary>
        /// Counts as running only when the stop button reads Stop, is enabled, and the power
        /// window's status reads Running.
        /// </summary>
        static bool Running(SimulatorForm form) => Button(form, "stopButton").Text == "Stop" && Button(form, "stopButton").Enabled && Status(form) == "Running";
        /// <summary>
        /// A virtio panel by field name, typed as object so its members are reached by reflection.
        /// </summary>
        static object Panel(SimulatorForm form, string name) => Control<object>(form, "IO", "virtio", name);
        /// <summary>
        /// Sets entry id of the named panel through its SetValue method.
        /// </summary>
        static object Set(SimulatorForm form, string panel, int id, object value) => TestEnv.Call(Panel(form, panel), "SetValue", id, value);

        /// <summary>
        /// Waits until a line equal to the whole argument has been logged; WaitFor's result is
        /// returned, so a timeout yields false.
        /// </summary>
        bool Logged(string line) => TestEnv.WaitFor(() => { lock (log) return log.Contains(line); });

        static void LoadAndRun(SimulatorForm form)
        {
            // SetFile must accept App before the restart button is clicked.
            Assert.True((bool)TestEnv.Call(form, "SetFile", App));
            Button(form, "restartButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Running(form)));
        }

        [Fact]
        public void LibraryListShowsIoAndPowerAndTheirWindowsComeBackAfterARestart()
        {
            // Checks the library list has exactly IO and Power Management, that checking each
            // shows its window and that unchecking hides it.
            var form = Open(123999401);
            var menus = TestEnv.Field<List<LibraryMenu>>(form, "libMenu");
            Assert.Equal(new[] { "IO", "Power Management" }, menus.Select(m => TestEnv.Field<CheckBox>(m, "checkBox1").Text).OrderBy(t => t));
            LibraryMenu io = menus.First(m => TestEnv.Field<CheckBox>(m, "checkBox1").Text == "IO");
            LibraryMenu pwr = menus.First(m => m != io);
            io.Checked = true;
            pwr.Checked = true;
            Assert.True(Window(form, "IO", "virtio").Visible && Window(form, "pwr", "pwrman").Visible);
            io.Checked = false;
            Assert.False(Window(form, "IO", "virtio").Visible);

            // Resetting the layout puts both plug-in windows at the main window's right edge,
            // level with its top.
            TestEnv.Field<ToolStripMenuItem>(form, "resetLayoutToolStripMenuItem1").PerformClick();
            Point beside = new Point(form.Left + form.Width, form.Top);
            Lib(form, "IO", "virtio").GetGUIPos(out Point ioAt, out Size size);
            Lib(form, "pwr", "pwrman").GetGUIPos(out Point pwrAt, out size);
            Assert.Equal(beside, ioAt);
            Assert.Equal(beside, pwrAt);
            // The power window is moved to (500, 60), and Open with fresh false must then restore
            // that position and the visibility of both windows.
            Window(form, "pwr", "pwrman").Location = new Point(500, 60);
            Close(form);

            form = Open(123999401, false);
            Assert.False(Window(form, "IO", "virtio").Visible);
            Assert.True(Window(form, "pwr", "pwrman").Visible);
            Assert.Equal(new Point(500, 60), Window(form, "pwr", "pwrman").Location);
            Close(form);
        }

        [Fact]
        public void LoadAndRunShowsRunningStopBringsStartBackAndResetRestarts()
        {
            // One click on the stop button stops the run, the next one starts it again.
            var form = Open(123999402);
            LoadAndRun(form);
            Button(form, "stopButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Button(form, "stopButton").Text == "Start" && Status(form) == "Stopped"));

            Button(form, "stopButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Running(form)));
            // The log is cleared so Reset and Power on must come from the reset below.
            lock (log) log.Clear();
            // The reset button's MouseDown handler is invoked directly with a left-button press.
            TestEnv.Call(form, "resetButton_MouseDown", form, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.True(Logged("Reset"));
            Assert.True(Logged("Power on"));
            Assert.True(TestEnv.WaitFor(() => Running(form)));
            // Three starts: the IO and the power window each handle an internal write once.
            Assert.Equal(2, TestEnv.Field<Delegate>(IOCore.Instance, "InternalWritten").GetInvocationList().Length);
            Close(form);
        }

        [Fact]
        public void StopAfterSwitchingDevicesStopsAndARefusedDeviceLeavesNoDeviceShown()
        {
            // The power window is shown before the first run; a second device is then loaded and
            // run in the same window.
            var form = Open(123999406);
            Man(form).ShowGui("pwr", "pwrman", true);
            LoadAndRun(form);
            TestEnv.NewDevice(123999407);
            Assert.Equal(LibraryManager.LoadError.OK, TestEnv.Call(form, "LoadDevice", 123999407u));
            LoadAndRun(form);
            Button(form, "stopButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Button(form, "stopButton").Text == "Start" && Status(form) == "Stopped"));
            // A further run starts: no handler of the first device ended the run thread at the stop.
            LoadAndRun(form);

            // Serial 123456789 has no device folder created by the test; selecting it must report
            // INVALID_DEV and leave the window showing "No device" and "N/A".
            var refused = new Simulator.data.Device { target = 1, Name = "Refused", Serial = 123456789 };
            Assert.Equal(LibraryManager.LoadError.INVALID_DEV, TestEnv.Call(form, "SelectDevice", refused));
            Assert.Equal("No device", form.Text);
            Assert.Equal("N/A", TestEnv.Field<Label>(form, "serialNumber").Text);
            Close(form);
        }

        [Fact]
        public void AFailedLoadBringsStartBackAndAGoodFileRunsAfterIt()
        {
            var form = Open(123999408);
            // A WinForms timer ticks on the UI thread even while a modal box runs its own message
            // loop, so it can close any error box the failed load shows.
            var boxCloser = new Timer { Interval = 200 };
            boxCloser.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.Close();
            };
            boxCloser.Start();
            // The load of this file is expected to fail: the stop button ends up enabled and
            // reading Start.
            Assert.True((bool)TestEnv.Call(form, "SetFile", Path.Combine(TestEnv.Home, "app.rpc")));
            Button(form, "restartButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Button(form, "stopButton").Enabled && Button(form, "stopButton").Text == "Start"));
            // The timer is stopped before the good file runs, so later boxes are left alone.
            boxCloser.Stop();
            LoadAndRun(form);
            Close(form);
        }

        [Fact]
        public void HaltEndsTheEnergyMeasurementAndTheFirmwareRunsOn()
        {
            var form = Open(123999409);
            LoadAndRun(form);
            // The firmware's report of the energy measurement (ENERGY_MEAS).
            TestEnv.Call(Lib(form, "pwr", "pwrman"), "pm_eventNotif", 6, 0u, 0u);
            // The halt button becomes enabled after the energy measurement report.
            Assert.True(TestEnv.WaitFor(() => Button(form, "haltButton").Enabled));
            Button(form, "haltButton").PerformClick();
            Assert.True(Logged("Halted, running on"));
            // After the halt the firmware keeps running and the halt button is disabled again.
            Assert.True(TestEnv.WaitFor(() => Running(form) && !Button(form, "haltButton").Enabled));
            Close(form);
        }

        [Fact]
        public void IoWindowEchoesInputsKeepsTheDipSwitchesInStepAndClearsOutputsOnStop()
        {
            var form = Open(123999403);
            LoadAndRun(form);
            IODevice onboard = IOCore.Instance.GetOnboard();
            // Input 1 on must show as output value 2, and analog input 0 at 512 << 6 (32768) must
            // reach analog output 0 unchanged.
            Set(form, "inputPanel", 1, true);
            Set(form, "aInputPanel", 0, 512 << 6);
            Assert.True(TestEnv.WaitFor(() => onboard.OutputVal == 2 && onboard.AOutVal[0] == 512 << 6));

            // Switch 0 on the IO window must move the window's DIP switch to 1 and light physical
            // LED 0.
            Set(form, "swPanel", 0, true);
            var dip = TestEnv.Field<DIPSW>(form, "dipsw1");
            Assert.Equal(1, dip.Value);
            var leds = TestEnv.Field<object>(form, "physLEDs");
            Assert.True(TestEnv.WaitFor(() => (bool)TestEnv.Call(leds, "GetValue", 0)));
            // The ValueChanged handler is invoked directly; DIP value 3 must turn on switch 1 in
            // the IO window.
            dip.Value = 3;
            TestEnv.Call(form, "dipsw1_ValueChanged", dip, EventArgs.Empty);
            Assert.True((bool)TestEnv.Call(Panel(form, "swPanel"), "GetValue", 1));

            // After SetIONames, input control 1 shows the short name, and its tooltip holds name,
            // tab and description, each line ended by a newline.
            IOCore.Instance.SetIONames(new Dictionary<int, List<IODevice.IOName>>
            {
                { 0x10001, new List<IODevice.IOName> { new IODevice.IOName("Door", "Door contact") } }
            });
            Control input = TestEnv.Field<Control[]>(Panel(form, "inputPanel"), "controls")[1];
            Assert.Equal("Door", input.Text);
            // Carriage returns are dropped so the comparison does not depend on line endings.
            Assert.Equal("Door\n\tDoor contact\n", ((string)input.GetType().GetProperty("ToolTip").GetValue(input)).Replace("\r", ""));

            // Stopping must clear the digital outputs, the LEDs, analog output 0 and physical LED
            // 0.
            Button(form, "stopButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => onboard.OutputVal == 0 && onboard.LEDVal == 0 && onboard.AOutVal[0] == 0));
            Assert.False((bool)TestEnv.Call(leds, "GetValue", 0));
            Close(form);
        }

        [Fact]
        public void PowerWindowSendsSupplyAndBatteryToTheFirmwareAndShowsItsWakeSources()
        {
            var form = Open(123999404);
            LoadAndRun(form);
            // Once running, the ignition and timer wake LEDs are lit.
            Assert.True(TestEnv.WaitFor(() => Control<LedWithLabel>(form, "pwr", "pwrman", "wakeIgn").LedOn));
            Assert.True(Control<LedWithLabel>(form, "pwr", "pwrman", "wakeTime").LedOn);

            // 7.5 V is logged together with Power fail; SupplyVoltageIs... shows the fail
            // threshold of 8.0 V.
            Control<NumericUpDown>(form, "pwr", "pwrman", "dcVoltage").Value = 7.5m;
            Assert.True(Logged("Supply voltage 7.5 V"));
            Assert.True(Logged("Power fail"));
            // Turning on AC supply gives 24.0 V and Power good; with AC and DC both off the
            // voltage is 0.0 V.
            Control<CheckBox>(form, "pwr", "pwrman", "extAc").Checked = true;
            Assert.True(Logged("Supply voltage 24.0 V"));
            Assert.True(Logged("Power good"));
            Control<CheckBox>(form, "pwr", "pwrman", "extAc").Checked = false;
            Control<CheckBox>(form, "pwr", "pwrman", "extDC").Checked = false;
            Assert.True(Logged("Supply voltage 0.0 V"));
            Control<TrackBar>(form, "pwr", "pwrman", "batteryLevel").Value = 50;
            Assert.True(Logged("Battery level 50 %"));

            // Checking runOnBattery opens a "Power manager" box that blocks until closed; this
            // timer closes it and records that it appeared.
            bool notice = false;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Power manager");
                if (box == null) return;
                notice = true;
                timer.Stop();
                box.Close();
            };
            timer.Start();
            Control<CheckBox>(form, "pwr", "pwrman", "runOnBattery").Checked = true;
            Assert.True(notice);
            // The setting is also written as persistent record 1/26, whose file holds the three
            // bytes "RUN".
            Assert.True(Logged("Persistent record 1/26 written (3 bytes)"));
            Assert.Equal("RUN", File.ReadAllText(Common.GetProfilePath("persistent_1_26.bin")));
            Close(form);
        }

        [Fact]
        public void IgnitionOffPutsTheDeviceToSleepUntilTheIgnitionIsOnAndStopEndsTheSleep()
        {
            var form = Open(123999405);
            LoadAndRun(form);
            // Input 0 on is logged and followed by output 1; input 0 off then puts the device into
            // power down with a wakeup time, while the stop button still reads Stop.
            Set(form, "inputPanel", 0, true);
            Assert.True(Logged("Input 1 on, output 1 follows"));
            Set(form, "inputPanel", 0, false);
            Assert.True(TestEnv.WaitFor(() => Status(form) == "Power down"));
            Assert.StartsWith("Wakeup at", Control<Label>(form, "pwr", "pwrman", "timeoutLabel").Text);
            Assert.Equal("Stop", Button(form, "stopButton").Text);

            lock (log) log.Clear();
            // Input 0 on again wakes the device: Power on is logged and the run continues.
            Set(form, "inputPanel", 0, true);
            Assert.True(Logged("Power on"));
            Assert.True(TestEnv.WaitFor(() => Running(form)));

            lock (log) log.Clear();
            Set(form, "inputPanel", 0, false);
            Assert.True(TestEnv.WaitFor(() => Status(form) == "Power down"));
            // Stop during power down ends the sleep and leaves the window stopped.
            Button(form, "stopButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => Button(form, "stopButton").Text == "Start" && Status(form) == "Stopped"));
            Close(form);
        }
        [Fact]
        public void IoWindowMapsIdsToTheOnboardDeviceAndRefusesOutputsAfterAStop()
        {
            var requests = new List<string>();
            var man = Load(123999411, requests);
            // The IO window is reached as IOCore's private view field, cast to IIOView.
            var view = (IOCore.IIOView)TestEnv.Field<object>(IOCore.Instance, "view");
            IODevice onboard = IOCore.Instance.GetOnboard();
            // DIP value 0x8 sets switch 3; the panel has four switches, so switch 4 is out of
            // range and reads false.
            onboard.DipVal = 0x8;
            IOCore.Instance.OnDipSwChanged(this, EventArgs.Empty);
            Assert.True(view.GetIO(IO_TYPES.TYPE_DIP, 3));
            Assert.Equal(4, TestEnv.Call(TestEnv.Field<object>(view, "swPanel"), "get_Count"));
            Assert.False(view.GetIO(IO_TYPES.TYPE_DIP, 4));
            // Analog values are kept shifted left by 6 bits: 1023 << 6 (65472) reads back as 1023,
            // and writing 1000 stores 1000 << 6 (64000).
            TestEnv.Call(TestEnv.Field<object>(view, "aInputPanel"), "SetValue", 1, 1023 << 6);
            Assert.Equal(1023u, view.GetAnalog(IO_TYPES.TYPE_AIN, 1));
            view.SetAnalog(IO_TYPES.TYPE_AOUT, 0, 1000);
            Assert.Equal(1000 << 6, onboard.AOutVal[0]);
            // LED 4 sets bit 4, giving LEDVal 0x10.
            Assert.True(view.SetIO(IO_TYPES.TYPE_LED, 4, 1));
            Assert.Equal(0x10, onboard.LEDVal);
            // DigOutCount is one past the last output, so the write is refused.
            Assert.False(view.SetIO(IO_TYPES.TYPE_DOUT, onboard.DigOutCount, 1));

            // After EV_STOP the LEDs are cleared and output writes are refused until run_libraries
            // runs again.
            man.OnLibraryEvent(LibraryEvents.EV_STOP, 0);
            Assert.Equal(0, onboard.LEDVal);
            Assert.False(view.SetIO(IO_TYPES.TYPE_DOUT, 0, 1));
            man.run_libraries();
            Assert.True(view.SetIO(IO_TYPES.TYPE_DOUT, 0, 1));
            Assert.Equal(1u, onboard.OutputVal);
            Unload(man);
        }

        [Fact]
        public void SupplyVoltageIsTheHigherSupplyAndPowerFailsBelow8VoltsOrWithoutPowerOk()
        {
            var requests = new List<string>();
            var man = Load(123999412, requests);
            man.run_libraries();
            var changes = new List<int>();
            // Records a1 of every power fail event, in order.
            man.PowerEvent += (s, type, a1, a2) => { if (type == PWR_ISR_TYPES.PM_ISR_PF) changes.Add(a1); };
            object pwr = Lib(man, "pwr", "pwrman");
            // The fail flag is read from IOCore as internal IO 4.
            Func<bool> fail = () => (int)TestEnv.Call(IOCore.Instance, "ReadIO", (byte)IO_TYPES.TYPE_INT, 4) != 0;

            // Voltages are given in tenths of a volt: 80 logs 8.0 V with no fail, and 79 sets the
            // fail flag.
            TestEnv.Call(pwr, "SetSupplyVoltage", (ushort)80);
            Assert.True(Logged("Supply voltage 8.0 V"));
            Assert.False(fail());
            TestEnv.Call(pwr, "SetSupplyVoltage", (ushort)79);
            Assert.True(fail());
            TestEnv.Call(pwr, "SetSupplyVoltage", (ushort)79);
            // With AC supply on, 250 logs 25.0 V; with DC then off only AC remains and the voltage
            // logged is 24.0 V, both without fail.
            pwr.GetType().GetProperty("AcSupply").SetValue(pwr, true);
            TestEnv.Call(pwr, "SetSupplyVoltage", (ushort)250);
            Assert.True(Logged("Supply voltage 25.0 V"));
            Assert.False(fail());
            pwr.GetType().GetProperty("DcSupply").SetValue(pwr, false);
            TestEnv.Call(pwr, "SetSupplyVoltage", (ushort)250);
            Assert.True(Logged("Supply voltage 24.0 V"));
            Assert.False(fail());

            // Writing 0 to internal 263 raises the fail flag even at 24.0 V; the recorded fail
            // events are then on, off, on.
            TestEnv.Call(IOCore.Instance, "WriteIO", (byte)IO_TYPES.TYPE_INT, 263, (byte)0);
            Assert.True(fail());
            Assert.Equal(new[] { 1, 0, 1 }, changes);
            Unload(man);
        }

        [Fact]
        public void MalformedPowerSettingsKeepTheDefaults()
        {
            // Every value here is malformed, and the plug-in must keep its defaults: 120 (12.0 V),
            // battery 80, DC on, AC off.
            var man = Load(123999413, new List<string>(), new Dictionary<string, string>
            {
                { "ACOn", "yes" }, { "batLevel", "full" }, { "DCOn", "on" }, { "DCVoltage", "-1" }
            });
            object pwr = Lib(man, "pwr", "pwrman");
            Assert.Equal((ushort)120, pwr.GetType().GetProperty("SupplyVoltage").GetValue(pwr));
            Assert.Equal((sbyte)80, pwr.GetType().GetProperty("BatteryLevel").GetValue(pwr));
            Assert.True((bool)pwr.GetType().GetProperty("DcSupply").GetValue(pwr));
            Assert.False((bool)pwr.GetType().GetProperty("AcSupply").GetValue(pwr));
            Unload(man);
        }

        [Fact]
        public void PowerDownWakesOnlyOnTheSourcesTheFirmwareSelected()
        {
            var requests = new List<string>();
            var man = Load(123999414, requests);
            object pwr = Lib(man, "pwr", "pwrman");
            Form window = TestEnv.Field<Form>(pwr, "form");
            // Waits up to 500 ms for exactly n recorded requests; a false result means no further
            // request came.
            Func<int, bool> requested = n => TestEnv.WaitFor(() => { lock (requests) return requests.Count == n; }, 500);

            DateTime before = DateTime.Now;
            // A power down with mask 0x03 and a value of 2 gives a wake time 2 seconds from the
            // call and lights the timer and supply wake LEDs but not ignition.
            TestEnv.Call(pwr, "pm_eventNotif", (int)pm_pwr_event.PM_SLEEP_POWERDOWN, 0x03u, 2u);
            Assert.True(requested(1));
            // Substring(5) drops the "down " prefix; RoundtripKind keeps the time's kind as
            // written.
            DateTime wake = DateTime.Parse(requests[0].Substring(5), null, System.Globalization.DateTimeStyles.RoundtripKind);
            Assert.InRange(wake, before.AddSeconds(2), DateTime.Now.AddSeconds(2));
            Assert.True(TestEnv.Field<LedWithLabel>(window, "wakeTime").LedOn);
            Assert.True(TestEnv.Field<LedWithLabel>(window, "wakePwrA").LedOn);
            Assert.False(TestEnv.Field<LedWithLabel>(window, "wakeIgn").LedOn);
            // Ignition input and a timeout event with a1 of 1 request no wake; a timeout with a1
            // of 0 does.
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN, IOCore.Instance.GetIgn(), 1);
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_TIMEOUT, 1, 0);
            Assert.False(requested(2));
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_TIMEOUT, 0, 0);
            Assert.True(requested(2));

            // With mask 0x10 and a value of 0 no wake time is set: the request carries
            // DateTime.MaxValue and the timer LED is off.
            TestEnv.Call(pwr, "pm_eventNotif", (int)pm_pwr_event.PM_SLEEP_POWERDOWN, 0x10u, 0u);
            Assert.True(requested(3));
            Assert.Equal("down " + DateTime.MaxValue.ToString("o"), requests[2]);
            Assert.False(TestEnv.Field<LedWithLabel>(window, "wakeTime").LedOn);
            // The same input event on input 0 wakes only after DipVal is set to 0x4.
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN, 0, 1);
            Assert.False(requested(4));
            IOCore.Instance.GetOnboard().DipVal = 0x4;
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN, 0, 1);
            Assert.True(requested(4));

            // With mask 0x04 an ignition event and a fail event with a1 of 1 do not wake; one with
            // a1 of 0 does, and the sixth request is "wake".
            TestEnv.Call(pwr, "pm_eventNotif", (int)pm_pwr_event.PM_SLEEP_POWERDOWN, 0x04u, 0u);
            Assert.True(requested(5));
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN, IOCore.Instance.GetIgn(), 0);
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_PF, 1, 0);
            Assert.False(requested(6));
            man.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_PF, 0, 0);
            Assert.True(requested(6));
            Assert.Equal("wake", requests[5]);
            Unload(man);
        }

        [Fact]
        public void IoPanelsFollowTheirCountsAndResolutionAndTheDeviceListKeepsItsSelection()
        {
            // At 12-bit resolution the label shows 65472 >> 4 = 4092.
            var ao = new virtIO.AOControl();
            ao.Value = 1023 << 6;
            ao.UpdateIO();
            ao.AnalogResolution = 12;
            Assert.Equal("4092", TestEnv.Field<Label>(ao, "valueLabel").Text);

            // The ignition index chosen for eight inputs is dropped when the count shrinks, and a
            // new index of 1 marks control 1.
            var inputs = new virtIO.DIPanel();
            inputs.MaxCount = 8;
            inputs.Ignition = 6;
            inputs.MaxCount = 4;
            inputs.Ignition = 1;
            Assert.True(TestEnv.Field<virtIO.DIControl[]>(inputs, "controls")[1].Ignition);

            // A plain IOPanel has nothing to show, so setting Count leaves it at 0.
            var empty = new virtIO.IOPanel();
            empty.Count = 2;
            Assert.Equal(0, empty.Count);

            var man = Load(123999424, new List<string>());
            var devices = TestEnv.Field<ListBox>(TestEnv.Field<object>(IOCore.Instance, "view"), "deviceList");
            // The device list holds the onboard device plus each extension; the selection must
            // survive a new list containing the selected device.
            var ext = new List<IODevice> { new IODevice(8, 8, 2, 2, 0, 0) };
            IOCore.Instance.SetIOExt(ext);
            Assert.True(TestEnv.WaitFor(() => devices.Items.Count == 2));
            devices.SelectedItem = ext[0];
            ext.Add(new IODevice(4, 4, 0, 0, 0, 0));
            IOCore.Instance.SetIOExt(ext);
            Assert.True(TestEnv.WaitFor(() => devices.Items.Count == 3));
            Assert.Same(ext[0], devices.SelectedItem);
            // The extensions are cleared before unloading, so later tests don't see this list.
            IOCore.Instance.SetIOExt(new List<IODevice>());
            Unload(man);
        }

        [Fact]
        public void BatteryLevelSetAfterTheLibraryStoppedIsOnlyStored()
        {
            var man = Load(123999423, new List<string>());
            // The library is run and then unloaded; SetBatteryLevel afterwards must still store
            // the level and throw nothing.
            man.run_libraries();
            object pwr = Lib(man, "pwr", "pwrman");
            Unload(man);
            TestEnv.Call(pwr, "SetBatteryLevel", (sbyte)50);
            Assert.Equal((sbyte)50, pwr.GetType().GetProperty("BatteryLevel").GetValue(pwr));
        }
    }
}
