/*
 * Runs the simulator's device and run paths end to end in the test folders. Device records are
 * saved, moved, cloned and locked under TestEnv.Devices, and firmware is loaded through
 * LibraryManager or directly through Common, FWCalls and FlashPrepare. Loads of .vsx, .rpc and
 * .prj files are then checked byte by byte in the saved flash file. StartFlash and SaveFlash must
 * bracket each flash test: StartFlash loads the library and the flash contents, and SaveFlash
 * writes the flash and tears everything down. The last test starts the built Simulator.exe as a
 * separate process and drives it over TCP.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Simulator;
using Simulator.data;
using Simulator.flash;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host's device and run jobs against the firmware stand-in: devices, loading, Load &amp;
    /// Run with .vsx, .prj and .rpc, the firmware callbacks, the command line and the IDE link.
    /// </summary>
    public class DeviceRunTests
    {
        /// <summary>
        /// Read once for the whole class. Get(profile) supplies the target whose Lib StartFlash
        /// loads and which SetDevice is given.
        /// </summary>
        static readonly Targets targets = Common.LoadData<Targets>(Path.Combine(TestEnv.Bin, "targets.xml"));

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It clears any
        /// remembered device and project.
        /// </summary>
        public DeviceRunTests()
        {
            TestEnv.Init();
            Simulator.Properties.Settings.Default.LastDevice = 0;
            Simulator.Properties.Settings.Default.LastProject = "";
        }

        /// <summary>
        /// Writes into TestEnv.Home, replacing a file of the same name, and returns the full path.
        /// </summary>
        static string NewFile(string name, byte[] data)
        {
            string file = Path.Combine(TestEnv.Home, name);
            File.WriteAllBytes(file, data);
            return file;
        }

        /// <summary>
        /// A seeded Random yields the same bytes for the same seed, so each image is reproducible.
        /// </summary>
        static byte[] Bytes(int length, int seed)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// A container in the stand-in's format: "RPC1", then "name size" and the bytes of each file.
        /// </summary>
        static string NewContainer(string name, params Tuple<string, byte[]>[] files)
        {
            var s = new MemoryStream();
            byte[] head = Encoding.ASCII.GetBytes("RPC1\n");
            s.Write(head, 0, head.Length);
            foreach (var f in files)
            {
                // The header is ASCII "name length\n", followed directly by the raw bytes with no
                // padding. For example, the 9-byte "speed=80\n" stored as config.ini gives
                // "config.ini 9\n". A name containing spaces cannot be split from its size.
                head = Encoding.ASCII.GetBytes(f.Item1 + " " + f.Item2.Length + "\n");
                s.Write(head, 0, head.Length);
                s.Write(f.Item2, 0, f.Item2.Length);
            }
            return NewFile(name, s.ToArray());
        }

        /// <summary>
        /// Loads the firmware of a new device and its flash, as a session start does; returns the
        /// flash's base name.
        /// </summary>
        static string StartFlash(uint serial, short profile = 1)
        {
            string dir = TestEnv.NewDevice(serial, profile);
            TestEnv.Init();
            // The setup runs in the reverse of SaveFlash's teardown: library, FWCalls,
            // FlashPrepare, then flash contents. SaveFlash clears FlashPrepare first and unloads
            // the library last.
            Assert.True(Common.SetSingleLib(targets.Get(profile).Lib));
            FWCalls.Init();
            FlashPrepare.Init();
            string memory = Path.Combine(dir, "memory");
            // LoadFlash takes a base name. The flash file itself is that name plus "_f.bin", as
            // SaveFlash reads it.
            FlashPrepare.LoadFlash(memory);
            return memory;
        }

        static byte[] SaveFlash(string memory)
        {
            // The file is read after the library is unloaded, so its bytes are what SaveFlash
            // wrote to disk.
            Assert.True(FlashPrepare.SaveFlash(memory));
            FlashPrepare.Clear();
            FWCalls.Clear();
            Common.UnloadSingleLib();
            return File.ReadAllBytes(memory + "_f.bin");
        }

        static Device LoadDevice(uint serial)
        {
            // Device folders are named by the serial padded to nine digits, e.g. 5 becomes
            // "000000005".
            return Common.LoadData<Device>(Path.Combine(TestEnv.Devices, serial.ToString("D9"), "device.xml"));
        }

        static LibraryManager NewManager()
        {
            // Libraries are looked up in the modules folder beside the built binaries.
            var man = new LibraryManager { LibraryPath = Path.Combine(TestEnv.Bin, "modules") };
            TestEnv.Init();
            return man;
        }

        static DialogResult RunAddDevice(Device dev, bool modify, bool clone, string serial)
        {
            // Shows the dialog so its controls exist, types the serial into the private serialBox
            // and calls the private ok_Click directly. The modify and clone flags choose edit or
            // clone mode.
            using (var ad = new AddDevice { DeviceFolder = TestEnv.Devices, Device = dev, Targets = targets, Modify = modify, Clone = clone })
            {
                ad.Show();
                TestEnv.Field<TextBox>(ad, "serialBox").Text = serial;
                TestEnv.Call(ad, "ok_Click", ad, EventArgs.Empty);
                return ad.DialogResult;
            }
        }

        [Fact]
        public void EditWithANewSerialMovesTheDeviceAndCloneCopiesIt()
        {
            // Devices of an earlier run may still be there.
            foreach (string serial in new[] { "321999002", "321999003" })
            {
                if (Directory.Exists(Path.Combine(TestEnv.Devices, serial))) Directory.Delete(Path.Combine(TestEnv.Devices, serial), true);
            }
            string dir = TestEnv.NewDevice(321999001);
            // An extra file in the folder shows whether a move or clone carries the device's other
            // files along.
            File.WriteAllText(Path.Combine(dir, "settings.xml"), "<settings />");
            Assert.Equal(DialogResult.OK, RunAddDevice(LoadDevice(321999001), true, false, "321999002"));
            // Editing with a new serial moves the folder: the old one is gone and settings.xml now
            // sits under 321999002.
            Assert.False(Directory.Exists(dir));
            Assert.True(File.Exists(Path.Combine(TestEnv.Devices, "321999002", "settings.xml")));
            // A clone goes to 321999003 with the files copied, while 321999002 keeps its own
            // serial.
            Assert.Equal(DialogResult.OK, RunAddDevice(LoadDevice(321999002).Clone(), true, true, "321999003"));
            Assert.Equal(321999003u, LoadDevice(321999003).Serial);
            Assert.True(File.Exists(Path.Combine(TestEnv.Devices, "321999003", "settings.xml")));
            Assert.Equal(321999002u, LoadDevice(321999002).Serial);
            using (var form = new LoadDeviceForm(targets, TestEnv.Devices))
            {
                // The device list is read from the folder, so it shows the moved device only under
                // its new serial.
                var serials = TestEnv.Field<ListBox>(form, "listBox1").Items.Cast<Device>().Select(d => d.Serial).ToList();
                Assert.Contains(321999002u, serials);
                Assert.DoesNotContain(321999001u, serials);
            }
            // A clone or an edit onto a device that exists is refused.
            Device clone = LoadDevice(321999002).Clone();
            clone.Serial = 321999003;
            Assert.Equal(Device.SaveResult.ALREADY_EXISTS, clone.SaveClone(TestEnv.Devices, 321999002));
            Assert.Equal(Device.SaveResult.ALREADY_EXISTS, clone.Save(TestEnv.Devices, false, 321999002));
            // Passing the clone's own serial, 321999003, gives INVALID_ARG instead, although a
            // device with that serial exists.
            Assert.Equal(Device.SaveResult.INVALID_ARG, clone.SaveClone(TestEnv.Devices, 321999003));
        }

        [Fact]
        public void ADeviceWithoutThe999IsSavedButRefusedAtLoad()
        {
            TestEnv.NewDevice(123456789);
            LibraryManager man = NewManager();
            // Unlike the 321999… serials of the other tests, 123456789 is refused by SetDevice. No
            // lock file is held afterwards.
            Assert.Equal(LibraryManager.LoadError.INVALID_DEV, man.SetDevice(LoadDevice(123456789), TestEnv.Devices, targets.Get(1)));
            Assert.Null(man.LockFile);
        }

        [Fact]
        public void ADeviceHeldByAnotherInstanceIsInUse()
        {
            string dir = TestEnv.NewDevice(321999005);
            // Another process holds the lock on the lock file's first byte, as an instance does.
            var holder = Process.Start(new ProcessStartInfo("python3", "-c \"import fcntl,sys; f=open(sys.argv[1],'a+'); fcntl.lockf(f, fcntl.LOCK_EX, 1, 0); print('held', flush=True); sys.stdin.read()\" \"" + Path.Combine(dir, "lock") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            LibraryManager man = NewManager();
            try
            {
                // Reading "held" waits until the child has taken the lock. Without it, SetDevice
                // could run before the lock exists.
                Assert.Equal("held", holder.StandardOutput.ReadLine());
                Assert.Equal(LibraryManager.LoadError.IN_USE, man.SetDevice(LoadDevice(321999005), TestEnv.Devices, targets.Get(1)));
            }
            finally
            {
                // Closing stdin ends sys.stdin.read(), so the child exits and drops its lock.
                // WaitForExit makes sure of that before the retry.
                holder.StandardInput.Close();
                holder.WaitForExit();
            }
            // Once the holder is gone the same device loads, and CloseDevice releases it again.
            Assert.Equal(LibraryManager.LoadError.OK, man.SetDevice(LoadDevice(321999005), TestEnv.Devices, targets.Get(1)));
            man.CloseDevice();
        }

        [Fact]
        public void LoadingADeviceLoadsItsFirmwareAndSwitchingAwayUnloadsIt()
        {
            string dir = TestEnv.NewDevice(321999010, 2);
            LibraryManager man = NewManager();
            Device dev = LoadDevice(321999010);
            Assert.Equal(LibraryManager.LoadError.OK, man.SetDevice(dev, TestEnv.Devices, targets.Get(dev.target)));
            // After SetDevice, profile paths resolve into the device's folder.
            Assert.Equal(Path.Combine(dir, "memory"), Common.GetProfilePath("memory"));
            Assert.True(man.LoadLibraries(dev.Serial));
            // The firmware reports profile 2, the profile the device was created with.
            Assert.Equal(2, FWCalls.boardGetProfile(17));
            man.UnloadLibraries();
            man.CloseDevice();
            // After unloading, neither the start delegate nor the rtcu_stop export can be found
            // any more.
            Assert.Null(FWCalls.RtcuStart);
            Assert.Null(Common.FindFunction<FWCalls.DelegateDefs.rtcu_stop>("rtcu_stop"));
            using (var fs = File.Open(Path.Combine(dir, "lock"), FileMode.Open, FileAccess.ReadWrite))
            {
                // This is the same first byte the in-use test's holder locks. Taking it here is
                // expected to succeed once the device is closed.
                fs.Lock(0, 1);
            }
        }

        [Fact]
        public void LoadAndRunWritesTheVsxIntoTheSavedFlash()
        {
            // An image of 100001 bytes, a size that is not a round block, must still arrive
            // intact.
            byte[] image = Bytes(100001, 1);
            string memory = StartFlash(321999020);
            Assert.Equal(0, FlashPrepare.LoadVSX(NewFile("app.vsx", image), false));
            byte[] flash = SaveFlash(memory);
            // In this profile a .vsx loaded with false starts at offset 0x120000 of the flash
            // file. FlashHolds checks the same offset.
            Assert.Equal(image, flash.Skip(0x120000).Take(image.Length));
        }

        [Fact]
        public void LoadErrorsGiveTheHostsCodes()
        {
            string memory = StartFlash(321999025, 2);
            // Return codes: -1 when the file is missing, -4 when it is one byte over 576 KiB.
            // Exactly 576 KiB loads with 0.
            Assert.Equal(-1, FlashPrepare.LoadVSX(Path.Combine(TestEnv.Home, "missing.vsx"), false));
            Assert.Equal(-4, FlashPrepare.LoadVSX(NewFile("big.vsx", new byte[576 * 1024 + 1]), false));
            byte[] full = Bytes(576 * 1024, 2);
            Assert.Equal(0, FlashPrepare.LoadVSX(NewFile("full.vsx", full), true));
            Assert.Equal(-1, FlashPrepare.LoadRPC(Path.Combine(TestEnv.Home, "missing.rpc")));
            // "name with spaces 3" cannot be split into a name and a size, which gives -5. Two
            // files totalling 1300 KiB give -4.
            Assert.Equal(-5, FlashPrepare.LoadRPC(NewFile("bad.rpc", Encoding.ASCII.GetBytes("RPC1\nname with spaces 3\nabc"))));
            Assert.Equal(-4, FlashPrepare.LoadRPC(NewContainer("big.rpc", Tuple.Create("a", new byte[1000 * 1024]), Tuple.Create("b", new byte[300 * 1024]))));
            byte[] flash = SaveFlash(memory);
            // The full-size image loaded with true is found at 0x1A0000. The failed .rpc loads
            // after it left it intact.
            Assert.Equal(full, flash.Skip(0x1A0000).Take(full.Length));
            string error;
            // Truncated XML makes Load return null with a non-empty error.
            Assert.Null(ProjectConfig.Load(NewFile("broken.prj", Encoding.ASCII.GetBytes("<RTCUIDEProject><flags>")), out error));
            Assert.NotEmpty(error);
        }

        /// <summary>
        /// string.Format fills {0} with X32 or NX32. The template has no other braces, so nothing
        /// else needs escaping.
        /// </summary>
        const string Project = @"<?xml version=""1.0"" encoding=""utf-8""?>
<RTCUIDEProject>
  <flags><flag>{0}</flag></flags>
  <projectsetup><AppName>Demo</AppName><AppVer>150</AppVer></projectsetup>
  <jobs><job><config>
    <item name=""CabLamp""><configured>1</configured><type>0</type><var><info>Lamp in the cab</info></var><value><value>196608</value></value></item>
    <item name=""Mode""><configured>1</configured><type>1</type><value><value>196609</value></value></item>
    <item name=""Spare""><configured>0</configured><type>1</type><value><value>65536</value></value></item>
  </config></job></jobs>
  <voice><item><file>hello.wav</file></item></voice>
</RTCUIDEProject>";

        [Fact]
        public void ProjectGivesIoNamesToIOCoreAndItsVoiceFilesToTheDevice()
        {
            byte[] voice = Bytes(3000, 3);
            NewFile("hello.wav", voice);
            string error;
            ProjectConfig project = ProjectConfig.Load(NewFile("demo.prj", Encoding.UTF8.GetBytes(string.Format(Project, "X32"))), out error);
            // The .vsx path comes from the project file: demo.prj gives demo.vsx in the same
            // folder.
            Assert.Equal(Path.Combine(TestEnv.Home, "demo.vsx"), project.VSXPath);
            Assert.True(project.X32 && !project.NX32 && project.HasProject);
            Assert.Equal("Demo", project.ProjectName);
            Assert.Equal(150, project.ProjectVer);
            // Spare has configured 0 and is left out; the others keep their file order.
            Assert.Equal(new[] { "CabLamp", "Mode" }, project.ioConfigs.Select(c => c.name));
            using (var form = new SimulatorForm())
            {
                // SetIONames is private and is called through TestEnv.Call. The names it sets are
                // read afterwards from IOCore.Instance, after the form is disposed.
                TestEnv.Call(form, "SetIONames", project.ioConfigs, project.ioExtDevices);
            }
            Assert.Equal("Lamp in the cab", IOCore.Instance.GetIONames()[0x300000].Single().Desc);
            Assert.Equal("Mode", IOCore.Instance.GetIONames()[0x30001].Single().Name);

            string memory = StartFlash(321999030);
            // Voice upload is a start with the file count, one add per file, then an end. The file
            // path is resolved against the project's folder.
            Assert.Equal(0, FWCalls.voice_WriteStart(project.Voice.Count));
            Assert.Equal(0, FWCalls.voice_WriteAdd(Path.Combine(Path.GetDirectoryName(project.VSXPath), project.Voice[0])));
            Assert.Equal(0, FWCalls.voice_WriteEnd());
            SaveFlash(memory);
            // After SaveFlash the sound file sits byte-identical in a "voice" folder next to the
            // flash base name.
            Assert.Equal(voice, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(memory), "voice", "hello.wav")));
        }

        [Fact]
        public void NX32ProjectWritesTheContainersFilesAndDirectoryIntoFlash()
        {
            byte[] main = Bytes(70001, 4), conf = Encoding.ASCII.GetBytes("speed=80\n");
            string error;
            ProjectConfig project = ProjectConfig.Load(NewFile("nx.prj", Encoding.UTF8.GetBytes(string.Format(Project, "NX32"))), out error);
            // The container shares the project's base name. LoadRPC below is handed
            // project.RPCPath and succeeds with it.
            NewContainer("nx.rpc", Tuple.Create("main.bin", main), Tuple.Create("config.ini", conf));
            Assert.True(project.NX32 && project.HasProject);
            string memory = StartFlash(321999040, 2);
            Assert.Equal(0, FlashPrepare.LoadRPC(project.RPCPath));
            byte[] flash = SaveFlash(memory);
            for (int i = 0; i < 2; i++)
            {
                // Directory entries are 32 bytes from 0xE000, e.g. the second at 0xE020. Each
                // holds a NUL-padded name in the first 12 bytes, the length at +16 and an address
                // at +20.
                int entry = 0xE000 + i * 32;
                byte[] data = i == 0 ? main : conf;
                Assert.Equal(i == 0 ? "main.bin" : "config.ini", Encoding.ASCII.GetString(flash, entry, 12).TrimEnd('\0'));
                Assert.Equal(data.Length, BitConverter.ToInt32(flash, entry + 16));
                // Subtracting 0x60000000 from the stored address gives the data's offset in the
                // flash file.
                int address = BitConverter.ToInt32(flash, entry + 20) - 0x60000000;
                Assert.Equal(data, flash.Skip(address).Take(data.Length));
            }
            // The first file's data is expected at stored address 0x60190000, i.e. file offset
            // 0x190000.
            Assert.Equal(0x60190000, BitConverter.ToInt32(flash, 0xE000 + 20));
        }

        [Fact]
        public void FirmwareCallbacksShowTheApplicationAndEndTheProgramWithItsCode()
        {
            using (var form = new SimulatorForm())
            {
                form.Show();
                // The form has finished starting once its title reads "No device", since no device
                // is remembered.
                Assert.True(TestEnv.WaitFor(() => form.Text == "No device"));
                string memory = StartFlash(321999050);
                Assert.Equal(0, FlashPrepare.LoadVSX(NewFile("echo.vsx", Bytes(1000, 5)), false));
                // The form's private handler delegates are registered so that firmware callbacks
                // reach the form.
                FWCalls.RegisterCb(TestEnv.Field<FWCalls.tfault_handler>(form, "fault_handler"),
                    TestEnv.Field<FWCalls.tapplication_name_handler>(form, "app_name_handler"),
                    TestEnv.Field<FWCalls.t_term_handler>(form, "term_handler"));
                // The firmware start runs on its own thread. RtcuStop ends it, and Join waits for
                // that before SaveFlash unloads the library.
                var run = new Thread(() => FWCalls.RtcuStart());
                run.Start();
                var status = TestEnv.Field<Label>(form, "appStatus");
                Assert.True(TestEnv.WaitFor(() => status.Text == "Application: Echo v1.00"));
                FWCalls.RtcuStop();
                run.Join();
                SaveFlash(memory);
                try
                {
                    // Calling the termination handler with 7 closes the form and stores 7 in
                    // Program.term_code.
                    TestEnv.Field<FWCalls.t_term_handler>(form, "term_handler")(7);
                    Assert.True(TestEnv.WaitFor(() => form.IsDisposed));
                    Assert.Equal(7, Program.term_code);
                }
                finally
                {
                    // term_code is static, so it is reset for the tests that follow.
                    Program.term_code = 0;
                }
            }
        }

        static Process StartProgram(string args)
        {
            // HOME points at the test folder, so the child's settings and devices live there.
            // Setting EnvironmentVariables requires UseShellExecute to be false.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.Bin, "Simulator.exe") + "\" " + args) { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = TestEnv.Home;
            return Process.Start(start);
        }

        static TcpClient Connect(int port)
        {
            // Retries every 100 ms while the program starts listening. On the 201st failure, about
            // 20 seconds in, the SocketException is rethrown.
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException)
                {
                    if (i == 200) throw;
                    Thread.Sleep(100);
                }
            }
        }

        static int FreePort()
        {
            // Binding port 0 lets the system choose a free port. It is released at once so the
            // program can bind it.
            var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Plays the IDE: each command is answered with OK; other lines (status, faults) are
        /// skipped.
        /// </summary>
        static void Command(StreamReader reader, StreamWriter writer, string command)
        {
            writer.WriteLine(command);
            string line;
            while ((line = reader.ReadLine()) != "OK") Assert.NotNull(line);
        }

        static bool FlashHolds(string file, byte[] image)
        {
            try
            {
                // A missing or partly written file raises IOException, which counts as not yet
                // holding the image so polling continues.
                return File.ReadAllBytes(file).Skip(0x120000).Take(image.Length).SequenceEqual(image);
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void CommandLineRunsTheDeviceAndTheIdeRunsTheRememberedOneAtTheNextStart()
        {
            // The program started here gets the tests' folder as its home, and its devices lie
            // there as the host's lie below this process's home.
            string devices;
            using (var form = new SimulatorForm())
            {
                // deviceFolder lies under this process's personal folder. Its relative part is
                // re-rooted under TestEnv.Home, where the child looks.
                devices = TestEnv.Home + TestEnv.Field<string>(form, "deviceFolder").Substring(Environment.GetFolderPath(Environment.SpecialFolder.Personal).Length);
            }
            Assert.Equal(Device.SaveResult.SUCCESS, new Device { target = 1, Name = "Cmd", Serial = 321999060 }.Save(devices, true));
            string flash = Path.Combine(devices, "321999060", "memory_f.bin");
            byte[] image = Bytes(2000, 6);
            string vsx = NewFile("cmd.vsx", image);
            int port = FreePort();
            // The first start names the device, port and .vsx on the command line. The second
            // passes only the port and relies on what the first start remembered.
            foreach (string args in new[] { "-d 321999060 -a -m -p " + port + " \"" + vsx + "\"", "-p " + port })
            {
                Process program = StartProgram(args);
                try
                {
                    using (TcpClient client = Connect(port))
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
                    {
                        // A silent program then fails the read after 20 seconds instead of hanging
                        // the test.
                        client.ReceiveTimeout = 20000;
                        if (args.StartsWith("-p"))
                        {
                            // The device and the file of the last start; the IDE starts it.
                            Assert.False(File.Exists(flash));
                            Command(reader, writer, "PM 1 1");
                            Assert.Equal("STATUS 1", reader.ReadLine());
                        }
                        // Waits up to 20 seconds for the image to appear at offset 0x120000 of the
                        // device's flash file.
                        Assert.True(TestEnv.WaitFor(() => FlashHolds(flash, image), 20000));
                        Command(reader, writer, "CLOSE");
                    }
                    Assert.True(program.WaitForExit(20000));
                    // After CLOSE is answered the program must exit on its own with code 0.
                    Assert.Equal(0, program.ExitCode);
                    // The second pass then starts without a flash file.
                    File.Delete(flash);
                }
                finally
                {
                    // A program left running after a failure is killed so it does not keep the
                    // port or the device.
                    if (!program.HasExited) program.Kill();
                }
            }
        }
    }
}
