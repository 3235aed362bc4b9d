/*
 * Connects each simulated serial port to a serial port on the PC. The simulator calls the handlers
 * registered through SerCalls.serSetupCB to open, close and write a port and to set or read its
 * control lines. Writes go straight to SerialPort.Write, while bytes arriving on the PC port are
 * queued by port_DataReceived and handed to SerCalls.serSend by a per-port BackgroundWorker. One
 * RealSer instance, held statically by RSer, keeps per-port state in confForms keyed by port id,
 * and the static RSer.isRunning flag gates both directions. InitLibrary must run before
 * CreateConf, run_library and openPort; stopping goes through the EV_STOP event and StopLibrary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Simulator;
using Unclassified.Util;
using VComCommon;

namespace realSer
{
    class RealSer
    {
        /// <summary>
        /// One block of bytes read from a PC port; len is the count Read returned and port is the
        /// simulated port id passed on to serSend.
        /// </summary>
        private struct QData
        {
            public sbyte port;
            public byte[] data;
            public int len;
        }

        /// <summary>
        /// State for one simulated port, created by CreateConf: the configuration form, the chosen
        /// PC port name, the open SerialPort (null while closed) and the worker that drains
        /// sendQueue.
        /// </summary>
        private class SerData
        {
            public serConfig cfg;
            public SerialPort port;
            public string portName;
            public sbyte id;
            /// <summary>
            /// Software CTS flow control: when setReg turns it on, the write methods wait for CTS
            /// before each write; openPort resets it to false.
            /// </summary>
            public bool handshake;
            /// <summary>
            /// Runs send_background with this object as its argument; openPort starts it, and
            /// closePort, StopLibrary and EV_STOP cancel it.
            /// </summary>
            public BackgroundWorker sender = new BackgroundWorker();
            public Queue<QData> sendQueue = new Queue<QData>();

            public SerData(sbyte id, serConfig form, string name)
            {
                this.id = id;
                this.cfg = form;
                this.portName = name;
                this.handshake = false;
            }
        }

        private const string CFG_REAL_PORT = "realPort";

        /// <summary>
        /// These delegates are created once in InitLibrary and passed to serSetupCB for every port
        /// in run_library, so all ports share the same handlers and the port id tells them apart.
        /// </summary>
        private SerCalls.serWriteHandler wrHandler;
        private SerCalls.serWriteStuffHandler wrStuffHandler;
        private SerCalls.serOpenHandler openHandler;
        private SerCalls.serEnableHandler enaHandler;
        private SerCalls.serCloseHandler closeHandler;
        private SerCalls.serSetRegHandler setRegHandler;
        private SerCalls.serGetRegHandler getRegHandler;

        /// <summary>
        /// Per-port state keyed by simulated port id; CreateConf fills it and InitLibrary empties
        /// it.
        /// </summary>
        private Dictionary<int, SerData> confForms = new Dictionary<int, SerData>();

        private ILibManager storedManager = null;

        public RealSer()
        {
        }

        /// <summary>
        /// Opens the PC port chosen for this id. Returns CFG_ERR_ID when the id has no entry or no
        /// PC port name, CFG_ERR_BUSY when the port is already open or opening fails (the bus is
        /// then reported as CANNOT_CONNECT), and CFG_ERR_NONE otherwise. bit is passed as the
        /// data-bit count; rs485 is not read.
        /// </summary>
        private int openPort(sbyte id, int baud, sbyte bit, sbyte parity, sbyte stopbit, sbyte rs485, sbyte sys_open)
        {
            Parity par;
            StopBits stp;

            if(!confForms.ContainsKey(id))
            {
                return (int)SysCall.CFG_ERR_ID;
            }
            if(confForms[id].portName == null)
            {
                return (int)SysCall.CFG_ERR_ID;
            }
            if(confForms[id].port != null)
            {
                return (int)SysCall.CFG_ERR_BUSY;
            }
            // Parity 0 selects none and every other value selects even parity, so odd parity is
            // never chosen.
            par = Parity.Even;
            if(parity == 0)
            {
                par = Parity.None;
            }
            // Stop bits default to one, so any value other than 2 gives one stop bit.
            stp = StopBits.One;
            if(stopbit == 1) stp = StopBits.One;
            if(stopbit == 2) stp = StopBits.Two;
            try
            {
                confForms[id].port = new SerialPort(confForms[id].portName,
                                                    baud,
                                                    par,
                                                    bit,
                                                    stp);
                confForms[id].port.DataReceived += port_DataReceived;
                // A write blocked for 5000 ms throws, and the retry loop in writeToPort or
                // writeStuffToPort then tries again.
                confForms[id].port.WriteTimeout = 5000;
                confForms[id].handshake = false;
                confForms[id].port.Open();
            }
            catch(Exception e)
            {
                Console.WriteLine("OpenPort failed: {0}", e);
                confForms[id].port = null;
                storedManager.SetBusStatus(RSer.GetBusName(id), Status.CANNOT_CONNECT);
                return (int)SysCall.CFG_ERR_BUSY;
            }
            // After closePort the worker has finished, so reopening the port starts it again; the
            // worker takes this SerData as its argument.
            if(!confForms[id].sender.IsBusy)
            {
                confForms[id].sender.RunWorkerAsync(confForms[id]);
            }
            // The port is opened either way; sys_open only decides whether the bus is shown as
            // running or off.
            if(sys_open == 1)
            {
                storedManager.SetBusStatus(RSer.GetBusName(id), Status.RUNNING);
            }
            else
            {
                storedManager.SetBusStatus(RSer.GetBusName(id), Status.Off);
            }
            return (int)SysCall.CFG_ERR_NONE;
        }

        private void enablePort(sbyte id)
        {
            return;
        }

        private bool PortIsValid(sbyte id)
        {
            if(confForms.ContainsKey(id) && (confForms[id].port != null)) return true;
            return false;
        }

        /// <summary>
        /// Cancels the worker first so it stops waiting for data, closes the PC port and then polls
        /// every 100 ms until the worker exits. With an empty queue, the worker's one-second wait
        /// makes it notice the cancel within about a second. An id without an entry throws from the
        /// dictionary lookup.
        /// </summary>
        private void closePort(sbyte id)
        {
            SerData port = confForms[id];
            // Mark the data structure as interrupting the send function
            port.sender.CancelAsync();
            if(port.port != null)
            {
                port.port.Close();
                port.port = null;
            }
            // Wait for the send function to exit
            while(port.sender.IsBusy)
            {
                System.Threading.Thread.Sleep(100);
            }
            storedManager.SetBusStatus(RSer.GetBusName(id), Status.Off);
        }

        /// <summary>
        /// Runs on a SerialPort event thread. It finds the entry whose port raised the event and,
        /// for character data only (not the EOF event), reads what is buffered and queues it under
        /// that port's simulated id.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            foreach(SerData portData in confForms.Values)
            {
                if(sender == portData.port)
                {
                    if(e.EventType == SerialData.Chars)
                    {
                        try
                        {
                            int len;
                            byte[] outdata;

                            // The array is sized from BytesToRead, but only the count returned by
                            // Read is forwarded. The sender is read, not the field, which a close
                            // on another thread nulls. The exception is ignored because the port
                            // can be closed between the event and the read.
                            len = ((SerialPort)sender).BytesToRead;
                            outdata = new byte[len];
                            int count = ((SerialPort)sender).Read(outdata, 0, len);
                            send(portData.id, outdata, count);
                        }
                        catch(InvalidOperationException)
                        {
                        }
                    }
                }
            }
        }

         /// <summary>
         /// Copies size bytes from the simulator's buffer and writes them to the PC port; does
         /// nothing if the port is not open.
         /// </summary>
         private void writeToPort(sbyte id, IntPtr data, short size)
        {
            byte[] buf;

            if(PortIsValid(id))
            {
                buf = new byte[size];
                Marshal.Copy(data, buf, 0, size);
                // Repeats until a write succeeds or the emulation stops. Any exception from Write,
                // such as the 5000 ms timeout, restarts the attempt, and while the port is closed
                // or null the loop keeps checking. If isRunning is false on entry, nothing is
                // written.
                while(RSer.isRunning)
                {
                    if((confForms[id].port != null) && confForms[id].port.IsOpen)
                    {
                        try
                        {
                            if(confForms[id].handshake)
                            {
                                while(!confForms[id].port.CtsHolding)
                                {
                                    // Currently retry again and again and again
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            confForms[id].port.Write(buf, 0, size);
                            break;
                        }
                        catch(Exception)
                        {
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the buffer with byte stuffing: each non-zero byte equal to sof, eof or stuff is
        /// preceded by the stuff byte. The sof and eof bytes themselves are not added here. Sending
        /// follows the same retry rules as writeToPort.
        /// </summary>
        private void writeStuffToPort(sbyte id, IntPtr data, short size, byte sof, byte eof, byte stuff)
        {
            byte[] buffer;
            List<byte> stuffed;

            if(PortIsValid(id))
            {
                buffer = new byte[size];
                Marshal.Copy(data, buffer, 0, size);
                stuffed = new List<byte>(buffer.Length);
                foreach(byte val in buffer)
                {
                    // Example with sof 0x7E, eof 0x7E and stuff 0x7D: input 01 7E 7D becomes 01 7D
                    // 7E 7D 7D. A zero byte is never escaped, even when one of the three markers
                    // is zero.
                    if((val != 0) && ((val == sof) || (val == eof) || (val == stuff)))
                    {
                        stuffed.Add(stuff);
                    }
                    stuffed.Add(val);
                }
                while(RSer.isRunning)
                {
                    if((confForms[id].port != null) && confForms[id].port.IsOpen)
                    {
                        try
                        {
                            if(confForms[id].handshake)
                            {
                                while(!confForms[id].port.CtsHolding)
                                {
                                    // Currently retry again and again and again
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                            confForms[id].port.Write(stuffed.ToArray(), 0, stuffed.Count);
                            break;
                        }
                        catch(Exception)
                        {
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a control setting to an open port; unknown register ids and closed ports are
        /// ignored. value is treated as a boolean except for the baud rate.
        /// </summary>
        private void setReg(sbyte id, byte regid, int value)
        {
            if(PortIsValid(id))
            {
                switch(regid)
                {
                case (byte)SerSet.SER_SET_RTS_ON:
                    confForms[id].port.RtsEnable = (value != 0);
                    break;
                case (byte)SerSet.SER_SET_DTR_ON:
                    confForms[id].port.DtrEnable = (value != 0);
                    break;
                // Stored only in SerData; SerialPort.Handshake is not changed, because the write
                // methods poll CtsHolding themselves.
                case (byte)SerSet.SER_SET_HANDSHAKING:
                    confForms[id].handshake = (value != 0);
                    break;
                case (byte)SerSet.SER_SET_BAUD:
                    // A baud rate that SerialPort rejects is ignored, and no error reaches the
                    // simulator.
                    try
                    {
                        confForms[id].port.BaudRate = value;
                    }
                    catch(Exception)
                    {
                    }
                    break;
                default:
                    break;
                }
            }
        }

        /// <summary>
        /// Reads a line status as 1 or 0; for an unknown register or a port that is not open it
        /// returns 0.
        /// </summary>
        private int getReg(sbyte id, byte regId)
        {
            // Returns 1 before any port check, so this holds even when the port is closed.
            if(regId == (byte)SerGet.SER_SETTABLE)
            {
                return 1;
            }
            if(PortIsValid(id))
            {
                switch(regId)
                {
                case (byte)SerGet.SER_CTS_STATUS:
                    return (confForms[id].port.CtsHolding ? 1 : 0);
                case (byte)SerGet.SER_DSR_STATUS:
                    return (confForms[id].port.DsrHolding ? 1 : 0);
                case (byte)SerGet.SER_CARRIER_STATUS:
                    return (confForms[id].port.CDHolding ? 1 : 0);
                // The handshaking flag is read back under the same id that setReg uses to set it.
                case (byte)SerSet.SER_SET_HANDSHAKING:
                    return (confForms[id].handshake ? 1 : 0);
                default:
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Registers the handlers built in InitLibrary for this port id, so InitLibrary has to run
        /// first.
        /// </summary>
        public int run_library(sbyte id)
        {
            SerCalls.serSetupCB(id,
                         openHandler,
                         enaHandler,
                         closeHandler,
                         wrHandler,
                         wrStuffHandler,
                         setRegHandler,
                         getRegHandler);
            return 0;
        }

        /// <summary>
        /// Queues received bytes for the worker of that port, and drops the data while the
        /// emulation is not running. send_background also holds this lock while it calls serSend,
        /// so this call waits for any send in progress.
        /// </summary>
        private void send(sbyte port, byte[] data, int length)
        {
            QData qd;
            SerData portData = confForms[port];

            lock(portData.sendQueue)
            {
                if(RSer.isRunning)
                {
                    qd = new QData();
                    qd.data = data;
                    qd.len = length;
                    qd.port = port;
                    portData.sendQueue.Enqueue(qd);
                    // Wakes send_background if it is waiting in Monitor.Wait on this queue.
                    Monitor.PulseAll(portData.sendQueue);
                }
            }
        }

        /// <summary>
        /// Worker loop for one port: it takes queued blocks in arrival order and passes each one to
        /// serSend. Blocks dequeued while the emulation is stopped are discarded. It returns when
        /// cancellation is requested, either between blocks or while waiting on an empty queue.
        /// </summary>
        private void send_background(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            SerData port = (SerData)e.Argument;

            while(!worker.CancellationPending)
            {
                QData qd;
                lock(port.sendQueue)
                {
                    while(port.sendQueue.Count == 0)
                    {
                        // The one-second timeout makes the loop check for cancellation even when
                        // no data and no pulse arrive.
                        Monitor.Wait(port.sendQueue, 1000);
                        if(worker.CancellationPending)
                        {
                            return;
                        }
                    }
                    qd = port.sendQueue.Dequeue();
                    
                    if(RSer.isRunning)
                    {
                        SerCalls.serSend(qd.port, qd.data, qd.len);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the handler delegates, resets SerCalls and the port table, and subscribes to
        /// library events. Because confForms is cleared here, this must run before CreateConf for
        /// any port; RSer ensures this by calling it once before its first CreateConf.
        /// </summary>
        public int InitLibrary(int count, Dictionary<string, string> settings, ILibManager manager)
        {
            storedManager = manager;
            wrHandler = new SerCalls.serWriteHandler(writeToPort);
            wrStuffHandler = new SerCalls.serWriteStuffHandler(writeStuffToPort);
            openHandler = new SerCalls.serOpenHandler(openPort);
            enaHandler = new SerCalls.serEnableHandler(enablePort);
            closeHandler = new SerCalls.serCloseHandler(closePort);
            setRegHandler = new SerCalls.serSetRegHandler(setReg);
            getRegHandler = new SerCalls.serGetRegHandler(getReg);
            SerCalls.Init();

            confForms.Clear();

            manager.LibraryEvent += new LibraryEventHandler(LibraryEvent);

            return 0;
        }

        /// <summary>
        /// Creates the configuration form and port state for one id, loading the saved PC port name
        /// under the bus name (for example, id 1 gives "port1"). The worker is set up here but only
        /// started by openPort. Adding the same id twice throws.
        /// </summary>
        public ConfigForm CreateConf(sbyte id)
        {
            serConfig ret = new serConfig();
            ret.Bus = RSer.GetBusName(id);
            string setting = storedManager.GetSetting(RSer.GetBusName(id), LIB_NAME, CFG_REAL_PORT);
            SerData data = new SerData(id, ret, setting);
            data.sender.WorkerSupportsCancellation = true;
            data.sender.DoWork += new DoWorkEventHandler(send_background);
            confForms.Add(id, data);
            return ret;
        }

        /// <summary>
        /// Waits only for the worker of this id, then clears the SerCalls registrations and
        /// unsubscribes. A new delegate instance can remove the subscription because delegates
        /// compare equal when their target and method match.
        /// </summary>
        public void StopLibrary(sbyte id)
        {
            confForms[id].sender.CancelAsync();
            while(confForms[id].sender.IsBusy)
            {
                System.Threading.Thread.Sleep(100);
            }
            SerCalls.Clear();
            // InitLibrary subscribes it again on the shared instance.
            storedManager.LibraryEvent -= new LibraryEventHandler(LibraryEvent);
        }

        /// <summary>
        /// On EV_STOP, cancels every worker and closes every port first and only then waits, so all
        /// workers wind down together instead of one after another. Errors from Close are ignored.
        /// </summary>
        private void LibraryEvent(LibraryEvents ev, int arg)
        {
            switch(ev)
            {
                case LibraryEvents.EV_STOP:
                    foreach(SerData data in confForms.Values)
                    {
                        // Prevent new data to be queued
                        data.sender.CancelAsync();
                        if(data.port != null)
                        {
                            try
                            {
                                data.port.Close();
                            }
                            catch(Exception)
                            {
                            }
                            data.port = null;
                        }
                    }
                    // Wait for all the sender threads to complete
                    foreach(SerData data in confForms.Values)
                    {
                        while(data.sender.IsBusy)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false when another enabled port already uses the same PC port name (ordinal,
        /// case-sensitive comparison) and puts that port's id in collision; otherwise collision
        /// stays -1. Example: if port 1 is enabled with COM3, checking COM3 for port 0 returns
        /// false with collision 1. Disabled ports and ports with no name never collide.
        /// </summary>
        private bool ValidatePortUsage(sbyte id, string port, out int collision)
        {
            collision = -1;
            foreach(SerData other in confForms.Values)
            {
                if((other.id != id) && !String.IsNullOrEmpty(other.portName) && storedManager.IsEnabled(RSer.GetBusName(other.id), LIB_NAME) && other.portName.Equals(port))
                {
                    collision = other.id;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the stored PC port name into the form before it is shown; returns false for an
        /// unknown id or a disposed form.
        /// </summary>
        public bool ShowConfig(sbyte id, IntPtr handle)
        {
            if(!confForms.ContainsKey(id)) return false;
            if(confForms[id].cfg.IsDisposed) return false;
            confForms[id].cfg.RealPort = confForms[id].portName;
            return true;
        }

        /// <summary>
        /// When saving, rejects a PC port already used by another enabled port and returns false,
        /// which makes RSer skip base.CloseConfig. Otherwise it stores the form's choice both in
        /// memory and in the settings. Without save, the stored name is left unchanged.
        /// </summary>
        public bool CloseConfig(sbyte id, bool save)
        {
            int port;
            if(save)
            {
                if(!ValidatePortUsage(id, confForms[id].cfg.RealPort, out port))
                {
                    MessageBox.Show(String.Format("Real port {0} is already used by serial port {1}", confForms[id].cfg.RealPort, port), "Change Port", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                confForms[id].portName = confForms[id].cfg.RealPort;
                storedManager.SaveSetting(RSer.GetBusName(id), LIB_NAME, CFG_REAL_PORT, confForms[id].portName);
            }
            return true;
        }

        /// <summary>
        /// When a port is enabled with a clashing PC port, its name is cleared. CheckConfig then
        /// warns and openPort returns CFG_ERR_ID until another port is chosen.
        /// </summary>
        public void EnableChanged(sbyte id, bool newState)
        {
            int port;
            if(newState && !ValidatePortUsage(id, confForms[id].portName, out port))
            {
                MessageBox.Show(String.Format("Real port {0} is already used by serial port {1}.\nA different port must be selected for serial port {2}", confForms[id].portName, port, id), "Change Port", MessageBoxButtons.OK, MessageBoxIcon.Error);
                confForms[id].portName = null;
            }
        }

        /// <summary>
        /// A port with no PC port chosen passes with only a warning; a clash with another enabled
        /// port fails with an error.
        /// </summary>
        public bool CheckConfig(sbyte id, out string error, out string warning)
        {
            int port;
            warning = null;
            if(confForms[id].portName == null)
            {
                warning = string.Format("Serial port {0} is not set", id);
                error = null;
                return true;
            }
            if(!ValidatePortUsage(id, confForms[id].portName, out port))
            {
                error = String.Format("Real port {0} is already used by serial port {1}.\nA different port must be selected for serial port {2}", confForms[id].portName, port, id);
                return false;
            }
            error = null;
            return true;
        }

        static string LIB_NAME = "realser";
        /// <summary>
        /// One instance per simulated port; all instances share the static RealSer, so per-port
        /// work is routed by portNo.
        /// </summary>
        internal class RSer : GuiLibBase
        {
            /// <summary>
            /// Created by the first constructor call and reused by every later instance.
            /// </summary>
            static private RealSer port = null;

            static private bool isInitialized = false;
            static private bool isStopped = true;
            /// <summary>
            /// Set and cleared by the manager's EmuRunning and EmuStopping events; writing,
            /// queueing and forwarding to serSend happen only while it is true.
            /// </summary>
            public static bool isRunning = false;
            private sbyte portNo = -1;

            public RSer(sbyte idx)
            {
                if(port == null)
                {
                    port = new RealSer();
                }
                Bus = "port" + idx;
                portNo = idx;
                LibName = LIB_NAME;
            }

            public static string GetBusName(int idx)
            {
                return "port" + idx;
            }

            public override int run_library()
            {
                port.run_library(portNo);
                return 0;
            }

            /// <summary>
            /// Only the first instance initialises the shared RealSer; every instance then adds its
            /// own form and port state and subscribes to the running events. Each subscription sets
            /// the same static flag, so the repeated handlers have no extra effect.
            /// </summary>
            public override int InitLibrary(ushort portMask, Dictionary<string, string> settings, ILibManager manager)
            {
                if(!isInitialized)
                {
                    isInitialized = true;
                    isStopped = false;
                    port.InitLibrary(portMask, settings, manager);
                }
                AddConfigForm(port.CreateConf(portNo));
                // Bit 0 of portMask enables serial port 0 as a wake source and bit 1 enables port 1.
                if((portMask & 1) != 0) manager.SetWakeSourceAvailable(WakeSources.PM_SER0, true);
                if((portMask & 2) != 0) manager.SetWakeSourceAvailable(WakeSources.PM_SER1, true);

                // Stop duplicate sends when stopping
                manager.EmuStopping += manager_EmuStopping;
                manager.EmuRunning += manager_EmuRunning;
                return base.InitLibrary(portMask, settings, manager);
            }

            void manager_EmuRunning()
            {
                isRunning = true;
            }

            void manager_EmuStopping()
            {
                isRunning = false;
            }

            /// <summary>
            /// Only the first instance stopped after an initialisation calls RealSer.StopLibrary,
            /// passing its own port number; resetting isInitialized lets the next InitLibrary start
            /// over.
            /// </summary>
            public override void StopLibrary()
            {
                base.StopLibrary();
                if(!isStopped)
                {
                    port.StopLibrary(portNo);
                    isStopped = true;
                    isInitialized = false;
                }
            }

            public override bool ShowConfig(IntPtr handle)
            {
                if(!port.ShowConfig(portNo, handle)) return false;
                return base.ShowConfig(handle);
            }
        
            public override bool  CloseConfig(bool save)
            {
                if(!port.CloseConfig(portNo, save)) return false;
                return base.CloseConfig(save);
            }

            public override void  EnableChanged(bool newState)
            {
                port.EnableChanged(portNo, newState);
            }

            public override bool  CheckConfig(out string error, out string warning)
            {
                return port.CheckConfig(portNo, out error, out warning);
            }
        
        }

    }

    /// <summary>
    /// Hands out one RSer for each bit set in the low five bits of config, in ascending port order,
    /// across successive calls.
    /// </summary>
    public class LibLoader: ILibLoader
    {
        private sbyte checkedPorts = 0;

        private const int MAX_PORTS = 5;

        public ushort IntId
        {
            get
            {
                return (ushort)LibraryList.RealSerID;
            }
        }
    
        /// <summary>
        /// idx 0 restarts the scan at port 0, and each later call resumes after the port returned
        /// last. Example with config 0b10101: idx 0 returns port 0, idx 1 checks 1 and returns 2,
        /// idx 2 checks 3 and returns 4, and idx 3 starts at 5 and returns null.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            if(idx == 0)
            {
                checkedPorts = 0;
            }
            else
            {
                checkedPorts++;
            }
            for(; checkedPorts < MAX_PORTS; checkedPorts++)
            {
                if((config & (1 << checkedPorts)) != 0)
                {
                    return new RealSer.RSer(checkedPorts);
                }
            }
            return null;
        }
    
    }
}
