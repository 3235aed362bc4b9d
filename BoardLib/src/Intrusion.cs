/*
 * Connects the intrusion window to the device through one native call. InitLibrary creates the
 * window, binds boardSetIntrusion, subscribes to EmuRunning and marks PM_INTRUSION as an available
 * wake source, all before the base setup. Both the window's changes and each EmuRunning go through
 * SetIntrusion, and StopLibrary unbinds the call after the base shutdown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Simulator;

namespace BoardLib
{
    /// <summary>
    /// The board's intrusion detection: its window sets whether an intrusion is detected, which
    /// goes to the device at once and each time emulation starts running. An intrusion is one of
    /// the device's wake sources.
    /// </summary>
    public class Intrusion : GuiLibBase
    {
        class IntrusionCalls
        {
            public class DelegateDefines
            {
                /// <summary>
                /// Declared Cdecl with SetLastError set, and it takes the state as one byte rather
                /// than a bool.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void boardSetIntrusion(byte detected);
            }

            public static DelegateDefines.boardSetIntrusion boardSetIntrusion;

            public static void Init()
            {
                boardSetIntrusion = Common.FindFunction<DelegateDefines.boardSetIntrusion>("boardSetIntrusion");
            }

            public static void Clear()
            {
                boardSetIntrusion = null;
            }
        }

        public Intrusion()
        {
            IntId = 12;
            Bus = "intrusion";
            LibName = "intrusion";
        }

        IntrusionForm form;

        public override int InitLibrary(UInt16 config, Dictionary<string, string> settings, ILibManager manager)
        {
            // The form is made before the EmuRunning subscription because manager_EmuRunning reads
            // form.Detected.
            form = new IntrusionForm(this);
            AddGUIForm(form);
            IntrusionCalls.Init();
            manager.EmuRunning += manager_EmuRunning;
            manager.SetWakeSourceAvailable(WakeSources.PM_INTRUSION, true);

            return base.InitLibrary(config, settings, manager);
        }

        private void manager_EmuRunning()
        {
            // Resends the window's last state, so the device starts each run with what the window
            // shows; the value comes from the form's volatile field because this handler can run
            // off the UI thread.
            SetIntrusion(form.Detected);
        }

        public override void StopLibrary()
        {
            base.StopLibrary();
            IntrusionCalls.Clear();
        }

        public void SetIntrusion(bool detected)
        {
            // true goes out as 1 and false as 0.
            IntrusionCalls.boardSetIntrusion((byte)(detected ? 1 : 0));
        }
    }
}
