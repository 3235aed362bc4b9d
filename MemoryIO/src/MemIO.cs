/*
 * Plugs a memory view into the simulator as the "memio" library and bridges it to two native
 * functions. InitLibrary must run first: it builds the form, binds ioReadMem and ioWriteMem by
 * name and subscribes to library events. run_library and EV_STOP toggle the running flag, which
 * gates reads here and the form's timer and editing; StopLibrary unbinds the native functions.
 * Indices arrive 1-based from the view and are passed on 0-based.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

using Simulator;

namespace MemoryIO
{
    public class MemIO : GuiLibBase, MIO, ILibLoader
    {
        private MemForm form;

        private bool running = false;

        public MemIO()
        {
            Bus = "memio";
            LibName = "memio";
        }

        /// <summary>
        /// Only instance 0 exists; any other index yields null.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            GuiLib ret;
            if (idx == 0)
            {
                ret = this;
            }
            else
            {
                ret = null;
            }
            return ret;
        }

        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new MemForm(this);
            AddGUIForm(form);

            MemCalls.Init();

            manager.LibraryEvent += this.LibraryEvent;

            return base.InitLibrary(config, settings, manager);
        }

        private void LibraryEvent(LibraryEvents ev, int arg)
        {
            switch (ev)
            {
                // Only EV_STOP is handled. It stops reads, the timer and editing.
                case LibraryEvents.EV_STOP:
                    running = false;
                    form.SetRunning(false);
                    break;
            }
        }

        public override void StopLibrary()
        {
            base.StopLibrary();

            MemCalls.Clear();
        }

        public override int run_library()
        {
            running = true;
            form.SetRunning(true);
            return 0;
        }

        private class MemCalls
        {
            public class DelegateDefines
            {
                /// <summary>
                /// Cdecl with short arguments and a uint array; reads and writes share this shape.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate short ioReadMem(short index, uint[] data, short len);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate short ioWriteMem(short index, uint[] data, short len);
            }

            public static DelegateDefines.ioReadMem ioReadMem;
            public static DelegateDefines.ioWriteMem ioWriteMem;

            public static void Init()
            {
                ioReadMem = Common.FindFunction<DelegateDefines.ioReadMem>("ioReadMem");
                ioWriteMem = Common.FindFunction<DelegateDefines.ioWriteMem>("ioWriteMem");
            }

            public static void Clear()
            {
                // After this, Read and Write need InitLibrary to run again before use.
                ioReadMem = null;
                ioWriteMem = null;
            }
        }

        public int Read(int index, uint[] data, int len)
        {
            if (running)
            {
                // The native result is ignored and 0 returned; when stopped, data is left as the
                // caller passed it, so a fresh array shows zeros.
                MemCalls.ioReadMem((short)(index - 1), data, (short)len);
            }
            return 0;
        }

        public int Write(int index, uint data)
        {
            // Writes go through even when stopped; index 1 becomes native index 0, and the value
            // is sent as a one-element array.
            return MemCalls.ioWriteMem((short)(index - 1), new uint[1] { data }, 1);
        }
    }
}
