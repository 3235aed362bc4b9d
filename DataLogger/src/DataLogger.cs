/*
 * A simulator GUI plugin that shows a data form and reads an emulator data log through native
 * functions it looks up by name. The log is read backwards from its newest record into LogEntry
 * rows, filtered by tag and by a time window if asked. Each native log call is made between
 * Common.MpkEnter and Common.MpkExit. The LogCalls delegates are bound in InitLibrary and set to
 * null in StopLibrary, so fetching, clearing and destroying work only between those two calls.
 * Emulator run, stop and power events switch the form's running state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Simulator;

namespace DataLogger
{
    public class DataLogger : GuiLibBase, ILibLoader
    {
        private DataForm form;
        /// <summary>
        /// Log times (linsec) are whole seconds counted from this date, and FetchLog converts both
        /// ways against it.
        /// </summary>
        private static DateTime epoch = new DateTime(1980, 1, 1, 0, 0, 0);

        /// <summary>
        /// Set by CancelFetch and reset at the start of every FetchLog; the read loop checks it
        /// once after each successful read.
        /// </summary>
        private bool abort = false;

        /// <summary>
        /// Reused by every fetch: cleared once the time check passes, and handed back as an array
        /// copy.
        /// </summary>
        List<LogEntry> logEntries = new List<LogEntry>();

        /// <summary>
        /// All members are static, so every DataLogger instance shares the same bound native
        /// functions.
        /// </summary>
        private class LogCalls
        {
            public const int LOGRC_OK = 0;
            /// <summary>
            /// Only the logGotoLinsec result in FetchLog treats this code as success; everywhere
            /// else only LOGRC_OK counts.
            /// </summary>
            public const int LOGRC_EOD = 3;

            public enum LogIds : byte
            {
                /// <summary>
                /// The single read pointer FetchLog moves through the log.
                /// </summary>
                LOG_EMU = 2,
            }

            /// <summary>
            /// FetchLog only ever passes LOG_DIR_BACK.
            /// </summary>
            public enum LogDir : sbyte
            {
                LOG_DIR_BACK = 0,
                LOG_DIR_FORWARD = 1,
            }

            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logFirst(LogIds rdptr);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logLast(LogIds rdptr);

                /// <summary>
                /// FetchLog passes an array sized by logGetValuesPerRecord for the native side to
                /// fill.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logRead(LogIds rdptr, out sbyte tag, out int linsec, int[] logvalues);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logPrev(LogIds rdptr);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logGotoLinsec(LogIds rdptr, LogDir direction, int linsec);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logGetValuesPerRecord();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logGetNumberOfRecords();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logGetMaxNumberOfRecords();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logClear();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int logDestroy();
            };

            public static DelegateDefines.logFirst logFirst;
            public static DelegateDefines.logLast logLast;
            public static DelegateDefines.logRead logRead;
            public static DelegateDefines.logPrev logPrev;
            public static DelegateDefines.logGotoLinsec logGotoLinsec;
            public static DelegateDefines.logGetValuesPerRecord logGetValuesPerRecord;
            public static DelegateDefines.logGetNumberOfRecords logGetNumberOfRecords;
            public static DelegateDefines.logGetMaxNumberOfRecords logGetMaxNumberOfRecords;
            public static DelegateDefines.logClear logClear;
            public static DelegateDefines.logDestroy logDestroy;

            /// <summary>
            /// Binds each delegate to the native export with the same name; called once from
            /// InitLibrary.
            /// </summary>
            public static void Init()
            {
                logFirst = Common.FindFunction<DelegateDefines.logFirst>("logFirst");
                logLast = Common.FindFunction<DelegateDefines.logLast>("logLast");
                logRead = Common.FindFunction<DelegateDefines.logRead>("logRead");
                logPrev = Common.FindFunction<DelegateDefines.logPrev>("logPrev");
                logGotoLinsec = Common.FindFunction<DelegateDefines.logGotoLinsec>("logGotoLinsec");
                logGetValuesPerRecord = Common.FindFunction<DelegateDefines.logGetValuesPerRecord>("logGetValuesPerRecord");
                logGetNumberOfRecords = Common.FindFunction<DelegateDefines.logGetNumberOfRecords>("logGetNumberOfRecords");
                logGetMaxNumberOfRecords = Common.FindFunction<DelegateDefines.logGetMaxNumberOfRecords>("logGetMaxNumberOfRecords");
                logClear = Common.FindFunction<DelegateDefines.logClear>("logClear");
                logDestroy = Common.FindFunction<DelegateDefines.logDestroy>("logDestroy");
            }

            /// <summary>
            /// After this, any method that invokes a delegate throws NullReferenceException until
            /// Init runs again.
            /// </summary>
            public static void Clear()
            {
                logFirst = null;
                logLast = null;
                logRead = null;
                logPrev = null;
                logGotoLinsec = null;
                logGetValuesPerRecord = null;
                logGetNumberOfRecords = null;
                logGetMaxNumberOfRecords = null;
                logClear = null;
                logDestroy = null;
            }
        }

        public DataLogger()
        {
            Bus = "datalogger";
            LibName = "datalogger";
        }

        #region ILibLoader implementation
        /// <summary>
        /// Only index 0 yields a library, and it is this same object.
        /// </summary>
        public GuiLib GetInstance(ushort config, int idx)
        {
            return idx == 0 ? this : null;
        }
        #endregion

        #region GuiLibBase implementation
        /// <summary>
        /// The form is created before the event handlers are attached, since the handlers call into
        /// it; the base result is returned unchanged.
        /// </summary>
        public override int InitLibrary(ushort config, Dictionary<string, string> settings, ILibManager manager)
        {
            // Init the UI
            form = new DataForm(this);
            AddGUIForm(form);

            LogCalls.Init();

            manager.EmuRunning += manager_EmuRunning;
            manager.EmuStopping += manager_EmuStopping;
            manager.PowerStateChanged += manager_PowerStateChanged;

            return base.InitLibrary(config, settings, manager);
        }

        /// <summary>
        /// Power-down marks the form stopped and sleep-ready marks it running; other states leave
        /// it as it is.
        /// </summary>
        void manager_PowerStateChanged(pm_pwr_event state)
        {
            if (state == pm_pwr_event.PM_SLEEP_POWERDOWN)
            {
                form.SetRunning(false);
            }
            if (state == pm_pwr_event.PM_SLEEP_READY)
            {
                form.SetRunning(true);
            }
        }

        private void manager_EmuStopping()
        {
            form.SetRunning(false);
        }

        private void manager_EmuRunning()
        {
            form.SetRunning(true);
        }

        /// <summary>
        /// The base library is stopped before the delegates are cleared.
        /// </summary>
        public override void StopLibrary()
        {
            base.StopLibrary();
            LogCalls.Clear();
        }

        /// <summary>
        /// Returns 0 with no per-cycle work; all reading is driven by the form.
        /// </summary>
        public override int run_library()
        {
            return 0;
        }
        #endregion


        /// <summary>
        /// Both counts are read inside a single MpkEnter/MpkExit pair; the result is always true.
        /// </summary>
        public bool FetchRecordNum(out int curRows, out int maxRows)
        {
            Common.MpkEnter();
            curRows = LogCalls.logGetNumberOfRecords();
            maxRows = LogCalls.logGetMaxNumberOfRecords();
            Common.MpkExit();
            return true;
        }

        public void CancelFetch()
        {
            abort = true;
        }

        /// <summary>
        /// Returns null if the time window is empty; otherwise an array of entries, newest first,
        /// which may be empty. cols is set to the values per record, or stays 0 if reading could
        /// not start.
        /// </summary>
        internal LogEntry[] FetchLog(bool fetchTag, sbyte tagValue, bool fetchTime, DateTime start, DateTime end,
            out int cols)
        {
            sbyte tag;
            int linsec;
            int first_linsec = 0;
            int last_linsec = 0;
            int[] vals;
            int stat;
            bool canRead = false;
            cols = 0;

            abort = false;

            // Check time parameters
            if (fetchTime)
            {
                // The int cast drops fractions: a start of 1980-01-01 00:01:00.7 gives 60.
                first_linsec = (int) (new TimeSpan(start.Ticks - epoch.Ticks).TotalSeconds);
                last_linsec = (int) (new TimeSpan(end.Ticks - epoch.Ticks).TotalSeconds);

                // Equal or reversed bounds end the fetch here, before logEntries or the native log
                // is touched.
                if (first_linsec >= last_linsec)
                {
                    return null;
                }
            }

            logEntries.Clear();

            Common.MpkEnter();
            // logLast puts the pointer on the newest record; if it fails, nothing is read and an
            // empty array is returned.
            if (LogCalls.logLast(LogCalls.LogIds.LOG_EMU) == LogCalls.LOGRC_OK)
            {
                canRead = true;
                if (fetchTime)
                {
                    // With a time filter the pointer is moved back to last_linsec; LOGRC_EOD still
                    // counts as readable.
                    stat = LogCalls.logGotoLinsec(LogCalls.LogIds.LOG_EMU, LogCalls.LogDir.LOG_DIR_BACK, last_linsec);
                    if (stat != LogCalls.LOGRC_OK && stat != LogCalls.LOGRC_EOD)
                        canRead = false;
                }
            }

            if (canRead)
            {
                // allocate a temp buffer for fetching the lines
                int cnt = LogCalls.logGetValuesPerRecord();
                // One buffer is reused for every read, which is why each entry takes a copy below.
                vals = new int[cnt];
                cols = cnt;

                while (true)
                {
                    // A failed read is written to the console and ends the walk, so no entry is
                    // built from a tag, linsec and buffer it did not fill. Entries so far are kept.
                    stat = LogCalls.logRead(LogCalls.LogIds.LOG_EMU, out tag, out linsec, vals);
                    if (stat != LogCalls.LOGRC_OK)
                    {
                        Console.WriteLine("Log read failed: " + stat);
                        break;
                    }
                    if (abort)
                        break;

                    // The walk goes backwards in time, so the first record at or before the lower
                    // bound ends it; with a window of 60 to 120, a record at 61 is kept and one at
                    // 60 stops the walk.
                    if (fetchTime && (first_linsec >= linsec))
                        break;

                    // Records newer than last_linsec, such as 130 with a bound of 120, and records
                    // whose tag does not match are skipped without ending the walk.
                    if ((!fetchTag || (tagValue == tag)) && (!fetchTime || (last_linsec >= linsec)))
                    {
                        LogEntry entry = new LogEntry();
                        // A linsec of 90 becomes 1980-01-01 00:01:30.
                        entry.Date = epoch.Add(TimeSpan.FromSeconds(linsec));
                        entry.Tag = tag;
                        // Copied because the next logRead overwrites vals.
                        entry.Data = (int[]) vals.Clone();

                        logEntries.Add(entry);
                    }
                    // Moves the pointer to the next older record; any result but LOGRC_OK, for
                    // example at the oldest record, ends the walk.
                    if (LogCalls.logPrev(LogCalls.LogIds.LOG_EMU) != LogCalls.LOGRC_OK)
                        break;
                }
            }

            Common.MpkExit();
            return logEntries.ToArray();
        }

        /// <summary>
        /// True only when the native call returns LOGRC_OK.
        /// </summary>
        public bool DestroyLog()
        {
            Common.MpkEnter();
            int ret = LogCalls.logDestroy();
            Common.MpkExit();

            return ret == LogCalls.LOGRC_OK;
        }

        /// <summary>
        /// True only when the native call returns LOGRC_OK.
        /// </summary>
        public bool ClearLog()
        {
            Common.MpkEnter();
            int ret = LogCalls.logClear();
            Common.MpkExit();

            return ret == LogCalls.LOGRC_OK;
        }

        /// <summary>
        /// One row for the form: time, tag and the values copied from one log record.
        /// </summary>
        internal class LogEntry
        {
            #region Properties

            private DateTime date;

            public DateTime Date
            {
                get { return date; }
                set { date = value; }
            }

            /// <summary>
            /// Only the time of day from Date, without the date part.
            /// </summary>
            public TimeSpan Time
            {
                get { return date.TimeOfDay; }
            }

            private sbyte tag;

            public sbyte Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            private int[] data;

            public int[] Data
            {
                get { return data; }
                set { data = value; }
            }

            /// <summary>
            /// V1 to V8 give the first eight values and 0 for any that are missing; with three
            /// values, V4 to V8 all return 0.
            /// </summary>
            public int V1
            {
                get { return data != null && data.Length > 0 ? data[0] : 0; }
            }

            public int V2
            {
                get { return data != null && data.Length > 1 ? data[1] : 0; }
            }

            public int V3
            {
                get { return data != null && data.Length > 2 ? data[2] : 0; }
            }

            public int V4
            {
                get { return data != null && data.Length > 3 ? data[3] : 0; }
            }

            public int V5
            {
                get { return data != null && data.Length > 4 ? data[4] : 0; }
            }

            public int V6
            {
                get { return data != null && data.Length > 5 ? data[5] : 0; }
            }

            public int V7
            {
                get { return data != null && data.Length > 6 ? data[6] : 0; }
            }

            public int V8
            {
                get { return data != null && data.Length > 7 ? data[7] : 0; }
            }

            #endregion
        }
    }
}
