/*
 * Looks up two native functions through Simulator.Common.FindFunction, stores them as static
 * delegates, and declares the Cdecl callback types the native side uses for a serial port. Init
 * resolves serSetupCB and serSend once, guarded by a shared static flag. Clear nulls both
 * delegates and resets the flag. Both fields stay null until Init runs, so Init must come before
 * any call through them.
 */
using System;
using System.Runtime.InteropServices;
using Simulator;

namespace VComCommon
{
    public class SerCalls
    {
        private static bool initialized = false;
        public static DelegateDefines.serSetupCB serSetupCB = null;
        public static DelegateDefines.serSend serSend = null;

        /// <summary>
        /// Cdecl must match the convention of the native code that calls these handlers, or the
        /// stack is cleaned up wrongly after each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int serOpenHandler(sbyte id, int baud, sbyte bit, sbyte parity, sbyte stopbit, sbyte rs485, sbyte sys_open);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void serEnableHandler(sbyte id);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void serCloseHandler(sbyte id);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void serWriteHandler(sbyte id, IntPtr data, short size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void serWriteStuffHandler(sbyte id, IntPtr data, short size, byte sof, byte eof, byte stuff);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void serSetRegHandler(sbyte id, byte regid, int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int serGetRegHandler(sbyte id, byte regid);

        public class DelegateDefines
        {
            /// <summary>
            /// Passes seven managed handlers for one port id to native code; those delegate
            /// instances must stay referenced while native code may call them, or the garbage
            /// collector may reclaim them.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void serSetupCB(sbyte id, serOpenHandler serO, serEnableHandler ena, serCloseHandler serC, serWriteHandler wr, serWriteStuffHandler wrStuff, serSetRegHandler setR, serGetRegHandler getR);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void serSend(sbyte id, byte[] data, int size);
        }

        public static class PortRegConsts
        {
            public const int VCOM_REG_RCVBUF = 1;
            public const int VCOM_REG_HANDSHAKE = 2;
            public const int VCOM_REG_BAUDRATE = 3;

            public const int VCOM_REG_UART_CTS = 10;
            public const int VCOM_REG_UART_DCD = 11;
            public const int VCOM_REG_UART_DSR = 12;
            public const int VCOM_REG_UART_DTR = 13;
            public const int VCOM_REG_UART_RTS = 14;
            public const int VCOM_REG_UART_TXDONE = 15;
            public const int VCOM_REG_UART_RSDETECT = 16;
            public const int VCOM_REG_UART_RS485RX = 17;
            public const int VCOM_REG_UART_RS485TX = 18;
            public const int VCOM_REG_TXISR = 19;
        };

        public static void Init()
        {
            // A second Init returns early without calling FindFunction again.
            if (initialized)
                return;

            serSetupCB = Simulator.Common.FindFunction<DelegateDefines.serSetupCB>("serSetupCB");
            serSend = Simulator.Common.FindFunction<DelegateDefines.serSend>("serSend");

            initialized = true;
        }

        public static void Clear()
        {
            serSetupCB = null;
            serSend = null;

            // Resetting the flag lets a later Init look both functions up again.
            initialized = false;
        }
    }
}
