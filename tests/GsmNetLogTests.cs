/*
 * Exercises the GSM, network and data logger libraries with their forms, each test building the
 * libraries it needs on one LibraryManager. The constructor loads the firmware library and
 * registers print with its registerGUI export, so the device's debug lines land in log, which
 * Logged polls. Tests that need the firmware start its loop on a separate thread; others call the
 * library's private handlers directly. Dispose undoes the setup: the firmware is joined, tracked
 * libraries are stopped, print is unregistered, IO is stopped and the library is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GSMLib;
using Simulator;
using Xunit;
using static Tests.TestEnv;

namespace Tests
{
    /// <summary>
    /// The GSM, network and data logger windows against the firmware stand-in, which runs its loop
    /// on a thread of the test; the device's debug messages are collected to see what it got.
    /// </summary>
    public class GsmNetLogTests : IDisposable
    {
        /// <summary>
        /// Matches the native callback: a C string message plus two ints, called with the cdecl
        /// convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PrintHandler([MarshalAs(UnmanagedType.LPStr)] string msg, int len, int linsec);
        /// <summary>
        /// The registerGUI export takes such a callback; Dispose passes null to it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void RegisterGUI(PrintHandler handler);

        /// <summary>
        /// The IO window: digital inputs the test sets.
        /// </summary>
        class Inputs : IOCore.IIOView
        {
            /// <summary>
            /// Five digital inputs, ids 0 to 4, that the tests switch so the data logger records
            /// changes.
            /// </summary>
            public bool[] din = new bool[5];
            /// <summary>
            /// Only digital inputs read from din; any other type reports off without touching the
            /// array.
            /// </summary>
            public bool GetIO(IO_TYPES type, int id) { return type == IO_TYPES.TYPE_DIN && din[id]; }
            /// <summary>
            /// Writes are accepted but not stored, so outputs and analog values stay unchanged.
            /// </summary>
            public bool SetIO(IO_TYPES type, int id, byte value) { return true; }
            public uint GetAnalog(IO_TYPES type, int id) { return 0; }
            public void SetAnalog(IO_TYPES type, int id, uint val) { }
            public void SetIONames(Dictionary<int, List<IODevice.IOName>> names) { }
            public void SetDevices(IODevice[] devices) { }
            public void SetAnalogInResolution(int res) { }
            public void ClearOutput() { }
        }

        readonly LibraryManager manager = new LibraryManager();
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Held in a field for the whole test: the native side keeps only a function pointer, and a
        /// delegate with no managed reference could be collected while the firmware still calls it.
        /// </summary>
        readonly PrintHandler print;
        Thread firmware;
        // Stopped at the end of each test, as the host stops its libraries: a library left
        // running keeps its timers calling into the unloaded firmware.
        readonly List<GuiLibBase> libs = new List<GuiLibBase>();

        /// <summary>
        /// Registers a library so Dispose calls StopLibrary on it, and returns it so construction
        /// and tracking fit in one expression.
        /// </summary>
        T Track<T>(T lib) where T : GuiLibBase
        {
            libs.Add(lib);
            return lib;
        }

        public GsmNetLogTests()
        {
            Init();
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            FWCalls.Init();
            Common.SetMPKLib(true);
            // The firmware thread calls this while the test reads log, so both sides lock the
            // list.
            print = (msg, len, linsec) => { lock (log) log.Add(msg); };
            Common.FindFunction<RegisterGUI>("registerGUI")(print);
        }

        public void Dispose()
        {
            // firmware is null in tests that never start the loop. RtcuStop ends the loop and Join
            // waits, with no timeout, before the libraries are stopped.
            if (firmware != null)
            {
                FWCalls.RtcuStop();
                firmware.Join();
            }
            foreach (GuiLibBase lib in libs) lib.StopLibrary();
            // print is unregistered before the library is unloaded, and the shared IOCore instance
            // has its IO stopped for the next test.
            Common.FindFunction<RegisterGUI>("registerGUI")(null);
            IOCore.Instance.StopIO();
            Common.SetMPKLib(false);
            FWCalls.Clear();
            Common.UnloadSingleLib();
        }

        void StartFirmware()
        {
            // RtcuStart blocks for as long as the firmware runs, so it gets its own thread, which
            // Dispose stops and joins.
            firmware = new Thread(() => FWCalls.RtcuStart());
            firmware.Start();
        }

        bool Logged(string line)
        {
            // Contains compares whole entries, so the text must equal a full debug line, not part
            // of one.
            return WaitFor(() => { lock (log) return log.Contains(line); });
        }

        GSM RunGsm(Dictionary<string, string> settings, out GSMForm form)
        {
            GSM gsm = Track(new GSM());
            gsm.InitLibrary(0x0E, settings, manager);
            gsm.run_library();
            form = Field<GSMForm>(gsm, "form");
            StartFirmware();
            // form is an out parameter, which a lambda cannot capture, so it is copied to f for
            // the wait below.
            GSMForm f = form;
            // The form is ready once the firmware has powered the modem on.
            Assert.True(WaitFor(() => Field<Label>(f, "powerLabel").Text == "Modem on"));
            return gsm;
        }

        [Fact]
        public void GsmSmsWaitsForTheSimThenComesBackAndACallIsAnsweredWithDtmf()
        {
            var settings = new Dictionary<string, string>();
            GSMForm form;
            GSM gsm = RunGsm(settings, out form);
            Label pending = Field<Label>(form, "pendingLabel");
            ListBox received = Field<ListBox>(form, "receivedList");

            // With no SIM present the message stays queued, and the window shows one pending.
            gsm.SendSMS("+4511", "hello");
            Assert.True(WaitFor(() => pending.Text == "Pending: 1"));
            Field<TextBox[]>(form, "iccidBox")[0].Text = "8945001234567890123";
            Field<TextBox[]>(form, "imsiBox")[0].Text = "238011234567890";
            // Ticking SIM 1 as present after typing its ICCID and IMSI makes the firmware log the
            // SIM and then deliver the queued message, leaving nothing pending.
            Field<CheckBox[]>(form, "simPresent")[0].Checked = true;
            Assert.True(Logged("SIM 1: ICCID 001234567890123, IMSI 238011234567890"));
            Assert.True(WaitFor(() => received.Items.Count == 1 && pending.Text == "Pending: 0"));
            GSM.SMSMessage sms = (GSM.SMSMessage)received.Items[0];
            Assert.Equal("+4511", sms.number);
            Assert.Equal("hello", sms.message);
            // The library writes into the settings dictionary it was given, so the caller sees the
            // SIM flag and the ICCID exactly as typed.
            Assert.Equal("True", settings["SIM0_present"]);
            Assert.Equal("8945001234567890123", settings["ICCID0"]);

            // MakeCall returns 0 when the call is placed; the firmware logs the ring and answers,
            // which puts the window in call.
            Assert.Equal(0, gsm.MakeCall("+4522"));
            Assert.True(Logged("Call from +4522 ringing"));
            Assert.True(WaitFor(() => Field<Label>(form, "callLabel").Text == "In call"));
            gsm.SendDTMF('7');
            Assert.True(WaitFor(() => Field<Label>(form, "dtmfLabel").Text == "7"));
            // Hanging up from this side is logged by the firmware as ended by the caller, and the
            // label goes back to No call.
            Assert.Equal(0, gsm.Hangup());
            Assert.True(Logged("Call ended by the caller"));
            Assert.Equal("No call", Field<Label>(form, "callLabel").Text);
        }

        [Fact]
        public void GsmShowsThePresentSimInUseOnceTheFirmwareRuns()
        {
            GSMForm form;
            // Only the settings mark SIM 1 as present; the label changes once the manager reports
            // the emulator running.
            RunGsm(new Dictionary<string, string> { { "SIM0_present", "True" } }, out form);
            manager.OnEmuSetRunning(true);
            Assert.True(WaitFor(() => Field<Label>(form, "simLabel").Text == "SIM 1 in use"));
        }

        [Fact]
        public void GsmPduComesBackAsPduAndLongTextIsCutTo160Bytes()
        {
            GSMForm form;
            GSM gsm = RunGsm(new Dictionary<string, string>(), out form);
            ListBox received = Field<ListBox>(form, "receivedList");
            Field<CheckBox[]>(form, "simPresent")[0].Checked = true;

            // The PDU arrives as its own message type with bytes and length unchanged, ahead of
            // the SMS sent after it.
            gsm.SendPDU("+4511", new byte[] { 0x01, 0xAB, 0x00, 0x7F }, 4);
            gsm.SendSMS("+4511", new string('x', 200));
            Assert.True(WaitFor(() => received.Items.Count == 2));
            GSM.PDUMessage pdu = (GSM.PDUMessage)received.Items[0];
            Assert.Equal(new byte[] { 0x01, 0xAB, 0x00, 0x7F }, pdu.data);
            Assert.Equal(4, pdu.len);
            // A 200-character text is delivered cut to its first 160 characters.
            Assert.Equal(new string('x', 160), ((GSM.SMSMessage)received.Items[1]).message);
        }

        [Fact]
        public void GsmCallsFollowTheCallState()
        {
            // There is no run_library and no firmware here: the private gsmPower and IncomingCall
            // handlers are called directly to walk through the call states.
            GSM gsm = Track(new GSM());
            gsm.InitLibrary(0x0E, new Dictionary<string, string>(), manager);
            GSMForm form = Field<GSMForm>(gsm, "form");
            // Both calls return -1 while the modem is off.
            Assert.Equal(-1, gsm.MakeCall("+4522"));
            Assert.Equal(-1, gsm.Hangup());

            Call(gsm, "gsmPower", (byte)1);
            Call(gsm, "IncomingCall", "+4533", (byte)0);
            Assert.Equal("Ringing: +4533", Field<Label>(form, "callLabel").Text);
            Assert.Equal("Answer", Field<Button>(form, "callButton").Text);
            // A second incoming call while one is ringing is ignored, and the label still shows
            // the first.
            Call(gsm, "IncomingCall", "+4544", (byte)0);
            Assert.Equal("Ringing: +4533", Field<Label>(form, "callLabel").Text);
            // MakeCall on a ringing call answers it and returns 0. After one hang-up no call is
            // left, so a second hang-up returns -1.
            Assert.Equal(0, gsm.MakeCall("+4522"));
            Assert.Equal("In call", Field<Label>(form, "callLabel").Text);
            Assert.Equal(0, gsm.Hangup());
            Assert.Equal(-1, gsm.Hangup());

            // Once the modem is powered off, placing a call fails again.
            Call(gsm, "gsmPower", (byte)0);
            Assert.Equal(-1, gsm.MakeCall("+4522"));
        }

        [Fact]
        public void GsmAutoSendRepeatsOnlyWhileTheFirmwareRuns()
        {
            GSM gsm = Track(new GSM());
            gsm.InitLibrary(0x0E, new Dictionary<string, string>(), manager);
            GSMForm form = Field<GSMForm>(gsm, "form");
            Label pending = Field<Label>(form, "pendingLabel");
            Field<TextBox>(form, "messageBox").Text = "ping";
            // Auto send every second is set up before run_library, and nothing is queued within
            // 1.5 s while the library is not running.
            Field<NumericUpDown>(form, "autoSeconds").Value = 1;
            Field<CheckBox>(form, "autoCheck").Checked = true;
            Assert.False(WaitFor(() => pending.Text == "Pending: 1", 1500));

            gsm.run_library();
            // After run_library one message is queued; once the manager reports the emulator
            // stopped, no second one arrives within 1.5 s.
            Assert.True(WaitFor(() => pending.Text == "Pending: 1"));
            manager.OnEmuSetRunning(false);
            Assert.False(WaitFor(() => pending.Text == "Pending: 2", 1500));
        }

        [Fact]
        public void GsmSettingsComeBackAfterARestart()
        {
            var settings = new Dictionary<string, string>();
            GSM gsm = Track(new GSM());
            gsm.InitLibrary(0x0E, settings, manager);
            GSMForm form = Field<GSMForm>(gsm, "form");
            // Caller id, number, ICCID and present flag are set for the SIM at index 1 before the
            // library is stopped. A new instance given the same dictionary must restore them, with
            // index 0 left unticked.
            Field<TextBox>(form, "callerIdBox").Text = "+4522";
            Field<TextBox>(form, "numberBox").Text = "+4511";
            Field<TextBox[]>(form, "iccidBox")[1].Text = "8945";
            Field<CheckBox[]>(form, "simPresent")[1].Checked = true;
            gsm.StopLibrary();

            gsm = Track(new GSM());
            gsm.InitLibrary(0x0E, settings, manager);
            form = Field<GSMForm>(gsm, "form");
            Assert.Equal("+4522", Field<TextBox>(form, "callerIdBox").Text);
            Assert.Equal("+4511", Field<TextBox>(form, "numberBox").Text);
            Assert.Equal("8945", (string)Call(form, "GetICCID", 1));
            Assert.True(Field<CheckBox[]>(form, "simPresent")[1].Checked);
            Assert.False(Field<CheckBox[]>(form, "simPresent")[0].Checked);
        }

        [Fact]
        public void NetworkGatewayIsWrittenAndReadBackAndTheCableReachesTheDevice()
        {
            Network.Network net = Track(new Network.Network());
            net.InitLibrary(0, new Dictionary<string, string>(), manager);
            Network.NetworkForm form = Field<Network.NetworkForm>(net, "form");
            GroupBox gateway = Field<GroupBox>(form, "gwGroup");
            // The gateway group stays disabled until the manager reports the emulator running, and
            // the port shows 5001 before anything is written.
            Assert.False(gateway.Enabled);
            StartFirmware();
            manager.OnEmuSetRunning(true);
            Assert.True(gateway.Enabled);
            Assert.Equal(5001, Field<NumericUpDown>(form, "portBox").Value);

            Field<TextBox>(form, "addrBox").Text = "gw.example.org";
            Field<NumericUpDown>(form, "portBox").Value = 6000;
            Field<TextBox>(form, "cryptBox").Text = "00112233445566778899AABBCCDDEEFF";
            // A key of 32 hex digits is accepted and a key of four digits is refused; the
            // read-back below shows the refused write left the first key in place.
            Call(form, "WriteParams");
            Assert.Equal("Written to the device", Field<Label>(form, "status").Text);
            Field<TextBox>(form, "cryptBox").Text = "0011";
            Call(form, "WriteParams");
            Assert.StartsWith("Refused", Field<Label>(form, "status").Text);

            bool enabled;
            ushort port, conn, send, timeout, alive;
            string addr, key;
            byte[] crypt;
            // GetGWParams returns true and hands back the gateway fields through out parameters,
            // from which the address, port and key are compared.
            Assert.True(net.GetGWParams(out enabled, out port, out conn, out send, out timeout, out alive, out addr, out key, out crypt));
            Assert.Equal("gw.example.org", addr);
            Assert.Equal(6000, port);
            Assert.Equal("00112233445566778899AABBCCDDEEFF", Common.ToHex(crypt, -1));

            // The cable is connected once the emulator runs, and unticking ethCheck sends the
            // disconnect to the device.
            Assert.True(Logged("Ethernet cable connected"));
            Field<CheckBox>(form, "ethCheck").Checked = false;
            Assert.True(Logged("Ethernet cable disconnected"));
            manager.OnEmuSetRunning(false);
            Assert.False(gateway.Enabled);
        }

        [Fact]
        public void DataLogRecordsInputChangesAndFetchesThemByTagAndTime()
        {
            Inputs inputs = new Inputs();
            // IOCore reads inputs from the Inputs view, so changing din is what the firmware sees
            // as an input change.
            IOCore.Instance.InitIO(manager);
            IOCore.Instance.SetIOView(inputs);
            IOCore.Instance.RunIO();
            DataLogger.DataLogger lib = Track(new DataLogger.DataLogger());
            lib.InitLibrary(0, new Dictionary<string, string>(), manager);
            DataLogger.DataForm form = Field<DataLogger.DataForm>(lib, "form");
            // Fetching stays disabled until the firmware runs.
            Assert.False(Field<Button>(form, "fetchButton").Enabled);
            StartFirmware();
            // ClearLog is retried until the firmware accepts it, which empties the log before
            // records are counted.
            Assert.True(WaitFor(() => lib.ClearLog()));
            manager.OnEmuSetRunning(true);

            // Each change adds one record, logged with the 1-based input number: din index 0 is
            // input 1 and index 2 is input 3.
            inputs.din[0] = true;
            Assert.True(Logged("Data log: input 1 on, 1 records"));
            inputs.din[2] = true;
            Assert.True(Logged("Data log: input 3 on, 2 records"));
            inputs.din[0] = false;
            Assert.True(Logged("Data log: input 1 off, 3 records"));
            Assert.True(WaitFor(() => Field<Label>(form, "countLabel").Text == "Records: 3 of 1000"));

            // Tag 1 matches the two changes of input 1, newest first. Its off record still has
            // input 3 on, giving 0,0,1,0,0, and its on record has only input 1 on, giving
            // 1,0,0,0,0.
            Field<CheckBox>(form, "tagCheck").Checked = true;
            Field<NumericUpDown>(form, "tagBox").Value = 1;
            Call(form, "Fetch");
            DataGridView grid = Field<DataGridView>(form, "grid");
            Assert.True(WaitFor(() => grid.Rows.Count == 2));
            var byTag = (DataLogger.DataLogger.LogEntry[])grid.DataSource;
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, byTag[0].Data);
            Assert.Equal(new[] { 1, 0, 0, 0, 0 }, byTag[1].Data);

            int cols;
            lib.CancelFetch();
            // Unfiltered, the fetch gives five data columns and tags 1, 3, 1 with the newest
            // first, so all[0] holds the newest date.
            var all = lib.FetchLog(false, 0, false, DateTime.MinValue, DateTime.MinValue, out cols);
            Assert.Equal(5, cols);
            Assert.Equal(new sbyte[] { 1, 3, 1 }, all.Select(e => e.Tag));
            DateTime newest = all[0].Date;
            // A record dated exactly newest falls in the range ending at newest, which returns all
            // three records, but not in the range starting at newest. A range one to two hours
            // back is empty.
            Assert.Equal(3, lib.FetchLog(false, 0, true, newest.AddSeconds(-5), newest, out cols).Length);
            Assert.Empty(lib.FetchLog(false, 0, true, newest, newest.AddSeconds(5), out cols));
            Assert.Empty(lib.FetchLog(false, 0, true, newest.AddHours(-2), newest.AddHours(-1), out cols));

            // A start later than the end is refused with a status message instead of a fetch.
            Field<CheckBox>(form, "timeCheck").Checked = true;
            Field<DateTimePicker>(form, "startPicker").Value = newest;
            Field<DateTimePicker>(form, "endPicker").Value = newest.AddSeconds(-1);
            Call(form, "Fetch");
            Label status = Field<Label>(form, "status");
            Assert.True(WaitFor(() => status.Text == "The start of the time range must be before its end"));

            // Clearing resets the count to 0 of 1000 and leaves nothing to fetch.
            Call(form, "Clear", false);
            Assert.Equal("Records: 0 of 1000", Field<Label>(form, "countLabel").Text);
            Assert.Empty(lib.FetchLog(false, 0, false, DateTime.MinValue, DateTime.MinValue, out cols));
        }

        [Fact]
        public void NetworkCableChangedWhileTheStateIsPushedReachesTheDevice()
        {
            Network.Network net = Track(new Network.Network());
            net.InitLibrary(0, new Dictionary<string, string>(), manager);
            StartFirmware();
            // Holding the worker's lock keeps it between pushing the state and waiting.
            object linkLock = Field<object>(net, "ethLinkLock");
            Monitor.Enter(linkLock);
            manager.OnEmuSetRunning(true);
            Assert.True(Logged("Ethernet cable connected"));
            // The link is set down while the worker is held. Once the lock is released the change
            // still reaches the device, so a change made between a push and the wait is not lost.
            net.SetEthLink(false);
            Monitor.Exit(linkLock);
            Assert.True(Logged("Ethernet cable disconnected"));
            manager.OnEmuSetRunning(false);
        }
    }
}
