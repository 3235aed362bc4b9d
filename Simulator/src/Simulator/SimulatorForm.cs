/*
 * Main emulator window: it opens a device from its device.xml, loads that device's libraries and
 * builds the library menu, then runs firmware sessions on one reusable worker thread (thSim). Load
 * & Run goes try_restart_sim → restart_sim, which stops any session on a background thread, then
 * try_start_sim → prepare_sim (project, IO names, libraries) → start_sim, which wakes the worker;
 * Stop goes try_stop_sim → stop_sim, which runs StopRtcuThread on its own thread while the UI
 * keeps pumping messages. A power-down is a restartThread that stops the session, waits on
 * WakeLock until the wake time or a pulse, then starts again without reloading. The flags
 * mainThreadRunning, mainThreadExit, stoppingRtcuThread, poweredDown and load_project are shared
 * by the UI, worker, stop and restart threads. Firmware callbacks arrive off the UI thread and are
 * marshalled with BeginInvoke or Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace Simulator
{
    public partial class SimulatorForm : Form
    {
        /// <summary>
        /// Static, so the whole process has one comm server. It holds the RPC, VSX and project
        /// paths set from arguments, the Open dialog or saved settings, and prepare_sim and
        /// UpdateNames read them back from here.
        /// </summary>
        private static CommServer commServer = new CommServer();

        /// <summary>
        /// The three menu handlers are built once in the constructor, and these same instances are
        /// attached to every LibraryMenu that populateLibMenu creates.
        /// </summary>
        private LibraryMenu.CheckedChangedHandler libraryMenuCheckHandler;
        private LibraryMenu.ShowConfigHandler libraryMenuConfigHandler;
        private LibraryMenu.SwitchChildHandler libraryMenuSwitchChildHandler;
        /// <summary>
        /// The firmware callback delegates live in fields for the life of the form, so the objects
        /// handed to FWCalls.RegisterCb at the start of each session stay reachable.
        /// </summary>
        private FWCalls.tfault_handler fault_handler;
        private FWCalls.tapplication_name_handler app_name_handler;
        private FWCalls.t_term_handler term_handler;
        private FWCalls.moncHaltHandler halt_handler;
        /// <summary>
        /// One instance is kept so prepare_sim can remove it and add it again on every start
        /// without stacking duplicate subscriptions.
        /// </summary>
        private Action emu_running_handler;

        /// <summary>
        /// Owns device opening and closing, library loading and the saved settings; the constructor
        /// subscribes to its reset, stop, power and LED events.
        /// </summary>
        private LibraryManager libMan = new LibraryManager();
        /// <summary>
        /// Null means no device is open: restart_sim and try_start_sim then return without
        /// starting. It is set only at the end of a successful SelectDevice.
        /// </summary>
        private Simulator.data.Device currentDevice = null;
        private List<LibraryMenu> libMenu = new List<LibraryMenu>();

        private Button stopButton;
        private GroupBox groupBox1;
        private MenuStrip menuStrip1;
        /// <summary>
        /// Rebuilt by prepare_sim on a full load or when it is null. It is kept across resets and
        /// power-down restarts, and thSim reads its paths and voice list.
        /// </summary>
        private ProjectConfig project = null;
        /// <summary>
        /// Replaced in the constructor by the data read from targets.xml. If that read gives null,
        /// the path loop there is skipped and this field stays null.
        /// </summary>
        private Simulator.data.Targets targets = new Simulator.data.Targets();
        /// <summary>
        /// Root folder for devices, under the user's Personal folder plus the DevicePath setting.
        /// LoadDevice looks in a subfolder named by the nine-digit serial for a device.xml.
        /// </summary>
        private string deviceFolder = System.IO.Path.Combine(
            System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "RTCU Emulator"),
            Simulator.Properties.Settings.Default.DevicePath);

        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private Label appStatus;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem deviceMenu;
        private ToolStripMenuItem runToolStripMenuItem;
        private Button restartButton;
        private SystemLEDPanel physLEDs;
        private Button haltButton;
        private Button resetButton;
        private ToolStripMenuItem stopExecutionToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ControlLibrary.DIPSW dipsw1;
        private ToolStripMenuItem windowMenu;
        private ToolStripMenuItem alwaysOntopToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel libTable;
        private ToolStripMenuItem resetLayoutToolStripMenuItem1;
        private FlowLayoutPanel resetAndHaltPanel;
        private Label targetType;
        private FlowLayoutPanel flowLayoutPanel2;
        private ToolTip toolTip1;
        /// <summary>
        /// Unmanaged block handed to FWCalls.moncInstallHaltHandler each time the emulator reports
        /// that it is running.
        /// </summary>
        private IntPtr moncHaltDesc = IntPtr.Zero;
        private TableLayoutPanel infoTable;
        private Label serialLbl;
        private Label serialNumber;
        private Label targetName;
        private GroupBox groupBox2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        /// <summary>
        /// True makes the next start reload the project, its IO names and the flash image. Load
        /// &amp; Run and a PM start request set it; the Stop/Start button, DoReset and power-down
        /// clear it.
        /// </summary>
        private bool load_project = true;
        private ToolStripMenuItem crashEmulatorToolStripMenuItem;
        /// <summary>
        /// canRun is set by SetRunnable and decides whether PM_SLEEP_STOPPED enables the Start
        /// button; canReset is set by UpdatePowerState and decides whether pressing Reset sends a
        /// reset power event.
        /// </summary>
        private bool canRun = false;
        private bool canReset = false;
        /// <summary>
        /// endProgram is set only in FormClosing and is never cleared, so from then on restart
        /// threads and try_start_sim refuse to start.
        /// </summary>
        private bool endProgram = false;
        /// <summary>
        /// True only while stop_sim is waiting for its stop thread.
        /// </summary>
        private bool stopRequested = false;

        /// <summary>
        /// InitializeComponent runs first because every later step uses the designer controls.
        /// </summary>
        public SimulatorForm()
        {
            InitializeComponent();
            Common.InitHelp();
            // Reading Handle creates the window handle here in the constructor, and the
            // BeginInvoke and Invoke calls made later from worker threads need that handle.
            libMan.ParentHandle = this.Handle;
            libMan.DoResetEvent += new LibraryManager.ResetEventHandler(DoReset);
            libMan.DoStopEvent += new LibraryManager.StopEventHandler(DoStop);
            libMan.DoPowerDownEvent += new LibraryManager.DoPowerdownHandler(DoPowerDownAndRestart);
            libMan.DoWakePowerDownEvent += new LibraryManager.DoWakePowerDownHandler(WakePowerDown);
            libraryMenuCheckHandler = new LibraryMenu.CheckedChangedHandler(libraryMenu_OnCheckedChanged);
            libraryMenuConfigHandler = new LibraryMenu.ShowConfigHandler(libraryMenu_OnShowConfig);
            libraryMenuSwitchChildHandler = new LibraryMenu.SwitchChildHandler(libraryMenu_OnSwitchChild);
            libMan.PowerStateChanged += new PowerStateChangedHandler(UpdatePowerState);
            libMan.LibraryEvent += new LibraryEventHandler(libMan_LibraryEvent);
            libMan.LEDUpdate += new LibraryManager.LedUpdateEvent(libMan_LEDUpdate);
            fault_handler = new FWCalls.tfault_handler(FaultHandler);
            app_name_handler = new FWCalls.tapplication_name_handler(set_app_name);
            term_handler = new FWCalls.t_term_handler(emu_terminate);
            emu_running_handler = new Action(libMan_EmuRunning);

            // targets.xml is read from the program folder, and each target's image path is then
            // made absolute against that same folder.
            targets = Common.LoadData<Simulator.data.Targets>(Path.Combine(Application.StartupPath, "targets.xml"));
            if (targets != null)
            {
                foreach (Simulator.data.Target t in targets.targets)
                {
                    t.Img.Path = Path.Combine(Application.StartupPath, t.Img.Path);
                }
            }

            // Overrides the filter set in the designer with the resource string.
            openFileDialog1.Filter = Properties.Resources.OpenAppFilter;

            // Two ints of unmanaged memory for the halt descriptor; it is freed only in
            // FormClosing.
            moncHaltDesc = System.Runtime.InteropServices.Marshal.AllocHGlobal(2 * sizeof(int));

            // Created last, once the window handle exists, because it is attached to this form.
            thumb = new TaskbarThumbnail(this);
        }

        /// <summary>
        /// Runs when the library manager raises EmuRunning, which prepare_sim subscribes to. Every
        /// call installs a fresh halt handler into the same descriptor block.
        /// </summary>
        private void libMan_EmuRunning()
        {
            // The delegate is kept in a field so the native side's callback is not
            // garbage-collected.
            halt_handler = new FWCalls.moncHaltHandler(HaltHandler);
            FWCalls.moncInstallHaltHandler(moncHaltDesc, halt_handler);
        }

        /// <summary>
        /// For example leds = 0x45 (binary 1000101) turns LEDs 0, 2 and 6 on and the rest off. Bits
        /// 7 and above have no effect.
        /// </summary>
        private void libMan_LEDUpdate(UInt16 leds)
        {
            // Bit i of leds drives LED i; only bits 0-6 are read.
            for (int i = 0; i < 7; i++)
            {
                physLEDs.SetValue(i, (leds & 1 << i) != 0);
            }
        }

        /// <summary>
        /// Only EV_CONFIG_CLOSE is handled: once a library's configuration closes, the menus
        /// refresh their error marks. Every other event is ignored here.
        /// </summary>
        private void libMan_LibraryEvent(LibraryEvents ev, int arg)
        {
            switch (ev)
            {
                case LibraryEvents.EV_CONFIG_CLOSE:
                    RefreshLibMenu();
                    break;
            }
        }

        /// <summary>
        /// Holds a fault while it passes from the firmware thread to the UI thread. type 0 is a
        /// fault and 1 an assert; file is null when no location should be shown.
        /// </summary>
        public class FaultData
        {
            public byte id;
            public UInt16 tid;
            public byte type;
            public string file;
            public string errMsg;
            public int lineNo;
        }
        /// <summary>
        /// Delegate type used to BeginInvoke ShowFault with a FaultData argument.
        /// </summary>
        private delegate void FaultDelegate(FaultData d);
        /// <summary>
        /// Called by the firmware off the UI thread; a null file marks an assert and "???" means no
        /// source location, so no file and line are shown.
        /// </summary>
        private void FaultHandler(byte id, UInt16 tid, string file, UInt16 lineno, string errmsg)
        {
            // type starts at 0, a fault, and only a null file turns it into an assert.
            FaultData d = new FaultData();
            d.id = id;
            d.tid = tid;
            d.type = 0;
            if (file == null)
            {
                d.type = 1; // Assert
                d.file = null;
            }
            else if (file.Equals("???"))
            {
                d.file = null;
            }
            else
            {
                d.file = file;
            }
            d.errMsg = errmsg;
            d.lineNo = lineno;
            // BeginInvoke returns at once, so the calling thread never waits for the message box
            // to be closed.
            this.BeginInvoke(new FaultDelegate(ShowFault), new object[] { d });
        }

        /// <summary>
        /// Normally reached through BeginInvoke on the UI thread; a direct call from another thread
        /// is posted again rather than showing a box off-thread.
        /// </summary>
        private void ShowFault(FaultData d)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new FaultDelegate(ShowFault), new object[] { d });
                return;
            }
            // Worked case: type 0, errMsg "x", file "a.c", lineNo 12 shows "Fault: x" with "At
            // a.c:12" on the next line, titled "Fault". An assert shows only "x", titled "Error".
            string msg = "Fault: {0}";
            string title = "Fault";

            // Only type 0 faults are forwarded to the comm server; asserts are shown as plain
            // errors.
            if (d.type == 0)
            {
                // The fault goes to the comm server before the modal box is shown, so it is sent
                // even while the box waits for the user.
                commServer.SendFault(d);
            }
            else
            {
                msg = "{0}";
                title = "Error";
            }

            if (d.file != null)
            {
                MessageBox.Show(string.Format(msg + "\nAt {1}:{2}", d.errMsg, d.file, d.lineNo), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(string.Format(msg, d.errMsg), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The thumbnail text is updated on the calling thread, and the label through BeginInvoke.
        /// The version is in hundredths, so 150 shows as "v1.50".
        /// </summary>
        private void set_app_name(string name, UInt16 version)
        {
            thumb.SetApplication(name, version);
            this.BeginInvoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    this.appStatus.Text = "Unknown application";
                }
                else
                {
                    this.appStatus.Text = string.Format("Application: {0} v{1:0.00}", name, version / 100.0);
                }
            }));
        }

        /// <summary>
        /// The exit code is stored in Program.term_code before Close, which then runs the normal
        /// FormClosing shutdown.
        /// </summary>
        private void emu_terminate(Int16 exit_code)
        {
            this.BeginInvoke(new Action(() =>
            {
                Program.term_code = exit_code;
                this.Close();
            }));
        }

        // IO NAMES
        Dictionary<int, List<IODevice.IOName>> ioNames = new Dictionary<int, List<IODevice.IOName>>();

        /// <summary>
        /// Options: -p port, -d device serial, -m minimized, -a auto start; only the first
        /// non-option argument is used as a file.
        /// </summary>
        private void parseArguments()
        {
            // Element 0 of GetCommandLineArgs is the program itself, so the loop starts at 1.
            string[] args = System.Environment.GetCommandLineArgs();
            int file_count = 0;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                {
                    switch (args[i])
                    {
                        case "-p":
                            // The value is read from the next argument; a missing value throws
                            // IndexOutOfRangeException and a non-number port is ignored.
                            i++;
                            try
                            {
                                commServer.CommPort = int.Parse(args[i]);
                            }
                            catch (FormatException) { }
                            break;
                        // If the serial does not parse, TryParse leaves startDeviceSer at 0, so
                        // the form falls back to the last device.
                        case "-d":
                            i++;
                            if (!uint.TryParse(args[i], out startDeviceSer))
                            {
                                Console.WriteLine("Invalid serial {0}. Using default.", args[i]);
                            }
                            break;
                        // -m and -a only set flags; SimulatorForm_Load acts on them after the
                        // device and paths are set up.
                        case "-m":
                            startMinimized = true;
                            break;
                        case "-a":
                            autoStart = true;
                            break;
                    }
                }
                else
                {
                    switch (file_count)
                    {
                        case 0:
                            // The result of SetFile is ignored, so an unknown extension leaves
                            // every path unset and the saved paths are used instead.
                            SetFile(args[i]);
                            break;
                    }
                    file_count++;
                }
            }
        }

        /// <summary>
        /// Start-up options filled by parseArguments and read once in SimulatorForm_Load; 0 means
        /// no serial was given.
        /// </summary>
        private uint startDeviceSer = 0;
        private bool startMinimized = false;
        private bool autoStart = false;

        /// <summary>
        /// The file type is chosen by extension, ignoring case; unknown extensions are ignored and
        /// return false.
        /// </summary>
        private bool SetFile(string file)
        {
            // GetExtension keeps the dot, so "app.vsx" becomes ".VSX" here.
            string extension = Path.GetExtension(file).ToUpper();
            switch (extension)
            {
                case ".RPC":
                    commServer.RPCPath = file;
                    return true;
                case ".VSX":
                    commServer.VplAppPath = file;
                    return true;
                case ".PRJ":
                    commServer.ProjectPath = file;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the library menu from scratch: the list, controls and row styles are cleared,
        /// and then each area adds a bold title row and one LibraryMenu row per bus.
        /// </summary>
        private void populateLibMenu()
        {
            libMenu.Clear();
            libTable.Controls.Clear();
            libTable.RowStyles.Clear();

            List<Area> sortedAreas = new List<Area>();
            // Areas with no buses are left out, so they get no title row.
            foreach (Area a in libMan.GetAreas())
            {
                if (a.busses.Count > 0)
                {
                    sortedAreas.Add(a);
                }
            }
            // Sorted by order and then by title. For example, orders 1, 1 and 2 with titles "B",
            // "A" and "C" give A, B, C.
            sortedAreas.Sort((Area a1, Area a2) =>
            {
                int ret = a1.order.CompareTo(a2.order);
                return ret == 0 ? a1.title.CompareTo(a2.title) : ret;
            });

            foreach (Area a in sortedAreas)
            {
                Label l = new Label();
                l.Text = a.title;
                l.Margin = new Padding(3);
                l.Font = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
                l.AutoSize = true;
                libTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                libTable.Controls.Add(l);

                List<LibraryMenu> menus = new List<LibraryMenu>();
                foreach (Bus bus in a.busses.Values)
                {
                    // Each menu is given the bus and the libraries the saved settings list for
                    // that bus name.
                    LibraryMenu menu = new LibraryMenu(bus, libMan.AppSettings.GetBusLibs(bus.name));
                    menu.OnShowConfig += libraryMenuConfigHandler;
                    menu.OnCheckedChanged += libraryMenuCheckHandler;
                    menu.OnSwitchChild += libraryMenuSwitchChildHandler;

                    menus.Add(menu);
                }
                // Within an area the menus are sorted by ComparableText before they are added, and
                // libMenu keeps that order so LockLibMenu and RefreshLibMenu reach every one.
                menus.Sort((LibraryMenu l1, LibraryMenu l2) => l1.ComparableText.CompareTo(l2.ComparableText));
                foreach (LibraryMenu menu in menus)
                {
                    libMenu.Add(menu);

                    libTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    libTable.Controls.Add(menu);
                }
            }
        }

        /// <summary>
        /// Locked by start_sim while a session runs and unlocked by the stop completion in
        /// StopRtcuThread.
        /// </summary>
        private void LockLibMenu(bool locked)
        {
            foreach (LibraryMenu menu in libMenu)
            {
                menu.Lock = locked;
            }
        }

        // FORM LOADING
        private void SimulatorForm_Load(object sender, EventArgs e)
        {
            // Links this form to help topic "10000".
            Common.AddHelpFor(this, "10000");

            // Library windows open just to the right of this form by default; Move and Resize keep
            // that point up to date.
            libMan.SetDefaultLocation(Location.X + this.Width, Location.Y);
            // Parse arguments
            commServer.OnPMEvent += new CommServer.PMEventHandler(commServer_OnPMEvent);
            commServer.Close += new EventHandler(commServer_Close);
            commServer.FilesChanged += new EventHandler(UpdateNames);
            // Empty lists clear any IO names, so the LEDs and DIP switches start with no names
            // before any project is loaded.
            SetIONames(new List<IOConfig>(), new List<IODevice>());
            // Must run before the fallbacks below, because it may set the device serial, the file
            // paths and the minimized and auto-start flags.
            parseArguments();
            // Serial 0 means none given, so the last device is used; if loading fails the form
            // starts with no device.
            if (startDeviceSer == 0)
            {
                startDeviceSer = Simulator.Properties.Settings.Default.LastDevice;
            }
            if (startDeviceSer != 0)
            {
                LibraryManager.LoadError ret = LoadDevice(startDeviceSer);
                if (ret != LibraryManager.LoadError.OK)
                {
                    SelectDevice(null);
                }
            }
            else
            {
                SelectDevice(null);
            }
            // Previous paths are used only when no file was given; a project path takes precedence
            // over the VSX and RPC pair.
            if (!commServer.PathIsSet())
            {
                commServer.ProjectPath = Simulator.Properties.Settings.Default.LastProject;
                if (string.IsNullOrEmpty(commServer.ProjectPath))
                {
                    commServer.VplAppPath = Simulator.Properties.Settings.Default.LastVSX;
                    commServer.RPCPath = Simulator.Properties.Settings.Default.LastRPC;
                }
            }
            // Started only after the paths are final, so anything it reports already reflects
            // them.
            commServer.Start();
            if (startMinimized) this.WindowState = FormWindowState.Minimized;
            // Registered after the device was shown, so the tab text uses the device name or "No
            // device".
            thumb.RegisterThumbnails(true);
            // Applies the initial PM_SLEEP_STOPPED state to the buttons.
            RefreshPowerState();
            if (autoStart)
            {
                // Auto start behaves exactly like clicking Load & Run.
                restartButton_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requests from the comm server. Every event is logged, but only type 1 acts; Invoke is
        /// synchronous, so the caller waits until the start or stop call returns.
        /// </summary>
        private void commServer_OnPMEvent(int type, int val)
        {
            Console.WriteLine(string.Format("PM event: {0}:{1}", type, val));
            switch (type)
            {
                case 1:
                    // Type 1 with value 1 starts and 0 stops, acting only when the button is
                    // enabled and shows the matching text. A start loads the files the IDE set,
                    // as Load & Run does (the Start button itself keeps the flash).
                    if (!stopButton.Enabled) return;
                    if (val == 1)
                    {
                        load_project = true;
                        if (stopButton.Text.Equals("Start"))
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new EventHandler(restartButton_Click), this, EventArgs.Empty);
                            }
                            else
                            {
                                restartButton_Click(this, EventArgs.Empty);
                            }
                        }
                    }
                    else if (val == 0)
                    {
                        if (stopButton.Text.Equals("Stop"))
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new EventHandler(stopButton_Click), this, EventArgs.Empty);
                            }
                            else
                            {
                                stopButton_Click(this, EventArgs.Empty);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes the form on the UI thread, posting itself there first when it is raised on
        /// another thread.
        /// </summary>
        private void commServer_Close(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(commServer_Close), sender, e);
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Only redraws each menu's error state; it does not rebuild the menus.
        /// </summary>
        private void RefreshLibMenu()
        {
            foreach (LibraryMenu menu in libMenu)
            {
                menu.RefreshErrors();
            }
        }

        /// <summary>
        /// Returns false, and starts nothing, if CheckLibConfig fails, the project file cannot be
        /// loaded or an NX32 project does not fit the target. On success the project is ready, IO
        /// and libraries are running and the menus are refreshed.
        /// </summary>
        private bool prepare_sim()
        {
            if (libMan.CheckLibConfig())
            {
                // A new project object is built when reloading or when none exists; a reset keeps
                // the previous one.
                if (load_project || project == null)
                {
                    // A project path means a project file; without one, a project is built on the
                    // fly from the VSX path and an optional RPC path.
                    if (commServer.ProjectPath != null)
                    {
                        string error;
                        project = ProjectConfig.Load(commServer.ProjectPath, out error);
                        if (project == null)
                        {
                            MessageBox.Show("Failed to load " + commServer.ProjectPath + ":\n" + error, "Failed to load project", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    else
                    {
                        project = new ProjectConfig();
                        project.VSXPath = commServer.VplAppPath;
                        // A non-blank RPC path marks the project as NX32, so thSim loads the RPC
                        // instead of the VSX.
                        if (!string.IsNullOrWhiteSpace(commServer.RPCPath))
                        {
                            project.NX32 = true;
                            project.RPCPath = commServer.RPCPath;
                        }
                    }
                    // NX32 projects need profile 17 to be 2; this is checked only on a full load.
                    if (load_project && project.NX32 && FWCalls.boardGetProfile(17) != 2)
                    {
                        MessageBox.Show("Target does not support NX32 projects.", "Can not load NX32 project", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    // The paths are saved at once, so the next launch restores them in
                    // SimulatorForm_Load when no file is given.
                    Simulator.Properties.Settings.Default.LastProject = commServer.ProjectPath;
                    Simulator.Properties.Settings.Default.LastVSX = project.VSXPath;
                    Simulator.Properties.Settings.Default.LastRPC = project.RPCPath;
                    Simulator.Properties.Settings.Default.Save();
                }
                if (load_project)
                {
                    // On a reset or power-down restart the IO names from the last full load stay
                    // in place.
                    SetIONames(project.ioConfigs, project.ioExtDevices);
                }
                // IO starts before the libraries, and both are running before start_sim wakes the
                // worker.
                IOCore.Instance.RunIO();
                libMan.run_libraries();
                // Removed before adding so repeated starts do not add the handler twice.
                libMan.EmuRunning -= emu_running_handler;
                libMan.EmuRunning += emu_running_handler;
                RefreshLibMenu();
                return true;
            }
            else
            {
                RefreshLibMenu();
                return false;
            }
        }

        /// <summary>
        /// Created on the first start_sim and then reused for every session; only ExitSim sets it
        /// back to null.
        /// </summary>
        private Thread mainThread = null;
        /// <summary>
        /// Set by ExitSim and cleared by Load &amp; Run and by Start. While it is true, start_sim
        /// and try_restart_sim do nothing.
        /// </summary>
        private bool mainThreadExit = false;
        private object mainThreadExitLock = new object(); // locked while setting mainThreadExit
        /// <summary>
        /// True from the moment thSim picks up a session until it ends; most start, stop and halt
        /// paths branch on it.
        /// </summary>
        private bool mainThreadRunning = false;
        private bool stoppingRtcuThread = false; // synced by stopLock
        private object stopLock = new object();
        /// <summary>
        /// One Set on the auto-reset event releases exactly one WaitOne. The manual-reset event is
        /// reset when a session begins and set when it ends, and StopRtcuThread waits on it.
        /// </summary>
        private AutoResetEvent mainThreadWorking = new AutoResetEvent(false);
        private ManualResetEvent mainThreadStopped = new ManualResetEvent(false);
        /// <summary>
        /// Worker loop that runs one emulator session per signal on mainThreadWorking and stays
        /// alive between sessions; it exits once mainThreadExit is set and it is woken.
        /// </summary>
        private void thSim()
        {
            Thread.CurrentThread.Name = "thSim";
            while (!mainThreadExit)
            {
                bool loadFail = false;
                // Blocks until start_sim or ExitSim sets the event; mainThreadExit is rechecked
                // afterwards because ExitSim also wakes the thread only to let it end.
                mainThreadWorking.WaitOne();
                // Reset before the session is marked running, so a StopRtcuThread that arrives now
                // waits for this session rather than a stale signal.
                mainThreadStopped.Reset();
                // stoppingRtcuThread and mainThreadRunning are set together under stopLock so a
                // StopRtcuThread call cannot see a running session with a stale stop flag.
                Monitor.Enter(stopLock);
                stoppingRtcuThread = false;
                mainThreadRunning = true;
                Monitor.Exit(stopLock);
                if (mainThreadExit)
                {
                    break;
                }

                // The callbacks are registered again at the start of every session.
                FWCalls.RegisterCb(fault_handler, app_name_handler, term_handler);
                Simulator.flash.FlashPrepare.Init();
                // The flash image is loaded from the profile's memory file every session, so a
                // reset or power-down restart runs with the flash as it was saved.
                Simulator.flash.FlashPrepare.LoadFlash(Common.GetProfilePath("memory"));

                // Flash is written only on a full load; a reset or power-down restart keeps the
                // flash image from the previous run.
                if (load_project && project.HasProject)
                {
                    int ret;
                    // NX32 projects load one RPC file; otherwise the VSX is loaded and then the
                    // voice files are written.
                    if (project.NX32)
                    {
                        ret = Simulator.flash.FlashPrepare.LoadRPC(project.RPCPath);
                        if (ret < 0)
                        {
                            switch (ret)
                            {
                                case -1:
                                    Console.WriteLine("Failed to open RPC file.");
                                    // Load errors are reported through FaultHandler with "???" as
                                    // the file, so they appear as faults without a location and
                                    // also go to the comm server.
                                    FaultHandler(2, 0, "???", 0, string.Format("Failed to open RPC file {0}.", project.RPCPath));
                                    break;
                                case -4:
                                    Console.WriteLine("RPC file too large.");
                                    FaultHandler(2, 0, "???", 0, "RPC file too large.");
                                    break;
                                case -5:
                                    Console.WriteLine("Invalid RPC file.");
                                    FaultHandler(2, 0, "???", 0, "Invalid RPC file.");
                                    break;
                                default:
                                    Console.WriteLine("Failed to load RPC.");
                                    FaultHandler(2, 0, "???", 0, "Failed to load project.");
                                    break;
                            }
                            loadFail = true;
                        }
                    }
                    else
                    {
                        ret = Simulator.flash.FlashPrepare.LoadVSX(project.VSXPath, (FWCalls.boardGetProfile(17) == 2));
                        if (ret < 0)
                        {
                            switch (ret)
                            {
                                case -1:
                                    Console.WriteLine("Failed to open VSX file.");
                                    FaultHandler(2, 0, "???", 0, string.Format("Failed to open VSX file {0}.", project.VSXPath));
                                    break;
                                case -4:
                                    Console.WriteLine("VSX file too large.");
                                    FaultHandler(2, 0, "???", 0, "VSX file too large.");
                                    break;
                                default:
                                    Console.WriteLine("Failed to load VSX.");
                                    FaultHandler(2, 0, "???", 0, "Failed to load project.");
                                    break;
                            }
                            loadFail = true;
                        }
                        if (!loadFail)
                        {
                            // The voice files are written in three steps: start with the count,
                            // add each file, end. A failing step sets loadFail, but the steps
                            // after it still run.
                            ret = FWCalls.voice_WriteStart(project.Voice.Count);
                            if (ret != 0)
                            {
                                Console.WriteLine("voice write failed: {0}", ret);
                                loadFail = true;
                            }
                            foreach (string f in project.Voice)
                            {
                                // Voice files are resolved against the VSX folder: for
                                // "dir\app.vsx" and "v1.wav" the path is "dir\v1.wav".
                                string path = Path.Combine(Path.GetDirectoryName(project.VSXPath), f);
                                ret = FWCalls.voice_WriteAdd(path);
                                if (ret != 0)
                                {
                                    Console.WriteLine("write {1} failed: {0}", ret, f);
                                    loadFail = true;
                                }
                            }
                            ret = FWCalls.voice_WriteEnd();
                            if (ret != 0)
                            {
                                Console.WriteLine("voice write end failed: {0}", ret);
                                loadFail = true;
                            }
                            if (loadFail)
                            {
                                // Only one fault is shown for all the voice failures, after the
                                // end step.
                                FaultHandler(0, 0, "???", 0, "Failed to load voice");
                            }
                        }
                    }
                    // Saved right after loading so the written program persists even if the run
                    // below fails.
                    Simulator.flash.FlashPrepare.SaveFlash(Common.GetProfilePath("memory"));
                }

                // On a load failure RtcuStart is skipped, and the session falls through to the
                // crash path below, which stops it and reports PM_STOPPED.
                if (!loadFail)
                {
                    // RtcuStart blocks for the whole run; status 1 is sent before it and 0 after
                    // it returns.
                    commServer.SendStatus(1);
                    FWCalls.RtcuStart();
                    commServer.SendStatus(0);
                }

                // The flash is saved again after the run, so changes the program made survive to
                // the next session.
                Simulator.flash.FlashPrepare.SaveFlash(Common.GetProfilePath("memory"));
                Simulator.flash.FlashPrepare.Clear();

                System.Console.WriteLine("rtcu_main exited!");
                // A normal return from RtcuStart, without an exit request, is treated as a crash:
                // the session is marked stopped, torn down and reported as PM_STOPPED, except
                // for a power-down, whose state stays until the device wakes or is stopped.
                if (mainThreadExit)
                {
                    break;
                }
                // The running flag is cleared and the stopped event set before StopRtcuThread runs
                // on this same thread, so its wait on mainThreadStopped returns at once instead of
                // blocking this thread.
                mainThreadRunning = false;
                // device crashed
                mainThreadStopped.Set();
                StopRtcuThread();
                if (!poweredDown) libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_STOPPED, 0, 0);
            }
            // Reached only on exit: the uninstall runs and the stopped event is set, so any
            // StopRtcuThread still waiting is released.
            mainThreadRunning = false;
            FWCalls.mpkUnInstall();
            mainThreadStopped.Set();
        }

        /// <summary>
        /// Written by StopRtcuThread and read by stop_sim once its stop thread has ended; true only
        /// after a successful RtcuStop.
        /// </summary>
        private bool StopResult = false;

        /// <summary>
        /// Packs each IO id into a lookup key: low 16 bits are the type, bits 16-19 the channel;
        /// inputs put the channel at bit 16 and outputs at bit 20. E.g. type 3 channel 1 gives
        /// 0x30000|0x10000 as input and 0x130000 as output. Channel 0 entries are skipped.
        /// </summary>
        private void SetIONames(List<IOConfig> names, List<IODevice> ioExt)
        {
            ioNames.Clear();
            int type;
            byte chan;
            int id;
            foreach (IOConfig io in names)
            {
                // Worked case: io.id 0x30002 gives type 2 and channel 3, so an input becomes key
                // 0x30002 and an output 0x300002, which are the keys UpdateLedAndDipNames reads
                // for DIP 2 and LED 2.
                type = io.id & 0xFFFF;
                chan = (byte)((io.id & 0xF0000) >> 16);
                if (chan == 0)
                {
                    continue;
                }

                if (io.direction == (int)IODevice.EIODeviceType.IN)
                {
                    id = type | (chan << 16);
                }
                else
                {
                    id = type | (chan << 20);
                }
                // Several entries with the same key collect their names in one list.
                if (!ioNames.ContainsKey(id))
                {
                    List<IODevice.IOName> list = new List<IODevice.IOName>();
                    list.Add(new IODevice.IOName(io.name, io.desc));
                    ioNames.Add(id, list);
                }
                else
                {
                    ioNames[id].Add(new IODevice.IOName(io.name, io.desc));
                }
            }

            // The extension devices and the name table go to IOCore, and the LED and DIP tooltips
            // are rebuilt from the same table.
            IOCore.Instance.SetIOExt(ioExt);
            IOCore.Instance.SetIONames(ioNames);
            UpdateLedAndDipNames(ioNames);
        }

        /// <summary>
        /// Does nothing while an exit is pending or a session runs. Stop stays disabled until a
        /// power-state event from the running session enables it through UpdatePowerState.
        /// </summary>
        private void start_sim()
        {
            if (!mainThreadExit && !mainThreadRunning)
            {
                stopButton.Enabled = false;
                resetButton.Enabled = true;
                stopExecutionToolStripMenuItem.Enabled = false;
                LockLibMenu(true);
                if (mainThread == null)
                {
                    mainThread = new System.Threading.Thread(thSim);
                    mainThread.Start();
                }
                // Releases the worker's WaitOne, and thSim then starts the session.
                mainThreadWorking.Set();
            }
        }

        /// <summary>
        /// Runs off the UI thread; the stoppingRtcuThread guard makes concurrent calls from the
        /// stop thread, restart thread and crash path a no-op after the first.
        /// </summary>
        private void StopRtcuThread()
        {
            // The lock is held through RtcuStop and the wait. A second caller blocks on it and
            // then finds stoppingRtcuThread set, and thSim cannot mark a new session running
            // meanwhile.
            Monitor.Enter(stopLock);
            if (stoppingRtcuThread)
            {
                Monitor.Exit(stopLock);
                return;
            }
            stoppingRtcuThread = true;
            // Libraries are told the emulator is no longer running before the firmware is asked to
            // stop.
            libMan.OnEmuSetRunning(false);
            StopResult = false;
            if (FWCalls.RtcuStop() == 0)
            {
                // Waits for thSim to finish the session; the UI cleanup is then posted with
                // BeginInvoke because a blocking Invoke could deadlock while the UI thread pumps
                // in stop_sim.
                mainThreadStopped.WaitOne();
                if (!this.IsDisposed)
                {
                    Action stopComplete = () =>
                    {
                        libMan.OnLibraryEvent(LibraryEvents.EV_STOP, 0);
                        // LEDs 4, 5 and 6 are switched off once the session has ended.
                        physLEDs.SetValue(4, false);
                        physLEDs.SetValue(5, false);
                        physLEDs.SetValue(6, false);
                        LockLibMenu(false);
                    };
                    this.BeginInvoke(stopComplete);
                }
                StopResult = true;
            }
            else
            {
                // A failed RtcuStop leaves StopResult false and clears the guard, so a later call
                // can try again; the buttons go back to the current power state.
                RefreshPowerState();
                stoppingRtcuThread = false;
            }
            Monitor.Exit(stopLock);
        }

        /// <summary>
        /// Only the first caller gets past the lock; later calls return at once.
        /// </summary>
        private void ExitSim()
        {
            lock (mainThreadExitLock)
            {
                if (mainThreadExit)
                {
                    return;
                }
                mainThreadExit = true;
            }
            if (mainThread != null)
            {
                // Wakes the worker only so it sees mainThreadExit and leaves its loop.
                mainThreadWorking.Set();
                while (mainThread.IsAlive)
                {
                    // Messages are pumped while the worker ends, so UI work it queues meanwhile
                    // can still run.
                    Application.DoEvents();
                }
                mainThread.Join();
                mainThread = null;
            }
        }

        /// <summary>
        /// Re-applies the last stored power state, for example after a halt or a failed stop.
        /// </summary>
        private void RefreshPowerState()
        {
            UpdatePowerState(powerState);
        }

        /// <summary>
        /// Switches to the UI thread; PM_SLEEP_STOPPED shows "Start" and is enabled only if a device
        /// can run, INITIAL leaves the controls unchanged.
        /// </summary>
        private void UpdatePowerState(pm_pwr_event state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new PowerStateChangedHandler(UpdatePowerState), state);
                return;
            }
            // Stored before the switch, INITIAL included, so RefreshPowerState replays the latest
            // state.
            powerState = state;
            switch (state)
            {
                case pm_pwr_event.PM_SLEEP_READY:
                    stopButton.Enabled = true;
                    stopButton.Text = "Stop";
                    stopExecutionToolStripMenuItem.Enabled = true;
                    haltButton.Enabled = false;
                    canReset = true;
                    break;
                // Unlike PM_SLEEP_READY, this state enables Halt, except during a power-down.
                case pm_pwr_event.ENERGY_MEAS:
                    stopButton.Enabled = true;
                    stopButton.Text = "Stop";
                    stopExecutionToolStripMenuItem.Enabled = true;
                    haltButton.Enabled = !poweredDown;
                    canReset = true;
                    break;
                case pm_pwr_event.MODE5:
                case pm_pwr_event.MODE_LP:
                    haltButton.Enabled = false;
                    stopButton.Enabled = true;
                    stopButton.Text = "Stop";
                    stopExecutionToolStripMenuItem.Enabled = true;
                    canReset = true;
                    break;
                case pm_pwr_event.INITIAL:
                    // ignore
                    break;
                case pm_pwr_event.PM_SLEEP_STOPPED:
                    haltButton.Enabled = false;
                    stopButton.Enabled = canRun;
                    stopButton.Text = "Start";
                    stopExecutionToolStripMenuItem.Enabled = false;
                    canReset = false;
                    break;
            }
        }

        private delegate bool TryDelegate();

        /// <summary>
        /// Stops the running session on a separate thread while pumping messages so callbacks
        /// marshalled to the UI thread can still run; without wait the pumping ends after 10 s.
        /// Returns false if the stop did not succeed in time.
        /// </summary>
        private bool stop_sim(bool wait = false)
        {
            // With nothing running it returns true at once and changes no controls.
            if (mainThreadRunning)
            {
                stopButton.Enabled = false;
                stopExecutionToolStripMenuItem.Enabled = false;
                resetButton.Enabled = false;
                haltButton.Enabled = false;
                // stopRequested stops restart threads that reach try_start_sim during the stop
                // from starting a new session.
                stopRequested = true;
                // The stop runs on its own thread because StopRtcuThread blocks on
                // mainThreadStopped; the UI thread keeps pumping meanwhile.
                Thread stopThread = new Thread(StopRtcuThread);
                stopThread.Name = "Stop thread";
                stopThread.Start();
                if (wait)
                {
                    while (stopThread.IsAlive)
                    {
                        Application.DoEvents();
                    }
                }
                else
                {
                    // After 10 s the pumping ends even if the stop thread is still alive; that
                    // thread is left to finish on its own, and the StopResult it has not yet set
                    // is returned.
                    DateTime stopEnd = DateTime.Now.AddSeconds(10);
                    while (stopThread.IsAlive && DateTime.Now < stopEnd)
                    {
                        Application.DoEvents();
                    }
                }
                // Joined only when it has already ended, so the UI thread never blocks here.
                if (!stopThread.IsAlive)
                {
                    stopThread.Join();
                }
                stopRequested = false;
                return StopResult;
            }
            return true;
        }

        /// <summary>
        /// The halt handlers run on a separate thread between MpkEnter and MpkExit while the UI
        /// keeps pumping; nothing is done in PM_SLEEP_READY, where the halt button is disabled.
        /// </summary>
        private bool halt_sim()
        {
            // Returns false when no session runs, so no thread is created.
            if (mainThreadRunning)
            {
                haltButton.Enabled = false;
                stopButton.Enabled = false;
                Thread haltThread = new Thread(() =>
                {
                    if (powerState == pm_pwr_event.PM_SLEEP_READY)
                    {
                        return;
                    }
                    Common.MpkEnter();
                    FWCalls.moncCallHaltHandlers();
                    Common.MpkExit();
                    // The buttons disabled above come back from the current power state.
                    RefreshPowerState();
                });
                haltThread.Start();
                while (haltThread.IsAlive)
                {

                    Application.DoEvents();
                }
                haltThread.Join();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The stop and restart run on a background thread; endProgram and stopRequested are
        /// checked after the stop so closing or stopping during it prevents the restart.
        /// </summary>
        private void restart_sim()
        {
            // Without a device nothing happens and the buttons are left as they are.
            if (currentDevice == null)
            {
                return;
            }
            stopButton.Enabled = false;
            haltButton.Enabled = false;
            stopExecutionToolStripMenuItem.Enabled = false;
            Thread stopThread = new Thread(() =>
            {
                // The stop and the start run on one background thread; try_start_sim then moves to
                // the UI thread with Invoke.
                if (mainThreadRunning)
                {
                    StopRtcuThread();
                    Application.DoEvents();
                }
                if (endProgram || stopRequested)
                {
                    return;
                }
                try_start_sim();
            });
            stopThread.Start();
        }

        /// <summary>
        /// Called by the library manager from any thread; the work is done on the UI thread because
        /// PowerDownAndRestart changes controls.
        /// </summary>
        private bool DoPowerDownAndRestart(DateTime wakeTime)
        {
            // Invoke is synchronous, so the library manager waits until the power-down is set up;
            // the result is true whatever PowerDownAndRestart decided.
            if (this.InvokeRequired)
            {
                this.Invoke(new LibraryManager.DoPowerdownHandler(DoPowerDownAndRestart), wakeTime);
            }
            else
            {
                PowerDownAndRestart(wakeTime);
            }
            return true;
            
        }

        /// <summary>
        /// Entering power-down is refused while a previous restart thread still exists, so only one
        /// sleep can be pending at a time; load_project is cleared so waking resumes the already
        /// loaded program instead of reloading it.
        /// </summary>
        private bool PowerDownAndRestart(DateTime wakeTime)
        {
            lock (WakeLock)
            {
                sleepInterrupted = false;
                if (restartThread != null)
                {
                    // Already sleeping
                    return false;
                }
                // Cleared so the restart after waking resumes the loaded program; pdStopOnWake is
                // reset so an old stop request cannot cancel this sleep.
                load_project = false;
                pdStopOnWake = false;
                poweredDown = true;
            }
            haltButton.Enabled = false;
            // The restart thread stops the session, sleeps until the wake time or a pulse, and
            // then restarts; it sets restartThread back to null on each exit path except an
            // exception.
            restartThread = new Thread(() =>
            {
                if (mainThreadRunning)
                {
                    StopRtcuThread();
                    Application.DoEvents();
                }
                // WakeLock is held for the whole sleep except inside Monitor.Wait, so the wake
                // methods can only change the flags while this thread is waiting.
                lock (WakeLock)
                {
                    DateTime curTime = DateTime.Now;
                    // Waits in slices of at most 5000 ms so the loop rechecks the clock; when the
                    // wake time is under 10 s away it waits exactly the remaining time, e.g. 3.2 s
                    // left gives a 3200 ms wait.
                    while (wakeTime > curTime && !sleepInterrupted)
                    {
                        int sleepTime = 5000;
                        if (wakeTime < curTime.AddSeconds(10))
                        {
                            sleepTime = (int)(wakeTime - curTime).TotalMilliseconds;
                        }
                        // Monitor.Wait releases WakeLock while waiting, which lets
                        // WakePowerDownAndStop and WakePowerDownAndResume take the lock and pulse
                        // it; a true result means the sleep was cut short by a pulse rather than
                        // by the timeout.
                        if (Monitor.Wait(WakeLock, sleepTime))
                        {
                            sleepInterrupted = true;
                        }
                        // A stop request ends the sleep without restarting and reports
                        // PM_STOPPED so the buttons show "Start" again.
                        if (pdStopOnWake)
                        {
                            poweredDown = false;
                            restartThread = null;
                            libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_STOPPED, 0, 0);
                            return;
                        }
                        curTime = DateTime.Now;
                    }
                    // Cleared under the lock before the restart, so the StopAnyPD inside
                    // try_start_sim finds no power-down and returns at once.
                    poweredDown = false;
                    if (pdStopOnWake)
                    {
                        restartThread = null;
                        libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_STOPPED, 0, 0);
                        return;
                    }
                    // The RTC wake event is raised only when the wake time actually passed; a
                    // manual resume skips it and only applies the pending interrupts.
                    if (wakeTime <= curTime)
                    {
                        // A manual resume before the wake time leaves curTime earlier than
                        // wakeTime, so this event is skipped for it.
                        libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_TIMEOUT, 1, 0);
                    }
                    libMan.ApplyInterrupts();
                }
                // Called outside WakeLock because try_start_sim calls StopAnyPD, which takes
                // WakeLock, and also marshals to the UI thread.
                try_start_sim();
                restartThread = null;
            });
            restartThread.Start();
            return true;
        }

        /// <summary>
        /// Sets both flags and wakes every waiter; the sleep loop sees pdStopOnWake, ends without
        /// restarting and reports PM_STOPPED.
        /// </summary>
        public void WakePowerDownAndStop()
        {
            lock (WakeLock)
            {
                pdStopOnWake = true;
                sleepInterrupted = true;
                Monitor.PulseAll(WakeLock);
            }
        }

        /// <summary>
        /// Ends the sleep early without a stop flag, so the loop exits, pending interrupts are
        /// applied and the program restarts.
        /// </summary>
        public void WakePowerDownAndResume()
        {
            lock (WakeLock)
            {
                sleepInterrupted = true;
                Monitor.Pulse(WakeLock);
            }
        }

        /// <summary>
        /// Entry point for the library manager's wake request; resume picks between continuing and
        /// stopping, and the result is always true.
        /// </summary>
        private bool WakePowerDown(bool resume)
        {
            if (resume)
            {
                WakePowerDownAndResume();
            }
            else
            {
                WakePowerDownAndStop();
            }
            return true;
        }

        /// <summary>
        /// Returns true only when a power-down sleep was active and has been ended; with wait it
        /// also joins the restart thread so nothing restarts afterwards.
        /// </summary>
        private bool StopAnyPD(bool wait = false)
        {
            // The check is made under WakeLock, but the thread read and the wake below happen
            // after the lock is released.
            lock (WakeLock)
            {
                if (!poweredDown)
                {
                    return false;
                }
            }
            // The restart thread clears its field as it ends, so it is read once, before the wake.
            // Messages are pumped while it ends: the libraries it tells of the stop may wait for
            // this thread.
            Thread pdThread = restartThread;
            WakePowerDownAndStop();
            while (wait && pdThread != null && pdThread.IsAlive)
            {
                Application.DoEvents();
            }
            return true;
        }

        /// <summary>
        /// Last power state from the library manager, replayed by RefreshPowerState; it starts as
        /// PM_SLEEP_STOPPED so the first refresh shows "Start".
        /// </summary>
        private pm_pwr_event powerState = pm_pwr_event.PM_SLEEP_STOPPED;
        /// <summary>
        /// Guards poweredDown, pdStopOnWake, sleepInterrupted and the check on restartThread, and
        /// is the monitor the power-down sleep waits on.
        /// </summary>
        private object WakeLock = new object();
        private bool pdStopOnWake = false;
        private bool poweredDown = false;
        private bool sleepInterrupted = false;
        private Thread restartThread = null;

        /// <summary>
        /// A reset requested by a library restarts the device without reloading the project or
        /// writing flash.
        /// </summary>
        private bool DoReset()
        {
            load_project = false;
            try_restart_sim();
            return true;
        }

        /// <summary>
        /// A stop requested by a library takes the same path as the Stop button.
        /// </summary>
        private bool DoStop()
        {
            return try_stop_sim();
        }

        private void UpdateNames(object sender, EventArgs e)
        {
            // The tooltip names the project file if there is one, otherwise the RPC if set,
            // otherwise the VSX.
            if (commServer.ProjectPath == null)
            {
                if (string.IsNullOrEmpty(commServer.RPCPath))
                {
                    toolTip1.SetToolTip(restartButton, "Load " + commServer.VplAppPath + " and run");
                }
                else
                {
                    toolTip1.SetToolTip(restartButton, "Load " + commServer.RPCPath + " and run");
                }
            }
            else
            {
                toolTip1.SetToolTip(restartButton, "Load " + commServer.ProjectPath + " and run");
            }
        }

        /// <summary>
        /// May be called from worker threads; endProgram is checked before marshalling so a closing
        /// form is not invoked, and checked again on the UI thread because it can change in
        /// between.
        /// </summary>
        private bool try_start_sim()
        {
            // Without wait this only signals a pending power-down to stop. From the restart thread
            // itself, poweredDown is already false, so it does nothing.
            StopAnyPD();
            if (!mainThreadRunning)
            {
                if (endProgram)
                {
                    return false;
                }
                if (this.InvokeRequired)
                {
                    // Invoke runs the same method on the UI thread and hands its bool back to the
                    // worker that called it.
                    return (bool)this.Invoke(new TryDelegate(try_start_sim));
                }
                if (stopRequested || endProgram)
                {
                    return false;
                }
                if (currentDevice == null)
                {
                    return false;
                }
                UpdateNames(this, EventArgs.Empty);
                // If prepare_sim fails, nothing is started and false is returned.
                if (prepare_sim())
                {
                    start_sim();
                    return true;
                }
                // The load failed: the buttons come back as they were before the attempt.
                UpdatePowerState(pm_pwr_event.PM_SLEEP_STOPPED);
            }
            return false;
        }

        /// <summary>
        /// A pending power-down is cancelled first; if no session is running only the reset button
        /// is disabled and the result is still true.
        /// </summary>
        private bool try_stop_sim()
        {
            // The wait lets a pending power-down thread end before the buttons are refreshed.
            if (StopAnyPD(true))
            {
                RefreshPowerState();
            }
            if (mainThreadRunning)
            {
                if (this.InvokeRequired)
                {
                    return (bool)this.Invoke(new TryDelegate(try_stop_sim));
                }
                // The result is true either way; PM_STOPPED is reported only when the stop
                // succeeded.
                bool success = stop_sim();
                if (success)
                {
                    libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_STOPPED, 0, 0);
                }
                return true;
            }
            else
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((Action)(() =>
                    {
                        resetButton.Enabled = false;
                    }));
                }
                else
                {
                    resetButton.Enabled = false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true whether or not a session was running.
        /// </summary>
        private bool try_halt_sim()
        {
            if (mainThreadRunning)
            {
                if (this.InvokeRequired)
                {
                    return (bool)this.Invoke(new TryDelegate(try_halt_sim));
                }
                halt_sim();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Called through the halt handler installed in libMan_EmuRunning, possibly off the UI
        /// thread. It only disables Halt, and does nothing once the form is disposed.
        /// </summary>
        private void HaltHandler()
        {
            if (!this.IsDisposed)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(HaltHandler));
                }
                else
                {
                    haltButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Refused while an exit is pending, so after a device switch a library reset cannot start
        /// anything until the user presses Load &amp; Run or Start.
        /// </summary>
        private bool try_restart_sim()
        {
            if (mainThreadExit)
            {
                return false;
            }
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new TryDelegate(try_restart_sim));
            }
            restart_sim();
            return true;
        }

        /// <summary>
        /// One button toggles: it stops when running or powered down, otherwise it restarts without
        /// reloading the project.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            // A power-down counts as running here, so the button cancels the pending restart
            // instead of starting a new session.
            if (mainThreadRunning || poweredDown)
            {
                try_stop_sim();
            }
            else
            {
                lock (mainThreadExitLock)
                {
                    // Start clears the exit flag as Load & Run does, but leaves load_project
                    // false, so the flash from the last load is used.
                    mainThreadExit = false;
                }
                load_project = false;
                SaveLayout();
                try_restart_sim();
            }
        }

        private void libraryMenu_OnCheckedChanged(LibraryMenu menu, LibImpl lib, bool check)
        {
            // Shows or hides the library's window to match its menu check.
            libMan.ShowGui(lib.bus, lib.name, check);
        }

        private void libraryMenu_OnShowConfig(LibraryMenu menu, LibImpl lib)
        {
            libMan.ToggleConfig(lib.bus, lib.name);
        }

        private void libraryMenu_OnSwitchChild(LibraryMenu menu, LibImpl oldChild, LibImpl newChild)
        {
            // The new child's window opens only if there was no old child or the old child's
            // window was visible; the configuration is checked again because the enabled instance
            // changed.
            bool show = oldChild == null || libMan.AppSettings.GetLib(oldChild.bus, oldChild.name).guiVisible;
            if (oldChild != null)
            {
                libMan.ShowGui(oldChild.bus, oldChild.name, false);
                libMan.EnableInstance(oldChild.bus, oldChild.name, false);
            }
            libMan.EnableInstance(newChild.bus, newChild.name, true);
            if (show)
            {
                menu.Checked = libMan.ShowGui(newChild.bus, newChild.name, true);
            }
            libMan.CheckLibConfig();
            RefreshLibMenu();
        }

        /// <summary>
        /// Saves library window positions and this form's position and size; with no settings
        /// loaded nothing is saved, and the result is always true.
        /// </summary>
        private bool SaveLayout()
        {
            if (libMan.AppSettings != null)
            {
                libMan.UpdateLocations();
                libMan.AppSettings.position = this.Location;
                libMan.AppSettings.size = this.Size;
                libMan.SaveSettings();
            }
            return true;
        }

        // FORM CLOSING
        private void SimulatorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // endProgram is set first so restart threads started during the stop give up instead
            // of starting again.
            endProgram = true;
            StopAnyPD(true);
            // If the stop fails, closing is cancelled and nothing below runs, so the comm server,
            // worker and device all stay open.
            if (!stop_sim(true))
            {
                e.Cancel = true;
                MessageBox.Show("Can not close while the emulator is booting.\nPlease try again later.", "Emulator booting");
            }
            else
            {
                commServer.Stop();
                // ExitSim ends the worker before the device is closed and the halt descriptor is
                // freed, since the worker and firmware may still use them.
                ExitSim();
                SaveLayout();
                System.Console.WriteLine("Send SIM_CLOSE event");
                libMan.OnLibraryEvent(LibraryEvents.EV_SIM_CLOSE, 0);
                libMan.CloseDevice();
                if (moncHaltDesc != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(moncHaltDesc);
                    moncHaltDesc = IntPtr.Zero;
                }
            }
        }

        // SAVE LAYOUT
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveLayout();
        }

        /// <summary>
        /// A cancelled dialog changes nothing; otherwise the file is routed by its extension.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                SetFile(openFileDialog1.FileName);
            }
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Puts every run control back to the stopped look, with "Start" on the toggle button and
        /// Halt off, enabled only when canRun is true.
        /// </summary>
        private void SetRunnable(bool canRun)
        {
            this.canRun = canRun;

            stopButton.Enabled = canRun;
            stopButton.Text = "Start";
            haltButton.Enabled = false;
            canReset = false;
            runToolStripMenuItem.Enabled = canRun;
            stopExecutionToolStripMenuItem.Enabled = canRun;
            restartButton.Enabled = canRun;
        }

        private LibraryManager.LoadError LoadDevice(uint ser)
        {
            // The serial is written with nine digits, so 1234 becomes the folder "000001234".
            string deviceFile = System.IO.Path.Combine(deviceFolder, ser.ToString("D9"), "device.xml");
            if (!System.IO.File.Exists(deviceFile))
            {
                SetRunnable(false);
                MessageBox.Show("Could not find the device " + ser.ToString("D9"), "Device not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return LibraryManager.LoadError.NOT_FOUND;
            }
            // A file that will not load gives INVALID_DEV; otherwise the target is looked up
            // before the device is opened.
            var dev = Common.LoadData<Simulator.data.Device>(deviceFile);
            LibraryManager.LoadError error;
            if (dev == null)
            {
                error = LibraryManager.LoadError.INVALID_DEV;
            }
            else
            {
                dev.trg = targets.Get(dev.target);
                error = SelectDevice(dev);
            }
            // A message box is shown only for RUNNING, IN_USE and INVALID_DEV; any other error is
            // just returned to the caller.
            if (error != LibraryManager.LoadError.OK)
            {
                if (error == LibraryManager.LoadError.RUNNING)
                {
                    MessageBox.Show("Could not stop the running device\nPlease try again when it is done booting.", "Failed to stop device", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (error == LibraryManager.LoadError.IN_USE)
                {
                    MessageBox.Show("Could not open the device " + ser.ToString("D9") + "\nIs the device already in use?", "Failed to open device", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (error == LibraryManager.LoadError.INVALID_DEV)
                {
                    MessageBox.Show("Could not load the device " + ser.ToString("D9") + "\nThe device appears to be invalid.", "Failed to load device", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return error;
        }

        /// <summary>
        /// Tests whether the title bar area at a saved position would touch any screen, so a window
        /// is not restored off-screen.
        /// </summary>
        private bool ViewableLocation(Point pos, Size sz, Rectangle clientRect)
        {
            // Worked case: a 300 x 200 window with a 284 x 161 client area has a border of 8, so
            // the title bar tested is 284 wide and 200 - 161 - 8 - 2 = 29 high.
            int borderWidth = (sz.Width - clientRect.Width) / 2;
            Rectangle titleBar = new Rectangle(pos.X + borderWidth, pos.Y + 1, clientRect.Width, sz.Height-clientRect.Height- borderWidth -2);
            foreach (Screen s in Screen.AllScreens)
            {
                if (s.Bounds.IntersectsWith(titleBar))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops the current session, unloads libraries and closes the current device before
        /// opening the new one; a null device leaves the form with no device and returns OK.
        /// </summary>
        private LibraryManager.LoadError SelectDevice(Simulator.data.Device dev)
        {
            // The controls are disabled first; a failed stop turns them back on and returns
            // RUNNING without closing anything.
            SetRunnable(false);
            if (!stop_sim(true))
            {
                SetRunnable(true);
                return LibraryManager.LoadError.RUNNING;
            }
            // Libraries are told the simulation is closing before the event list is cleared and
            // the libraries are unloaded.
            libMan.OnLibraryEvent(LibraryEvents.EV_SIM_CLOSE, 0);
            // ClearEvents drops all library event subscribers, so the form's own LibraryEvent
            // handler is added again right after.
            libMan.ClearEvents();
            libMan.LibraryEvent += new LibraryEventHandler(libMan_LibraryEvent);
            SaveLayout();
            // Ends the worker thread, so the next start with the new device creates a new thread.
            ExitSim();
            currentDevice = null;
            Program.CurDevice = 0;
            libMan.UnloadLibraries();
            libMan.CloseDevice();
            if (dev == null)
            {
                Simulator.Properties.Settings.Default.LastDevice = 0;
                Simulator.Properties.Settings.Default.Save();
                ShowDevice(null);
                populateLibMenu();
                return LibraryManager.LoadError.OK;
            }
            Program.CurDevice = dev.target;
            LibraryManager.LoadError ret = libMan.SetDevice(dev, deviceFolder, targets.Get(dev.target));
            if (ret != LibraryManager.LoadError.OK)
            {
                ShowDevice(null);
                populateLibMenu();
                return ret;
            }
            // If the libraries fail to load, LIB_LOAD is returned with no device shown and
            // currentDevice still null.
            if (!libMan.LoadLibraries(dev.Serial))
            {
                ShowDevice(null);
                return LibraryManager.LoadError.LIB_LOAD;
            }
            IOCore.Instance.DipSwChanged += new EventHandler(IO_DipSwChanged);
            currentDevice = dev;
            populateLibMenu();
            // The saved size is used only if both dimensions are positive, and the saved position
            // only if its title bar would be on a screen.
            if (libMan.AppSettings.size.Width > 0 && libMan.AppSettings.size.Height > 0)
            {
                Size = libMan.AppSettings.size;
                if (ViewableLocation(libMan.AppSettings.position, Size, ClientRectangle))
                {
                    Location = libMan.AppSettings.position;
                }
            }
            // LED & DIP count
            physLEDs.UserCount = IOCore.Instance.GetOnboard().LedCount;
            // The DIP switch count and value come from the device's onboard IO.
            dipsw1.Count = IOCore.Instance.GetOnboard().DipCount;
            dipsw1.Value = IOCore.Instance.GetOnboard().DipVal;

            libMan.ShowVisibleGui();
            SetRunnable(true);
            ShowDevice(dev);
            libMan.CheckLibConfig();
            RefreshLibMenu();
            Simulator.Properties.Settings.Default.LastDevice = dev.Serial;
            Simulator.Properties.Settings.Default.Save();
            return LibraryManager.LoadError.OK;
        }

        /// <summary>
        /// Updates the device labels, the window title and the thumbnail; a null device shows "No
        /// device" and "N/A".
        /// </summary>
        private void ShowDevice(Simulator.data.Device dev)
        {
            thumb.SetDevice(dev);
            if (dev == null)
            {
                targetType.Text = "No device";
                targetName.Text = "";
                toolTip1.SetToolTip(targetName, string.Empty);
                serialNumber.Text = "N/A";
                this.Text = "No device";
            }
            else
            {
                targetType.Text = dev.trg.Type + ":";
                targetName.Text = dev.Name;
                toolTip1.SetToolTip(targetName, dev.Name);
                serialNumber.Text = dev.Serial.ToString("D9");
                this.Text = dev.trg.Type;
            }
        }

        /// <summary>
        /// Events this form raised itself are skipped, so a change made on the switch is not
        /// written back into it.
        /// </summary>
        private void IO_DipSwChanged(object sender, EventArgs e)
        {
            if (sender != this)
            {
                dipsw1.Value = IOCore.Instance.GetOnboard().DipVal;
            }
        }

        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            restartButton_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Load &amp; Run reloads the project and flash; mainThreadExit is cleared because ExitSim
        /// may have set it when the device was switched.
        /// </summary>
        private void restartButton_Click(object sender, EventArgs e)
        {
            lock (mainThreadExitLock)
            {
                mainThreadExit = false;
            }
            load_project = true;
            SaveLayout();
            try_restart_sim();
        }

        private void resetLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Internal signal 3 stays set while the button is held down; the reset power event is sent
        /// only when a session can be reset.
        /// </summary>
        private void resetButton_MouseDown(object sender, MouseEventArgs e)
        {
            IOCore.Instance.SetInternalSignal(3, true);
            if (canReset)
            {
                libMan.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_RESET | PWR_ISR_TYPES.SWITCH_UP, 0, 0);
            }
        }

        private void resetButton_MouseUp(object sender, MouseEventArgs e)
        {
            IOCore.Instance.SetInternalSignal(3, false);
        }

        /// <summary>
        /// Empty: the reset button works through its MouseDown and MouseUp handlers instead.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
        }

        private void stopExecutionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts only while the button reads "Stop", so this menu item never starts a session.
            if (stopButton.Text.Equals("Stop"))
            {
                stopButton_Click(this, EventArgs.Empty);
            }
        }

        private void dipsw1_ValueChanged(object sender, EventArgs e)
        {
            // The new value is stored on the onboard IO and announced with this form as sender,
            // which IO_DipSwChanged then skips.
            IOCore.Instance.GetOnboard().DipVal = dipsw1.Value;
            IOCore.Instance.OnDipSwChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// DIP names are looked up as 0x30000|index and LED names as 0x300000|index, matching the
        /// keys built in SetIONames; several names for one key are joined on separate lines.
        /// </summary>
        private void UpdateLedAndDipNames(Dictionary<int, List<IODevice.IOName>> ioNames)
        {
            // The DIP loop always covers four switches, while the LED loop follows
            // physLEDs.UserCount; a key with no names clears that tooltip.
            int i;
            for (i = 0; i < 4; i++)
            {
                int id = 0x30000 | i;
                if (ioNames.ContainsKey(id))
                {
                    List<IODevice.IOName> names = ioNames[id];
                    StringBuilder str = new StringBuilder();
                    foreach (IODevice.IOName n in names)
                    {
                        str.AppendLine(n.Name);
                        if (n.Desc != null)
                        {
                            str.AppendLine("\t" + n.Desc);
                        }
                    }
                    dipsw1.SetName(i, str.ToString());
                }
                else
                {
                    dipsw1.SetName(i, null);
                }
            }
            for (i = 0; i < physLEDs.UserCount; i++)
            {
                int id = 0x300000 | i;
                if (ioNames.ContainsKey(id))
                {
                    List<IODevice.IOName> names = ioNames[id];
                    StringBuilder str = new StringBuilder();
                    foreach (IODevice.IOName n in names)
                    {
                        str.AppendLine(n.Name);
                        if (n.Desc != null)
                        {
                            str.AppendLine("\t" + n.Desc);
                        }
                    }
                    physLEDs.SetName(i, str.ToString());
                }
                else
                {
                    physLEDs.SetName(i, null);
                }
            }
            physLEDs.UpdateTooltips();
        }

        /// <summary>
        /// The item toggles its own check on click, and the form's TopMost follows it.
        /// </summary>
        private void alwaysOntopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.TopMost = alwaysOntopToolStripMenuItem.Checked;
        }

        private void haltButton_Click(object sender, EventArgs e)
        {
            try_halt_sim();
        }

        private void resetLayoutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Library windows are laid out again to the right of this form.
            libMan.ResetLayout(new Point(Left + Width, Top));
        }

        private void deviceMenu_Click(object sender, EventArgs e)
        {
            // The dialog may close the current device through CloseCurrentDevice before a new one
            // is picked; on OK the chosen device is opened by serial.
            LoadDeviceForm devForm = new LoadDeviceForm(targets, deviceFolder);
            Common.AddHelpFor(devForm, "10010");
            devForm.CurrentDev = currentDevice;
            devForm.CloseCurrentDevice += new CancelEventHandler(devForm_CloseCurrentDevice);
            if (devForm.ShowDialog() == DialogResult.OK)
            {
                Simulator.data.Device newDev = devForm.SelectedDevice;
                LoadDevice(newDev.Serial);
            }
            devForm.Dispose();
        }

        private void devForm_CloseCurrentDevice(object sender, CancelEventArgs e)
        {
            // A failed close cancels the dialog's request, so the current device stays open.
            LibraryManager.LoadError result = SelectDevice(null);
            if (result != LibraryManager.LoadError.OK)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Move and Resize both recompute the default spot for library windows at the form's right
        /// edge.
        /// </summary>
        private void SimulatorForm_Move(object sender, EventArgs e)
        {
            libMan.SetDefaultLocation(Location.X + this.Width, Location.Y);
        }

        private void SimulatorForm_Resize(object sender, EventArgs e)
        {
            libMan.SetDefaultLocation(Location.X + this.Width, Location.Y);
        }

        private TaskbarThumbnail thumb;

        /// <summary>
        /// The two thumbnail messages are handled before the base handler, which still runs for
        /// every message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch(m.Msg)
            {
                case TaskbarTools.WM_DWMSENDICONICTHUMBNAIL:
                    thumb.SendIconThumbnail(m.LParam);
                    break;
                case TaskbarTools.WM_DWMSENDICONICLIVEPREVIEWBITMAP:
                    thumb.ShowLivePreview();
                    break;
            }
            base.WndProc(ref m);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm ab = new AboutForm();
            ab.ShowDialog(this);
            ab.Dispose();
        }

        /// <summary>
        /// The library configuration is applied again only when the settings dialog returns OK.
        /// </summary>
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SettingsForm s = new SettingsForm();
            Common.AddHelpFor(s, "10030");
            if (s.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                libMan.ApplyConfiguration();
            }
            s.Dispose();
        }

        /// <summary>
        /// The menu item is created hidden; clicking it throws a NullReferenceException straight
        /// from the UI event handler.
        /// </summary>
        private void crashEmulatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            throw new NullReferenceException("Test error message that is very long, long enough that it could prevent it from being received by some email servers around the internet.");
        }

    }
}
