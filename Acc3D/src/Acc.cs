/*
 * Simulates an accelerometer for an emulator by linking a native library with this object's
 * managed callbacks. InitLibrary reads the config bits and resolves the native entry points.
 * run_library then registers four callbacks through acc_register, so the emulated firmware can
 * open or close the sensor and set up motion and shock events. The internal Send methods push
 * samples back through acc_incoming. The handlers and senders share lastAcc, accMode, accSens and
 * flipped, so open_handler's choices shape every later sample. In relative mode each sample is a
 * delta from lastAcc and is followed by a zero sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Simulator;
using System.Threading;

namespace Acc3D
{
    public class Acc : GuiLibBase, ILibLoader
    {
        AccForm form;

        /// <summary>
        /// These delegates are kept in fields so they stay reachable while native code holds the
        /// function pointers passed to acc_register; a collected delegate would leave native code
        /// calling a freed thunk.
        /// </summary>
        AccCalls.acc_open_handler acc_open_handler;
        AccCalls.acc_close_handler acc_close_handler;
        AccCalls.acc_event_handler acc_event_handler;
        AccCalls.acc_shock_handler acc_shock_handler;

        /// <summary>
        /// These defaults are overwritten in InitLibrary from config bits 0, 1 and 2.
        /// </summary>
        bool accelerometerSupport = true;
        bool flipped = false;
        bool vibrationSupport = false;

        AccCalls.AccMode accMode = AccCalls.AccMode.RELATIVE;

        /// <summary>
        /// Used as the divisor in FixFlippedAndScale until open_handler picks another sensitivity.
        /// </summary>
        AccCalls.AccSens accSens = AccCalls.AccSens.SENSITIVITY_16G;

        /// <summary>
        /// Set by open_handler; SendAcc divides 2000 by it in relative mode, so a zero rate there
        /// throws DivideByZeroException.
        /// </summary>
        byte accRate = 0;

        /// <summary>
        /// This is the base for relative deltas and the sample that SendShockEvent reports.
        /// </summary>
        Vector lastAcc = new Vector(0, 0, -1000);

        /// <summary>
        /// This mask uses GetAxes' layout of two bits per axis, unlike shockEventAxes, which holds
        /// one bit per axis (1=X, 2=Y, 4=Z).
        /// </summary>
        uint accEventAxes = 0;
        int accEventThreshold = 0;
        bool accEventCombine = false;
        bool accEventTriggerOnce = false;

        uint shockEventAxes = 0;
        int shockEventThreshold = 0;
        bool shockEventTriggerOnce = false;

        class AccCalls
        {
            public enum AccMode : byte
            {
                RELATIVE = 1,
                ABSOLUTE = 2,
                MIXED = 3
            }

            /// <summary>
            /// These values are divisors, not g ranges, in FixFlippedAndScale.
            /// </summary>
            public enum AccSens : sbyte
            {
                SENSITIVITY_2G = 1,
                SENSITIVITY_4G = 2,
                SENSITIVITY_8G = 4,
                SENSITIVITY_16G = 12
            }

            public enum EventTypes
            {
                NO_EVENT = 0,
                ACC_EVENT = 1,
                SHOCK_EVENT = 2
            }

            /// <summary>
            /// Both stay null until Init and become null again after Clear, so they are only
            /// callable between InitLibrary and StopLibrary when accelerometer support is on.
            /// </summary>
            public static DelegateDefines.acc_register acc_register;
            public static DelegateDefines.acc_incoming acc_incoming;

            public class DelegateDefines
            {
                [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, SetLastError = true)]
                public delegate void acc_register(
                    acc_open_handler open,
                    acc_close_handler close,
                    acc_event_handler accel,
                    acc_shock_handler shock
                    );

                [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, SetLastError = true)]
                public delegate void acc_incoming(int x, int y, int z, int events, byte param);
            }

            public static void Init()
            {
                acc_register = Common.FindFunction<DelegateDefines.acc_register>("acc_register");
                acc_incoming = Common.FindFunction<DelegateDefines.acc_incoming>("acc_incoming");
            }

            public static void Clear()
            {
                acc_register = null;
                acc_incoming = null;
            }

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public delegate int acc_open_handler(AccMode mode, byte rate, byte res);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public delegate void acc_close_handler();

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public delegate int acc_event_handler(bool enable, bool once, int threshold, int duration, bool combined, int axes);

            [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public delegate int acc_shock_handler(bool enable, bool once, int threshold, int duration, short latency, short window, int src);
        }

        public Acc()
        {
            IntId = 1;
            Bus = "acc";
            LibName = "vacc";
        }

        /// <summary>
        /// Only index 0 yields this instance; any other index returns null, so a config exposes at
        /// most one accelerometer.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            if (idx != 0)
            {
                return null;
            }
            return this;
        }

        public override int run_library()
        {
            // The handlers are wrapped here rather than at registration so the fields own the
            // delegates for as long as this object lives.
            acc_open_handler = new AccCalls.acc_open_handler(open_handler);
            acc_close_handler = new AccCalls.acc_close_handler(close_handler);
            acc_event_handler = new AccCalls.acc_event_handler(event_handler);
            acc_shock_handler = new AccCalls.acc_shock_handler(shock_handler);

            if (accelerometerSupport)
            {
                // acc_register is only resolved in InitLibrary when bit 0 is set, so registration
                // is gated by the same flag.
                AccCalls.acc_register(acc_open_handler, acc_close_handler, acc_event_handler, acc_shock_handler);
            }

            return 0;
        }

        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new AccForm(this);
            AddGUIForm(form);

            // Config bit 1 selects the rotated axis mapping and bit 2 enables vibration.
            accelerometerSupport = (config & 1) != 0;
            if (accelerometerSupport)
            {
                AccCalls.Init();
            }

            flipped = (config & 2) != 0;
            vibrationSupport = (config & 4) != 0;

            form.SetSupport(accelerometerSupport, vibrationSupport);
            form.SetOpen(false);

            manager.EmuStopping += manager_EmuStopping;
            manager.EmuRunning += manager_EmuRunning;

            if (vibrationSupport)
            {
                // Vibration is offered to the emulator as a wake source.
                // SendVibration raises its wake-up event.
                manager.SetWakeSourceAvailable(WakeSources.PM_VIBRATION, true);
                manager.PowerEvent += new PowerEventDelegate(manager_PowerEvent);
            }

            return base.InitLibrary(config, settings, manager);
        }

        void manager_PowerEvent(object sender, PWR_ISR_TYPES type, int arg1, int arg2)
        {
            // Only WU_CLEAR_EN_STAT is acted on; all other power events are ignored.
            switch (type)
            {
                case PWR_ISR_TYPES.WU_CLEAR_EN_STAT:
                    form.VibrationEnabled = false;
                    break;
            }
        }

        void manager_EmuRunning()
        {
            if (vibrationSupport)
            {
                form.VibrationEnabled = true;
            }
        }

        void manager_EmuStopping()
        {
            form.SetOpen(false);
        }

        public override void StopLibrary()
        {
            base.StopLibrary();
            AccCalls.Clear();
        }

        /// <summary>
        /// The res values 0x02, 0x04, 0x08 and 0x10 select 2G to 16G. The value 0x03 and any
        /// unlisted value keep the previous sensitivity, yet the raw res still reaches the form.
        /// </summary>
        int open_handler(AccCalls.AccMode mode, byte rate, byte res)
        {
            accMode = mode;
            accRate = rate;
            switch (res)
            {
                case 0x02:
                    accSens = AccCalls.AccSens.SENSITIVITY_2G;
                    break;
                case 0x04:
                    accSens = AccCalls.AccSens.SENSITIVITY_4G;
                    break;
                case 0x08:
                    accSens = AccCalls.AccSens.SENSITIVITY_8G;
                    break;
                case 0x10:
                    accSens = AccCalls.AccSens.SENSITIVITY_16G;
                    break;
                case 0x03:
                    break;
            }
            form.SetResolution((sbyte)accSens, res);

            form.SetOpen(true);
            return 0;
        }

        void close_handler()
        {
            form.SetOpen(false);
        }

        /// <summary>
        /// duration is accepted but not stored; axes is taken as a mask in GetAxes'
        /// two-bits-per-axis layout.
        /// </summary>
        int event_handler(bool enable, bool once, int threshold, int duration, bool combined, int axes)
        {
            Console.WriteLine("Event: enable: {0}, once: {1}, combined: {2}, axes: 0x{3:X}", enable, once, combined, axes);
            accEventAxes = (uint)axes;
            accEventThreshold = threshold;
            accEventTriggerOnce = once;
            accEventCombine = combined;
            form.SetAccEventEnabled(enable);
            return 0;
        }

        int shock_handler(bool enable, bool once, int threshold, int duration, short latency, short window, int src)
        {
            Console.WriteLine("ShockEvent: enable: {0}, once: {1}, Axes: 0x{2:X}", enable, once, src);
            // src uses two bits per axis, and each pair collapses to one bit. Example: src 0x24
            // has bits in the Y pair (0x0C) and Z pair (0x30), giving 2|4 = 6.
            shockEventAxes = 0;
            if ((src & 0x3) != 0) shockEventAxes |= 1;
            if ((src & 0xC) != 0) shockEventAxes |= 2;
            if ((src & 0x30) != 0) shockEventAxes |= 4;
            shockEventThreshold = threshold;
            shockEventTriggerOnce = once;
            form.SetShockEventEnabled(enable);
            return 0;
        }

        /// <summary>
        /// Each axis is integer-divided by the sensitivity value and then shifted left by 4.
        /// Example at 16G (12): X=1000 gives 1000/12=83, and 83&lt;&lt;4=1328. When flipped,
        /// (x,y,z) becomes (y,-x,-z).
        /// </summary>
        Vector FixFlippedAndScale(Vector v)
        {
            int x = (v.X / (sbyte)accSens) << 4;
            int y = (v.Y / (sbyte)accSens) << 4;
            int z = (v.Z / (sbyte)accSens) << 4;

            if (flipped)
            {
                return new Vector(y, -x, -z);
            }
            else
            {
                return new Vector(x, y, z);
            }
        }

        internal void SetStartupAccInternal(Vector vector)
        {
            // In relative mode the startup reading is a zero delta, so the stored base is zeroed
            // too; other modes send the scaled absolute vector.
            if (accMode == AccCalls.AccMode.RELATIVE)
            {
                Vector zero = new Vector(0, 0, 0);
                lastAcc = zero;
                AccCalls.acc_incoming(zero.X, zero.Y, zero.Z, (int)AccCalls.EventTypes.NO_EVENT, 0);
            }
            else
            {
                lastAcc = vector;
                Vector v = FixFlippedAndScale(vector);
                AccCalls.acc_incoming(v.X, v.Y, v.Z, (int)AccCalls.EventTypes.NO_EVENT, 0);
            }
        }

        internal void SendAcc(Vector vector)
        {
            Vector v;
            // Only RELATIVE uses a delta here; MIXED goes through the absolute branch.
            if (accMode == AccCalls.AccMode.RELATIVE)
            {
                v = vector.Subtract(lastAcc);
            }
            else
            {
                v = vector;
            }
            lastAcc = vector;
            v = FixFlippedAndScale(v);

            AccCalls.acc_incoming(v.X, v.Y, v.Z, (int)AccCalls.EventTypes.NO_EVENT, 0);

            if (accMode == AccCalls.AccMode.RELATIVE)
            {
                // This blocks the calling thread for 2000/accRate ms (rate 100 gives 20 ms) and
                // then sends a zero sample. The zero resets lastAcc, so the next relative call
                // measures from zero.
                System.Threading.Thread.Sleep(2000 / accRate);
                Vector zero = new Vector(0, 0, 0);
                lastAcc = zero;
                AccCalls.acc_incoming(zero.X, zero.Y, zero.Z, (int)AccCalls.EventTypes.NO_EVENT, 0);
            }
        }

        /// <summary>
        /// For each axis the low bit of its pair is set when the value lies within ±thres, and the
        /// high bit when it lies beyond. Example with thres 100 and v=(50,-200,300): 0x01|0x08|0x20
        /// = 0x29.
        /// </summary>
        byte GetAxes(Vector v, int thres)
        {
            byte ret = 0x00;
            if (v.X >= -thres && v.X <= thres)
            {
                ret |= 0x01;
            }
            else
            {
                ret |= 0x02;
            }

            if (v.Y >= -thres && v.Y <= thres)
            {
                ret |= 0x04;
            }
            else
            {
                ret |= 0x08;
            }

            if (v.Z >= -thres && v.Z <= thres)
            {
                ret |= 0x10;
            }
            else
            {
                ret |= 0x20;
            }


            return ret;
        }

        internal void SendAccEvent(Vector vector)
        {
            // The pre-event sample is saved because lastAcc may be overwritten below. It is
            // re-sent through SendAcc at the end.
            Vector last = lastAcc;
            Vector v;
            // Both RELATIVE and MIXED take the delta here, unlike SendAcc, where MIXED is
            // absolute.
            if (accMode == AccCalls.AccMode.ABSOLUTE)
            {
                v = vector;
            }
            else
            {
                v = vector.Subtract(lastAcc);
            }

            byte axes = GetAxes(v, accEventThreshold);

            // A combined event needs every requested bit present; otherwise any single overlap
            // fires it.
            if (accEventCombine && (axes & accEventAxes) != accEventAxes)
            {
                // Combined event and not all axis are on treshold
            }
            else
            {
                if ((axes & accEventAxes) != 0)
                {
                    lastAcc = vector;
                    if (flipped)
                    {
                        // The X and Y bit pairs are swapped to match FixFlippedAndScale's axis
                        // swap. Example: 0x29 gives xBits=1 and yBits=2, and the result is
                        // 0x20|2|(1<<2) = 0x26.
                        byte xBits = (byte)(axes & ~0xFC);
                        byte yBits = (byte)((axes & ~0xF3) >> 2);
                        axes &= unchecked((byte)~0xF);
                        axes |= yBits;
                        axes |= (byte)(xBits << 2);
                    }

                    v = FixFlippedAndScale(v);
                    // The native call runs on a new thread that is joined at once, so the caller
                    // still waits for it. The lambda captures the already scaled v and the
                    // remapped axes.
                    ThreadStart del = delegate { AccCalls.acc_incoming(v.X, v.Y, v.Z, (int)AccCalls.EventTypes.ACC_EVENT, axes); };
                    Thread t = new Thread(del);
                    t.Start();
                    t.Join();
                    if (accEventTriggerOnce)
                    {
                        form.SetAccEventEnabled(false);
                    }
                }

                // This runs even when no axis matched, so the emulator always receives a follow-up
                // plain sample.
                SendAcc(last);
            }
        }

        internal void SendShockEvent(bool x, bool y, bool z)
        {
            Vector last = lastAcc;
            int axes = 0;

            if (x) axes |= 1;
            if (y) axes |= 2;
            if (z) axes |= 4;

            // The event fires when any reported axis is among those the firmware enabled; the
            // sample sent is the scaled lastAcc, not a new reading.
            if ((axes & shockEventAxes) != 0)
            {
                Vector v = FixFlippedAndScale(lastAcc);
                if (flipped)
                {
                    // When flipped, the X and Y bits are swapped to match the swapped axes in
                    // FixFlippedAndScale; Z (bit 4) is kept.
                    axes &= ~0x03;
                    if (y) axes |= 1;
                    if (x) axes |= 2;
                }
                ThreadStart d = delegate { AccCalls.acc_incoming(v.X, v.Y, v.Z, (int)AccCalls.EventTypes.SHOCK_EVENT, (byte)axes); };
                Thread t = new Thread(d);
                t.Start();
                // The caller runs off the UI thread (AccForm's worker), so it waits without pumping
                // messages.
                t.Join();
                if (shockEventTriggerOnce)
                {
                    form.SetShockEventEnabled(false);
                }
            }

            // SendAcc(last) is called whether or not the shock fired.
            SendAcc(last);
        }

        public void SendVibration()
        {
            // Sends PM_ISR_VIBRATION with zero arguments through storedManager, which is used here
            // as the manager's event channel.
            storedManager.OnPowerEvent(this, PWR_ISR_TYPES.PM_ISR_VIBRATION, 0, 0);
        }
    }
}
