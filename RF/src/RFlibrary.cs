/*
 * Connects the RF bus to the simulator through a native library. InitLibrary creates the form and
 * resolves two native functions by name. run_library then registers three managed callbacks and
 * turns auto-send on, so it must come after InitLibrary. StopLibrary drops the function
 * references. Frames in both directions are a length byte equal to payload size plus 2, then
 * receiver, sender and the payload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Simulator;

namespace RF
{   
    class RFbase : GuiLibBase
    {
        public RFbase() : base()
        {
            // Matches the value LibLoader.IntId reports.
            IntId = 0x08;
            Bus = "rf";
            LibName = "vrf";
        }
		private RFForm form;

		#region Dll calls
		class RFCalls
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate int rf_send_handler(IntPtr message, int size);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void rf_isr_handler();
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate void rf_open_handler(byte open, byte type);
			public class DelegateDefines
			{
				[UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
				public delegate void rf_incoming_message(byte[] data, int size);
				[UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
				public delegate void rf_register_send(rf_send_handler handler, rf_isr_handler isr_handler, rf_open_handler open_handler);
			}

			public static DelegateDefines.rf_incoming_message rf_incoming_message;
			public static DelegateDefines.rf_register_send rf_register_send;
			public static void Init()
			{
				rf_incoming_message = Common.FindFunction<DelegateDefines.rf_incoming_message>("rf_incoming_message");
				rf_register_send = Common.FindFunction<DelegateDefines.rf_register_send>("rf_register_send");
			}
			public static void Clear()
			{
				rf_incoming_message = null;
				rf_register_send = null;
			}
		}
		#endregion
		/// <summary>
		/// These fields keep the delegates handed to native code alive, so the garbage collector
		/// does not reclaim them while the native side still holds their function pointers.
		/// </summary>
		RFCalls.rf_send_handler rf_send_handler;
		RFCalls.rf_isr_handler rf_isr_handler;
		RFCalls.rf_open_handler rf_open_handler;

		public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
		{
			form = new RFForm(this);
			AddGUIForm(form);
			RFCalls.Init();

			manager.EmuStopping += new Action(manager_EmuStopping);
			manager.SetWakeSourceAvailable(WakeSources.PM_RF, true);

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
			RFCalls.Clear();
        }

		public override int run_library()
        {
			rf_send_handler = RFRec;
			rf_isr_handler = RFIsr;
			rf_open_handler = RFOpen;
			
			// rf_register_send is only set after RFCalls.Init, so this relies on InitLibrary
			// having run.
			RFCalls.rf_register_send(rf_send_handler, rf_isr_handler, rf_open_handler);
			form.SetAutoSend(true);
            return 0;
        }
		/// <summary>
		/// Returns null when the key was never saved.
		/// </summary>
		public string GetSetting(string key)
		{
			if (storedSettings.ContainsKey(key))
			{
				return storedSettings[key];
			}
			else return null;
		}
		public void SaveSetting(string key, string value)
		{
			storedSettings[key] = value;

		}

		/// <summary>
		/// Unpacks a frame from native code. For example, with size 7 and bytes [6,2,1,a,b,c,d],
		/// len is 6, to is 2 and from is 1. The remaining 4 bytes are copied, and len-2 gives a
		/// payload length of 4.
		/// </summary>
		private int RFRec(IntPtr message, int size)
		{
			byte[] data = new byte[size];
			Marshal.Copy(message, data, 0, size);
			byte len = data[0];
			byte to = data[1];
			byte from = data[2];
			byte[] res = new byte[size-3];
			Array.Copy(data, 3, res, 0, size-3);
			form.PacketReceived(res, len-2, from, to);

			return 0;
		}
		private void RFIsr()
		{

		}
		private void RFOpen(byte open, byte type)
		{
			// Any nonzero open enables sending; type is not used.
			form.SetPower(open != 0);
		}
		/// <summary>
		/// Builds the frame RFRec parses. A 4-byte payload becomes 7 bytes with a length byte of 6,
		/// followed by to, from and the data.
		/// </summary>
		public bool SendRF(byte[] data, int size, byte to, byte from)
		{
			byte[] packet = new byte[size + 3];
			packet[0] = (byte)(size+2);
			packet[1] = to;
			packet[2] = from;
			Array.Copy(data, 0, packet, 3, size);
			RFCalls.rf_incoming_message(packet, size+3);
			return true;
		}

    }
	public class LibLoader : ILibLoader
	{
		public ushort IntId
		{
			get { return 8; }
		}
		public GuiLib GetInstance(ushort config, int idx)
		{
			// Only index 0 yields an instance; every other index gets null.
			switch (idx)
			{
				case 0:
					return new RFbase();
				case 1:
					return null;
				default:
					return null;
			}
		}

	}
}
