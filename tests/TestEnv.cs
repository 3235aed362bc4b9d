using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Shared set-up: a folder of the tests' own (its devices/ takes the tests' devices), the
    /// firmware stand-in beside the tests, and reflection helpers for the windows' controls.
    /// </summary>
    static class TestEnv
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "simtests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Devices = Path.Combine(Home, "devices");

        static TestEnv()
        {
            Directory.CreateDirectory(Devices);
            Simulator.Common.SetBasePath(Bin);
        }

        /// <summary>
        /// The host's LibraryManager sets the base path to the test runner's folder; each test
        /// class sets it back.
        /// </summary>
        public static void Init()
        {
            Simulator.Common.SetBasePath(Bin);
        }

        /// <summary>
        /// Writes a device of the firmware stand-in's target (profile 1, or 2 for NX32).
        /// </summary>
        public static string NewDevice(uint serial, short profile = 1)
        {
            var dev = new Simulator.data.Device { target = profile, Name = "Test " + serial, Serial = serial };
            Assert.Equal(Simulator.data.Device.SaveResult.SUCCESS, dev.Save(Devices, true));
            return Path.Combine(Devices, serial.ToString("D9"));
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>
        /// Pumps the UI until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
    }
}
