/*
 * Connects the CAN form to a native CAN implementation whose functions are found by name.
 * InitLibrary creates the form and resolves the two native functions, run_library registers
 * CanSend as the native send callback and hooks internal writes, and StopLibrary clears the
 * function pointers. Packets sent by native code go through CanSend to the form's grid. Packets
 * typed by the user go through InjectMessage to canIncomingMessage.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Simulator;
using MessageControls;

namespace CAN
{
    public class virtCAN : GuiLibBase, ILibLoader
    {
        CanForm form;
        CanCalls.can_send_handler canSend;

        public virtCAN()
        {
            IntId = 2;
            Bus = "can";
            LibName = "vcan";
        }

        // Erinevate laadimise jaoks
        public GuiLib GetInstance(ushort config, int idx)
        {
            // Only index 0 returns an instance (this one); any other index gets null.
            return idx == 0 ? this : null;
        }

        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            // The form must exist before run_library, CanSend or the power handler touch it.
            form = new CanForm(this);
            AddGUIForm(form);

            // Must run before run_library, which calls the resolved canRegisterSend.
            CanCalls.Init();
            manager.SetWakeSourceAvailable(WakeSources.PM_CAN, true);
            manager.EmuStopping += new Action(manager_EmuStopping);

            return base.InitLibrary(config, settings, manager);
        }

        void manager_EmuStopping()
        {
            form.SetPower(false);
            form.SetAutoSend(false);
        }

        public override void StopLibrary()
        {
            base.StopLibrary();
            CanCalls.Clear();
        }

        public override int run_library()
        {
            // Removing the handler first keeps repeated run_library calls from subscribing it
            // twice.
            Simulator.IOCore.Instance.InternalWritten -= Instance_InternalWritten;
            Simulator.IOCore.Instance.InternalWritten += new IOCore.IntWrittenHandler(Instance_InternalWritten);

            // Held in a field so the delegate is not garbage-collected while native code still
            // holds its function pointer.
            canSend = new CanCalls.can_send_handler(CanSend);
            CanCalls.canRegisterSend(canSend);

            form.SetAutoSend(true);

            return 0;
        }

        private void Instance_InternalWritten(int id, bool val)
        {
            if (id == (int)IOCore.Internals.Power1)
            {
                // Inverted: Power1 written true disables sending, false enables it; SetPower runs
                // on the form's UI thread.
                form.BeginInvoke(new Action(() => form.SetPower(!val)));
            }
        }

        public bool InjectMessage(MessageControls.PacketData pd)
        {
            CanCalls.canmsg msg = new CanCalls.canmsg();
            // Always eight bytes to match the fixed-size array in canmsg; bytes past Dlc stay
            // zero. Example: Len 3 gives Dlc 3 and copies Data[0..2].
            msg.Data = new byte[8];
            msg.Dlc = (byte)(pd.Len > 8 ? 8 : pd.Len); // Protsessi paku limiit, aga kui sisestame mingis muus vormis, võib buffer overflow olla
            Array.Copy(pd.Data, msg.Data, msg.Dlc);
            msg.Id = pd.ID;
            msg.IdType = (uint)(pd.ExtId ? 1 : 0); // Siin tšekitakse, et kui 29bit, siis soneerime teist adressi

            // Passed by ref so native code receives a pointer to the marshalled struct.
            CanCalls.canIncomingMessage(ref msg);

            return true;
        }

        private int CanSend(IntPtr msgPtr)
        {
            // PtrToStructure copies the native struct, so nothing read here depends on the pointer
            // after return.
            CanCalls.canmsg msg = (CanCalls.canmsg)Marshal.PtrToStructure(msgPtr, typeof(CanCalls.canmsg));
            PacketData pd = new PacketData();
            pd.Data = (byte[])msg.Data.Clone();
            pd.Binary = true;
            pd.ExtId = msg.IdType == 1;
            pd.ID = msg.Id;
            pd.Len = msg.Dlc;

            bool blocked = !form.WriteEnabled;

            // In monitor mode the packet is still listed, but Period 1 shades it gray and native
            // code receives 1.
            pd.Period = blocked ? 1 : 0;
            form.AddPacket(pd);

            // True on veateade
            return blocked ? 1 : 0;
        }

        /// <summary>
        /// Kutsub teiste teekide funktsioone
        /// </summary>
        class CanCalls
        {
            /// <summary>
            /// Null until Init runs and again after Clear.
            /// </summary>
            public static DelegateDefines.canIncomingMessage canIncomingMessage;
            public static DelegateDefines.canRegisterSend canRegisterSend;

            public static void Init()
            {
                canIncomingMessage = Common.FindFunction<DelegateDefines.canIncomingMessage>("canIncomingMessage");
                canRegisterSend = Common.FindFunction<DelegateDefines.canRegisterSend>("canRegisterSend");
            }
            public static void Clear()
            {
                canIncomingMessage = null;
                canRegisterSend = null;
            }

            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void canIncomingMessage(ref canmsg message);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void canRegisterSend(can_send_handler handler);
            }

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate Int32 can_send_handler(IntPtr message);

            /// <summary>
            /// Pack = 1 gives a 17-byte layout (4 + 4 + 1 + 8) with no padding, which the native
            /// side has to share.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct canmsg
            {
                public uint IdType;
                public uint Id;
                public byte Dlc;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public byte[] Data;
            }
        }

    }
}
