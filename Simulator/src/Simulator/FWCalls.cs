/*
 * Holds delegates for exports of a native runtime, which Init binds by name through
 * Common.FindFunction and Clear resets to null. Calls into the runtime go through these static
 * fields, so Init has to run before any of them is used. After Clear they must be bound again.
 * Nested delegate types give the native signatures. The top-level delegate types describe
 * callbacks that managed code hands to the runtime through RegisterCb and moncInstallHaltHandler.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Simulator
{
    public class FWCalls
    {
        /// <summary>
        /// These are shared process-wide state, and each field is null until Init has run.
        /// </summary>
        public static FWCalls.DelegateDefs.rtcu_main RtcuStart;
        public static FWCalls.DelegateDefs.rtcu_stop RtcuStop;
        public static FWCalls.DelegateDefs.mpkUnInstall mpkUnInstall;
        public static FWCalls.DelegateDefs.moncCallHaltHandlers moncCallHaltHandlers;
        public static FWCalls.DelegateDefs.registerCB RegisterCb;
        public static FWCalls.DelegateDefs.rtcu_uses_library UsesLibrary;
        public static FWCalls.DelegateDefs.rtcu_set_serial rtcu_set_serial;
        public static FWCalls.DelegateDefs.emu_link_port emu_link_port;
        public static FWCalls.DelegateDefs.boardGetProfile boardGetProfile;
        public static FWCalls.DelegateDefs.moncInstallHaltHandler moncInstallHaltHandler;
        public static FWCalls.DelegateDefs.voice_WriteStart voice_WriteStart;
        public static FWCalls.DelegateDefs.voice_WriteAdd  voice_WriteAdd;
        public static FWCalls.DelegateDefs.voice_WriteEnd voice_WriteEnd;

        /// <summary>
        /// Binds each delegate to its export; the fields RtcuStart, RtcuStop, RegisterCb and
        /// UsesLibrary are bound to "rtcurt_main", "rtcu_stop", "registerCB" and "rtcu_uses_library".
        /// </summary>
        public static void Init()
        {
            RtcuStart = Common.FindFunction<DelegateDefs.rtcu_main>("rtcurt_main");
            RtcuStop = Common.FindFunction<DelegateDefs.rtcu_stop>("rtcu_stop");
            mpkUnInstall = Common.FindFunction<DelegateDefs.mpkUnInstall>("mpkUnInstall");
            moncCallHaltHandlers = Common.FindFunction<DelegateDefs.moncCallHaltHandlers>("moncCallHaltHandlers");
            RegisterCb = Common.FindFunction<DelegateDefs.registerCB>("registerCB");
            UsesLibrary = Common.FindFunction<DelegateDefs.rtcu_uses_library>("rtcu_uses_library");
            rtcu_set_serial = Common.FindFunction<DelegateDefs.rtcu_set_serial>("rtcu_set_serial");
            emu_link_port = Common.FindFunction<DelegateDefs.emu_link_port>("emu_link_port");
            boardGetProfile = Common.FindFunction<DelegateDefs.boardGetProfile>("boardGetProfile");
            moncInstallHaltHandler = Common.FindFunction<DelegateDefs.moncInstallHaltHandler>("moncInstallHaltHandler");
            voice_WriteStart = Common.FindFunction<DelegateDefs.voice_WriteStart>("voice_WriteStart");
            voice_WriteAdd = Common.FindFunction<DelegateDefs.voice_WriteAdd>("voice_WriteAdd");
            voice_WriteEnd = Common.FindFunction<DelegateDefs.voice_WriteEnd>("voice_WriteEnd");
        }

        /// <summary>
        /// Every field set by Init is reset here, so a call made after this sees null instead of a
        /// stale binding.
        /// </summary>
        public static void Clear()
        {
            RtcuStart = null;
            RtcuStop = null;
            mpkUnInstall = null;
            moncCallHaltHandlers = null;
            RegisterCb = null;
            UsesLibrary = null;
            rtcu_set_serial = null;
            emu_link_port = null;
            boardGetProfile = null;
            moncInstallHaltHandler = null;
            voice_WriteStart = null;
            voice_WriteAdd = null;
            voice_WriteEnd = null;
        }

        /// <summary>
        /// Signatures of the native exports. Each uses the cdecl convention, and SetLastError lets
        /// callers read the native error code through Marshal.GetLastWin32Error after a call.
        /// </summary>
        public class DelegateDefs
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int rtcu_main();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int rtcu_stop();                                       

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int mpkUnInstall();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void moncCallHaltHandlers();

            /// <summary>
            /// Passes three managed callbacks at once, for faults, for the application name and
            /// version, and for termination with an exit code.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void registerCB(tfault_handler fault_cb, tapplication_name_handler app_name_cb, t_term_handler term_cb);

            /// <summary>
            /// Takes a 16-bit library id and returns a 16-bit result.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate ushort rtcu_uses_library(ushort id);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void rtcu_set_serial(UInt32 serial);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void emu_link_port(UInt16 port);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int boardGetProfile(int index);

            /// <summary>
            /// The descriptor is passed as a raw pointer and is not marshalled. The handler is a
            /// parameterless callback.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void moncInstallHaltHandler(IntPtr desc, moncHaltHandler handler);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int voice_WriteStart(int count);

            /// <summary>
            /// The file name uses the default string marshalling for unmanaged delegates.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int voice_WriteAdd(string filename);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int voice_WriteEnd();
        }

        /// <summary>
        /// The callback types below omit SetLastError, because these are called from native code
        /// into managed code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void t_term_handler(short exit_code);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void tapplication_name_handler(string name, ushort version);

        /// <summary>
        /// The file and message arrive as ANSI C strings (LPStr), and are converted to managed
        /// strings before the handler runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void tfault_handler(byte id, ushort tid, [MarshalAs(UnmanagedType.LPStr)] string file, ushort lineno, [MarshalAs(UnmanagedType.LPStr)] string errmsg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void moncHaltHandler();
    }
}
