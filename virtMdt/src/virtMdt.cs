/*
 * Emulates MDT terminals on up to two simulated serial ports. LibLoader yields one MdtSer per port
 * bit set in config. All MdtSer instances share one static virtMdt, which is initialized once and
 * holds one form per port. For each port, run_library registers the open, close, write and
 * register handlers with SerCalls. Bytes the simulated code writes are decoded to text and
 * forwarded to that port's form, while form output is queued by send and drained by a
 * BackgroundWorker calling SerCalls.serSend. An EV_STOP library event stops and closes every port
 * and waits for the worker to end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Simulator;
using VComCommon;

namespace virtMdt
{
    public class virtMdt
    {
        #region private data
        private SerCalls.serWriteHandler wrHandler;
        private SerCalls.serWriteStuffHandler wrStuffHandler;
        private SerCalls.serOpenHandler openHandler;
        private SerCalls.serEnableHandler enaHandler;
        private SerCalls.serCloseHandler closeHandler;
        private SerCalls.serSetRegHandler setRegHandler;
        private SerCalls.serGetRegHandler getRegHandler;
        /// <summary>
        /// Keyed by port id; an entry's open flag, not just its presence, decides whether writes
        /// reach the form.
        /// </summary>
        private Dictionary<sbyte, MdtFormData> forms = new Dictionary<sbyte, MdtFormData>();
        private ILibManager storedManager = null;
        private BackgroundWorker sender = new BackgroundWorker();
        /// <summary>
        /// The queue doubles as the lock and the Monitor signal object shared by send and the
        /// worker.
        /// </summary>
        private Queue<QData> sendQueue = new Queue<QData>();
        private static string LIB_NAME = "virtMDT";
        #endregion

        public virtMdt()
        {
        }

        private bool PortIsValid(sbyte id)
        {
            return forms.ContainsKey(id) && forms[id].open;
        }

        public int InitLibrary(int config, Dictionary<string, string> settings, ILibManager manager)
        {
            storedManager = manager;
            // CancelAsync in LibraryEvent only has effect because cancellation is enabled here.
            sender.WorkerSupportsCancellation = true;
            sender.DoWork += new DoWorkEventHandler(send_background);
            wrHandler = new SerCalls.serWriteHandler(writeToPort);
            wrStuffHandler = new SerCalls.serWriteStuffHandler(writeStuffToPort);
            openHandler = new SerCalls.serOpenHandler(openPort);
            enaHandler = new SerCalls.serEnableHandler(enablePort);
            closeHandler = new SerCalls.serCloseHandler(closePort);
            setRegHandler = new SerCalls.serSetRegHandler(setReg);
            getRegHandler = new SerCalls.serGetRegHandler(getReg);
            SerCalls.Init();
            forms.Clear();
            // Config bit 0 marks PM_SER0 as a wake source and bit 1 marks PM_SER1; config 3 marks
            // both.
            if ((config & 1) != 0)
                manager.SetWakeSourceAvailable(WakeSources.PM_SER0, true);
            if ((config & 2) != 0)
                manager.SetWakeSourceAvailable(WakeSources.PM_SER1, true);
            manager.LibraryEvent += new LibraryEventHandler(LibraryEvent);
            return 0;
        }

        private mdtForm CreateForm(sbyte idx)
        {
            mdtForm form = new mdtForm();
            form.PortNumber = idx;
            form.SendDelegate += new mdtForm.sendDelegate(send);
            forms.Add(idx, new MdtFormData(idx, form));
            return form;
        }

        public void StopLibrary()
        {
            SerCalls.Clear();
            // InitLibrary subscribes these again on the shared instance.
            sender.DoWork -= send_background;
            storedManager.LibraryEvent -= LibraryEvent;
        }

        private void LibraryEvent(LibraryEvents ev, int arg)
        {
            if (ev == LibraryEvents.EV_STOP)
            {
                sender.CancelAsync();
                foreach (MdtFormData data in forms.Values)
                {
                    // closePort still runs for every entry, but it acts only on ports that are
                    // open.
                    if (data.id != 0)
                        data.MDT.Stop();
                    closePort(data.id);
                }
                // Blocks the caller, polling every 100 ms, until the worker sees the cancellation;
                // that can take up to about a second because the worker waits with a 1000 ms
                // timeout.
                while (sender.IsBusy)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private int openPort(sbyte id, int baud, sbyte bit, sbyte parity, sbyte stopbit, sbyte rs485, sbyte sys_open)
        {
            // Returns 8 when no form exists for the id, 7 when the port is already open and 0 on
            // success.
            if (!forms.ContainsKey(id))
                return 8;
            if (forms[id].open)
                return 7;

            // One worker serves all ports, so only the first open starts it.
            if (!sender.IsBusy)
                sender.RunWorkerAsync();
            forms[id].open = true;
            // Any sys_open other than 1 shows the bus as off, even though the port is still marked
            // open.
            if (sys_open == 1)
                storedManager.SetBusStatus("port" + id, Status.RUNNING);
            else
                storedManager.SetBusStatus("port" + id, Status.Off);
            return 0;
        }

        private void enablePort(sbyte id)
        {
        }

        private void closePort(sbyte id)
        {
            if (PortIsValid(id))
            {
                forms[id].open = false;
                if (id != 0)
                    forms[id].MDT.MdtPower = false;
                storedManager.SetBusStatus("port" + id, Status.Off);
            }
        }

        private void writeToPort(sbyte id, IntPtr data, short size)
        {
            if (PortIsValid(id))
            {
                byte[] buffer = new byte[size];
                Marshal.Copy(data, buffer, 0, size);
                forms[id].MDT.AddText(Encoding.Default.GetString(buffer));
            }
        }

        private void writeStuffToPort(sbyte id, IntPtr data, short size, byte sof, byte eof, byte stuff)
        {
            if (PortIsValid(id))
            {
                byte[] buffer = new byte[size];
                Marshal.Copy(data, buffer, 0, size);
                List<byte> stuffed = new List<byte>(buffer.Length);
                foreach (byte b in buffer)
                {
                    // Example: with sof 2, eof 3 and stuff 16, the bytes 1 2 3 become 1 16 2 16 3.
                    // A zero byte is never escaped, even if it equals a marker.
                    if (b != 0 && (b == sof || b == eof || b == stuff))
                        stuffed.Add(stuff);
                    stuffed.Add(b);
                }
                forms[id].MDT.AddText(Encoding.Default.GetString(stuffed.ToArray(), 0, stuffed.Count));
            }
        }

        private void setReg(sbyte id, byte regid, int value)
        {
            // The RTS register sets power on ports other than 0, and the power is inverted: a value
            // of 0 turns the terminal on. It assumes a form exists for the id.
            if (regid == SerCalls.PortRegConsts.VCOM_REG_UART_RTS && id != 0)
            {
                forms[id].MDT.MdtPower = value == 0;
            }
        }

        private int getReg(sbyte id, byte regId)
        {
            // The TXDONE register always reads 1 and every other register reads 0.
            if (regId == SerCalls.PortRegConsts.VCOM_REG_UART_TXDONE)
                return 1;
            return 0;
        }

        public int run_library(int index)
        {
            // The same handler set is registered for each index, and SerCalls passes the port id
            // back to each handler.
            SerCalls.serSetupCB((sbyte)index, openHandler, enaHandler, closeHandler, wrHandler, wrStuffHandler, setRegHandler, getRegHandler);
            // Port 0 is never powered through RTS, so it is powered on here when it runs.
            if (index == 0 && forms.ContainsKey(0))
            {
                forms[0].MDT.MdtPower = true;
            }
            return 0;
        }

        private void send(sbyte port, byte[] data, int length)
        {
            lock (sendQueue)
            {
                QData item = new QData();
                item.data = data;
                item.len = length;
                item.port = port;
                sendQueue.Enqueue(item);
                // Wakes the worker if it is waiting in send_background.
                Monitor.PulseAll(sendQueue);
            }
        }

        private void send_background(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            while (!worker.CancellationPending)
            {
                lock (sendQueue)
                {
                    while (sendQueue.Count == 0)
                    {
                        // Wait releases the lock while waiting and times out after 1000 ms, so
                        // cancellation is checked at least once a second.
                        Monitor.Wait(sendQueue, 1000);
                        if (worker.CancellationPending)
                            return;
                    }
                    QData item = sendQueue.Dequeue();
                    // serSend runs while the lock is held, so a concurrent send waits until it
                    // returns.
                    SerCalls.serSend(item.port, item.data, item.len);
                }
            }
        }

        /// <summary>
        /// One instance per port bus. The static fields make the first InitLibrary initialize the
        /// shared virtMdt and the first StopLibrary stop it, after which a later InitLibrary starts
        /// it again.
        /// </summary>
        internal class MdtSer : GuiLibBase
        {
            private sbyte portNo = -1;
            private static virtMdt port = null;
            private static bool isInitialized = false;
            private static bool isStopped = true;

            public MdtSer(sbyte idx)
            {
                if (port == null)
                {
                    port = new virtMdt();
                }
                Bus = "port" + idx;
                portNo = idx;
                LibName = LIB_NAME;
            }

            public static string GetBusName(sbyte id)
            {
                return "port" + id;
            }

            public override int run_library()
            {
                port.run_library(portNo);
                return 0;
            }

            public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
            {
                if (!isInitialized)
                {
                    isInitialized = true;
                    isStopped = false;
                    port.InitLibrary(config, settings, manager);
                }
                // Every instance adds its own form, including the one that initialized the shared
                // library.
                AddGUIForm(port.CreateForm(portNo));
                return base.InitLibrary(config, settings, manager);
            }

            public override void StopLibrary()
            {
                base.StopLibrary();
                if (!isStopped)
                {
                    port.StopLibrary();
                    isStopped = true;
                    isInitialized = false;
                }
            }
        }

        /// <summary>
        /// Pairs a port's form with its id and open state.
        /// </summary>
        private class MdtFormData
        {
            public mdtForm MDT;
            public sbyte id;
            public bool open = false;

            public MdtFormData(sbyte id, mdtForm form)
            {
                this.id = id;
                MDT = form;
                open = false;
            }
        }

        /// <summary>
        /// Exposes a raw window handle as an IWin32Window.
        /// </summary>
        private class WindowWrapper : IWin32Window
        {
            private IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }

        public class LibLoader : ILibLoader
        {
            private const int MAX_PORTS = 2;
            private sbyte checkedPorts = 0;

            public LibLoader()
            {
            }

            public ushort IntId
            {
                get { return 6; }
            }

            /// <summary>
            /// checkedPorts carries across calls, so calls are expected with idx counting up from
            /// 0. Example: with config 2, idx 0 resets to port 0, bit 0 is clear, and the loop
            /// returns MdtSer(1). Idx 1 then moves to port 2 and returns null.
            /// </summary>
            public GuiLib GetInstance(ushort config, int idx)
            {
                if (idx == 0)
                    checkedPorts = 0;
                else
                    checkedPorts++;

                while (checkedPorts < MAX_PORTS)
                {
                    if ((config & (1 << checkedPorts)) != 0)
                        return new MdtSer(checkedPorts);
                    checkedPorts++;
                }
                return null;
            }
        }

        /// <summary>
        /// One queued outgoing message: target port, bytes and how many of them to send.
        /// </summary>
        private struct QData
        {
            public sbyte port;
            public byte[] data;
            public int len;
        }
    }
}
