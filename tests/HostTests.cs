/*
 * Checks host pieces that run without the firmware loop: the main, settings and about windows, the
 * Common helpers for native libraries, strings, hex and XML, IO device numbering, the command
 * server on loopback, and the library menu. The constructor clears the last device and project so
 * the main window starts empty. Tests that load the firmware library or add extension devices
 * unload or reset them before returning, because Common and IOCore.Instance keep that state across
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Simulator;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        public HostTests()
        {
            TestEnv.Init();
            // The last device and project are reset so the main window opens with no device
            // chosen.
            Simulator.Properties.Settings.Default.LastDevice = 0;
            Simulator.Properties.Settings.Default.LastProject = "";
        }

        [Fact]
        public void MainWindowStartsWithoutDeviceAndOpenNamesTheFileToRun()
        {
            using (var form = new SimulatorForm())
            {
                form.Show();
                // A fresh window shows no device: the title reads No device, the serial N/A, and
                // the stop button offers Start.
                Assert.True(TestEnv.WaitFor(() => form.Text == "No device"));
                Assert.Equal("N/A", TestEnv.Field<Label>(form, "serialNumber").Text);
                Assert.Equal("Start", TestEnv.Field<Button>(form, "stopButton").Text);
                Assert.Equal(4, TestEnv.Field<ControlLibrary.DIPSW>(form, "dipsw1").Count);

                // SetFile accepts the .VSX file and names it in the run button's tooltip; a .txt
                // file is refused.
                Assert.True((bool)TestEnv.Call(form, "SetFile", "/tmp/app.VSX"));
                var tip = TestEnv.Field<ToolTip>(form, "toolTip1");
                var run = TestEnv.Field<Button>(form, "restartButton");
                Assert.True(TestEnv.WaitFor(() => tip.GetToolTip(run) == "Load /tmp/app.VSX and run"));
                Assert.False((bool)TestEnv.Call(form, "SetFile", "/tmp/notes.txt"));

                // Close on a window opened with Show disposes it, and the exit code stays 0.
                form.Close();
                Assert.True(form.IsDisposed);
                Assert.Equal(0, Program.term_code);
            }
        }

        [Fact]
        public void SettingsWindowSavesThePortAndKeepsTheOtherSettings()
        {
            using (var s = new SettingsForm())
            {
                s.Show();
                TestEnv.Field<NumericUpDown>(s, "port").Value = 23456;
                // The OK button is found by its text among the form's direct controls.
                s.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                Assert.Equal(DialogResult.OK, s.DialogResult);
            }
            // Reload reads the saved settings back, which shows the port was stored and DevicePath
            // kept its value.
            Simulator.Properties.Settings.Default.Reload();
            Assert.Equal(23456, Simulator.Properties.Settings.Default.vprogPort);
            Assert.Equal("devices", Simulator.Properties.Settings.Default.DevicePath);
        }

        [Fact]
        public void AboutWindowShowsTheVersion()
        {
            using (var a = new AboutForm())
            {
                Assert.Contains(typeof(AboutForm).Assembly.GetName().Version.ToString(), a.Controls.OfType<Label>().First().Text);
            }
        }

        [Fact]
        public void FindFunctionGivesNullForAMissingExport()
        {
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            // An existing export gives a delegate and an unknown name gives null. Once the library
            // is unloaded even the known name gives null, and a library that cannot be loaded
            // makes SetSingleLib return false.
            Assert.NotNull(Common.FindFunction<FWCalls.DelegateDefs.rtcu_stop>("rtcu_stop"));
            Assert.Null(Common.FindFunction<FWCalls.DelegateDefs.rtcu_stop>("no_such_export"));
            Common.UnloadSingleLib();
            Assert.Null(Common.FindFunction<FWCalls.DelegateDefs.rtcu_stop>("rtcu_stop"));
            Assert.False(Common.SetSingleLib("libmissing.so"));
        }

        [Fact]
        public void StringsAndHexConvertAsTheNativeBuffersNeed()
        {
            // With a length of 2 only AB is copied, and a zero byte ends the buffer; with no
            // length, all of A is copied plus the zero.
            Assert.Equal(new byte[] { 0x41, 0x42, 0 }, Common.StringToArr("ABCD", Encoding.ASCII, 2));
            Assert.Equal(new byte[] { 0x41, 0 }, Common.StringToArr("A", Encoding.ASCII));
            // Reading stops at the first zero byte or at the length, whichever comes first: AB
            // from four bytes, and A when the length is 1.
            Assert.Equal("AB", Common.ArrToString(new byte[] { 0x41, 0x42, 0, 0x43 }, Encoding.ASCII, 4));
            Assert.Equal("A", Common.ArrToString(new byte[] { 0x41, 0x42 }, Encoding.ASCII, 1));
            // ToHex turns only the first two bytes into upper-case digits; HexToBytes accepts
            // lower case and a space between pairs.
            Assert.Equal("01AB", Common.ToHex(new byte[] { 1, 0xAB, 2 }, 2));
            Assert.Equal(new byte[] { 1, 0xAB }, Common.HexToBytes("01 ab"));
            // A backslash path is resolved under the binaries folder with the platform's
            // separators.
            Assert.Equal(Path.Combine(TestEnv.Bin, "res", "beep.wav"), Common.GetBasePath(@"res\beep.wav"));
        }

        [Fact]
        public void LoadDataGivesNullForAMissingOrBrokenFile()
        {
            string file = Path.Combine(TestEnv.Home, "broken.xml");
            File.WriteAllText(file, "<Device><Serial>x</Serial>");
            // An unclosed element and a missing file both yield null rather than an exception.
            Assert.Null(Common.LoadData<Simulator.data.Device>(file));
            Assert.Null(Common.LoadData<Simulator.data.Device>(file + ".missing"));
        }

        [Fact]
        public void ExtensionDevicesGetTheGlobalIdsAfterTheOnboardOnes()
        {
            Assert.True(Common.SetSingleLib("libfirmware.so"));
            IOCore.Instance.InitIO(null);
            IODevice onboard = IOCore.Instance.GetOnboard();
            // The onboard device has four DIP switches, the same as its switch count.
            Assert.Equal(4, onboard.DipCount);
            Assert.Equal(onboard.SwCount, onboard.DipCount);
            var ext = new IODevice(8, 8, 2, 0, 0, 0);
            IOCore.Instance.SetIOExt(new List<IODevice> { ext });
            // Extension ids follow the onboard ones. The last onboard digital id maps onboard, the
            // next id maps to the extension, and so does the second analog id past the onboard
            // range. The digital id eight past the onboard range belongs to no device.
            Assert.Same(onboard, IOCore.Instance.GetDevice(IO_TYPES.TYPE_DIN, onboard.DigInCount - 1));
            Assert.Same(ext, IOCore.Instance.GetDevice(IO_TYPES.TYPE_DIN, onboard.DigInCount));
            Assert.Same(ext, IOCore.Instance.GetDevice(IO_TYPES.TYPE_AIN, onboard.AInCount + 1));
            Assert.Null(IOCore.Instance.GetDevice(IO_TYPES.TYPE_DIN, onboard.DigInCount + 8));
            // IOCore.Instance outlives the test, so the extension list is emptied and IO stopped
            // before the library is unloaded.
            IOCore.Instance.SetIOExt(new List<IODevice>());
            IOCore.Instance.StopIO();
            Common.UnloadSingleLib();
        }

        [Fact]
        public void CommServerTakesTheIdesCommandsOnLoopback()
        {
            var server = new CommServer();
            var events = new List<string>();
            server.OnPMEvent += (t, v) => events.Add(t + ":" + v);
            server.Close += (s, e) => events.Add("close");
            server.ProjectPath = "/tmp/p.prj";
            // Listening on port 0 lets the system pick a free port; the probe is stopped and the
            // server is given that port.
            var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.CommPort = port;
            server.Start();
            try
            {
                // A client that drops its connection with replies unread ends only itself.
                var dropped = new TcpClient("127.0.0.1", port) { LingerState = new LingerOption(true, 0) };
                // Two commands are sent and 200 ms allowed for replies; a zero linger time makes
                // Close reset the connection with those replies unread. The next client must still
                // be served.
                dropped.GetStream().Write(Encoding.ASCII.GetBytes("JUMP\nJUMP\n"), 0, 10);
                System.Threading.Thread.Sleep(200);
                dropped.Client.Close();
                using (var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
                {
                    // VSX sets the application path and clears the project path set before Start.
                    // PM raises OnPMEvent with its two values, CLOSE raises Close, and each is
                    // answered with OK.
                    writer.WriteLine("VSX /tmp/a.vsx");
                    Assert.Equal("OK", reader.ReadLine());
                    writer.WriteLine("PM 1 1");
                    Assert.Equal("OK", reader.ReadLine());
                    writer.WriteLine("CLOSE");
                    Assert.Equal("OK", reader.ReadLine());
                    writer.WriteLine("JUMP");
                    // JUMP is refused with ERROR JUMP, and SendStatus pushes a STATUS line to the
                    // connected client.
                    Assert.Equal("ERROR JUMP", reader.ReadLine());
                    server.SendStatus(1);
                    Assert.Equal("STATUS 1", reader.ReadLine());
                }
            }
            finally
            {
                server.Stop();
            }
            // The dropped client's commands raised no events; only PM and CLOSE did, in that
            // order.
            Assert.Equal(new[] { "1:1", "close" }, events);
            Assert.Equal("/tmp/a.vsx", server.VplAppPath);
            Assert.Null(server.ProjectPath);
        }

        [Fact]
        public void AnEmptyPathClearsOnlyItself()
        {
            var server = new CommServer();
            // An empty path clears only that path and leaves VplAppPath set, while setting a
            // non-empty RPCPath below clears VplAppPath.
            server.VplAppPath = "/tmp/a.vsx";
            server.RPCPath = "";
            Assert.Equal("/tmp/a.vsx", server.VplAppPath);
            Assert.Null(server.RPCPath);
            Assert.True(server.PathIsSet());
            server.ProjectPath = "";
            Assert.Null(server.ProjectPath);
            server.RPCPath = "/tmp/c.rpc";
            Assert.Null(server.VplAppPath);
            // A new server has no path set.
            Assert.False(new CommServer().PathIsSet());
        }

        [Fact]
        public void LibraryMenuShowsTheBusStatusWhenBuiltAndRefreshed()
        {
            var bus = new Bus { name = "port0", title = "Serial port 0" };
            var libs = new Dictionary<string, Library>();
            foreach (string n in new[] { "real", "term" })
            {
                bus.libraries[n] = new LibImpl { name = n, title = n };
                libs[n] = new Library { bus = bus.name, name = n };
            }
            // A bus that cannot connect puts Failed to open port on the configure button, both
            // when the menu is built and after RefreshErrors.
            bus.Status = Status.CANNOT_CONNECT;
            using (var menu = new LibraryMenu(bus, libs))
            {
                var warning = TestEnv.Field<ErrorProvider>(menu, "warningProvider");
                var cfg = TestEnv.Field<Button>(menu, "cfgButton");
                Assert.Equal("Failed to open port", warning.GetError(cfg));
                menu.RefreshErrors();
                Assert.Equal("Failed to open port", warning.GetError(cfg));
            }
            // With one library left and the bus running, the menu shows an image on its check box.
            bus.libraries.Remove("term");
            bus.Status = Status.RUNNING;
            using (var menu = new LibraryMenu(bus, libs))
            {
                Assert.NotNull(TestEnv.Field<CheckBox>(menu, "checkBox1").Image);
            }
        }
    }
}
