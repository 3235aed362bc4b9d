#define DEBUG

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Simulator
{
    /// <summary>
    /// Manages the Libraries and Settings.
    /// </summary>
    class LibraryManager : ILibManager
    {
        #region Members
        /// <summary>
        /// Enum for Load Errors
        /// </summary>
        public enum LoadError
        {
            OK = 0,
            NOT_FOUND = 1,
            LIB_LOAD = 2,
            IN_USE = 3,
            RUNNING = 4,
            INVALID_DEV = 5
        }

        /// <summary>
        /// The Default area name key.
        /// </summary>
        private const string DEFAULT_AREA_KEY = "default";

        /// <summary>
        /// The application Settings, should not be used outside this class.
        /// </summary>
        public Settings AppSettings;

        /// <summary>
        /// An Event, fired on Library specific Events
        /// </summary>
        public event LibraryEventHandler LibraryEvent;

        /// <summary>
        /// The target of the current device.
        /// </summary>
        private data.Target target;

        /// <summary>
        /// The current device.
        /// </summary>
        private data.Device dev;

        /// <summary>
        /// Stream to lock the Settings file.
        /// </summary>
        public FileStream LockFile = null;

        /// <summary>
        /// The domain the library dlls are loaded into.
        /// </summary>
        private AppDomain GuiLibsDomain = null;

        /// <summary>
        /// The parents main windows handle.
        /// </summary>
        public IntPtr ParentHandle = IntPtr.Zero;

        /// <summary>
        /// Default window location.
        /// </summary>
        private Point defaultWindowLocation = Point.Empty;

        /// <summary>
        /// The Path for the library dlls.
        /// </summary>
        public string LibraryPath = Path.Combine(Application.StartupPath, "modules");

        /// <summary>
        /// The Dictionary containing all areas defined in the 'descriptions.xml'.
        /// </summary>
        private Dictionary<string, Simulator.Area> libAreas = new Dictionary<string, Simulator.Area>();

        /// <summary>
        /// The Dictionary containing all busses defined in the 'descriptions.xml'.
        /// </summary>
        private Dictionary<string, Bus> libBusses = new Dictionary<string, Bus>();

        /// <summary>
        /// The default area used for libraries, that are not defined in the 'descriptions.xml'.
        /// </summary>
        private Area defaultArea = new Area();
        #endregion

        #region Constructor
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public LibraryManager()
        {
            defaultArea.name = DEFAULT_AREA_KEY;
            defaultArea.desc = "Unsorted libraries";
            defaultArea.title = "Unknown";
            Common.SetBasePath(Application.StartupPath);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks if the given device is 'valid'.
        /// </summary>
        private bool IsValid(data.Device dev)
        {
            // The serial passes only when its second group of three decimal digits is 999. For
            // example, 123999456 / 1000 = 123999, and 123999 % 1000 = 999, so it is accepted.
            // 123456789 gives 456 and is rejected.
            uint testYear =  dev.Serial/1000 % 1000;
            return testYear == 999;
        }

        /// <summary>
        /// Sets the current device to be used and loads the corresponding settings file.
        /// Also ensures that no other emulator uses the device.
        /// </summary>
        /// <param name="dev">Device to use.</param>
        public LoadError SetDevice(data.Device dev, string deviceFolder, data.Target target)
        {
            // The device is checked before any state is touched, so an INVALID_DEV result leaves
            // the previous device, target and profile path as they were.
            if (!IsValid(dev))
            {
                return LoadError.INVALID_DEV;
            }
            this.dev = dev;
            this.target = target;
            // The profile folder is the serial padded to nine digits, so serial 42 maps to
            // "000000042". GetSerial uses the same format, and both must stay in step.
            Common.SetProfilePath(Path.Combine(deviceFolder, dev.Serial.ToString("D9")));
            // The profile path must be set before LoadSettings, because that method takes the lock
            // and reads the settings from this folder.
            if (!LoadSettings())
            {
                // If the lock cannot be taken, the device and target are cleared again, so a
                // device held by another instance is never left as current.
                this.dev = null;
                this.target = null;
                return LoadError.IN_USE;
            }
            return LoadError.OK;
        }

        /// <summary>
        /// Used to close the current device and release all resources.
        /// </summary>
        public void CloseDevice()
        {
            // Closing the lock stream releases the profile for other emulator instances. It is
            // nulled so a later LoadSettings or CloseDevice does not close it twice.
            if (this.LockFile != null)
            {
                this.LockFile.Close();
                this.LockFile = null;
            }
            this.AppSettings = null;
            dev = null;
            target = null;
        }

        /// <summary>
        /// Saves the given settings to the given file.
        /// </summary>
        /// <param name="filename">The file to save the settings to.</param>
        /// <param name="settings">The settings to save.</param>
        /// <returns>True if settings were saved successfully, false otherwise.</returns>
        static private bool saveSettings(string filename, Settings settings)
        {
            // The outer try catches failures from building the XmlSerializer. The inner try
            // catches failures from opening or writing the file. Both paths return false.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                FileStream fs = null;
                try
                {
                    // FileMode.Create truncates an existing file, so a failed Serialize can leave
                    // a partly written settings.xml behind.
                    fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                    serializer.Serialize(fs, settings);
                }
                catch (System.Exception)
                {
                    return false;
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Save failed: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the settings from the given file.
        /// </summary>
        /// <param name="filename">The file to load the settings from.</param>
        /// <returns>The loaded settings or null if an error occured.</returns>
        static private Settings loadSettings(string filename)
        {
            // A missing or unreadable file is handled by the outer catch and returns null without
            // a message. Only a file that opens but fails to deserialize shows the dialog. The
            // caller falls back to defaults in both cases.
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(Settings));
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                Settings ret = null;
                try
                {
                    ret = (Settings)deserializer.Deserialize(fs);
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Failed to load settings. Default settings will be used.", "Load error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    fs.Close();
                }
                return ret;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Load failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads the Settings file that corresponds to the set device ID
        /// </summary>
        /// <returns>True if successful, false if already locked.</returns>
        public bool LoadSettings()
        {
            // close old lock:
            if (LockFile != null)
            {
                LockFile.Close();
                LockFile = null;
            }
            // lock new settings file
            try
            {
                // File.Open with only a mode and an access opens the file with FileShare.None. A
                // second instance opening the same profile therefore gets an IOException here and
                // reports the device as in use.
                LockFile = File.Open(Common.GetProfilePath("lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                // Mono enforces the sharing mode only within one process; a lock on the first
                // byte keeps other instances out.
                LockFile.Lock(0, 1);
            }
            catch (IOException)
            {
                if (LockFile != null) LockFile.Close();
                LockFile = null;
                return false;
            }

            // The lock is taken before the settings are read, so two instances never load or save
            // the same settings.xml together.
            AppSettings = loadSettings(Common.GetProfilePath("settings.xml"));

            // Null covers both a missing file and a corrupt file. Either way, empty default
            // settings are used.
            if (AppSettings == null)
            {
                AppSettings = new Settings();
            }
            // CreateTree runs on loaded and fresh settings alike, so everything after this point
            // can rely on it having been called.
            AppSettings.CreateTree();

            return true;
        }

        /// <summary>
        /// Saves the settings to the specific Settings file.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public bool SaveSettings()
        {
            // With no settings loaded, for example after CloseDevice, there is nothing to write,
            // and this counts as success.
            if (AppSettings != null)
            {
                return saveSettings(Common.GetProfilePath("settings.xml"), this.AppSettings);
            }
            return true;
        }

        /// <summary>
        /// Returns the serial number of the actual device as a string.
        /// </summary>
        /// <returns></returns>
        public String GetSerial()
        {
            return dev.Serial.ToString("D9");
        }

        /// <summary>
        /// Applies all global configuration of the IO core (e.g.: c-link port).
        /// </summary>
        public void ApplyConfiguration()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // A port of zero or less leaves the link port untouched. The call is also skipped when
            // the firmware does not export the function.
            if (settings.vprogPort > 0)
            {
                if (FWCalls.emu_link_port != null) FWCalls.emu_link_port((ushort)settings.vprogPort);
            }
        }

        /// <summary>
        /// Runs a lib by name (and bus) and closes its configuration window.
        /// </summary>
        /// <param name="bus">The bus of the lib to load.</param>
        /// <param name="name">The name of the lib to load.</param>
        /// <returns>Returns true.</returns>
        private bool load_module(string bus, string name)
        {
            System.Diagnostics.Debug.WriteLine("Register library " + bus + "(" + name + ")");
            GuiLib lib = GetGUILib(bus, name);
            if (lib != null)
            {
                System.Diagnostics.Debug.WriteLine("GUI ready to init!");
                // The library is started first and its configuration window is then closed without
                // saving.
                lib.run_library();
                lib.CloseConfig(false);
            }
            // Every path returns true, so run_libraries goes through all active libraries.
            return true;
        }

        /// <summary>
        /// Checks if all libraries are running with current config.
        /// </summary>
        /// <returns></returns>
        public bool CheckLibConfig()
        {
            String error = null;
            String warning = null;
            bool anyError = false;
            // Only active libraries are checked. Each checked library gets either a warning or an
            // error stored, and the other field is cleared.
            foreach (Bus bus in libBusses.Values)
            {
                foreach (Simulator.LibImpl lib in bus.libraries.Values)
                {
                    Library library = AppSettings.GetLib(lib.bus, lib.name);
                    if (library != null && library.active)
                    {
                        if (lib.lib.CheckConfig(out error, out warning))
                        {
                            library.warning = warning;
                            library.error = null;
                        }
                        else
                        {
                            library.warning = null;
                            library.error = error;
                            anyError = true;
                        }

                    }
                }
            }
                        
            // anyError is set when any library reports an error, so the method returns true only
            // when no active library has a config error.
            return !anyError;
        }
        /// <summary>
        /// Loads all enabled libraries.
        /// </summary>
        /// <returns>bool.</returns>
        public bool run_libraries()
        {

            bool result;

            foreach (Simulator.Library settings in this.AppSettings.Libraries)
            {
                if (settings.active)
                {
                    result = load_module(settings.bus, settings.name);
                    if (!result)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves the setting 'name' of lib 'guid' (bus 'bus') to 'value'.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <param name="value"></param>
        public void SaveSetting(string bus, string name, string settings, string value)
        {
            try
            {
                // Writing to an unknown library throws because GetLib returns null. That exception
                // is swallowed, so the value is simply dropped.
                this.AppSettings.GetLib(bus, name).config[settings] = value;
            }
            catch (Exception)
            {
                // ignore and continue
            }
        }

        /// <summary>
        /// Reads the setting 'name' of lib 'guid' (bus 'bus').
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <returns>The value or null</returns>
        public string GetSetting(string bus, string name, string settings)
        {
            try
            {
                Library l = AppSettings.GetLib(bus, name);
                if (l == null || !l.config.ContainsKey(settings)) return null;
                return l.config[settings];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets if the library is used
        /// </summary>
        /// <param name="id">The Library int id.</param>
        /// <returns>0 if the library is not used or the 2byte (version/model/mode/launcher) id of the library.</returns>
        public ushort GetLibraryUsed(ushort id)
        {
            // Without the firmware function, every library is reported as unused (0).
            if (FWCalls.UsesLibrary != null) return FWCalls.UsesLibrary(id);
            return 0;
        }

        /// <summary>
        /// Fires the LibraryEvent event.
        /// </summary>
        /// <param name="ev">The event type.</param>
        /// <param name="arg">The event argument.</param>
        public virtual void OnLibraryEvent(LibraryEvents ev, int arg)
        {
            if (LibraryEvent != null) LibraryEvent(ev, arg);
        }

        /// <summary>
        /// Removes all LibraryEvents
        /// </summary>
        public virtual void ClearEvents()
        {
            LibraryEvent = null;
        }

        /// <summary>
        /// Handles the request of a GUI element to show or hide.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <param name="show"></param>
        public bool ShowGui(string bus, string name, bool show)
        {
            GuiLib lib = GetGUILib(bus, name);
            if (lib != null && AppSettings != null)
            {
                Library settings = AppSettings.GetLib(bus, name);
                if (settings == null) return false;
                // If the stored flag already matches the request, the library is not called at
                // all.
                if (settings.guiVisible == show)
                    return true; //nothing to do

                // The library returns its resulting visibility. When this differs from the
                // request, the stored flag is set to the opposite of the request, so it follows
                // the actual window state.
                if (lib.ShowGUI(this.ParentHandle, show, this.defaultWindowLocation.X, this.defaultWindowLocation.Y) == show)
                {
                    settings.guiVisible = show;
                    return true;
                }
                else
                    settings.guiVisible = !show;
            }
            return false;
        }

        /// <summary>
        /// Forces a configuration window to be shown.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        public bool ShowConfig(string bus, string name)
        {
            GuiLib lib = GetGUILib(bus, name);
            if (lib != null)
            {
                // An already visible configuration window counts as success and is not shown
                // again.
                if (this.AppSettings.GetLib(bus, name).configVisible) return true;
                if (lib.ShowConfig(this.ParentHandle))
                {
                    this.AppSettings.GetLib(bus, name).configVisible = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Toggles a configuration window.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        public bool ToggleConfig(string bus, string name)
        {
            GuiLib lib = GetGUILib(bus, name);
            if (lib != null)
            {
                // The next three steps run only after the window actually closes: the flag is
                // cleared, all configurations are rechecked, and listeners are notified.
                if (this.AppSettings.GetLib(bus, name).configVisible)
                {
                    if (lib.CloseConfig(false))
                    {
                        this.AppSettings.GetLib(bus, name).configVisible = false;
                        // Check config for warning
                        this.CheckLibConfig();
                        // send lib event
                        this.OnLibraryEvent(LibraryEvents.EV_CONFIG_CLOSE, 0);
                        return true;
                    }
                }
                else
                {
                    if (lib.ShowConfig(this.ParentHandle))
                    {
                        this.AppSettings.GetLib(bus, name).configVisible = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closes a visible configuration window (optionally saving first).
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <param name="save"></param>
        public bool CloseConfig(string bus, string name, bool save)
        {
            GuiLib lib = GetGUILib(bus, name);
            if (lib != null)
            {
                // A configuration window that is already closed counts as success, and no recheck
                // or event is fired.
                if (!this.AppSettings.GetLib(bus, name).configVisible) return true;
                if (lib.CloseConfig(save))
                {
                    this.AppSettings.GetLib(bus, name).configVisible = false;
                    // Check config for warning
                    this.CheckLibConfig();
                    // send lib event
                    this.OnLibraryEvent(LibraryEvents.EV_CONFIG_CLOSE, 0);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a flag if the lib has been enabled.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsEnabled(string bus, string name)
        {
            try
            {
                return AppSettings.GetLib(bus, name).active;
            }
            catch (Exception)
            {
                /*gui element should not be called in this case */
                return false;
            }
        }

        /// <summary>
        /// Notifies the GUI elements on the change of the enabled flag.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="name"></param>
        /// <param name="enable"></param>
        public void EnableInstance(string bus, string name, bool enable)
        {
            try
            {
                // The active flag is stored first, so it persists even when the library is not
                // loaded and the notify call throws.
                AppSettings.GetLib(bus, name).active = enable;
                GuiLib lib = GetGUILib(bus, name);
                lib.EnableChanged(enable);
            }
            catch (Exception)
            {
                /*gui element should not be called in this case*/
            }
        }

        /// <summary>
        /// Asks the libraries to send their GUI positions.
        /// </summary>
        public void UpdateLocations()
        {
            // iterate over all libraries
            GuiLib lib;
            Library settings;
            foreach (Bus bus in libBusses.Values)
            {
                foreach (Simulator.LibImpl desc in bus.libraries.Values)
                {
                    lib = desc.lib;
                    settings = AppSettings.GetLib(desc.bus, desc.name);
                    // Positions are read back only for visible windows. Hidden windows keep the
                    // position that was last stored.
                    if (settings.guiVisible)
                    {
                        lib.GetGUIPos(out settings.position, out settings.size);
                    }
                }
            }
        }

        public void SetDefaultLocation(int x, int y)
        {
            defaultWindowLocation = new System.Drawing.Point(x, y);
        }

        public void ShowVisibleGui()
        {
            Library settings;
            // This walks areas rather than libBusses, so it reaches only buses that
            // UpdateDescUsage placed into an area.
            foreach (Area area in libAreas.Values)
            {
                foreach (Bus bus in area.busses.Values)
                {
                    foreach (LibImpl lib in bus.libraries.Values)
                    {
                        settings = AppSettings.GetLib(lib.bus, lib.name);
                        if (settings.configVisible)
                        {
                            lib.lib.ShowConfig(this.ParentHandle);
                        }
                        else
                        {
                            lib.lib.CloseConfig(false);
                        }
                        if (settings.guiVisible)
                        {
                            // Visible GUIs are shown at the default location. Hidden ones are sent
                            // 0,0, because no position is needed to hide them.
                            lib.lib.ShowGUI(this.ParentHandle, true, this.defaultWindowLocation.X, this.defaultWindowLocation.Y);
                        }
                        else
                        {
                            lib.lib.ShowGUI(this.ParentHandle, false, 0, 0);
                        }
                    }
                }
            }
        }

        public bool UnloadLibraries()
        {
            // iterate over all libraries
            foreach (Bus bus in libBusses.Values)
            {
                foreach (Simulator.LibImpl lib in bus.libraries.Values)
                {
                    // Each library is stopped before its bus list is cleared, so no library is
                    // dropped while still running.
                    if (lib.lib != null)
                    {
                        lib.lib.StopLibrary();
                    }
                }
                bus.libraries.Clear();
            }
            libBusses.Clear(); // just clear this!
            libAreas.Clear();
            // The teardown runs in the reverse order of LoadLibraries: core and firmware calls and
            // the IO core first, then the target library, and the AppDomain last.
            CoreCalls.Clear();
            Common.SetMPKLib(false);
            IOCore.Instance.StopIO();
            FWCalls.Clear();
            Console.WriteLine("Unload lib");
            Common.UnloadSingleLib();
            // The libraries' subscribers are dropped (the host keeps its power state handler), so
            // handlers from unloaded libraries are not called after a reload.
            EmuStopping = null;
            EmuRunning = null;
            PowerEvent = null;
            ApplyWakeInterrupts = null;
            foreach (Delegate handler in PowerStateChanged?.GetInvocationList() ?? new Delegate[0])
            {
                if (handler.Target is GuiLib) PowerStateChanged -= (PowerStateChangedHandler)handler;
            }
            if (GuiLibsDomain != null)
            {
                Console.WriteLine("Unload domain");
                AppDomain.Unload(GuiLibsDomain);
                GuiLibsDomain = null;
            }
            Console.WriteLine("Old domain unloaded");
            // Collecting, waiting for finalizers and collecting again lets objects freed by
            // finalizers go as well, before the next domain is created.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            return true;
        }

        /// <summary>
        /// Loads the Description file with the given name.
        /// </summary>
        /// <param name="file">The file to load.</param>
        /// <returns>The Descriptions or null if the file could not be read.</returns>
        private Descriptions LoadDescription(string file)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(Descriptions));
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                Descriptions ret = null;
                try
                {
                    // A file that is not a valid description is skipped without a message, because
                    // null makes the caller ignore it.
                    ret = (Descriptions)deserializer.Deserialize(fs);
                }
                catch (Exception)
                {
                    // ignore
                }
                finally
                {
                    fs.Close();
                }
                return ret;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load {0}: {1}",file, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads all available Description files.
        /// </summary>
        private void LoadDescriptions()
        {
            // clear all
            defaultArea.busses.Clear();
            // Everything is rebuilt from scratch. The default area is added first, so a
            // description file defining an area named "default" makes Add throw.
            libAreas.Clear();
            libBusses.Clear();

            libAreas.Add(DEFAULT_AREA_KEY, defaultArea);

            String[] files = Directory.GetFiles(LibraryPath, "*.xml");
            if (files.Length > 0)
            {
                foreach (String file in files)
                {
                    Descriptions desc = LoadDescription(file);
                    if (desc != null)
                    {
                        foreach (Simulator.Area area in desc.areas)
                        {
                            // Areas and libraries from files start empty. Buses are attached to
                            // areas only later, by UpdateDescUsage.
                            area.busses.Clear();
                            // A duplicate area name throws ArgumentException. This aborts the
                            // remaining loading, which is caught in LoadLibraries.
                            libAreas.Add(area.name, area);
                        }
                        foreach (Simulator.Bus bus in desc.busses)
                        {
                            bus.libraries.Clear();
                            // A bus that already exists is replaced only if it has an empty
                            // description, which is how placeholder buses are created below. The
                            // new bus takes over its libraries. Otherwise the first described bus
                            // wins.
                            if (libBusses.ContainsKey(bus.name))
                            {
                                Simulator.Bus oldBus = libBusses[bus.name];
                                if (string.IsNullOrEmpty(oldBus.desc))
                                {
                                    bus.libraries = oldBus.libraries;
                                    libBusses[bus.name] = bus;
                                }
                            }
                            else
                            {
                                libBusses.Add(bus.name, bus);
                            }
                        }
                        foreach (Simulator.LibImpl lib in desc.libraries)
                        {
                            // Libraries from descriptions start unloaded. UpdateDescUsage later
                            // removes those that no dll supplied.
                            lib.lib = null;
                            if (!libBusses.ContainsKey(lib.bus))
                            {
                                // A library whose bus has not been described yet gets a
                                // placeholder bus in the default area. A later file describing
                                // that bus replaces it.
                                Simulator.Bus defaultBus   = new Bus();
                                defaultBus.name = lib.bus;
                                defaultBus.title = lib.bus;
                                defaultBus.desc = "";
                                defaultBus.area = DEFAULT_AREA_KEY;
                                libBusses.Add(defaultBus.name, defaultBus);
                            }
                            // A duplicate library name on the same bus throws from Add.
                            libBusses[lib.bus].libraries.Add(lib.name, lib);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Usage of descriptions after libraries where loaded.
        /// </summary>
        private void UpdateDescUsage()
        {
            // clean up only lists, initialized libs stay in libBusses
            foreach (var bus in libBusses.Values)
            {
                // ToArray takes a snapshot, so entries can be removed from the dictionary while
                // the loop runs.
                foreach (var lib in bus.libraries.Where(kvp => kvp.Value.lib == null).ToArray())
                {
                    bus.libraries.Remove(lib.Key);
                }

                if (bus.libraries.Count > 0)
                {
                    // A bus that names an unknown area is moved to the default area. Buses left
                    // with no loaded library are attached to no area.
                    if (libAreas.ContainsKey(bus.area))
                    {
                        libAreas[bus.area].busses.Add(bus.name, bus);
                    }
                    else
                    {
                        bus.area = DEFAULT_AREA_KEY;
                        libAreas[bus.area].busses.Add(bus.name, bus);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a GUI lib and adds it to known libs/buses.
        /// </summary>
        /// <param name="file">Path of the dll.</param>
        /// <param name="gl">The actual lib.</param>
        private bool LoadGuiLib(String file, GuiLib gl, ushort config)
        {
            // A library whose bus is not among the described or placeholder buses is rejected.
            if (gl.Bus == null || !libBusses.ContainsKey(gl.Bus))
            {
                return false;
            }
            String id = gl.LibName;
            Dictionary<string, Simulator.LibImpl> libs = libBusses[gl.Bus].libraries;
            try
            {
    
                   
                // A library without a description gets a minimal entry that uses its name as the
                // title.
                if (!libs.ContainsKey(id))
                {
                    Console.WriteLine("Library {0} is missing a description.", id);
                    libs[id]       = new Simulator.LibImpl();
                    libs[id].desc  = "";
                    libs[id].name  = id;
                    libs[id].bus   = gl.Bus;
                    libs[id].title = id;
                }
                else
                {
                    // A second instance that reports the same bus and name is rejected, so the
                    // first one loaded stays.
                    if (libs[id].lib != null)
                    {
                        return false; // already exists!
                    }
                }
                libs[id].lib = gl;
                // Settings are created on first sight, so every loaded library has a settings
                // entry before InitLibrary receives its config.
                Library settings = AppSettings.GetLib(gl.Bus, id);
                if (settings == null)
                {
                    settings = new Library();
                    settings.bus = gl.Bus;
                    settings.name = gl.LibName;
                    this.AppSettings.AddLibrary(settings);
                }
                gl.InitLibrary(config, settings.config, this);
                settings.HasConfig = gl.hasConfig;
                settings.HasGui = gl.hasGUI;
                // The saved position is applied only after InitLibrary.
                gl.SetGUIPos(settings.position, settings.size);
                return true;
            }
            catch (Exception ex)
            {
                string desc = id;
                if (libs.ContainsKey(id))
                {
                    desc = libs[id].title;
                }
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                MessageBox.Show("Failed to load " + desc + " (" + file + "):\n" + ex.Message, "Load error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // A library that fails to initialize is unhooked again. UpdateDescUsage will then
                // remove it from the lists.
                libs[id].lib = null;
                return false;
            }
        }

        /// <summary>
        /// Gets a array of all currently used areas.
        /// </summary>
        /// <returns></returns>
        public Area[] GetAreas()
        {
            return libAreas.Values.ToArray();
        }

        /// <summary>
        /// Loads all dlls that are available in the lib folder.
        /// </summary>
        private void LoadGuiLibraries()
        {

            String[] files = Directory.GetFiles(LibraryPath, "*.dll");
            if (files.Length > 0)
            {
                foreach (String file in files)
                {
                    try
                    {
                        System.Reflection.Assembly a = System.Reflection.Assembly.LoadFrom(file);
                        Type[] types = a.GetExportedTypes();

                        foreach (Type t in types)
                        {
                            if (t.GetInterface("Simulator.ILibLoader") != null)
                            {
                                ILibLoader loader = (ILibLoader)Activator.CreateInstance(t);
                                if (loader != null)
                                {
                                    ushort config = 0;
                                    // For a loader with a nonzero IntId, the firmware decides
                                    // whether it is used. A reply of 0 skips the whole loader, and
                                    // the nonzero reply is passed on as config.
                                    if (loader.IntId > 0)
                                    {
                                        config = GetLibraryUsed(loader.IntId);
                                        if (config == 0)
                                        {
                                            Console.WriteLine("Library {0} is not used.",file);
                                            // This continue moves on to the next type in the same
                                            // dll, not to the next file.
                                            continue;
                                        }
                                    }
                                    int instance = 0;
                                    GuiLib lib;
                                    // Instances are requested with an index of 0, 1, 2 and so on,
                                    // until the loader returns null. Each one is registered
                                    // separately.
                                    while ((lib = loader.GetInstance(config, instance)) != null)
                                    {
                                        LoadGuiLib(file, lib, config);
                                        instance++;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Reflection.ReflectionTypeLoadException rex)
                    {
                        Console.WriteLine(rex.Message);
                        Console.WriteLine(rex.StackTrace);
                        // Only the first loader exception is shown in the message.
                        MessageBox.Show("Failed to load library " + file + ":\n" + rex.Message + "\n" + rex.LoaderExceptions[0].ToString(), "Load error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                        MessageBox.Show("Failed to load library " + file + ":\n" + ex.Message, "Load error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Get a Library from the Description storage
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="name">The inplementation name.</param>
        /// <returns></returns>
        private GuiLib GetGUILib(string bus, string name)
        {
            if (libBusses.ContainsKey(bus) && libBusses[bus].libraries.ContainsKey(name))
            {
                return libBusses[bus].libraries[name].lib;
            }
            return null;
        }

        /// <summary>
        /// Loads all Dlls in the library directory as GUI plugins
        /// </summary>
        /// <returns>True if there where no loading related errors.</returns>
        public bool LoadLibraries(uint serial)
        {
            // A domain still present means libraries are loaded. UnloadLibraries must run before
            // this can succeed again.
            if (GuiLibsDomain != null) return false;
            if (!Directory.Exists(LibraryPath))
            {
                Directory.CreateDirectory(LibraryPath);
            }
            GuiLibsDomain = AppDomain.CreateDomain("GuiLibs");
            // The target library must load before the core and firmware calls are initialized,
            // since those calls come from it.
            if (!Common.SetSingleLib(target.Lib))
            {
                MessageBox.Show("Failed to load target library " + target.Lib, "Load error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
            // core interface
            ClearAvailableWakeSources();
            CoreCalls.Init();
            Common.SetMPKLib(true); // setting flag to mpk 
            FWCalls.Init();
            // serial
            FWCalls.rtcu_set_serial(serial);
            ApplyConfiguration();
            IOCore.Instance.InitIO(this);
            Console.WriteLine("New domain loaded");
            try
            {
                // Descriptions must be loaded before the dlls, because LoadGuiLib needs the bus
                // list. UpdateDescUsage must come last, to prune the lists and attach buses to
                // areas.
                LoadDescriptions();

                LoadGuiLibraries();
                UpdateDescUsage();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Failed to load: " + ex.Message);
                return false;
            }
        }

        #endregion
        #region wrappers
        public delegate void LedUpdateEvent(ushort leds);
        public event LedUpdateEvent LEDUpdate;
        public void SetLeds(ushort leds)
        {
            if (LEDUpdate != null) LEDUpdate(leds);
        }

        private byte _userLedCount = 0;
        public byte UserLedCount
        {
            get { return _userLedCount; }
            set { _userLedCount = value; }
        }

        public void SetBusStatus(string bus_name, int status)
        {
            Simulator.Bus bus;
            // An unknown bus name is ignored.
            if (libBusses.TryGetValue(bus_name, out bus))
            {
                if (bus.Status != status)
                {
                    bus.Status = status;
                }
            }

        }

        public event PowerEventDelegate PowerEvent;
        public void OnPowerEvent(object sender, PWR_ISR_TYPES type, int arg1, int arg2)
        {
            if (PowerEvent != null)
            {
                PowerEvent(sender, type, arg1, arg2);
            }
        }

        public event Action EmuRunning;

        public event Action EmuStopping;

        public void OnEmuSetRunning(bool running)
        {
            if (running)
            {
                if (EmuRunning != null)
                {
                    EmuRunning();
                }
            }
            else
            {
                if (EmuStopping != null)
                {
                    EmuStopping();
                }
            }
        }

        /// <summary>
        /// Delegate for Reset Events
        /// </summary>
        /// <returns>true if reset should proceed, false otherwise.</returns>
        public delegate bool ResetEventHandler();
        public delegate bool StopEventHandler();

        /// <summary>
        /// Will be fired when a reset event was triggered.
        /// </summary>
        public ResetEventHandler DoResetEvent;

        /// <summary>
        /// Will be called when a stop is triggered.
        /// </summary>
        public StopEventHandler DoStopEvent;

        public bool DoReset()
        {
            if (DoResetEvent != null)
            {
                return DoResetEvent();
            }
            else
            {
                // With no handler, a reset always proceeds.
                return true;
            }
        }

        public bool DoStop()
        {
            if (DoStopEvent != null)
            {
                return DoStopEvent();
            }
            else
            {
                return true;
            }
        }

        // power down support

        public delegate bool DoPowerdownHandler(DateTime wakeupTime);
        public DoPowerdownHandler DoPowerDownEvent;
        public delegate bool DoWakePowerDownHandler(bool resume);
        public DoWakePowerDownHandler DoWakePowerDownEvent;

        public bool DoPowerdown(DateTime wakeupTime)
        {
            if (DoPowerDownEvent != null)
            {
                return DoPowerDownEvent(wakeupTime);
            }
            // With no handler, power down is reported as not done.
            return false; // not supported
        }

        public bool DoWakePowerDown(bool resume)
        {
            if (DoWakePowerDownEvent != null)
            {
                return DoWakePowerDownEvent(resume);
            }
            return false; // not supported
        }

        public event PowerStateChangedHandler PowerStateChanged;
        public void OnPowerStateChanged(pm_pwr_event newState)
        {
            if (PowerStateChanged != null)
            {
                PowerStateChanged(newState);
            }
        }

        public event Action ApplyWakeInterrupts;

        public void ApplyInterrupts()
        {
            if (ApplyWakeInterrupts != null)
            {
                ApplyWakeInterrupts();
            }
        }

        private WakeSources availableWakeSources;

        public WakeSources AvailableWakeSources
        {
            get
            {
                return availableWakeSources;
            }
        }

        public void SetWakeSourceAvailable(WakeSources source, bool available)
        {
            if (available)
            {
                // Wake sources are bit flags. Setting one leaves the others unchanged, and
                // clearing one removes only that bit.
                availableWakeSources |= source;
            }
            else
            {
                availableWakeSources &= ~source;
            }
        }

        private void ClearAvailableWakeSources()
        {
            // The start state is pin, RTC and USB available, not an empty set.
            availableWakeSources = WakeSources.PM_IGNITION | WakeSources.PM_TIME | WakeSources.WAKE_USB;
        }

        public void ResetLayout(Point point)
        {
            Point p;
            Size s;
            foreach (Bus bus in libBusses.Values)
            {
                foreach (LibImpl implementation in bus.libraries.Values)
                {
                    // Each window keeps its size and is moved to the given point, so all windows
                    // end up stacked on that location.
                    implementation.lib.GetConfigPos(out p,out s);
                    implementation.lib.SetConfigPos(point, s);
                    implementation.lib.GetGUIPos(out p,out s);
                    implementation.lib.SetGUIPos(point, s);
                }
            }
        }
        #endregion


        private class CoreCalls
        {
            /// <summary>
            /// Delegate Definitions
            /// </summary>
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int addSimulatorLibrary([MarshalAs(UnmanagedType.LPStr)] string path);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void init_loader();
            }
            /// <summary>
            /// Var to hold add lib function.
            /// </summary>
            public static DelegateDefines.addSimulatorLibrary addSimulatorLibrary;
            public static DelegateDefines.init_loader init_loader;
            public static void Init()
            {
            }
            public static void Clear()
            {
                init_loader = null;
                addSimulatorLibrary = null;
            }
        }
    }
}
