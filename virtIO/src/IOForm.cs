/*
 * Shows and edits the digital inputs, digital outputs, dip switches, LEDs and analog channels of
 * the simulator's I/O devices in a window, and serves the simulator's IIOView calls for them.
 * Simulator calls to SetIO, GetIO, GetAnalog and SetAnalog read and write bitmasks and arrays on
 * the IODevice objects held by IOCore, while panel ValueChanged handlers write user input into the
 * device being shown. A background update thread sleeps on UpdateIOLock until UpdateIO wakes it.
 * It then copies device outputs into the panels and asks the UI thread to redraw them. ShowIO
 * switches the displayed device and reconfigures the panels, and visibility and library events
 * start, suspend and stop the update thread.
 */
#region

using System.ComponentModel;

#endregion

namespace virtIO
{
    using Simulator;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    ///     This class contains the IO window of the application.
    /// </summary>
    internal class IOForm : GuiBaseForm, IOCore.IIOView
    {
        /// <summary>
        /// Only onboard inputs with an id below this count, ids 0 to 4, are also forwarded to the
        /// library as power events in inputPanel_ValueChanged.
        /// </summary>
        private const int PWR_WAKE_INPUT_COUNT = 5;
        
        /// <summary>
        /// The order matters: the handle must exist and the device list and ignition index must be
        /// ready before ShowIO shows the onboard device and starts the update thread.
        /// </summary>
        public IOForm(VirtIO virtIO, ILibManager manager)
        {
            InitializeComponent();
            // The update thread started by ShowIO invokes on the window at once.
            CreateHandle();
            lib = manager;

            this.virtIO = virtIO;
            // ShowIO returns early when asked for the device already shown, so starting from null
            // lets the first ShowIO call for the onboard device go through.
            currentDev = null;
            ResetDeviceList();

            // Read before ShowIO, because ShowIO copies this index into inputPanel.Ignition for
            // the onboard device.
            ign = IOCore.Instance.GetIgn();

            // Event Handler for dip switch changes
            IOCore.Instance.DipSwChanged += IO_DipSwChanged;

            // Besides filling the panels, this call starts the update thread through StartUpdateTh
            // and ResumeUpdTh.
            ShowIO(IOCore.Instance.GetOnboard());

            lib.PowerEvent += PowerHandler;
            lib.LibraryEvent += lib_LibraryEvent;
        }

        /// <summary>
        ///     Updates the dip switch display from the onboard device
        /// </summary>
        private void IO_DipSwChanged(object sender, EventArgs e)
        {
            // swPanel_ValueChanged raises DipSwChanged with this form as sender, so this check
            // keeps the form from writing back switch states it just produced itself.
            if (sender == this)
            {
                return; // avoid circular calls
            }
                        
            // Always reads the onboard device, whichever device is shown. Bit j drives switch j,
            // so dipVal 0b0101 turns switches 0 and 2 on and 1 and 3 off.
            ushort dipVal = IOCore.Instance.GetOnboard().DipVal;
            for (int j = 0; j < swPanel.MaxCount; j++)
                swPanel.SetValue(j, (dipVal & (1 << j)) != 0);
        }

        /// <summary>
        ///     Resets the i/o to initial values.
        /// </summary>
        public void ClearOutput()
        {
            // Writes the onboard values directly instead of going through SetIO, so this works
            // even while output_running is false.
            IODevice onboard = IOCore.Instance.GetOnboard();
            for (int i = 0; i < onboard.AOutCount; i++)
                onboard.AOutVal[i] = 0;
            onboard.OutputVal = 0;
            onboard.LEDVal = 0;
            
            // Wakes the update thread so the zeroed values reach the panels, then clears the LEDs
            // in the library and turns both DC outputs and S0 off.
            UpdateIO();
            lib.SetLeds(0);
            SetDCOut(0, false);
            SetDCOut(1, false);
            SetS0(false);
        }

        private void lib_LibraryEvent(LibraryEvents ev, int arg)
        {
            // EV_STOP clears the outputs but leaves the update thread running. EV_SIM_CLOSE stops the
            // thread.
            if (ev == LibraryEvents.EV_STOP)
            {
                output_running = false;
                // output_running is cleared first, so SetIO calls arriving afterwards cannot set
                // outputs again until EnableOutput runs.
                ClearOutput();
            }
            if (ev == LibraryEvents.EV_SIM_CLOSE)
            {
                output_running = false;
                // StopUpdateTh blocks while pumping messages until the thread has ended.
                StopUpdateTh();
            }
        }

        /// <summary>
        /// Lets SetIO change digital outputs and LEDs again after an EV_STOP.
        /// </summary>
        public void EnableOutput()
        {
            output_running = true;
        }
        #region Device Handling

        /// <summary>
        /// Replaces the designer's "Onboard" text item with the onboard IODevice itself.
        /// deviceList_SelectedIndexChanged casts the selected item to IODevice, so every item must
        /// be a device.
        /// </summary>
        private void ResetDeviceList()
        {
            deviceList.Items.Clear();
            deviceList.Items.Add(IOCore.Instance.GetOnboard());
        }
        #endregion Device Handling

        #region Analog IO/ Dip-Sw bindings

        /// <summary>
        ///     Call this method to set the Analog-Input Resolution
        /// </summary>
        /// <param name="res">
        ///     The resolution is 10 or 12 Bit or 16 bit
        /// </param>
        public void SetAnalogInResolution(int res)
        {
            // The value is always stored. It is applied right away only while the onboard device
            // is shown; otherwise ShowIO applies it the next time the onboard device is selected.
            onboardAInRes = res;
            if (currentDev == IOCore.Instance.GetOnboard())
            {
                // BeginInvoke runs the panel change on the UI thread. The lambda reads the field
                // when it runs, so if several calls are queued, the last stored resolution wins.
                BeginInvoke(new Action(()=>SetAinRes(onboardAInRes)));
            }
        }

        /// <summary>
        /// Sets the panel resolution and its caption. For example, res 12 gives the caption "Analog
        /// Input (12 bit resolution)".
        /// </summary>
        private void SetAinRes(int res)
        {
            aInputPanel.AnalogResolution = res;
            aInputPanel.Text =
                string.Format(CultureInfo.InvariantCulture,
                              "Analog Input ("
                              + aInputPanel.AnalogResolution
                              + " bit resolution)");
        }

        private void SetAoutRes(int res)
        {
            aOutputPanel.AnalogResolution = res;
            aOutputPanel.Text =
                string.Format(CultureInfo.InvariantCulture,
                              "Analog Output ("
                              + aOutputPanel.AnalogResolution
                              + " bit resolution)");
        }

        #endregion

        #region IIOView Members

        /// <summary>
        /// The labels are rebuilt from currentDev through dev.GetName, so the names argument is not
        /// read here.
        /// </summary>
        public void SetIONames(Dictionary<int, List<IODevice.IOName>> names)
        {
            UpdateNames();
        }

        /// <summary>
        ///     This method sets the state of the digital output ports
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public bool SetIO(IO_TYPES type, int id, byte value)
        {
            // IOCore maps the global type and id to the device that owns the channel. A null
            // result means no device has it.
            IODevice dev = IOCore.Instance.GetDevice(type, id);
            if (dev == null)
                return false;
            // Devices with INVAL_NETID are treated as remote. They are neither read nor written,
            // and their panels are disabled in ShowIO.
            if (dev.netid == IODevice.INVAL_NETID)
                return false; // remote device
                
            // After an EV_STOP library event, digital outputs and LEDs are ignored until
            // EnableOutput is called.
            if (!output_running)
                return false;

            uint old;
            // lid is the bit position of the channel inside its own device, which is what the
            // bitmasks below are indexed by.
            int lid = dev.GetLocalId(type, id);
            switch (type)
            {
                case IO_TYPES.TYPE_DOUT:
                    old = dev.OutputVal;
                    if (value != 0)
                    {
                        // For example, lid 3 and any non-zero value set bit 0x8 in OutputVal. A
                        // zero value clears that bit.
                        dev.OutputVal |= (uint) (1 << lid);
                    }
                    else
                    {
                        dev.OutputVal &= (uint) ~(1 << lid);
                    }
                    // Redraws only when the mask actually changed and the device is the one on
                    // screen.
                    if ((dev.OutputVal != old) && (dev == currentDev))
                    {
                        UpdateIO();
                    }
                    return true;

                case IO_TYPES.TYPE_LED:
                    old = dev.LEDVal;
                    if (value != 0)
                    {
                        dev.LEDVal |= (ushort) (1 << lid);
                    }
                    else
                    {
                        dev.LEDVal &= (ushort) ~(1 << lid);
                    }
                    // The whole LED mask of this device is sent to the library on every LED write,
                    // even when nothing changed.
                    lib.SetLeds(dev.LEDVal);
                    if ((dev.LEDVal != old) && (dev == currentDev))
                    {
                        UpdateIO();
                    }
                    return true;
            }

            // Inputs, switches and analog types cannot be set through this method.
            return false;
        }

        /// <summary>
        ///     This method gets the state of the digital ports
        /// </summary>
        public bool GetIO(IO_TYPES type, int id)
        {
            // Unlike SetIO, this works for inputs and switches too and does not depend on
            // output_running.
            IODevice dev = IOCore.Instance.GetDevice(type, id);
            if (dev == null)
                return false;
            if (dev.netid == IODevice.INVAL_NETID)
                return false; // remote device
                
            int lid = dev.GetLocalId(type, id);
            switch (type)
            {
                case IO_TYPES.TYPE_DIN:
                    return ((dev.InputVal & (1 << lid)) != 0);
                case IO_TYPES.TYPE_DIP:
                    return ((dev.DipVal & (1 << lid)) != 0);
                case IO_TYPES.TYPE_DOUT:
                    return ((dev.OutputVal & (1 << lid)) != 0);
                case IO_TYPES.TYPE_LED:
                    return ((dev.LEDVal & (1 << lid)) != 0);
            }
            return false;
        }


        /// <summary>
        ///     Get the Value of analog output port
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns>
        ///     the value of analog output port
        /// </returns>
        public uint GetAnalog(IO_TYPES type, int id)
        {
            // Returns 0 for an unknown device, a remote device, or a type that is neither TYPE_AIN
            // nor TYPE_AOUT.
            IODevice dev = IOCore.Instance.GetDevice(type, id);
            if (dev == null)
                return 0;
            if (dev.netid == IODevice.INVAL_NETID)
                return 0; // remote device

            int lid = dev.GetLocalId(type, id);
            if (type == IO_TYPES.TYPE_AIN)
            {
                // Analog values are kept left-aligned in 16 bits and are scaled down to the device
                // resolution on read. With AInRes 10, a stored 65472 is shifted right by 6 and
                // gives 1023.
                return ((uint)dev.AInVal[lid] >> (16 - dev.AInRes));
            }
            else if (type == IO_TYPES.TYPE_AOUT)
            {
                return ((uint)dev.AOutVal[lid] >> (16 - dev.AOutRes));
            } else
            {   
                 return 0;
            }
        }

        /// <summary>
        ///     Set the value of the analog output port
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="val"></param>
        public void SetAnalog(IO_TYPES type, int id, uint val)
        {
            // Only TYPE_AOUT is written here. Analog inputs come from the panel through
            // aInputPanel_ValueChanged. Unlike SetIO, this does not check output_running.
            IODevice dev = IOCore.Instance.GetDevice(type, id);
            if (dev == null)
                return;
            if (dev.netid == IODevice.INVAL_NETID)
                return; // remote device

            int lid = dev.GetLocalId(type, id);
            if (type == IO_TYPES.TYPE_AOUT)
            {
                // This is the inverse of GetAnalog: with AOutRes 10, val 1023 is shifted left by 6
                // and stored as 65472.
                int valueRes = (int)val << (16 - dev.AOutRes);
                if (dev.AOutVal[lid] != valueRes)
                {
                    dev.AOutVal[lid] = valueRes;
                    if (dev == currentDev)
                    {
                        UpdateIO();
                    }
                }
            }
        }

        #endregion

        #region Update-Thread

        /// <summary>
        ///     This method starts the update thread
        /// </summary>
        private void StartUpdateTh()
        {
            // Does nothing while StopUpdateTh is tearing down a thread, or while a thread already
            // exists, so repeated calls from VisibleChanged and ShowIO start one thread at most.
            if (inStopUpdate)
                return;
            if (updateTh != null)
                return;

            lock (UpdateIOLock)
            {
                suspendUpdateTh = false;
                update_th_running = true;
                updateTh = new Thread(updateIoThread);
                // As a background thread, it does not keep the process alive on exit.
                updateTh.IsBackground = true;
                updateTh.Start();
            }
        }

        /// <summary>
        ///     This method stops the update thread
        /// </summary>
        private void StopUpdateTh()
        {
            if (updateTh == null)
                return;
            if (inStopUpdate)
                return;

            lock (UpdateIOLock)
            {
                // inStopUpdate blocks StartUpdateTh and a second StopUpdateTh while this one
                // waits. PulseAll wakes a thread parked in Monitor.Wait so it can see
                // update_th_running is false and return.
                inStopUpdate = true;
                update_th_running = false;
                Monitor.PulseAll(UpdateIOLock);
            }

            // The thread may be waiting for a BeginInvoke of UpdateOutputVals, which only runs on
            // the UI thread. Pumping messages here lets that call finish instead of the thread
            // sitting out its two-second timeout.
            while (updateTh.IsAlive)
            {
                Application.DoEvents();
            }
            updateTh.Join();
            updateTh = null;

            lock (UpdateIOLock)
            {
                inStopUpdate = false;
            }
        }

        /// <summary>
        ///     This method suspends the update thread
        /// </summary>
        private void SuspendUpdTh()
        {
            // This only sets a flag. The thread keeps running and waking on requests, but skips
            // the panel sync while the flag is set.
            if (updateTh == null)
                return;
            suspendUpdateTh = true;
        }

        /// <summary>
        ///     This method resumes the update thread
        /// </summary>
        private void ResumeUpdTh()
        {
            // refreshInputs makes the thread reload the panel inputs into the device on its next
            // pass, and UpdateIO wakes it for that pass.
            refreshInputs = true;
            suspendUpdateTh = false;
            UpdateIO();
        }

        /// <summary>
        ///     This method requests an update of the outputs of the currently selected device
        /// </summary>
        private void UpdateIO()
        {
            // The request flag is set under the lock, so a request made while the thread is busy
            // is not lost. The thread checks the flag before it waits.
            lock (UpdateIOLock)
            {
                UpdateIORequested = true;
                Monitor.PulseAll(UpdateIOLock);
            }
        }

        /// <summary>
        ///     This method checks for changes of the input values and sets the behaviour of the IOs
        /// </summary>
        private void updateIoThread()
        {
            // Reads currentDev again on every pass, so a device switch by ShowIO takes effect on
            // the next pass.
            ReadInputVals(currentDev);
            while (update_th_running)
            {
                if (refreshInputs)
                {
                    ReadInputVals(currentDev);
                    refreshInputs = false;
                }
                if (!suspendUpdateTh)
                {
                    // The sleep limits how fast a burst of requests is turned into redraws.
                    Thread.Sleep(10);
                    SyncValues(currentDev);
                    // Output values are copied into the panels on this thread, but the redraw is
                    // posted to the UI thread. EndInvoke runs only if the redraw finished within
                    // 2000 ms.
                    var call = BeginInvoke(new Action(UpdateOutputVals));
                    if (call.AsyncWaitHandle.WaitOne(2000))
                    {
                        EndInvoke(call);
                        call.AsyncWaitHandle.Close();
                    }
                }
                lock (UpdateIOLock)
                {
                    if (!update_th_running)
                    {
                        return;
                    }

                    // UpdateIORequested starts as true, so the first pass does not block. After
                    // that, each pass sleeps until UpdateIO or StopUpdateTh pulses the lock.
                    if (!UpdateIORequested)
                    {
                        Monitor.Wait(UpdateIOLock);
                    }

                    UpdateIORequested = false;
                }
            }
        }

        #endregion


        #region IO-Controls Layout/Control Handlers

        private void IOForm_Load(object sender, EventArgs e)
        {}

        private void IOForm_VisibleChanged(object sender, EventArgs e)
        {
            // Showing the window starts the thread (a no-op if it already runs) and resumes it.
            // Hiding only suspends it.
            if (Visible)
            {
                StartUpdateTh();
                ResumeUpdTh();
            } else
            {
                SuspendUpdTh();
            }
        }

        private void LayoutSuspend() {
            SuspendLayout();
            panel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            flowLayoutPanel2.SuspendLayout();
            flowLayoutPanel4.SuspendLayout();
        }

        /// <summary>
        /// Layout is resumed in the reverse order of LayoutSuspend, innermost container first.
        /// </summary>
        private void LayoutResume() {
            flowLayoutPanel4.ResumeLayout();
            flowLayoutPanel2.ResumeLayout();
            flowLayoutPanel1.ResumeLayout();
            panel1.ResumeLayout();
            ResumeLayout();
        }

        private void UpdateNames()
        {
            IODevice dev = currentDev;
            int insCount, outsCount, ainsCount, aoutsCount, swsCount, ledsCount;
            // For the onboard device, every panel slot up to the designer MaxCount is named (16
            // inputs, 16 outputs, 8 analog each way, 4 switches, 4 LEDs). Other devices name only
            // as many slots as they report.
            if (dev == IOCore.Instance.GetOnboard())
            {
                insCount = inputPanel.MaxCount;
                outsCount = outputPanel.MaxCount;
                ainsCount = aInputPanel.MaxCount;
                aoutsCount = aOutputPanel.MaxCount;
                swsCount = swPanel.MaxCount;
                ledsCount = ledPanel.MaxCount;
            }
            else
            {
                insCount = dev.DigInCount;
                outsCount = dev.DigOutCount;
                ainsCount = dev.AInCount;
                aoutsCount = dev.AOutCount;
                swsCount = dev.SwCount;
                ledsCount = dev.LedCount;
            }

            int i;
            for (i = 0; i < insCount; i++)
            {
                List<IODevice.IOName> inName = dev.GetName(IO_TYPES.TYPE_DIN, i);

                // The input at the ignition index gets the names registered under id 9999 placed
                // before its own names. For non-onboard devices Ignition is -1, so this never
                // matches.
                if (i == inputPanel.Ignition)
                {
                    List<IODevice.IOName> igName = dev.GetName(IO_TYPES.TYPE_DIN, 9999);
                    if (igName != null)
                    {
                        var combined = new List<IODevice.IOName>();
                        combined.AddRange(igName);
                        if (inName != null)
                        {
                            combined.AddRange(inName);
                        }
                        inName = combined;
                    }
                }

                inputPanel.SetName(i, inName);
            }
            // Slots beyond the device's channels get a null name.
            for (i = insCount; i < inputPanel.MaxCount; i++)
            {
                inputPanel.SetName(i, null);
            }
            inputPanel.updateItems();

            for (i = 0; i < outsCount; i++)
            {
                outputPanel.SetName(i, dev.GetName(IO_TYPES.TYPE_DOUT, i));
            }
            for (i = outsCount; i < outputPanel.MaxCount; i++)
            {
                outputPanel.SetName(i, null);
            }
            outputPanel.updateItems();

            for (i = 0; i < swsCount; i++)
            {
                swPanel.SetName(i, dev.GetName(IO_TYPES.TYPE_DIP, i));
            }
            for (i = swsCount; i < swPanel.MaxCount; i++)
            {
                swPanel.SetName(i, null);
            }
            swPanel.updateItems();

            for (i = 0; i < ledsCount; i++)
            {
                ledPanel.SetName(i, dev.GetName(IO_TYPES.TYPE_LED, i));
            }
            for (i = ledsCount; i < ledPanel.MaxCount; i++)
            {
                ledPanel.SetName(i, null);
            }
            ledPanel.updateItems();

            for (i = 0; i < ainsCount; i++)
            {
                aInputPanel.SetName(i, dev.GetName(IO_TYPES.TYPE_AIN, i));
            }
            for (i = ainsCount; i < aInputPanel.MaxCount; i++)
            {
                aInputPanel.SetName(i, null);
            }
            aInputPanel.updateItems();

            for (i = 0; i < aoutsCount; i++)
            {
                aOutputPanel.SetName(i, dev.GetName(IO_TYPES.TYPE_AOUT, i));
            }
            for (i = aoutsCount; i < aOutputPanel.MaxCount; i++)
            {
                aOutputPanel.SetName(i, null);
            }
            aOutputPanel.updateItems();
        }

        /// <summary>
        ///     This method currently updates all outputs of the selected device
        /// </summary>
        private void ShowIO(IODevice dev)
        {
            // Runs under showIOLock, and switching to the device already shown does nothing.
            if (dev == null) return;
            lock (showIOLock)
            {
                if (dev == currentDev) return;
                currentDev = dev;

                // The thread is suspended and layout frozen while panel counts and visibility
                // change, then both resume at the end.
                SuspendUpdTh();
                LayoutSuspend();

                if (dev == IOCore.Instance.GetOnboard())
                {
                    // The onboard device shows 12 digital and 4 analog channels per side, plus the
                    // LED, switch, S0 and DC-out panels. Other devices show 16 and 8 channels and
                    // hide those extra panels.
                    inputPanel.VisibleCount = 12;
                    outputPanel.VisibleCount = 12;
                    aInputPanel.VisibleCount = 4;
                    aOutputPanel.VisibleCount = 4;

                    ledPanel.Visible = true;

                    swPanel.Visible = true;

                    // The onboard device uses the resolutions stored by SetAnalogInResolution;
                    // other devices use their own AInRes and AOutRes.
                    SetAinRes(onboardAInRes);
                    SetAoutRes(onboardAOutRes);

                    inputPanel.Ignition = ign;

                    s0Panel.Visible = true;
                    dcOutPanel.Visible = true;
                }
                else
                {
                    inputPanel.VisibleCount = 16;
                    outputPanel.VisibleCount = 16;
                    aInputPanel.VisibleCount = 8;
                    aOutputPanel.VisibleCount = 8;

                    ledPanel.Visible = false;

                    swPanel.Visible = false;

                    SetAinRes(dev.AInRes);
                    SetAoutRes(dev.AOutRes);

                    inputPanel.Ignition = -1;

                    s0Panel.Visible = false;
                    dcOutPanel.Visible = false;
                }

                // Remote devices are shown but their input and output panels are disabled.
                inputPanel.Enabled = (dev.netid != IODevice.INVAL_NETID); //REMOTE
                outputPanel.Enabled = (dev.netid != IODevice.INVAL_NETID); //REMOTE
                aInputPanel.Enabled = (dev.netid != IODevice.INVAL_NETID); //REMOTE
                aOutputPanel.Enabled = (dev.netid != IODevice.INVAL_NETID); //REMOTE

                ledPanel.Count = dev.LedCount;

                // The switch count is capped at the panel's maximum.
                swPanel.Count = (dev.SwCount < swPanel.MaxCount) ? dev.SwCount : swPanel.MaxCount;

                aInputPanel.Count = dev.AInCount;
                aOutputPanel.Count = dev.AOutCount;
                inputPanel.Count = dev.DigInCount;
                outputPanel.Count = dev.DigOutCount;

                // UpdateNames and ShowValues read currentDev and dev, which were set above, so
                // they show the new device.
                UpdateNames();
                if (IsDisposed) return;
                ShowValues(dev);

                // In the constructor, this is where the update thread is first started.
                StartUpdateTh();
                ResumeUpdTh();

                LayoutResume();
                Refresh();
            }
        }

        /// <summary>
        ///     This method selects the right values to display
        /// </summary>
        private void ShowValues(IODevice dev)
        {
            int i;
            // Each panel gets the device bits for its channels, and every slot up to MaxCount
            // beyond them is cleared, so values from the previous device do not remain. Analog
            // panels receive the stored 16-bit values.
            for (i = 0; i < dev.DigInCount; i++)
            {
                inputPanel.SetValue(i, (dev.InputVal & (1 << i)) != 0);
            }
            for (i = dev.DigInCount; i < inputPanel.MaxCount; i++)
            {
                inputPanel.SetValue(i, false);
            }

            for (i = 0; i < dev.DigOutCount; i++)
            {
                outputPanel.SetValue(i, (dev.OutputVal & (1 << i)) != 0);
            }
            for (i = dev.DigOutCount; i < outputPanel.MaxCount; i++)
            {
                outputPanel.SetValue(i, false);
            }

            for (i = 0; i < dev.SwCount; i++)
            {
                swPanel.SetValue(i, ((dev.DipVal) & (1 << i)) != 0);
            }
            for (i = dev.SwCount; i < swPanel.MaxCount; i++)
            {
                swPanel.SetValue(i, false);
            }

            for (i = 0; i < dev.LedCount; i++)
            {
                ledPanel.SetValue(i, ((dev.LEDVal) & (1 << i)) != 0);
            }
            for (i = dev.LedCount; i < ledPanel.MaxCount; i++)
            {
                ledPanel.SetValue(i, false);
            }

            for (i = 0; i < dev.AInCount; i++)
            {
                aInputPanel.SetValue(i, dev.AInVal[i]);
            }
            for (i = dev.AInCount; i < aInputPanel.MaxCount; i++)
            {
                aInputPanel.SetValue(i, 0);
            }

            for (i = 0; i < dev.AOutCount; i++)
            {
                aOutputPanel.SetValue(i, dev.AOutVal[i]);
            }
            for (i = dev.AOutCount; i < aOutputPanel.MaxCount; i++)
            {
                aOutputPanel.SetValue(i, 0);
            }
        }

        /// <summary>
        ///     This method copies the output values of the device to the ui elements
        /// </summary>
        private void SyncValues(IODevice dev)
        {
            // Runs on the update thread and covers only outputs, LEDs and analog outputs. Unlike
            // ShowValues, it does not clear slots beyond the device counts.
            int i;
            for (i = 0; i < dev.DigOutCount; i++)
            {
                outputPanel.SetValue(i, (dev.OutputVal & (1 << i)) != 0);
            }

            for (i = 0; i < dev.LedCount; i++)
            {
                ledPanel.SetValue(i, ((dev.LEDVal) & (1 << i)) != 0);
            }

            for (i = 0; i < dev.AOutCount; i++)
            {
                aOutputPanel.SetValue(i, dev.AOutVal[i]);
            }
        }

        /// <summary>
        ///     This method copies the values of the ui elements to the device
        /// </summary>
        private void ReadInputVals(IODevice dev)
        {
            // Copies the panel state into the device, the reverse of ShowValues, for digital
            // inputs, switches and analog inputs. The update thread calls it at start and whenever
            // refreshInputs is set.
            int i;
            for (i = 0; i < dev.DigInCount; i++)
            {
                if (inputPanel.GetValue(i))
                {
                    dev.InputVal |= (uint) (1 << i);
                }
                else
                {
                    dev.InputVal &= (uint) (~(1 << i));
                }
            }

            for (i = 0; i < dev.SwCount; i++)
            {
                if (swPanel.GetValue(i))
                {
                    dev.DipVal |= (ushort) (1 << i);
                }
                else
                {
                    dev.DipVal &= (ushort) (~(1 << i));
                }
            }

            for (i = 0; i < dev.AInCount; i++)
            {
                dev.AInVal[i] = aInputPanel.GetValue(i);
            }
        }

        /// <summary>
        ///     This method refreshes the output ui elements
        /// </summary>
        private void UpdateOutputVals()
        {
            // Runs on the UI thread through the BeginInvoke in updateIoThread, after SyncValues
            // has stored the new values in the panels.
            outputPanel.UpdateIO();
            ledPanel.UpdateIO();
            aOutputPanel.UpdateIO();
        }

        private void deviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            IODevice dev = (IODevice) deviceList.SelectedItem;
            // SelectedItem can be null, for example while SetDevices clears the list, so the check
            // avoids passing null on.
            if (dev != null)
            {
                ShowIO(dev);
            }
        }

        #endregion IO-Controls Layout/Control Handlers

        #region Other events/public methods

        /// <summary>
        ///     Power control events (remote ignition and key switch)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void PowerHandler(object sender, PWR_ISR_TYPES type, int arg1, int arg2)
        {
            switch (type)
            {
                case PWR_ISR_TYPES.PM_ISR_DIN:
                    // inputPanel_ValueChanged raises this same event with the form as sender, so
                    // the form skips its own events. Events from other senders set input arg1 to
                    // arg2 != 0.
                    if (sender != this) 
                    {
                        inputPanel.SetValue(arg1, arg2 != 0);
                    }
                    break;
            }
        }

        public void SetDevices(IODevice[] devices)
        {
            // The list is rebuilt on the UI thread. A null array leaves only the onboard device.
            this.BeginInvoke(new Action(delegate
            {
                deviceList.Items.Clear();
                if (devices != null)
                {
                    deviceList.Items.AddRange(devices);
                }
                else
                {
                    deviceList.Items.Add(IOCore.Instance.GetOnboard());
                }
                // The device shown stays selected if it is in the new list; if it is gone after
                // the refill, the onboard device is selected.
                deviceList.SelectedItem = currentDev;
                if (deviceList.SelectedItem == null)
                {
                    deviceList.SelectedItem = IOCore.Instance.GetOnboard();
                }
                ShowIO((IODevice) deviceList.SelectedItem);
            }));
        }
        
        /// <summary>
        /// For the onboard device, inputs 0 to 4 are forwarded to the library as a power event with
        /// value 1 or 0. Then, for any device, the bit for id in InputVal is set or cleared.
        /// </summary>
        private void inputPanel_ValueChanged(int id, bool value)
        {
            if (currentDev == IOCore.Instance.GetOnboard())
            {
                if (id < PWR_WAKE_INPUT_COUNT)
                {
                    lib.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_DIN,
                        id, value ? 1 : 0);
                }
            }
            if (value)
            {
                currentDev.InputVal |= (uint)(1 << id);
            }
            else
            {
                currentDev.InputVal &= (uint)~(1 << id);
            }
        }

        /// <summary>
        /// The bit is written into the shown device. The event below carries this form as sender,
        /// so IO_DipSwChanged here skips it while other listeners still see it.
        /// </summary>
        private void swPanel_ValueChanged(int id, bool value)
        {
            if (value)
            {
                currentDev.DipVal |= (ushort)(1 << id);
            }
            else
            {
                currentDev.DipVal &= (ushort)~(1 << id);
            }
            
            // Notify listeners about dip switch changes
            IOCore.Instance.OnDipSwChanged(this, EventArgs.Empty);
        }

        private void aInputPanel_ValueChanged(int id, int value)
        {
            // Ids outside the AInVal array are dropped instead of written.
            if (id >= 0 && id < currentDev.AInVal.Length)
            {
                currentDev.AInVal[id] = value;
            }
        }

        /// <summary>
        /// Sets only the Enabled state of the three LEDs, on the calling thread.
        /// </summary>
        public void ShowMisc(bool s0, bool dco1, bool dco2)
        {
            dcout1.Enabled = dco1;
            dcout2.Enabled = dco2;
            s0Status.Enabled = s0;
        }

        public void SetS0(bool enabled)
        {
            // Posted to the UI thread, so it can be called from any thread. SetDCOut, by contrast,
            // sets the LED directly.
            BeginInvoke(new Action(delegate
            {
                s0Status.LedOn = enabled;
            }));
        }

        public void SetDCOut(int id, bool power)
        {
            // Id 0 is the first DC output and id 1 the second; any other id is ignored.
            if (id == 0)
            {
                dcout1.LedOn = power;
            }
            else if (id == 1)
            {
                dcout2.LedOn = power;
            }
        }
        #endregion Other events/public methods

        #region Nested Form Designer

        private System.ComponentModel.IContainer components = null;

        private DOPanel outputPanel;
        /// <summary>
        /// The designer gives this panel MaxCount 16 and starts it with Ignition -1.
        /// </summary>
        private DIPanel inputPanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// The designer gives this panel MaxCount 4, which caps the switch count in ShowIO.
        /// </summary>
        private SWPanel swPanel;
        private LEDPanel ledPanel;
        private AIPanel aInputPanel;
        private AOPanel aOutputPanel;
        private System.Windows.Forms.ListBox deviceList;
        private System.Windows.Forms.GroupBox devicesGroup;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.FlowLayoutPanel panel1;
        private System.Windows.Forms.GroupBox s0Panel;
        private ControlLibrary.LedWithLabel dcout2;
        private ControlLibrary.LedWithLabel dcout1;
        private ControlLibrary.LedWithLabel s0Status;
        private System.Windows.Forms.GroupBox dcOutPanel;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer-generated disposal of the component container before the base Form
            // disposal.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.aInputPanel = new AIPanel();
            this.aOutputPanel = new AOPanel();
            this.s0Panel = new System.Windows.Forms.GroupBox();
            this.s0Status = new ControlLibrary.LedWithLabel();
            this.dcOutPanel = new System.Windows.Forms.GroupBox();
            this.dcout2 = new ControlLibrary.LedWithLabel();
            this.dcout1 = new ControlLibrary.LedWithLabel();
            this.deviceList = new System.Windows.Forms.ListBox();
            this.devicesGroup = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.inputPanel = new DIPanel();
            this.swPanel = new SWPanel();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.outputPanel = new DOPanel();
            this.ledPanel = new LEDPanel();
            this.panel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.s0Panel.SuspendLayout();
            this.dcOutPanel.SuspendLayout();
            this.devicesGroup.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.aInputPanel);
            this.flowLayoutPanel1.Controls.Add(this.aOutputPanel);
            this.flowLayoutPanel1.Controls.Add(this.s0Panel);
            this.flowLayoutPanel1.Controls.Add(this.dcOutPanel);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(297, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(246, 374);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // aInputPanel
            // 
            this.aInputPanel.AnalogResolution = 10;
            this.aInputPanel.AutoSize = true;
            this.aInputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.aInputPanel.Count = 0;
            this.aInputPanel.DefaultName = "AI {0}";
            this.aInputPanel.Location = new System.Drawing.Point(3, 3);
            this.aInputPanel.MaxCount = 8;
            this.aInputPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.aInputPanel.Name = "aInputPanel";
            this.aInputPanel.Size = new System.Drawing.Size(240, 123);
            this.aInputPanel.TabIndex = 0;
            this.aInputPanel.Text = "Input";
            this.aInputPanel.VisibleCount = 4;
            this.aInputPanel.ValueChanged += new AIPanel.AiValueChangedEvent(this.aInputPanel_ValueChanged);
            // 
            // aOutputPanel
            // 
            this.aOutputPanel.AnalogResolution = 10;
            this.aOutputPanel.AutoSize = true;
            this.aOutputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.aOutputPanel.Count = 0;
            this.aOutputPanel.DefaultName = "AO {0}";
            this.aOutputPanel.Location = new System.Drawing.Point(3, 132);
            this.aOutputPanel.MaxCount = 8;
            this.aOutputPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.aOutputPanel.Name = "aOutputPanel";
            this.aOutputPanel.Size = new System.Drawing.Size(240, 123);
            this.aOutputPanel.TabIndex = 1;
            this.aOutputPanel.TabStop = false;
            this.aOutputPanel.Text = "Output";
            this.aOutputPanel.VisibleCount = 4;
            // 
            // s0Panel
            // 
            this.s0Panel.AutoSize = true;
            this.s0Panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.s0Panel.Controls.Add(this.s0Status);
            this.s0Panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.s0Panel.Location = new System.Drawing.Point(3, 261);
            this.s0Panel.Name = "s0Panel";
            this.s0Panel.Size = new System.Drawing.Size(240, 41);
            this.s0Panel.TabIndex = 2;
            this.s0Panel.TabStop = false;
            this.s0Panel.Text = "S0";
            // 
            // s0Status
            // 
            this.s0Status.AutoSize = true;
            this.s0Status.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.s0Status.LedOn = false;
            this.s0Status.Location = new System.Drawing.Point(3, 16);
            this.s0Status.Name = "s0Status";
            this.s0Status.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(0)))));
            this.s0Status.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.s0Status.Padding = new System.Windows.Forms.Padding(3);
            this.s0Status.Size = new System.Drawing.Size(234, 22);
            this.s0Status.TabIndex = 0;
            this.s0Status.TabStop = false;
            this.s0Status.Text = "S0 Interface";
            // 
            // dcOutPanel
            // 
            this.dcOutPanel.AutoSize = true;
            this.dcOutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dcOutPanel.Controls.Add(this.dcout2);
            this.dcOutPanel.Controls.Add(this.dcout1);
            this.dcOutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.dcOutPanel.Location = new System.Drawing.Point(3, 308);
            this.dcOutPanel.Name = "dcOutPanel";
            this.dcOutPanel.Size = new System.Drawing.Size(240, 63);
            this.dcOutPanel.TabIndex = 3;
            this.dcOutPanel.TabStop = false;
            this.dcOutPanel.Text = "DC Out";
            // 
            // dcout2
            // 
            this.dcout2.AutoSize = true;
            this.dcout2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dcout2.LedOn = false;
            this.dcout2.Location = new System.Drawing.Point(3, 38);
            this.dcout2.Name = "dcout2";
            this.dcout2.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(0)))));
            this.dcout2.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.dcout2.Padding = new System.Windows.Forms.Padding(3);
            this.dcout2.Size = new System.Drawing.Size(234, 22);
            this.dcout2.TabIndex = 1;
            this.dcout2.TabStop = false;
            this.dcout2.Text = "DC-Out 2";
            // 
            // dcout1
            // 
            this.dcout1.AutoSize = true;
            this.dcout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dcout1.LedOn = false;
            this.dcout1.Location = new System.Drawing.Point(3, 16);
            this.dcout1.Name = "dcout1";
            this.dcout1.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(0)))));
            this.dcout1.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.dcout1.Padding = new System.Windows.Forms.Padding(3);
            this.dcout1.Size = new System.Drawing.Size(234, 22);
            this.dcout1.TabIndex = 0;
            this.dcout1.TabStop = false;
            this.dcout1.Text = "DC-Out";
            // 
            // deviceList
            // 
            this.deviceList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.deviceList.FormattingEnabled = true;
            this.deviceList.Items.AddRange(new object[] {
            "Onboard"});
            this.deviceList.Location = new System.Drawing.Point(3, 16);
            this.deviceList.Name = "deviceList";
            this.deviceList.Size = new System.Drawing.Size(104, 441);
            this.deviceList.TabIndex = 0;
            this.deviceList.SelectedIndexChanged += new System.EventHandler(this.deviceList_SelectedIndexChanged);
            // 
            // devicesGroup
            // 
            this.devicesGroup.AutoSize = true;
            this.devicesGroup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.devicesGroup.Controls.Add(this.deviceList);
            this.devicesGroup.Dock = System.Windows.Forms.DockStyle.Left;
            this.devicesGroup.Location = new System.Drawing.Point(3, 3);
            this.devicesGroup.MinimumSize = new System.Drawing.Size(110, 0);
            this.devicesGroup.Name = "devicesGroup";
            this.devicesGroup.Size = new System.Drawing.Size(110, 460);
            this.devicesGroup.TabIndex = 0;
            this.devicesGroup.TabStop = false;
            this.devicesGroup.Text = "Devices";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.inputPanel);
            this.flowLayoutPanel2.Controls.Add(this.swPanel);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(116, 0);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(89, 440);
            this.flowLayoutPanel2.TabIndex = 1;
            // 
            // inputPanel
            // 
            this.inputPanel.AutoSize = true;
            this.inputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.inputPanel.Count = 0;
            this.inputPanel.DefaultName = "Input {0}";
            this.inputPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputPanel.Ignition = -1;
            this.inputPanel.Location = new System.Drawing.Point(3, 3);
            this.inputPanel.MaxCount = 16;
            this.inputPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.inputPanel.Name = "inputPanel";
            this.inputPanel.Size = new System.Drawing.Size(83, 331);
            this.inputPanel.TabIndex = 0;
            this.inputPanel.Text = "Inputs";
            this.inputPanel.VisibleCount = 12;
            this.inputPanel.ValueChanged += new DIPanel.DiValueChangedEvent(this.inputPanel_ValueChanged);
            // 
            // swPanel
            // 
            this.swPanel.AutoSize = true;
            this.swPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.swPanel.Count = 0;
            this.swPanel.DefaultName = "Switch {0}";
            this.swPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.swPanel.Location = new System.Drawing.Point(3, 340);
            this.swPanel.MaxCount = 4;
            this.swPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.swPanel.Name = "swPanel";
            this.swPanel.Size = new System.Drawing.Size(83, 97);
            this.swPanel.TabIndex = 1;
            this.swPanel.Text = "Switches";
            this.swPanel.VisibleCount = 3;
            this.swPanel.ValueChanged += new SWPanel.SwValueChangedEvent(this.swPanel_ValueChanged);
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.AutoSize = true;
            this.flowLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel4.Controls.Add(this.outputPanel);
            this.flowLayoutPanel4.Controls.Add(this.ledPanel);
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(205, 0);
            this.flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(92, 466);
            this.flowLayoutPanel4.TabIndex = 2;
            // 
            // outputPanel
            // 
            this.outputPanel.AutoSize = true;
            this.outputPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.outputPanel.Count = 0;
            this.outputPanel.DefaultName = "Output {0}";
            this.outputPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputPanel.Location = new System.Drawing.Point(3, 3);
            this.outputPanel.MaxCount = 16;
            this.outputPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.outputPanel.Name = "outputPanel";
            this.outputPanel.Size = new System.Drawing.Size(86, 331);
            this.outputPanel.TabIndex = 0;
            this.outputPanel.TabStop = false;
            this.outputPanel.Text = "Outputs";
            this.outputPanel.VisibleCount = 12;
            // 
            // ledPanel
            // 
            this.ledPanel.AutoSize = true;
            this.ledPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ledPanel.Count = 0;
            this.ledPanel.DefaultName = "LED {0}";
            this.ledPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ledPanel.Location = new System.Drawing.Point(3, 340);
            this.ledPanel.MaxCount = 4;
            this.ledPanel.MinimumSize = new System.Drawing.Size(40, 30);
            this.ledPanel.Name = "ledPanel";
            this.ledPanel.Size = new System.Drawing.Size(86, 123);
            this.ledPanel.TabIndex = 1;
            this.ledPanel.TabStop = false;
            this.ledPanel.Text = "User LEDs";
            this.ledPanel.VisibleCount = 4;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.devicesGroup);
            this.panel1.Controls.Add(this.flowLayoutPanel2);
            this.panel1.Controls.Add(this.flowLayoutPanel4);
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.MinimumSize = new System.Drawing.Size(2, 300);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(545, 468);
            this.panel1.TabIndex = 0;
            // 
            // IOForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(663, 476);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.MaximumSize = new System.Drawing.Size(5000, 514);
            this.MinimumSize = new System.Drawing.Size(16, 200);
            this.Name = "IOForm";
            this.Text = "IO";
            this.TopicId = "160000";
            this.Load += new System.EventHandler(this.IOForm_Load);
            this.VisibleChanged += new System.EventHandler(this.IOForm_VisibleChanged);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.s0Panel.ResumeLayout(false);
            this.s0Panel.PerformLayout();
            this.dcOutPanel.ResumeLayout(false);
            this.dcOutPanel.PerformLayout();
            this.devicesGroup.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Nested Form Designer

        private VirtIO virtIO;
        private ILibManager lib;

        /// <summary>
        /// The device shown on screen. It is read by the update thread and written by ShowIO under
        /// showIOLock.
        /// </summary>
        private IODevice currentDev = null;
        private int onboardAInRes=10;//10 bit resolution as default
        private int onboardAOutRes=10;//10 bit resolution as default
        /// <summary>
        /// Index of the onboard ignition input taken from IOCore. ShowIO passes it to
        /// inputPanel.Ignition for the onboard device, and -1 for all others.
        /// </summary>
        private int ign = -1;
        /// <summary>
        /// Outputs are accepted from the start. An EV_STOP library event clears this flag, and
        /// EnableOutput sets it again.
        /// </summary>
        private bool output_running= true;

        /// <summary>
        /// Guards UpdateIORequested, update_th_running and inStopUpdate, and serves as the monitor
        /// the update thread waits on.
        /// </summary>
        private readonly object UpdateIOLock = new object();
        /// <summary>
        /// Starts as true so the update thread's first pass syncs once without waiting for a
        /// request.
        /// </summary>
        private bool UpdateIORequested = true;

        /// <summary>
        /// Serializes ShowIO, so currentDev and the panel layout change for one device at a time.
        /// </summary>
        private readonly object showIOLock = new object();

        /// <summary>
        /// True only while StopUpdateTh is waiting for the thread to end.
        /// </summary>
        private bool inStopUpdate = false;
        private bool update_th_running = false;
        /// <summary>
        /// Set while the window is hidden or ShowIO is reconfiguring, so the thread skips the sync.
        /// </summary>
        private bool suspendUpdateTh = false;
        private bool refreshInputs = false;
        /// <summary>
        /// Non-null from StartUpdateTh until StopUpdateTh has joined the thread.
        /// </summary>
        private Thread updateTh = null;
    }
}
