using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Simulator
{
    /// <summary>
    /// Helpers shared by the host and the libraries: the native target library and its exports,
    /// the MPK lock, the application and device profile folders, XML data files, help topics and
    /// string/byte conversions.
    /// </summary>
    public static class Common
    {
        public const string RESET_TO_APPLY_CHANGES = "Reset the device to apply the changes.";

        private static IntPtr singleLib = IntPtr.Zero;
        private static string basePath = Application.StartupPath;
        private static string profilePath = "";
        private static HelpProvider help;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
        private delegate void mpkEnter();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
        private delegate void mpkExit();
        private static mpkEnter mpkEnterCall;
        private static mpkExit mpkExitCall;

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// Loads the native target library; a name without a folder is taken from the
        /// application folder. Any library loaded before is freed first.
        /// </summary>
        public static bool SetSingleLib(string libName)
        {
            UnloadSingleLib();
            if (string.IsNullOrEmpty(libName)) return false;
            singleLib = LoadLibrary(GetBasePath(libName));
            return singleLib != IntPtr.Zero;
        }

        /// <summary>
        /// Frees the target library; the MPK lock goes with it.
        /// </summary>
        public static void UnloadSingleLib()
        {
            SetMPKLib(false);
            if (singleLib != IntPtr.Zero)
            {
                FreeLibrary(singleLib);
                singleLib = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns the export of the target library as a delegate of type T, or null when no
        /// library is loaded or it has no such export.
        /// </summary>
        public static T FindFunction<T>(string name) where T : class
        {
            if (singleLib == IntPtr.Zero) return null;
            IntPtr proc = GetProcAddress(singleLib, name);
            if (proc == IntPtr.Zero) return null;
            return Marshal.GetDelegateForFunctionPointer(proc, typeof(T)) as T;
        }

        /// <summary>
        /// With true the MPK lock of the loaded target library is used by MpkEnter/MpkExit; with
        /// false both do nothing.
        /// </summary>
        public static void SetMPKLib(bool use)
        {
            mpkEnterCall = use ? FindFunction<mpkEnter>("mpkEnter") : null;
            mpkExitCall = use ? FindFunction<mpkExit>("mpkExit") : null;
        }

        /// <summary>
        /// Takes the firmware's MPK lock, waiting while the firmware holds it, so that a UI thread
        /// can call into the native library.
        /// </summary>
        public static void MpkEnter()
        {
            mpkEnter call = mpkEnterCall;
            if (call != null) call();
        }

        public static void MpkExit()
        {
            mpkExit call = mpkExitCall;
            if (call != null) call();
        }

        public static void SetBasePath(string path)
        {
            basePath = path;
        }

        /// <summary>
        /// A path below the application folder; backslashes in the relative path are read as
        /// folder separators on every system.
        /// </summary>
        public static string GetBasePath(string relative)
        {
            return Path.Combine(basePath, relative.Replace('\\', Path.DirectorySeparatorChar));
        }

        public static void SetProfilePath(string path)
        {
            profilePath = path;
        }

        /// <summary>
        /// A file in the folder of the current device.
        /// </summary>
        public static string GetProfilePath(string name)
        {
            return Path.Combine(profilePath, name);
        }

        /// <summary>
        /// Reads an XML file written by SaveData; null when it is missing or unreadable.
        /// </summary>
        public static T LoadData<T>(string file) where T : class
        {
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return new XmlSerializer(typeof(T)).Deserialize(fs) as T;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load {0}: {1}", file, ex.Message);
                return null;
            }
        }

        public static bool SaveData<T>(string file, T data)
        {
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(T)).Serialize(fs, data);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to save {0}: {1}", file, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Help topics are looked up by id in the help file beside the application.
        /// </summary>
        public static void InitHelp()
        {
            help = new HelpProvider();
            help.HelpNamespace = GetBasePath("help.chm");
        }

        /// <summary>
        /// F1 on the control opens the given help topic.
        /// </summary>
        public static void AddHelpFor(Control c, string topicId)
        {
            if (help == null) InitHelp();
            help.SetHelpNavigator(c, HelpNavigator.TopicId);
            help.SetHelpKeyword(c, topicId);
            help.SetShowHelp(c, true);
        }

        /// <summary>
        /// Encodes s, cut to maxLen bytes, followed by a 0 terminator.
        /// </summary>
        public static byte[] StringToArr(string s, Encoding enc, int maxLen = int.MaxValue)
        {
            byte[] data = enc.GetBytes(s ?? "");
            int len = Math.Min(data.Length, maxLen);
            byte[] ret = new byte[len + 1];
            Array.Copy(data, ret, len);
            return ret;
        }

        /// <summary>
        /// Decodes the first len bytes, up to the first 0 byte.
        /// </summary>
        public static string ArrToString(byte[] arr, Encoding enc, int len)
        {
            len = Math.Min(len, arr.Length);
            int end = Array.IndexOf(arr, (byte)0, 0, len);
            return enc.GetString(arr, 0, end < 0 ? len : end);
        }

        /// <summary>
        /// The first len bytes (all with -1) as hex digits, two per byte.
        /// </summary>
        public static string ToHex(byte[] data, int len)
        {
            if (data == null) return "";
            if (len < 0 || len > data.Length) len = data.Length;
            StringBuilder sb = new StringBuilder(len * 2);
            for (int i = 0; i < len; i++)
            {
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads hex digits in pairs; spaces, '-' and ':' between them are skipped.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in hex ?? "")
            {
                if (!char.IsWhiteSpace(c) && c != '-' && c != ':') digits.Append(c);
            }
            byte[] ret = new byte[digits.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }
            return ret;
        }
    }
}
