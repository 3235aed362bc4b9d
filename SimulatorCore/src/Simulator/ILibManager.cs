using System;
using System.Linq;
using System.Windows.Forms;

namespace Simulator
{
	public enum IO_TYPES : byte
	{
		TYPE_UNKOWN	= 0x00,
		/// <summary>
		/// Input kinds use the low nibble and output kinds the high nibble, so a type is tested
		/// with TYPE_IN_MASK or TYPE_OUT_MASK rather than by equality.
		/// </summary>
		TYPE_IN_MASK	= 0x0F,
		TYPE_DIN	= 0x01,
		TYPE_AIN	= 0x02,
		TYPE_DIP	= 0x03,
		TYPE_OUT_MASK	= 0xF0,
		TYPE_DOUT	= 0x10,
		TYPE_AOUT	= 0x20,
		TYPE_LED	= 0x30,
		/// <summary>
		/// TYPE_INT is 0x44, so both masks give a nonzero result for it, and it counts as neither a
		/// pure input nor a pure output.
		/// </summary>
		TYPE_INT	= 0x44
	}

	public enum LibraryEvents
	{
		EV_STOP = 0,
		EV_CONFIG_CLOSE = 1,
		EV_SIM_CLOSE = 2
	}

	public delegate void LibraryEventHandler(LibraryEvents ev, int arg);

	public interface ILibManager
	{
		/// <summary>
		/// The int argument of a library event depends on the event kind.
		/// </summary>
		event LibraryEventHandler LibraryEvent;
		bool CloseConfig(String bus, String name, bool save);
		bool IsEnabled(String bus, String name);
		void EnableInstance(String bus, String name, bool enable);
		void SaveSetting(string bus, string name, string setting, string value);
		string GetSetting(string bus, string name, string setting);
		ushort GetLibraryUsed(ushort id);
		string GetSerial();

		event PowerEventDelegate PowerEvent;
		/// <summary>
		/// Raising this goes out to every PowerEvent subscriber, with arg1 and arg2 carrying what
		/// the type defines, such as the DIN states for PM_ISR_DIN.
		/// </summary>
		void OnPowerEvent(object sender, PWR_ISR_TYPES type, int arg1, int arg2);
		WakeSources AvailableWakeSources { get; }
        /// <summary>
        /// add event source to currently available wake sources (effects if kernel is powerdown state)
        /// </summary>
        /// <param name="source">source to set/remove to set</param>
        /// <param name="available">true: set available, current available sources get kepts; false: set *not* available (flag removed from other available sources)</param>
		void SetWakeSourceAvailable(WakeSources source, bool available = true);
		bool DoReset();
		bool DoStop();
		/// <summary>
		/// The wakeupTime argument gives when the powerdown ends, which relates to the PM_TIME wake
		/// source.
		/// </summary>
		bool DoPowerdown(DateTime wakeupTime);
		bool DoWakePowerDown(bool resume);
		event PowerStateChangedHandler PowerStateChanged;
		void OnPowerStateChanged(pm_pwr_event newState);

		event Action ApplyWakeInterrupts;
		event Action EmuRunning;
		event Action EmuStopping;

		void OnEmuSetRunning(bool running);

		void SetLeds(ushort leds);
		void SetBusStatus(string bus_name, int status);
	}

	//wakeup source (to pm_api)
	[Flags]
	public enum WakeSources : uint
	{
		PM_NONE						= 0x00000000,	//!< default
		PM_IGNITION					= 0x00000001,	//!< ignition on
		PM_DI1						= 0x00000002,	//!< digital input 1 (live wire)
		PM_DI2						= 0x00000004,	//!< digital input 2 (dash contact)
		PM_DI3						= 0x00000008,	//!< digital input 3 (hood contact)
		PM_DI4						= 0x00000010,	//!< digital input 4 (start button)
		PM_VIBRATION				= 0x00000020,	//!< shock sensor detected vibration
		PM_POWERFAIL				= 0x00000040,	//!< pln failed
		PM_POWERAPPLY				= 0x00000080,	//!< vsb start
		PM_TIME						= 0x00000100,   //!< timer wakeup
		PM_GSM						= 0x00000200,	//!< gsm can send something
		PM_CAN						= 0x00000400,	//!< can bus receives something
		PM_SER0						= 0x00000800,	//!< serial port 0 receives something
		PM_SER1						= 0x00001000,	//!< serial port 1 receives something
		PM_GPS						= 0x00002000,	//!< gps module can send something
		PM_INTRUSION				= 0x00004000,	//!< intrusion detected
		PM_DISPLAYKEY				= 0x00008000,	//!< display key pressed
		PM_RF						= 0x00010000,	//!< radio (rf module) can send something
		BatLow						= 0x00020000,	//!< battery low
		TpaKey						= 0x00040000,
		AscKey						= 0x00080000,
		Temperature					= 0x00100000,
		WAKE_USB					= 0x00200000
	}

	//wakeup codes (do not change)
	public enum PWR_ISR_TYPES : uint
	{
		PM_ISR_NONE = 0x00000000,		//!< Default wakeup reason (emulation of reason isr takes equal or more time) "String is not used as an emulator event (only to give the CPU something to do, ie steal time)"
		PM_ISR_CAN = 0x00000001,		//!< CAN bus caused wakeup
		PM_ISR_GSM = 0x00000002,		//!< GSM module caused wakeup
		PM_ISR_SER1 = 0x00000004,		//!< External serial port caused wakeup
		PM_ISR_SER2 = 0x00000008,		//!< External serial port caused wakeup
		PM_ISR_VIBRATION = 0x00000010,  //!< Vibration caused wakeup
		PM_ISR_TIMEOUT = 0x00000020,    //!< Timeout caused wakeup
		PM_ISR_RESET = 0x80000000,      //!< Do Reboot (no Arg)
		PM_ISR_DIN = 0x10000000,		//!< DIN Event occured, Arg points to three 32bit DIN-States
		PM_ISR_PF = 0x10000001,     //!< Power Fail Event

		PM_STOPPED = 0x18000000,			//!< emulator is just stopped
		PWR_ISR_BAT_LOW = 0x00000040,
		HOUSEKEEPING_INT = 0x00000080,
		WU_CLEAR_EN_STAT = 0x00000100,
		SWITCH_UP = 0x40000000
	}

	public enum pm_pwr_event
	{
		PM_SLEEP_SHUTDOWN = 0,		//!< State switches to this when DoShutDown is called (can be undone by OnShutDownPrepared)
		PM_SLEEP_RESET = 1,			//!< State switches too this when DoReset is called
		PM_SLEEP_POWERDOWN = 2,		// State switches to this when DoPowerDown is called
		PM_SLEEP_WAITEVENT = 3,		// Wake from powerdown called and waiting if startup is allowed
		PM_SLEEP_READY = 4,			// Wake from powerdown allowed, PON is done, perpherial are ready
		PM_SLEEP_STOPPED = 5,		// Simulator is about to stop
		ENERGY_MEAS = 6,
		MODE5 = 7,
		MODE_LP = 8,
		INITIAL = 9
	}

	public delegate void PowerEventDelegate(object sender, PWR_ISR_TYPES type, int arg1, int arg2);
	public delegate void PowerStateChangedHandler(pm_pwr_event state);
}
