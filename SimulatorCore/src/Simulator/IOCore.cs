using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Simulator
{
    /// <summary>
    /// Joins the firmware's IO to the IO window: the firmware reads and writes inputs, outputs,
    /// LEDs, DIP switches and internal signals through the callbacks registered here, which are
    /// answered by the attached view (nothing is read or written while none is attached).
    /// Global ids of the IO extension devices follow the onboard ones.
    /// </summary>
    public class IOCore
    {
        public static IOCore Instance { get; } = new IOCore();

        /// <summary>
        /// The window that shows and sets the IO.
        /// </summary>
        public interface IIOView
        {
            void SetIONames(Dictionary<int, List<IODevice.IOName>> names);
            bool SetIO(IO_TYPES type, int id, byte value);
            bool GetIO(IO_TYPES type, int id);
            uint GetAnalog(IO_TYPES type, int id);
            void SetAnalog(IO_TYPES type, int id, uint val);
            void SetDevices(IODevice[] devices);
            void SetAnalogInResolution(int res);
            void ClearOutput();
        }

        /// <summary>
        /// Internal signals the firmware writes (TYPE_INT ids).
        /// </summary>
        public enum Internals
        {
            Power1 = 262
        }

        public delegate void IntWrittenHandler(int id, bool val);
        public event IntWrittenHandler InternalWritten;
        public event EventHandler DipSwChanged;

        private class IOCalls
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int io_write_cb(byte type, int id, byte value);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int io_read_cb(byte type, int id);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void ana_write_cb(byte type, int id, uint value);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate uint ana_read_cb(byte type, int id);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void ioRegisterCallbacks(io_write_cb write, io_read_cb read, ana_write_cb anaWrite, ana_read_cb anaRead);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int ioGetCount(byte type);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int ioGetResolution(byte type);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int ioGetIgnition();

            public ioRegisterCallbacks RegisterCallbacks = Common.FindFunction<ioRegisterCallbacks>("ioRegisterCallbacks");
            public ioGetCount GetCount = Common.FindFunction<ioGetCount>("ioGetCount");
            public ioGetResolution GetResolution = Common.FindFunction<ioGetResolution>("ioGetResolution");
            public ioGetIgnition GetIgnition = Common.FindFunction<ioGetIgnition>("ioGetIgnition");
        }

        private IOCalls calls;
        // Kept in fields so the delegates handed to the firmware are not collected.
        private IOCalls.io_write_cb writeHandler;
        private IOCalls.io_read_cb readHandler;
        private IOCalls.ana_write_cb anaWriteHandler;
        private IOCalls.ana_read_cb anaReadHandler;

        private IIOView view;
        private IODevice onboard = new IODevice(0, 0, 0, 0, 0, 0) { Name = "Onboard" };
        private List<IODevice> extDevices = new List<IODevice>();
        private Dictionary<int, List<IODevice.IOName>> names = new Dictionary<int, List<IODevice.IOName>>();
        private Dictionary<int, bool> internalSignals = new Dictionary<int, bool>();
        private int ignition = -1;

        private IOCore()
        {
            writeHandler = new IOCalls.io_write_cb(WriteIO);
            readHandler = new IOCalls.io_read_cb(ReadIO);
            anaWriteHandler = new IOCalls.ana_write_cb(WriteAnalog);
            anaReadHandler = new IOCalls.ana_read_cb(ReadAnalog);
        }

        /// <summary>
        /// Binds the IO exports of the loaded target library and builds the onboard device from
        /// the layout it reports.
        /// </summary>
        public void InitIO(ILibManager manager)
        {
            calls = new IOCalls();
            int Count(IO_TYPES type) => calls.GetCount == null ? 0 : calls.GetCount((byte)type);
            int dip = Count(IO_TYPES.TYPE_DIP);
            onboard = new IODevice(Count(IO_TYPES.TYPE_DIN), Count(IO_TYPES.TYPE_DOUT), Count(IO_TYPES.TYPE_AIN),
                Count(IO_TYPES.TYPE_AOUT), dip, Count(IO_TYPES.TYPE_LED)) { Name = "Onboard", DipCount = dip };
            if (calls.GetResolution != null)
            {
                onboard.SetRes(calls.GetResolution((byte)IO_TYPES.TYPE_AIN), calls.GetResolution((byte)IO_TYPES.TYPE_AOUT));
            }
            ignition = calls.GetIgnition == null ? -1 : calls.GetIgnition();
            lock (internalSignals) internalSignals.Clear();
            SetIOExt(extDevices);
        }

        /// <summary>
        /// Hands the callbacks to the firmware for the coming run and clears the outputs.
        /// </summary>
        public void RunIO()
        {
            if (calls != null && calls.RegisterCallbacks != null)
            {
                calls.RegisterCallbacks(writeHandler, readHandler, anaWriteHandler, anaReadHandler);
            }
            if (view != null)
            {
                view.ClearOutput();
            }
        }

        public void StopIO()
        {
            if (calls != null && calls.RegisterCallbacks != null)
            {
                calls.RegisterCallbacks(null, null, null, null);
            }
            calls = null;
            view = null;
            // The libraries are unloaded with the IO core: their handlers are not called again.
            InternalWritten = null;
            DipSwChanged = null;
        }

        public void SetIOView(IIOView view)
        {
            this.view = view;
            if (view != null)
            {
                view.SetAnalogInResolution(onboard.AInRes);
                view.SetDevices(GetDevices());
            }
        }

        /// <summary>
        /// Stores the project's IO extension devices and gives their channels the global ids that
        /// follow the onboard ones.
        /// </summary>
        public void SetIOExt(List<IODevice> devices)
        {
            extDevices = devices ?? new List<IODevice>();
            int din = onboard.DigInCount, dout = onboard.DigOutCount, ain = onboard.AInCount, aout = onboard.AOutCount;
            foreach (IODevice dev in extDevices)
            {
                dev.SetStart(din, dout, ain, aout);
                din += dev.DigInCount;
                dout += dev.DigOutCount;
                ain += dev.AInCount;
                aout += dev.AOutCount;
            }
            if (view != null)
            {
                view.SetDevices(GetDevices());
            }
        }

        private IODevice[] GetDevices()
        {
            List<IODevice> all = new List<IODevice>();
            all.Add(onboard);
            all.AddRange(extDevices);
            return all.ToArray();
        }

        public void SetIONames(Dictionary<int, List<IODevice.IOName>> names)
        {
            this.names = names;
            foreach (IODevice dev in GetDevices())
            {
                dev.SetNames(names);
            }
            if (view != null)
            {
                view.SetIONames(names);
            }
        }

        public Dictionary<int, List<IODevice.IOName>> GetIONames()
        {
            return names;
        }

        public IODevice GetOnboard()
        {
            return onboard;
        }

        /// <summary>
        /// The device that owns the global id, onboard first; null when none does.
        /// </summary>
        public IODevice GetDevice(IO_TYPES type, int globalId)
        {
            foreach (IODevice dev in GetDevices())
            {
                if (dev.GetLocalId(type, globalId) >= 0)
                {
                    return dev;
                }
            }
            return null;
        }

        /// <summary>
        /// Index of the digital input used as ignition, -1 when there is none.
        /// </summary>
        public int GetIgn()
        {
            return ignition;
        }

        /// <summary>
        /// Sets an internal input the firmware reads (3 reset button, 4 power fail, 6 AC supply).
        /// </summary>
        public void SetInternalSignal(int id, bool value)
        {
            lock (internalSignals)
            {
                internalSignals[id] = value;
            }
        }

        public void OnDipSwChanged(object sender, EventArgs e)
        {
            DipSwChanged?.Invoke(sender, e);
        }

        private int WriteIO(byte type, int id, byte value)
        {
            IO_TYPES t = (IO_TYPES)type;
            if (t == IO_TYPES.TYPE_INT)
            {
                InternalWritten?.Invoke(id, value != 0);
                return 1;
            }
            IIOView v = view;
            return v != null && v.SetIO(t, id, value) ? 1 : 0;
        }

        private int ReadIO(byte type, int id)
        {
            IO_TYPES t = (IO_TYPES)type;
            if (t == IO_TYPES.TYPE_INT)
            {
                lock (internalSignals)
                {
                    bool val;
                    return internalSignals.TryGetValue(id, out val) && val ? 1 : 0;
                }
            }
            IIOView v = view;
            return v != null && v.GetIO(t, id) ? 1 : 0;
        }

        private void WriteAnalog(byte type, int id, uint value)
        {
            view?.SetAnalog((IO_TYPES)type, id, value);
        }

        private uint ReadAnalog(byte type, int id)
        {
            IIOView v = view;
            return v == null ? 0 : v.GetAnalog((IO_TYPES)type, id);
        }
    }
}
