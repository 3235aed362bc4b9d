using System;
using System.Windows.Forms;

namespace Simulator
{
    static class Program
    {
        /// <summary>
        /// Exit code of the program; the firmware sets it when it asks the program to end.
        /// </summary>
        public static short term_code = 0;

        /// <summary>
        /// Target profile of the loaded device, 0 without one.
        /// </summary>
        public static short CurDevice = 0;

        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The user settings of an earlier version are taken over once.
            if (Properties.Settings.Default.mustUpgrade)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.mustUpgrade = false;
                Properties.Settings.Default.Save();
            }
            // The message loop ends once the window is disposed: under Mono, Application.Run(form)
            // misses the window's end when messages are pumped while it is disposed, as the LED
            // panel does to stop its update thread.
            SimulatorForm form = new SimulatorForm();
            form.Disposed += (s, e) => Application.ExitThread();
            form.Show();
            Application.Run();
            return term_code;
        }
    }
}
