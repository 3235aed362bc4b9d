/*
 * Runs the serial port libraries (virtual terminal, MDT display and PC port) and the debug
 * messages library against the firmware library and a host LibraryManager. Load creates each
 * instance with config 0x1F and adds an active settings entry for it to the manager's AppSettings.
 * Start runs every loaded library, registers the firmware callbacks, and then starts the firmware
 * on its own thread. Stop and Dispose end a run in the host's order. The device's exit codes are
 * collected by the terminate callback into a static list that the tests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Simulator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The serial port libraries (terminal, MDT, PC port) and the debug messages, joined to the
    /// firmware stand-in and the host's LibraryManager as the program joins them.
    /// </summary>
    public class SerialTests : IDisposable
    {
        /// <summary>
        /// Static, because the static terminate callback adds to it; a test that reads it must
        /// clear it first.
        /// </summary>
        private static readonly List<short> exitCodes = new List<short>();
        // Static, so the firmware may keep the pointers for the whole run of the tests.
        private static readonly FWCalls.tfault_handler onFault = (id, tid, file, line, msg) => { };
        private static readonly FWCalls.tapplication_name_handler onName = (name, version) => { };
        private static readonly FWCalls.t_term_handler onTerminate = code => exitCodes.Add(code);

        private readonly LibraryManager manager = new LibraryManager();
        private readonly List<GuiLib> libs = new List<GuiLib>();
        /// <summary>
        /// Null whenever the firmware is not running, so Dispose stops it only if a test left it
        /// running.
        /// </summary>
        private Thread firmware;

        public SerialTests()
        {
            TestEnv.Init();
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            FWCalls.Init();
            // Load adds each library to these settings, so they must exist before any library is
            // loaded.
            manager.AppSettings = new Settings();
        }

        public void Dispose()
        {
            if (firmware != null) Stop();
            foreach (GuiLib lib in libs) lib.StopLibrary();
            FWCalls.Clear();
            Common.UnloadSingleLib();
        }

        /// <summary>
        /// Loads instance idx of a library as the host does, with its settings entry active.
        /// </summary>
        private GuiLib Load(ILibLoader loader, int idx, Dictionary<string, string> config = null)
        {
            // Every instance gets config 0x1F; idx chooses which port the instance serves.
            GuiLib lib = loader.GetInstance(0x1F, idx);
            // The entry takes its bus and name from the library, which are the keys later used by
            // GetSetting and EnableInstance, for example "port1" and "realser".
            var settings = new Library { bus = lib.Bus, name = lib.LibName, active = true };
            // A null config gives an entry with no settings.
            foreach (var kv in config ?? new Dictionary<string, string>()) settings.config[kv.Key] = kv.Value;
            manager.AppSettings.AddLibrary(settings);
            lib.InitLibrary(0x1F, settings.config, manager);
            libs.Add(lib);
            return lib;
        }

        private static T Form<T>(GuiLib lib, string field = "guiForm")
        {
            // Reads a private form field of GuiLibBase, "guiForm" by default or "configForm" for
            // the settings dialog; a missing field throws.
            return (T)typeof(GuiLibBase).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lib);
        }

        private void Start()
        {
            // The libraries run before the firmware starts.
            foreach (GuiLib lib in libs) lib.run_library();
            FWCalls.RegisterCb(onFault, onName, onTerminate);
            firmware = new Thread(() => FWCalls.RtcuStart());
            firmware.Start();
        }

        /// <summary>
        /// Stops as the host does: libraries hear of it first, the library event comes last.
        /// </summary>
        private void Stop()
        {
            manager.OnEmuSetRunning(false);
            FWCalls.RtcuStop();
            // The test fails if the firmware thread has not ended within the wait.
            Assert.True(TestEnv.WaitFor(() => !firmware.IsAlive));
            firmware = null;
            manager.OnLibraryEvent(LibraryEvents.EV_STOP, 0);
        }

        [Fact]
        public void TerminalShowsTheOpenedPortAndTheDeviceSendsTypedTextBack()
        {
            var form = Form<virtSer.SerForm>(Load(new virtSer.virtSer.LibLoader(), 0));
            form.Show();
            Start();
            manager.OnEmuSetRunning(true);
            // Port 0 opens at 115200 baud, 8N1, and the label also shows "system".
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<Label>(form, "portLabel").Text == "Open: 115200 baud, 8N1, system"));
            var received = TestEnv.Field<TextBox>(form, "received");
            TestEnv.Field<TextBox>(form, "sendText").Text = "hello";
            TestEnv.Field<Button>(form, "sendButton").PerformClick();
            // The device first writes "Port 0 ready", then echoes each line it receives.
            Assert.True(TestEnv.WaitFor(() => received.Text == "Port 0 ready\r\nhello\r\n"));

            TestEnv.Field<NumericUpDown>(form, "period").Value = 100;
            TestEnv.Field<CheckBox>(form, "autoCheck").Checked = true;
            // With a 100 ms period, automatic sending repeats "hello" until three more echoes have
            // arrived.
            Assert.True(TestEnv.WaitFor(() => received.Text.EndsWith("hello\r\nhello\r\nhello\r\n")));
            Stop();
            // Stopping closes the port and turns off the automatic sending timer.
            Assert.False(form.IsOpen);
            Assert.False(TestEnv.Field<System.Windows.Forms.Timer>(form, "autoTimer").Enabled);
        }

        [Fact]
        public void OnPort1TheDeviceSetsRtsAndDtrAfterCtsAndDsr()
        {
            var loader = new virtSer.virtSer.LibLoader();
            Load(loader, 0);
            var form = Form<virtSer.SerForm>(Load(loader, 1));
            form.Show();
            // Only the port 1 terminal shows the line controls.
            Assert.True(TestEnv.Field<GroupBox>(form, "linesBox").Visible);
            Start();
            Assert.True(TestEnv.WaitFor(() => form.IsOpen));
            TestEnv.Field<CheckBox>(form, "cts").Checked = true;
            var rts = TestEnv.Field<CheckBox>(form, "rts");
            var dtr = TestEnv.Field<CheckBox>(form, "dtr");
            // After CTS comes on, the device raises RTS but not yet DTR.
            Assert.True(TestEnv.WaitFor(() => rts.Checked));
            Assert.False(dtr.Checked);
            TestEnv.Field<CheckBox>(form, "dsr").Checked = true;
            TestEnv.Field<CheckBox>(form, "cts").Checked = false;
            // With DSR on and CTS off, the device raises DTR and drops RTS.
            Assert.True(TestEnv.WaitFor(() => dtr.Checked && !rts.Checked));
        }

        [Fact]
        public void WithHandshakeTheTerminalSendsOnlyWhileTheDeviceHoldsRts()
        {
            var form = new virtSer.SerForm();
            // Nothing can be sent until a port is open.
            Assert.False(form.CanSend);
            form.OpenPort(9600, 7, 1, 2, 1, 0);
            Assert.True(form.CanSend);
            // These arguments open the port at 9600 baud, shown as 7E2 on RS485.
            Assert.Equal("Open: 9600 baud, 7E2, RS485", TestEnv.Field<Label>(form, "portLabel").Text);
            form.SetReg(VComCommon.SerCalls.PortRegConsts.VCOM_REG_HANDSHAKE, 1);
            // With handshake on, sending waits until the device sets RTS.
            Assert.False(form.CanSend);
            form.SetReg(VComCommon.SerCalls.PortRegConsts.VCOM_REG_UART_RTS, 1);
            Assert.True(form.CanSend);
            // A register the form does not handle reads as 0.
            Assert.Equal(0, form.GetReg(200));
            form.ClosePort();
            Assert.False(form.CanSend);
            form.Dispose();
        }

        [Fact]
        public void ALineSentToTheDeviceEndsTheProgramOnExit()
        {
            var form = Form<virtSer.SerForm>(Load(new virtSer.virtSer.LibLoader(), 0));
            form.Show();
            exitCodes.Clear();
            Start();
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<Button>(form, "sendButton").Enabled));
            var send = TestEnv.Field<TextBox>(form, "sendText");
            var lineEnd = TestEnv.Field<CheckBox>(form, "lineEnd");
            // "exi" goes out without a line end and "t 3" with one, so the device receives the
            // single line "exit 3" and terminates with code 3.
            lineEnd.Checked = false;
            send.Text = "exi";
            TestEnv.Field<Button>(form, "sendButton").PerformClick();
            lineEnd.Checked = true;
            send.Text = "t 3";
            TestEnv.Field<Button>(form, "sendButton").PerformClick();
            Assert.True(TestEnv.WaitFor(() => exitCodes.Count > 0));
            Assert.Equal(new short[] { 3 }, exitCodes);
        }

        [Fact]
        public void MdtShowsWhatTheDeviceSendsAndSendsEntriesWithDollar()
        {
            var form = Form<virtMdt.mdtForm>(Load(new virtMdt.virtMdt.LibLoader(), 0));
            var lines = TestEnv.Field<List<string>>(TestEnv.Field<NavGui.Gui.MDTPanel>(form, "mdtPanel"), "lines");
            Start();
            Assert.True(TestEnv.WaitFor(() => lines.Contains("Port 0 ready")));
            // The entry comes back in the panel's lines with a leading "$".
            TestEnv.Call(form, "mdtPanel_SendString", "menu 1");
            Assert.True(TestEnv.WaitFor(() => lines.Contains("$menu 1")));
        }

        [Fact]
        public void MdtOnPort1IsPoweredWhileTheDeviceHoldsRtsLow()
        {
            var loader = new virtMdt.virtMdt.LibLoader();
            Load(loader, 0);
            var form = Form<virtMdt.mdtForm>(Load(loader, 1));
            var panel = TestEnv.Field<NavGui.Gui.MDTPanel>(form, "mdtPanel");
            var lines = TestEnv.Field<List<string>>(panel, "lines");
            // The MDT starts unpowered and gets power once the device is ready on port 1.
            Assert.False(form.MdtPower);
            Start();
            Assert.True(TestEnv.WaitFor(() => lines.Contains("Port 1 ready")));
            Assert.True(form.MdtPower);
            Assert.False(panel.Standby);
            Stop();
            // After the run stops, the panel is emptied, goes to standby, and loses power.
            Assert.True(TestEnv.WaitFor(() => lines.Count == 0 && panel.Standby));
            Assert.False(form.MdtPower);
        }

        [Fact]
        public void PcPortWarnsWhenUnsetAndRefusesAPortAnotherBusUses()
        {
            var loader = new realSer.LibLoader();
            GuiLib port0 = Load(loader, 0);
            GuiLib port1 = Load(loader, 1, new Dictionary<string, string> { { "realPort", "/dev/ttyS9" } });
            GuiLib port2 = Load(loader, 2, new Dictionary<string, string> { { "realPort", "/dev/ttyS9" } });
            string error, warning;
            Assert.True(port0.CheckConfig(out error, out warning));
            // A port with no real port set still passes the check, but with a warning.
            Assert.Equal("Serial port 0 is not set", warning);
            Assert.False(port2.CheckConfig(out error, out warning));
            // Port 2 asks for the same real port as port 1, which is still active, so it is
            // refused.
            Assert.StartsWith("Real port /dev/ttyS9 is already used by serial port 1.", error);

            // Once port 1 is disabled, the same real port is free, and the check passes with
            // neither an error nor a warning.
            manager.EnableInstance("port1", "realser", false);
            Assert.True(port2.CheckConfig(out error, out warning));
            Assert.Null(error);
            Assert.Null(warning);
        }

        [Fact]
        public void ARefusedPortNameKeepsTheConfigurationOpenAndUnsaved()
        {
            var loader = new realSer.LibLoader();
            Load(loader, 0, new Dictionary<string, string> { { "realPort", "/dev/ttyS9" } });
            GuiLib port1 = Load(loader, 1);
            var config = Form<Form>(port1, "configForm");
            // ShowConfig is given IntPtr.Zero as the owner; the dialog becomes visible
            // asynchronously.
            Assert.True(port1.ShowConfig(IntPtr.Zero));
            Assert.True(TestEnv.WaitFor(() => config.Visible));
            Application.DoEvents();
            TestEnv.Call(config, "set_RealPort", "/dev/ttyS9");
            // The refusal shows a message box; it is closed as soon as it is up.
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Change Port").ToArray()) box.Close();
            };
            closer.Start();
            // Port 0 already uses ttyS9, so closing is refused: the dialog stays open and nothing
            // is saved.
            Assert.False(port1.CloseConfig(true));
            closer.Stop();
            Assert.True(config.Visible);
            Assert.Null(manager.GetSetting("port1", "realser", "realPort"));

            TestEnv.Call(config, "set_RealPort", "/dev/ttyS8");
            Assert.True(port1.CloseConfig(true));
            Assert.False(config.Visible);
            // A free port is accepted, closes the dialog, and is stored in the settings.
            Assert.Equal("/dev/ttyS8", manager.GetSetting("port1", "realser", "realPort"));
        }

        [Fact]
        public void APcPortThatFailsToOpenIsReportedAndNotUsed()
        {
            Load(new realSer.LibLoader(), 0, new Dictionary<string, string> { { "realPort", "/dev/no-such-port" } });
            var debug = new WrapMiscDLL.WrapMisc();
            debug.InitLibrary(0, null, manager);
            libs.Add(debug);
            var list = Form<Form>(debug).Controls.Find("stringList1", true).OfType<WrapMiscDLL.StringList>().First();
            Start();
            // The failed open shows in the debug list as a line ending "Serial port 0: open failed
            // (7)".
            Assert.True(TestEnv.WaitFor(() => list.GetAllData().Any(l => l.EndsWith("Serial port 0: open failed (7)"))));
        }

        [Fact]
        public void DebugMessagesShowEachEventWithItsTimeAndCopyTheSelection()
        {
            var debug = new WrapMiscDLL.WrapMisc();
            // The debug library returns itself as its instance.
            Assert.Same(debug, debug.GetInstance(0, 0));
            debug.InitLibrary(0, null, manager);
            libs.Add(debug);
            var form = Form<Form>(debug);
            var list = form.Controls.Find("stringList1", true).OfType<WrapMiscDLL.StringList>().First();
            Start();
            Assert.True(TestEnv.WaitFor(() => list.Count() > 0));
            string first = list.Get(0);
            Assert.EndsWith(" -> Boot, serial 000000000", first);
            // Each line starts with its time, followed by " -> ". The first line's time must parse
            // and lie within one minute of now.
            Assert.True(DateTime.TryParse(first.Substring(0, first.IndexOf(" -> ")), out DateTime time));
            Assert.True(Math.Abs((DateTime.Now - time).TotalMinutes) < 1);

            TestEnv.Call(form, "stringList1_KeyUp", list, new KeyEventArgs(Keys.Control | Keys.A));
            TestEnv.Call(form, "stringList1_KeyUp", list, new KeyEventArgs(Keys.Control | Keys.C));
            // Ctrl+A selects all lines, and Ctrl+C copies them joined with CRLF.
            Assert.Equal(string.Join("\r\n", list.GetAllData()), Clipboard.GetText());
            Clipboard.SetText("kept");
            TestEnv.Call(form, "stringList1_KeyUp", list, new KeyEventArgs(Keys.C));
            // C without Ctrl leaves the clipboard as it was.
            Assert.Equal("kept", Clipboard.GetText());
        }

        [Fact]
        public void DebugListKeepsItsSelectionOnAClickBelowTheLastLineCopiesNothingWhenEmptyAndWheelsToTheLastLine()
        {
            var debug = new WrapMiscDLL.WrapMisc();
            debug.InitLibrary(0, null, manager);
            libs.Add(debug);
            var form = Form<Form>(debug);
            var list = form.Controls.Find("stringList1", true).OfType<WrapMiscDLL.StringList>().First();
            form.Show();
            // Copying from the empty list must complete without error.
            TestEnv.Call(form, "stringList1_KeyUp", list, new KeyEventArgs(Keys.Control | Keys.C));
            list.Add("a");
            list.Add("b");
            list.SelectedIndex = 0;
            // When not scrolled, the two lines take up y 0 to 2 × itemHeight, so y = 2 ×
            // itemHeight + 2 lies below the last line.
            var click = new MouseEventArgs(MouseButtons.Left, 1, 10, TestEnv.Field<int>(list, "itemHeight") * 2 + 2, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { click });
            Assert.Equal(0, list.SelectedIndex);
            Assert.Equal(new[] { "a" }, list.GetSelectedData());

            // The wheel scrolls down to the last line.
            for (int i = 2; i < 50; i++) list.Add("line " + i);
            Assert.False(list.IdxVisible(49));
            // A delta of -120 × 50 is 50 wheel notches down, which scrolls to the last line.
            var wheel = new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120 * 50);
            typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { wheel });
            Assert.True(list.IdxVisible(49));
        }

        [Fact]
        public void MdtLeavesStandbyWhenPoweredOnAgain()
        {
            var form = Form<virtMdt.mdtForm>(Load(new virtMdt.virtMdt.LibLoader(), 1));
            var panel = TestEnv.Field<NavGui.Gui.MDTPanel>(form, "mdtPanel");
            // Turning power off and then on again must take the panel out of standby.
            form.MdtPower = false;
            form.MdtPower = true;
            Assert.False(panel.Standby);
        }
    }
}
