/*
 * Connects a native emulator's board functions to a GUI form. InitLibrary must run first: it
 * creates the form, binds the native entry points and hooks the manager's run and stop events.
 * run_library then registers SetBuzzer as the native buzzer callback, and temperature flows from
 * the form into native code when emulation starts. While buzzing, a dedicated thread loops a wave
 * file, coordinated with SetBuzzer through a shared flag and lock. StopLibrary silences the buzzer
 * and drops the bound entry points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Threading;
using Simulator;
using System.Windows.Forms;

namespace BoardLib
{
    public class BoardLib : GuiLibBase
    {
        /// <summary>
        /// Holds delegates for native functions, looked up by name; they are null until Init and
        /// after Clear, so calls through them need Init first.
        /// </summary>
        class BoardCalls
        {
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void batchgSetTemperature(Int16 temp);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void registerBoardcb(emu_buzzer buzz);
            }

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void emu_buzzer(byte on, UInt16 freq);

            public static DelegateDefines.batchgSetTemperature batchgSetTemperature;
            public static DelegateDefines.registerBoardcb registerBoardcb;
        
            public static void Init()
            {
                batchgSetTemperature = Common.FindFunction<DelegateDefines.batchgSetTemperature>("batchgSetTemperature");
                registerBoardcb = Common.FindFunction<DelegateDefines.registerBoardcb>("registerBoardcb");
            }

            public static void Clear()
            {
                batchgSetTemperature = null;
                registerBoardcb = null;
            }
            
        }

        /// <summary>
        /// IntId matches the loader's id of 12.
        /// </summary>
        public BoardLib()
        {
            IntId = 12;
            Bus = "temperature";
            LibName = "temperature";
        }

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced for the life of
        /// this instance.
        /// </summary>
        BoardCalls.emu_buzzer emu_buzzer = null;
 
        /// <summary>
        /// Only index 0 yields an instance, and it is this one.
        /// </summary>
        public Simulator.GuiLib GetInstance(UInt16 config, int idx)
        {
            if (idx == 0)
                return this;
            else
                return null;
        }

        BoardForm form;

        public override int InitLibrary(UInt16 config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new BoardForm(this);
            AddGUIForm(form);
            BoardCalls.Init();
            manager.EmuRunning += manager_EmuRunning;
            manager.EmuStopping += manager_EmuStopping;

            // Check Wake Reason
            if ((config & 0x0004) != 0)
                manager.SetWakeSourceAvailable(WakeSources.Temperature, true);

            return base.InitLibrary(config, settings, manager);
        }

        private void manager_EmuStopping()
        {
            SetBuzzer(0, 0);
        }

        private void manager_EmuRunning()
        {
            // Sends the form's current reading into native code each time emulation starts.
            SetTemperature(form.GetTemperature());
        }

        public override int run_library()
        {
            emu_buzzer = SetBuzzer;
            BoardCalls.registerBoardcb(emu_buzzer);

            return 0;
        }

 

        public override void StopLibrary()
        {
            base.StopLibrary();
            // Turns the buzzer off and joins any beep thread before the native entry points are
            // cleared.
            SetBuzzer(0, 0);
            BoardCalls.Clear();
        }

        public void SetTemperature(Int16 temp)
        {
          BoardCalls.batchgSetTemperature(temp);
        }

        bool buzzing = false;
        Thread buzzTh;

        MediaPlayer player;

        /// <summary>
        /// Rewinds and replays while buzzing, so the sound repeats until SetBuzzer clears the flag.
        /// </summary>
        void player_MediaEnded(object sender, EventArgs e)
        {
            if (buzzing)
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            }
        }

        object buzzLock = new object();

        /// <summary>
        /// Runs on its own thread; the loop pumps the thread's messages, through which the player
        /// delivers MediaEnded, and wakes at least every 50 ms to recheck buzzing.
        /// </summary>
        private void buzzThread()
        {
            // Created on the beep thread, which then owns it, so only this thread touches the
            // player.
            player = new MediaPlayer();
            player.Open(new Uri(Common.GetBasePath(@"res\beep.wav")));
            player.MediaEnded += player_MediaEnded;
            lock (buzzLock)
            {
                player.Play();
                while (buzzing)
                {
                    Application.DoEvents();
                    Monitor.Wait(buzzLock, 50);
                }
                player.Stop();
            }
        }

        void SetBuzzer(byte on, UInt16 freq)
        {
            if (on != 0)
            {
                if (!buzzing)
                {
                    // Set before the thread starts so its loop sees true on entry; another on call
                    // while already buzzing starts nothing.
                    buzzing = true;
                    buzzTh = new Thread(buzzThread);
                    buzzTh.Start();
                }
            } else if (buzzing)
            {
                // Clearing the flag and pulsing under the lock wakes the beep thread's 50 ms
                // wait at once rather than at its timeout.
                lock (buzzLock)
                {
                    buzzing = false;
                    Monitor.PulseAll(buzzLock);
                }
                // Waits for the thread to stop playback and exit, so a later on call starts a
                // fresh one.
                buzzTh.Join();
            }
        }
    }
}
