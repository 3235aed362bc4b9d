/*
 * Connects a simulator GUI library to native gateway and Ethernet-link functions that are looked
 * up by name. InitLibrary creates the form, binds the native delegates and subscribes to the
 * manager's run and stop events. StopLibrary drops the delegates again. Gateway parameters are
 * read and written synchronously between MpkEnter and MpkExit. The Ethernet link state is pushed
 * to native code by a background thread that EmuRunning starts and EmuStopping ends, and
 * SetEthLink wakes it with a pulse. NetCalls.Init must run before any native call, because the
 * delegates stay null until then.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Text;

using Simulator;

namespace Network
{
    public class Network : GuiLibBase, ILibLoader
    {
        #region NativeCalls
        private class NetCalls
        {
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void ethDriverLink(int present);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int gwSetParam(SByte gw_enabled, UInt16 gw_port, UInt16 max_conn_attempt, UInt16 max_send_req, UInt16 timeout, UInt16 alive, string addr, string key, byte[] cryptkey);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int gwGetParam(out SByte gw_enabled, out UInt16 gw_port, out UInt16 max_conn_attempt, out UInt16 max_send_req, out UInt16 timeout, out UInt16 alive, StringBuilder addr, StringBuilder key, byte[] cryptkey);
            }
            public static DelegateDefines.gwSetParam gwSetParam;
            public static DelegateDefines.gwGetParam gwGetParam;

            public static DelegateDefines.ethDriverLink ethDriverLink;
            /// <summary>
            /// Binds each delegate by its export name through Common.FindFunction.
            /// </summary>
            public static void Init()
            {
                gwSetParam = Common.FindFunction<DelegateDefines.gwSetParam>("gwSetParam");
                gwGetParam = Common.FindFunction<DelegateDefines.gwGetParam>("gwGetParam");
                ethDriverLink = Common.FindFunction<DelegateDefines.ethDriverLink>("ethDriverLink");
            }

            public static void Clear()
            {
                gwSetParam = null;
                gwGetParam = null;
                ethDriverLink = null;
            }
        }
        #endregion

        NetworkForm form = null;

        /// <summary>
        /// Starts as true, so the first push after running starts reports a connected link unless
        /// SetEthLink was called earlier.
        /// </summary>
        private bool ethConnected = true;
        private bool running = false;
        private Object ethLinkLock = new Object();
        private Thread ethLinkThread = null;

        public Network()
            : base()
        {
            Bus = "net";
            LibName = "net";
        }

        /// <summary>
        /// Only index 0 yields this object and every other index yields null, so one instance
        /// serves whatever config is passed.
        /// </summary>
        public GuiLib GetInstance(UInt16 config, int idx)
        {
            return idx == 0 ? this : null;
        }

        /// <summary>
        /// Keys shorter than 16 bytes are rejected with false before any native call, and longer
        /// arrays are passed whole. The flag goes across as 1 or 0, and a native result of 0 counts
        /// as success.
        /// </summary>
        public bool SetGWParams(bool enabled, UInt16 port, UInt16 max_conn_attempt, UInt16 max_send_req, UInt16 timeout, UInt16 alive, string addr, string key, byte[] cryptKey)
        {
            if (cryptKey.Length < 16)
                return false;
            Common.MpkEnter();
            var result = NetCalls.gwSetParam((SByte)(enabled ? 1 : 0), port, max_conn_attempt, max_send_req, timeout, alive, addr, key, cryptKey);
            Common.MpkExit();

            return result == 0;
        }

        /// <summary>
        /// Native code fills fixed buffers of 256 characters for the address and key and 16 bytes
        /// for the crypt key. The out values are assigned even when the native result is non-zero.
        /// </summary>
        public bool GetGWParams(out bool enabled, out UInt16 port, out UInt16 max_conn_attempt, out UInt16 max_send_req, out UInt16 timeout, out UInt16 alive, out string addr, out string key, out byte[] cryptKey)
        {
            Common.MpkEnter();
            SByte gwEnabled;
            StringBuilder addrBuffer = new StringBuilder(256);
            StringBuilder keyBuffer = new StringBuilder(256);
            byte[] cryptKeyBuffer = new byte[16];
            var result = NetCalls.gwGetParam(out gwEnabled, out port, out max_conn_attempt, out max_send_req, out timeout, out alive, addrBuffer, keyBuffer, cryptKeyBuffer);
            Common.MpkExit();

            enabled = gwEnabled != 0;
            addr = addrBuffer.ToString();
            key = keyBuffer.ToString();
            cryptKey = cryptKeyBuffer;

            return result == 0; 
        }
        /// <summary>
        /// The field is written before the pulse, so the woken thread reads the new value. When not
        /// running the value is only stored, and the thread pushes it once it starts.
        /// </summary>
        public void SetEthLink(bool connected)
        {
            ethConnected = connected;
            if (running)
                lock (ethLinkLock)
                    Monitor.PulseAll(ethLinkLock);
        }

        public bool GetEthLink()
        {
            return ethConnected;
        }

        /// <summary>
        /// Each pass pushes a snapshot of ethConnected and then sleeps until pulsed. For example,
        /// if the snapshot is true and SetEthLink(false) arrives during the native call, connected
        /// differs from ethConnected, so the thread skips the wait and pushes false on the next
        /// pass.
        /// </summary>
        private void SetEthLinkThread()
        {
            while (running)
            {
                bool connected = ethConnected;
                Common.MpkEnter();
                NetCalls.ethDriverLink(connected ? 1 : 0);
                Common.MpkExit();

                // Rechecking running under the lock matters: if EmuStopping pulsed before this
                // thread reached Wait, an unconditional Wait would never wake and Join would hang.
                // For the same reason a state changed since it was pushed is pushed at once.
                lock (ethLinkLock)
                {
                    if (running)
                    {
                        if (connected == ethConnected)
                            Monitor.Wait(ethLinkLock);
                    }
                    else
                        return;
                }
            }
        }
        public override int InitLibrary(UInt16 config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new NetworkForm(this);
            AddGUIForm(form);
            NetCalls.Init();
            // The Ethernet controls are shown only when the manager's GetLibraryUsed(3) is
            // non-zero.
            form.ShowEth(manager.GetLibraryUsed(3) != 0);
            manager.EmuRunning += new Action(manager_EmuRunning);
            manager.EmuStopping += new Action(manager_EmuStopping);
            return base.InitLibrary(config, settings, manager);
        }

        /// <summary>
        /// running is cleared before the pulse so that the thread's check under the lock sees false
        /// and returns, which lets Join complete. Nulling the field allows the next EmuRunning to
        /// start a fresh thread.
        /// </summary>
        void manager_EmuStopping()
        {
            running = false;
            if (ethLinkThread != null)
            {
                lock (ethLinkLock)
                    Monitor.PulseAll(ethLinkLock);
                ethLinkThread.Join();
                ethLinkThread = null;
            }
            form.EnableEdit(false);
        }

        void manager_EmuRunning()
        {
            running = true;
            // The null check keeps a second EmuRunning without a stop from starting another
            // thread.
            if (ethLinkThread == null)
            {
                ethLinkThread = new Thread(new ThreadStart(SetEthLinkThread));
                ethLinkThread.Start();
            }
            form.EnableEdit(true);
        }

        /// <summary>
        /// After the delegates are cleared, invoking any of them would throw NullReferenceException
        /// until InitLibrary binds them again.
        /// </summary>
        public override void StopLibrary()
        {
            base.StopLibrary();
            NetCalls.Clear();
        }

        public override int run_library()
        {
            return 0;
        }
    }
}
