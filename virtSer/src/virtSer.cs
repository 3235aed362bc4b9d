/*
 * Connects an emulator's serial port calls to one GUI form per port. LibLoader scans the config
 * bits and creates a SerWrap for each enabled port. Every SerWrap shares one static virtSer
 * instance, which is initialized and stopped once per cycle. run_library registers callbacks with
 * SerCalls, so open, close, write and register calls reach the SerForm keyed by that port number.
 * Data sent from a form is queued under a lock, and a BackgroundWorker passes it on to
 * SerCalls.serSend. Emulator-stop and EV_STOP events close every port, turn off auto send and wait
 * for the worker to exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Simulator;
using VComCommon;
using System.Threading;
using System.Runtime.InteropServices;

namespace virtSer
{
	public class virtSer
	{
		/// <summary>
		/// Keeping the handlers in fields keeps the delegates given to SerCalls.serSetupCB
		/// reachable for as long as this instance lives, not just during the call.
		/// </summary>
		private SerCalls.serWriteHandler wrHandler;
		private SerCalls.serWriteStuffHandler wrStuffHandler;
		private SerCalls.serOpenHandler openHandler;
		private SerCalls.serEnableHandler enaHandler;
		private SerCalls.serCloseHandler closeHandler;
		private SerCalls.serSetRegHandler setRegHandler;
		private SerCalls.serGetRegHandler getRegHandler;
		/// <summary>
		/// Keyed by port index. CreateForm uses Dictionary.Add, so creating a second form for the
		/// same index throws until InitLibrary clears the map.
		/// </summary>
		private Dictionary<sbyte, SerForm> forms = new Dictionary<sbyte, SerForm>();
		private BackgroundWorker sender = new BackgroundWorker();
		/// <summary>
		/// The queue also serves as the monitor object that send and send_background lock, pulse
		/// and wait on.
		/// </summary>
		private Queue<QData> sendQueue = new Queue<QData>();
		private struct QData
		{
			public sbyte port;
			public byte[] data;
			public int len;
		}

		private bool isRunning = false;

		static private string LIB_NAME = "virtser";

		private class SerWrap : GuiLibBase
		{
			private sbyte portNo = -1;

			/// <summary>
			/// Shared by all wrappers. The first constructor creates the single virtSer, and the
			/// two flags make its InitLibrary and StopLibrary run once per start/stop cycle, while
			/// each wrapper still adds its own form.
			/// </summary>
			static private virtSer port = null;
			static private bool isInitialized = false;
			static private bool isStopped = true;

			public SerWrap(sbyte idx)
			{
				if (port == null)
				{
					port = new virtSer();
				}
				Bus = "port" + idx;
				portNo = idx;
				LibName = virtSer.LIB_NAME;
			}

			static public string GetBusName(int idx)
			{
				return "port" + idx;
			}

			public override int run_library()
			{
				port.run_library(portNo);

				return 0;
			}

			public override int InitLibrary(ushort config, Dictionary<string, string> settings, Simulator.ILibManager manager)
			{
				if (!isInitialized)
				{
					isInitialized = true;
					isStopped = false;
					port.InitLibrary(config, settings, manager);
				}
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

		private Simulator.ILibManager storedManager = null;

		/// <summary>
		/// Config bits 0 and 1 make PM_SER0 and PM_SER1 available as wake sources; for example, 0x3
		/// enables both. The event subscriptions made here are removed in StopLibrary.
		/// </summary>
		public int InitLibrary(ushort config, Dictionary<string, string> settings, Simulator.ILibManager manager)
		{
			storedManager = manager;
			sender.WorkerSupportsCancellation = true;
			sender.DoWork += new DoWorkEventHandler(send_background);

			wrHandler = writeToPort;
			wrStuffHandler = writeStuffToPort;
			openHandler = openPort;
			enaHandler = enablePort;
			closeHandler = closePort;
			setRegHandler = setReg;
			getRegHandler = getReg;

			SerCalls.Init();

			forms.Clear();

			///выключения-включения от эмулятора
			manager.LibraryEvent += LibraryEvent;
			manager.EmuRunning += new Action(manager_EmuRunning);
			manager.EmuStopping += new Action(manager_EmuStopping);

			if ((config & 0x1) != 0) manager.SetWakeSourceAvailable(Simulator.WakeSources.PM_SER0, true);
			if ((config & 0x2) != 0) manager.SetWakeSourceAvailable(Simulator.WakeSources.PM_SER1, true);

			return 0;
		}

		public SerForm CreateForm(sbyte idx)
		{
			SerForm form = new SerForm();
			form.PortNumber = idx;
			// Only port 1 shows control signals.
			form.HasControlSignals = (idx == 1);
			form.SendDelegate += new SerForm.sendDelegate(send);
			forms.Add(idx, form);
			return form;
		}

		/// <summary>
		/// Clearing isRunning stops openPort from restarting the worker. After cancelling, this
		/// polls every 100 ms, and the worker notices cancellation within about one second because
		/// its Monitor.Wait times out.
		/// </summary>
		void manager_EmuStopping()
		{
			isRunning = false;

			sender.CancelAsync();
			foreach (SerForm form in forms.Values)
			{
				if (form != null && !form.IsDisposed)
				{
					form.ClosePort();
					form.SetAutoSend(false);
				}
			}
			while (sender.IsBusy)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Only re-enables auto send; isRunning is set again by run_library, not here.
		/// </summary>
		void manager_EmuRunning()
		{
			foreach (SerForm form in forms.Values)
			{
				if (form != null && !form.IsDisposed)
				{
					form.SetAutoSend(true);
				}
			}
		}

		private bool PortIsValid(sbyte id)
		{
			if (!forms.ContainsKey(id) || !forms[id].IsOpen)
			{
				return false;
			}
			return true;
		}

		public void StopLibrary()
		{
			sender.CancelAsync();
			while (sender.IsBusy)
			{
				Thread.Sleep(100);
			}
			SerCalls.Clear();
			// InitLibrary subscribes these again on the shared instance.
			sender.DoWork -= send_background;
			storedManager.LibraryEvent -= LibraryEvent;
			storedManager.EmuRunning -= manager_EmuRunning;
			storedManager.EmuStopping -= manager_EmuStopping;
		}

		/// <summary>
		/// On EV_STOP, closes every form's port and waits for the worker to exit. Unlike
		/// manager_EmuStopping, it leaves isRunning unchanged.
		/// </summary>
		private void LibraryEvent(LibraryEvents ev, int arg)
		{
			if (ev == LibraryEvents.EV_STOP)
			{
				sender.CancelAsync();
				foreach (SerForm form in forms.Values)
				{
					form.ClosePort();
					form.SetAutoSend(false);
				}
				while (sender.IsBusy)
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Returns 8 for a port with no form and 0 otherwise. The worker is started only if it is
		/// idle and run_library has set isRunning. sys_open equal to 1 marks the bus RUNNING; any
		/// other value marks it Off.
		/// </summary>
		private int openPort(sbyte id, int baud, sbyte bit, sbyte parity, sbyte stopbit, sbyte rs485, sbyte sys_open)
		{
			if (!forms.ContainsKey(id))
			{
				return 8;
			}

			forms[id].OpenPort(baud, bit, parity, stopbit, rs485, sys_open);
			if (!sender.IsBusy && isRunning)
			{
				sender.RunWorkerAsync();
			}
			if (sys_open == 1)
			{
				storedManager.SetBusStatus("port" + id, Status.RUNNING);
			}
			else
			{
				storedManager.SetBusStatus("port" + id, Status.Off);
			}
			return 0;
		}

		private void enablePort(sbyte id)
		{
		}

		private void closePort(sbyte id)
		{
			if (PortIsValid(id))
			{
				forms[id].ClosePort();
				storedManager.SetBusStatus("port" + id, Status.Off);
			}
		}

		private void writeToPort(sbyte id, IntPtr data, short size)
		{
			if (PortIsValid(id))
			{
				byte[] buffer = new byte[size];
				Marshal.Copy(data, buffer, 0, size);
				forms[id].AddData(buffer);
			}
		}

		/// <summary>
		/// Byte stuffing: any nonzero byte equal to sof, eof or stuff is preceded by stuff. With
		/// sof 0x7E, eof 0x7F and stuff 0x7D, the input 01 7E 02 becomes 01 7D 7E 02. Zero bytes
		/// are never escaped, even when a marker is zero.
		/// </summary>
		private void writeStuffToPort(sbyte id, IntPtr data, short size, byte sof, byte eof, byte stuff)
		{
			if (PortIsValid(id))
			{
				byte[] buffer = new byte[size];
				Marshal.Copy(data, buffer, 0, size);
				List<byte> bufStuffed = new List<byte>(buffer.Length);
				foreach (byte c in buffer)
				{
					if (c != 0 && (c == sof || c == eof || c == stuff))
					{
						bufStuffed.Add(stuff);
					}
					bufStuffed.Add(c);
				}
				forms[id].AddData(bufStuffed.ToArray());
			}

			return;
		}

		private void setReg(sbyte id, byte regid, int value)
		{
			if (PortIsValid(id))
			{
				// The cast keeps the bit pattern, so -1 arrives as 0xFFFFFFFF.
				forms[id].SetReg(regid, (uint)value);
			}
		}

		private int getReg(sbyte id, byte regId)
		{
			// The TXDONE register reads as 1 for any id, even an unknown or closed port.
			if (regId == SerCalls.PortRegConsts.VCOM_REG_UART_TXDONE)
			{
				return 1;
			}
			
			if (PortIsValid(id))
			{
				return forms[id].GetReg(regId);
			}

			return 0;
		}

		/// <summary>
		/// Called once per wrapper with its own port number, so each port gets its own callback
		/// registration.
		/// </summary>
		public int run_library(sbyte port)
		{
			isRunning = true;
			SerCalls.serSetupCB(port, openHandler, enaHandler, closeHandler, wrHandler, wrStuffHandler, setRegHandler, getRegHandler);

			return 0;
		}

		/// <summary>
		/// forms[port] throws for an index with no form. Items are dropped when the form cannot
		/// send, but waiting threads are pulsed either way.
		/// </summary>
		private void send(sbyte port, byte[] data, int length)
		{
			lock (sendQueue)
			{
				QData item = new QData();
				item.data = data;
				item.len = length;
				item.port = port;
				if (forms[port].CanSend)
				{
					sendQueue.Enqueue(item);
				}
				Monitor.PulseAll(sendQueue);
			}
		}

		/// <summary>
		/// serSend runs outside the lock, so send can keep queueing while a transfer is in
		/// progress. Cancellation is checked after each one-second wait and after each item.
		/// </summary>
		private void send_background(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;

			while (!worker.CancellationPending)
			{
				QData item;
				lock (sendQueue)
				{
					while (sendQueue.Count == 0)
					{
						Monitor.Wait(sendQueue, 1000);
						if (worker.CancellationPending)
						{
							return;
						}
					}

					item = sendQueue.Dequeue();
				}
				SerCalls.serSend(item.port, item.data, item.len);
			}
		}

		public bool ShowConfig(IntPtr handle)
		{
			return false;
		}

		public bool CloseConfig(bool save)
		{
			return false;
		}

		public class LibLoader : ILibLoader
		{
			const int MAX_PORTS = 5;

			public ushort IntId
			{
				get
				{
					return 6;
				}
			}

			private sbyte checkedPorts = 0;

			/// <summary>
			/// idx 0 restarts the scan; each later call resumes after the last port returned. With
			/// config 0x14, idx 0 returns port 2, idx 1 returns port 4 and idx 2 returns null. Bits
			/// at or above MAX_PORTS are ignored.
			/// </summary>
			public GuiLib GetInstance(ushort config, int idx)
			{
				if (idx == 0) checkedPorts = 0;
				else checkedPorts++;

				while (checkedPorts < MAX_PORTS)
				{
					if ((config & (1 << checkedPorts)) != 0)
					{
						return new SerWrap(checkedPorts);
					}
					else
					{
						checkedPorts++;
					}
				}

				return null;
			}
		}
	}
}
