/*
 * Runs the accelerometer, board (temperature and buzzer) and intrusion libraries against the
 * firmware library, and checks the debug lines the firmware prints through a callback registered
 * with registerGUI. The constructor loads the firmware and registers the callback. Load sets up a
 * library instance the way the host does and records it. Dispose undoes all of this in reverse: it
 * stops the firmware thread if one was started, then the IO core and the libraries, takes the
 * callback back, clears FWCalls, and unloads the library. Logged polls the collected lines,
 * because they arrive from the firmware thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Acc3D;
using Simulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The accelerometer, temperature/buzzer and intrusion libraries against the firmware
    /// stand-in, whose debug messages tell what reached the device.
    /// </summary>
    public class SensorTests : IDisposable
    {
        /// <summary>
        /// The firmware passes a message pointer and its length; the third value is not used here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PrintCb(IntPtr msg, int len, int linsec);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void RegisterGui(PrintCb cb);

        readonly LibraryManager manager = new LibraryManager();
        readonly List<string> log = new List<string>();
        readonly List<GuiLib> libs = new List<GuiLib>();
        /// <summary>
        /// Kept in a field so the garbage collector does not collect the delegate while native code
        /// still holds its pointer.
        /// </summary>
        readonly PrintCb print;
        /// <summary>
        /// The firmware thread; it stays null in tests that never call Start, and Dispose then
        /// skips stopping it.
        /// </summary>
        Thread run;

        public SensorTests()
        {
            TestEnv.Init();
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            FWCalls.Init();
            // PtrToStringAnsi with an explicit length reads exactly len bytes. The lock is needed
            // because lines come from the firmware thread while the tests read them.
            print = (msg, len, sec) => { lock (log) log.Add(Marshal.PtrToStringAnsi(msg, len)); };
            Common.FindFunction<RegisterGui>("registerGUI")(print);
        }

        public void Dispose()
        {
            if (run != null)
            {
                FWCalls.RtcuStop();
                Assert.True(TestEnv.WaitFor(() => !run.IsAlive));
            }
            IOCore.Instance.StopIO();
            foreach (GuiLib lib in libs) lib.StopLibrary();
            // Passing null takes the callback back before the library is unloaded.
            Common.FindFunction<RegisterGui>("registerGUI")(null);
            FWCalls.Clear();
            Common.UnloadSingleLib();
        }

        /// <summary>
        /// Instance idx of the part's loader, set up as the host does with the firmware's config.
        /// </summary>
        T Load<T>(ILibLoader loader, int idx = 0, ushort config = 0) where T : GuiLib
        {
            // A config of 0 means the firmware's own configuration for this part, looked up by its
            // IntId.
            if (config == 0) config = FWCalls.UsesLibrary(loader.IntId);
            GuiLib lib = loader.GetInstance(config, idx);
            lib.InitLibrary(config, new Dictionary<string, string>(), manager);
            lib.run_library();
            libs.Add(lib);
            // The instance is recorded so that Dispose stops it; the cast throws if the loader
            // returned another type.
            return (T)lib;
        }

        void Start()
        {
            run = new Thread(() => FWCalls.RtcuStart());
            run.Start();
        }

        bool Logged(string line, int times = 1)
        {
            // Lines must match exactly, and times waits for a later repeat, for example the second
            // "Temperature 30 C".
            return TestEnv.WaitFor(() => { lock (log) return log.Count(l => l == line) >= times; });
        }

        static T Control<T>(GuiLib lib, string name)
        {
            // Reads the library's private form field, then the named control on that form.
            return TestEnv.Field<T>(TestEnv.Field<Form>(lib, "form"), name);
        }

        static void Open(Acc acc, int mode, byte res)
        {
            MethodInfo open = typeof(Acc).GetMethod("open_handler", BindingFlags.Instance | BindingFlags.NonPublic);
            // The first parameter of open_handler is a private enum, so the int mode is converted
            // to that enum's type.
            open.Invoke(acc, new object[] { Enum.ToObject(open.GetParameters()[0].ParameterType, mode), (byte)50, res });
        }

        [Fact]
        public void AccelerometerSendsTheScaledReadingAndTheEventMasks()
        {
            Acc acc = Load<Acc>(new Acc());
            TestEnv.Field<Form>(acc, "form").Show();
            Start();
            // At start the device reports the default reading; with this config each unit sets is
            // multiplied by 4, so -1000 becomes -4000.
            Assert.True(Logged("Acceleration x 0, y 0, z -4000"));
            Button setAcc = Control<Button>(acc, "setAcc");
            Assert.True(TestEnv.WaitFor(() => setAcc.Enabled && Control<Button>(acc, "sendShock").Enabled));

            Control<AccControl>(acc, "accControl1").Value = new Vector(500, 0, -1000);
            setAcc.PerformClick();
            // 500 × 4 gives x 2000.
            Assert.True(Logged("Acceleration x 2000, y 0, z -4000"));

            Control<AccControl>(acc, "accEvent").Value = new Vector(600, 0, 0);
            Control<Button>(acc, "sendAccEvent").PerformClick();
            // The event reading is scaled in the same way, 600 × 4 = 2400, and is reported with
            // mask 0x16.
            Assert.True(Logged("Accelerometer event, axes 0x16: x 2400, y 0, z 0"));
            Control<CheckBox>(acc, "xShock").Checked = true;
            Control<Button>(acc, "sendShock").PerformClick();
            // A shock on X alone gives mask 0x1 and carries the current reading rather than the
            // event vector.
            Assert.True(Logged("Shock event, axes 0x1: x 2000, y 0, z -4000"));
        }

        [Fact]
        public void ButtonsFollowTheSensorAndVibrationRaisesItsPowerEvent()
        {
            var events = new List<PWR_ISR_TYPES>();
            manager.PowerEvent += (s, type, a1, a2) => events.Add(type);
            Acc acc = Load<Acc>(new Acc());
            TestEnv.Field<Form>(acc, "form").Show();
            Button setAcc = Control<Button>(acc, "setAcc"), makeVibr = Control<Button>(acc, "makeVibr");
            // Loading the accelerometer adds vibration to the wake sources the manager offers.
            Assert.True(manager.AvailableWakeSources.HasFlag(WakeSources.PM_VIBRATION));

            Start();
            manager.OnEmuSetRunning(true);
            // While the firmware runs, the reading can be set but vibration can't be triggered;
            // stopping the firmware reverses this.
            Assert.True(TestEnv.WaitFor(() => setAcc.Enabled && !makeVibr.Enabled));
            FWCalls.RtcuStop();
            Assert.True(TestEnv.WaitFor(() => !setAcc.Enabled && makeVibr.Enabled));
            makeVibr.PerformClick();
            // One click raises exactly one vibration power event.
            Assert.Equal(new[] { PWR_ISR_TYPES.PM_ISR_VIBRATION }, events.ToArray());

            // Clearing the wake-up status disables the vibration button again.
            manager.OnPowerEvent(this, PWR_ISR_TYPES.WU_CLEAR_EN_STAT, 0, 0);
            Assert.True(TestEnv.WaitFor(() => !makeVibr.Enabled));
        }

        [Fact]
        public void ResolutionSetsTheRangeAndScalingAndAFlippedSensorTurnsTheAxes()
        {
            Acc acc = Load<Acc>(new Acc(), config: 0x03);
            AccControl input = Control<AccControl>(acc, "accControl1");
            input.Value = new Vector(0, 0, -3000);
            // At resolution 2 each unit counts 16. Config 0x03 flips the sensor: x is taken from
            // y, y is -x, and z is negated, so z -3000 goes out as 48000.
            Open(acc, 2, 2);
            Assert.True(Logged("Acceleration x 0, y 0, z 48000"));
            // The reading above was sent before the new range applied; after it, the control
            // limits its value to ±2000 and clamps Z from -3000 to -2000.
            Assert.True(TestEnv.WaitFor(() => input.MaxRange == 2000));
            Assert.Equal(-2000, input.Value.Z);

            acc.SendAcc(new Vector(100, 200, 300));
            // (100, 200, 300) gives x = 200 × 16 = 3200, y = -100 × 16 = -1600 and z = -300 × 16 =
            // -4800.
            Assert.True(Logged("Acceleration x 3200, y -1600, z -4800"));
            Open(acc, 2, 0x10);
            acc.SendAcc(new Vector(100, 200, 300));
            // Resolution 0x10 keeps the flipped axes but uses a smaller scale.
            Assert.True(Logged("Acceleration x 256, y -128, z -400"));
        }

        [Fact]
        public void RelativeModeSendsTheChangeThenZero()
        {
            Acc acc = Load<Acc>(new Acc());
            // Mode 1 is relative: opening reports zero, then each reading is sent as its change
            // times 16, followed by zero.
            Open(acc, 1, 2);
            acc.SendAcc(new Vector(100, 0, -1000));
            lock (log)
            {
                // The log must hold exactly these three lines, because nothing else reached the
                // device in this test.
                Assert.Equal(new[] { "Acceleration x 0, y 0, z 0", "Acceleration x 1600, y 0, z -16000", "Acceleration x 0, y 0, z 0" }, log);
            }
        }

        [Fact]
        public void EventsFireOnlyOnTheRequestedAxesAndFlippedSensorsSwapXAndY()
        {
            Acc acc = Load<Acc>(new Acc(), config: 0x03);
            Open(acc, 2, 2);
            // Combined: every axis beyond 500 mg is needed, only X is.
            TestEnv.Call(acc, "event_handler", true, true, 500, 0, true, 0x2A);
            // With combined set, every axis must pass 500, and only X does, so no event is logged.
            acc.SendAccEvent(new Vector(600, 0, 0));
            TestEnv.Call(acc, "event_handler", true, true, 500, 0, false, 0x2A);
            // Not combined, one axis is enough. The flipped axes give x = 600 × 16 = 9600 and y =
            // -500 × 16 = -8000.
            acc.SendAccEvent(new Vector(500, 600, 0));
            TestEnv.Call(acc, "shock_handler", true, false, 0, 0, (short)0, (short)0, 0x0C);
            // Of these two shocks, only one matches the axes set by the shock handler, so only one
            // shock line is logged.
            acc.SendShockEvent(true, false, false);
            acc.SendShockEvent(false, true, false);
            lock (log)
            {
                // Only lines containing "event" are compared, which leaves out the acceleration
                // readings.
                Assert.Equal(new[] { "Accelerometer event, axes 0x16: x 9600, y -8000, z 0", "Shock event, axes 0x1: x 0, y 0, z 16000" },
                    log.Where(l => l.Contains("event")));
            }
            Assert.True(TestEnv.WaitFor(() => !Control<Button>(acc, "sendAccEvent").Enabled));
        }

        [Fact]
        public void TemperatureReachesTheDeviceAtOnceAndAtEachStart()
        {
            BoardLib.BoardLib board = Load<BoardLib.BoardLib>(new BoardLib.LibLoader());
            Control<NumericUpDown>(board, "temperature").Value = 30;
            // A change in the window reaches the device at once, even before the emulation runs.
            Assert.True(Logged("Temperature 30 C"));
            manager.OnEmuSetRunning(true);
            // Starting the run sends the current temperature again.
            Assert.True(Logged("Temperature 30 C", 2));
        }

        [Fact]
        public void BuzzerFollowsTheDeviceAndStopsWithIt()
        {
            BoardLib.BoardLib board = Load<BoardLib.BoardLib>(new BoardLib.LibLoader());
            // The device sounds the buzzer while digital input 5 of the IO window is on.
            IOCore.Instance.InitIO(manager);
            var inputs = Control<virtIO.DIPanel>(Load<virtIO.VirtIO>(new virtIO.VirtIO()), "inputPanel");
            // The IO core must be running before the inputs can reach the device.
            IOCore.Instance.RunIO();
            // The buzzer's sound lies in res/ of the program's folder.
            Common.SetBasePath(System.IO.Path.Combine(TestEnv.Bin, "..", "..", "bin"));
            Start();
            inputs.SetValue(4, true);
            Assert.True(Logged("Buzzer on"));
            // The library's buzzing flag follows the device's "Buzzer on".
            Assert.True(TestEnv.Field<bool>(board, "buzzing"));
            // Sounding (or silent without a sound card), the buzzer leaves the CPU nearly idle.
            TimeSpan cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            // Over one second of sleep, the process may use at most 300 ms of CPU time.
            Assert.InRange((System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds, 0, 300);
            inputs.SetValue(4, false);
            Assert.True(Logged("Buzzer off"));
            // Turning the buzzer off ends the thread that plays the sound.
            Assert.False(TestEnv.Field<Thread>(board, "buzzTh").IsAlive);

            inputs.SetValue(4, true);
            Assert.True(Logged("Buzzer on", 2));
            // The host tells the libraries that emulation stops before it stops the firmware.
            manager.OnEmuSetRunning(false);
            // After the run stops, no sound thread is left, yet the device still reports on and
            // off below while the firmware keeps running.
            Assert.False(TestEnv.Field<Thread>(board, "buzzTh").IsAlive);
            inputs.SetValue(4, false);
            Assert.True(Logged("Buzzer off", 2));
            inputs.SetValue(4, true);
            Assert.True(Logged("Buzzer on", 3));
            board.StopLibrary();
            // Stopping the library leaves no sound thread either.
            Assert.False(TestEnv.Field<Thread>(board, "buzzTh").IsAlive);
            FWCalls.RtcuStop();
            // Stopping the firmware turns the buzzer off for a third time.
            Assert.True(Logged("Buzzer off", 3));
            Assert.True(TestEnv.WaitFor(() => !run.IsAlive));
        }

        [Fact]
        public void IntrusionReachesTheDeviceAndIsAWakeSource()
        {
            var loader = new BoardLib.LibLoader();
            Load<BoardLib.BoardLib>(loader);
            // Instance 1 of the same loader is the intrusion library, which adds intrusion to the
            // wake sources.
            BoardLib.Intrusion intrusion = Load<BoardLib.Intrusion>(loader, 1);
            Assert.True(manager.AvailableWakeSources.HasFlag(WakeSources.PM_INTRUSION));
            Control<CheckBox>(intrusion, "detected").Checked = true;
            Assert.True(Logged("Intrusion detected"));
            manager.OnEmuSetRunning(true);
            // Starting the run sends the current state again, so "detected" is logged twice.
            Assert.True(Logged("Intrusion detected", 2));
            Control<CheckBox>(intrusion, "detected").Checked = false;
            Assert.True(Logged("Intrusion cleared"));
        }

        [Fact]
        public void BoardLoaderGivesTheLibrariesOfTheConfigBitsInOrder()
        {
            var loader = new BoardLib.LibLoader();
            // Config 0x05 sets bits 0 and 2, giving the board library at index 0, the intrusion
            // library at index 1, and nothing at index 2.
            Assert.IsType<BoardLib.BoardLib>(loader.GetInstance(0x05, 0));
            Assert.IsType<BoardLib.Intrusion>(loader.GetInstance(0x05, 1));
            Assert.Null(loader.GetInstance(0x05, 2));
            // With only bit 2 set, the intrusion library moves to index 0.
            Assert.IsType<BoardLib.Intrusion>(loader.GetInstance(0x04, 0));
            Assert.IsType<BoardLib.BoardLib>(loader.GetInstance(0x07, 0));
            // 0x07 gives only the board library, with nothing at index 1.
            Assert.Null(loader.GetInstance(0x07, 1));
        }
    }
}
