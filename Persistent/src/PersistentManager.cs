/*
 * Connects the simulator's native persistence library to the persistent-memory window. At
 * InitLibrary it binds the native exports by name, registers a change callback, and loads the SRAM
 * and flash images from the profile's memory path; on stop and close it saves them again. Reads,
 * writes and erases of FLASH, FRAM or XFLASH ranges go through a native iterator on a worker
 * thread that holds Common.MpkEnter/MpkExit. Each entry travels as a block with two marker bytes
 * choosing text or binary, one length byte, and then the payload. PersistCalls.Init must run
 * before any native call, and StopLibrary drops the bindings again.
 */
using System;
using System.Collections.Generic;
using Simulator;
using Persistent;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace Persistent
{
    public class PersistentManager : Simulator.GuiLibBase, PersistentAccess, Simulator.ILibLoader
    {
        /// <summary>
        /// Holds static delegates bound to native exports; they are null until Init and become null
        /// again after Clear.
        /// </summary>
        class PersistCalls
        {
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int persistentIteratorStart(int conn_id, UInt32 start, UInt32 stop, Byte dir, Byte type);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate UInt32 persistentIteratorSeq(int conn_id);

                /// <summary>
                /// SizeParamIndex = 3 makes the marshaller size pdata from maxsize; the native side
                /// reports the bytes it filled through size.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int persistentIteratorRead(int conn_id, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] pdata, out int size, int maxsize);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int persistentIteratorWrite(int conn_id, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] pdata, out int size, int maxsize);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int sram_save(String filename);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int sram_load(String filename);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int flashSave(int devnum, String filename);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int flashLoad(int devnum, String filename);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int flashDeviceCount();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void sim_init_persist();

                /// <summary>
                /// The callback passed here is kept in the static notification field so the garbage
                /// collector does not reclaim it while native code holds the pointer.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void persistentRegisterNotify(persistNotification notify);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate UInt32 persistentSize(int type);
            }

            /// <summary>
            /// The handler returns 0 when the change was handled, 1 for an unknown binary flag and
            /// 2 for an unknown memory type.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate byte persistNotification(int type, int index, int binary, IntPtr data, int size);

            public static DelegateDefines.persistentIteratorStart persistentIteratorStart;
            public static DelegateDefines.persistentIteratorSeq persistentIteratorSeq;
            public static DelegateDefines.persistentIteratorRead persistentIteratorRead;
            public static DelegateDefines.persistentIteratorWrite persistentIteratorWrite;
            public static DelegateDefines.sram_save sram_save;
            public static DelegateDefines.sram_load sram_load;
            public static DelegateDefines.flashSave flashSave;
            public static DelegateDefines.flashLoad flashLoad;
            public static DelegateDefines.flashDeviceCount flashDeviceCount;
            public static DelegateDefines.persistentRegisterNotify persistentRegisterNotify;
            public static DelegateDefines.persistentSize persistentSize;

            /// <summary>
            /// Each delegate is looked up by its export name through Common.FindFunction.
            /// </summary>
            public static void Init()
            {
                // persistent iterator
                persistentIteratorStart = Common.FindFunction<DelegateDefines.persistentIteratorStart>("persistentIteratorStart");
                persistentIteratorSeq = Common.FindFunction<DelegateDefines.persistentIteratorSeq>("persistentIteratorSeq");
                persistentIteratorRead = Common.FindFunction<DelegateDefines.persistentIteratorRead>("persistentIteratorRead");
                persistentIteratorWrite = Common.FindFunction<DelegateDefines.persistentIteratorWrite>("persistentIteratorWrite");

                // SRAM use dirct calls.
                sram_save = Common.FindFunction<DelegateDefines.sram_save>("sram_save");
                sram_load = Common.FindFunction<DelegateDefines.sram_load>("sram_load");

                // Flash use dirct calls.
                flashSave = Common.FindFunction<DelegateDefines.flashSave>("flashSave");
                flashLoad = Common.FindFunction<DelegateDefines.flashLoad>("flashLoad");
                // The device-count delegate is bound to the export named "flashDevices", not
                // "flashDeviceCount".
                flashDeviceCount = Common.FindFunction<DelegateDefines.flashDeviceCount>("flashDevices");

                persistentRegisterNotify = Common.FindFunction<DelegateDefines.persistentRegisterNotify>("persistentRegisterNotify");

                persistentSize = Common.FindFunction<DelegateDefines.persistentSize>("persistentSize");
            }

            public static void Clear()
            {
                // persistent iterator
                persistentIteratorStart = null;
                persistentIteratorSeq = null;
                persistentIteratorRead = null;
                persistentIteratorWrite = null;

                // SRAM use dirct calls.
                sram_save = null;
                sram_load = null;

                // Flash use dirct calls.
                flashSave = null;
                flashLoad = null;
                flashDeviceCount = null;

                persistentRegisterNotify = null;

                persistentSize = null;
            }
        }

        private Persistent.PersistForm form;

        private string base_path;

        public PersistentManager()
        {
            Bus = "persistent";
            LibName = "vpersist";

        }

        /// <summary>
        /// Only one instance exists, so only idx 0 yields this object and every other index yields
        /// null.
        /// </summary>
        public Simulator.GuiLib GetInstance(UInt16 config, int idx)
        {
            if (idx == 0)
                return this;
            else
                return null;
        }

        /// <summary>
        /// The form is created before the callback is registered, because the callback forwards
        /// changes to form.EntryChanged. Native bindings must exist before registration and Load.
        /// Load's result is not checked, so a failed load does not stop initialisation.
        /// </summary>
        public override int InitLibrary(UInt16 config, Dictionary<string, string> settings, ILibManager manager)
        {
            form = new Persistent.PersistForm(this);
            base_path = Common.GetProfilePath("memory");

            AddGUIForm(form);

            PersistCalls.Init();
            // Stored in the static field before being handed to native code, so the delegate stays
            // reachable.
            notification = new PersistCalls.persistNotification(persistNotification);

            PersistCalls.persistentRegisterNotify(notification);

            // Load initial persistent data.
            Load(base_path);

            manager.LibraryEvent += new LibraryEventHandler(LibraryEvent);
            manager.EmuRunning += new Action(manager_EmuRunning);
            manager.EmuStopping += new Action(manager_EmuStopping);
            return base.InitLibrary(config, settings, manager);
        }

        void manager_EmuStopping()
        {
            Console.WriteLine("Stopping persistent");
            form.SetRunning(false);
        }

        /// <summary>
        /// The form reloads its entries before being marked as running.
        /// </summary>
        void manager_EmuRunning()
        {
            form.InitPersist();
            form.SetRunning(true);
        }

        public override void StopLibrary()
        {
            // The base library stops first, then the native bindings are dropped; native calls
            // made after this point find null delegates.
            base.StopLibrary();
            PersistCalls.Clear();
        }

        private void LibraryEvent(Simulator.LibraryEvents ev, int arg)
        {
            switch (ev)
            {
                // Both stop and simulator close write the memory images back to base_path; any
                // other event is ignored.
                case Simulator.LibraryEvents.EV_STOP:
                    /// Save memory when stop.
                    Save(base_path);
                    break;
                case Simulator.LibraryEvents.EV_SIM_CLOSE:
                    Save(base_path);
                    // Saving comes before closing the form, so the data is written even if closing
                    // the window raises an error.
                    form.Close();
                    break;
            }
        }

        public override int run_library()
        {
            // dummy implementation.
            return 0;
        }

        /// <summary>
        /// Returns false at the first native failure, leaving later flash devices unloaded. For a
        /// base name ending in "memory" with two flash devices, it reads "memory_s.bin", then
        /// "memory_0.bin" and "memory_1.bin". The device count is queried again on each pass of the
        /// loop.
        /// </summary>
        public bool Load(string base_name)
        {
            if (PersistCalls.sram_load(base_name + "_s.bin") != 0)
                return false;
            for (int i = 0; i < PersistCalls.flashDeviceCount(); i++)
            {
                if (PersistCalls.flashLoad(i, base_name + "_" + i.ToString() + ".bin") != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors Load, using the same file names and stopping at the first failure.
        /// </summary>
        public bool Save(string base_name)
        {
            if (PersistCalls.sram_save(base_name + "_s.bin") != 0)
                return false;
            for (int i = 0; i < PersistCalls.flashDeviceCount(); i++)
            {
                if (PersistCalls.flashSave(i, base_name + "_" + i.ToString() + ".bin") != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// FLASH and FRAM indices are 1-based at this interface and 0-based natively, so start 1
        /// becomes 0; other types pass through unchanged. A start of 0 for FLASH or FRAM wraps to
        /// uint.MaxValue.
        /// </summary>
        private uint Offset(MemoryType type, uint value)
        {
            if (type == MemoryType.FLASH)
                return value - 1;
            else if (type == MemoryType.FRAM)
                return value - 1;
            else
                return value;
        }

        /// <summary>
        /// Returns null when the iterator cannot start; otherwise it returns only the non-empty
        /// slots. The range is inclusive, so FLASH start 1 and len 10 iterate native slots 0..9.
        /// The direction argument is 0 here and 1 in WriteMemory and EraseMemory.
        /// </summary>
        public PersistentEntry[] ReadMemory(bool uiThread, MemoryType type, uint start, uint len)
        {
            /// We need to iterate at a different thread to allow UI actions (like LCD painting) when the
            /// emulator waits for MPK semaphore.
            Thread t;
            uint real_start = Offset(type, start);
            PersistentEntry[] res = null;
            t = new Thread(delegate()
            {
                // The lock is held for the whole iteration, and every exit path of the delegate
                // releases it.
                Common.MpkEnter();

                int rc = PersistCalls.persistentIteratorStart(connection_id, real_start, real_start + len - 1, 0, (byte)type);
                if (rc != 0)
                {
                    Common.MpkExit();
                    res = null;
                }
                else
                {
                    byte[] data_block = new byte[1024];
                    uint seq = PersistCalls.persistentIteratorSeq(connection_id);
                    {
                        int readSize = 0;
                        List<PersistentEntry> entries = new List<PersistentEntry>();
                        // Counts in the caller's numbering, starting from start rather than
                        // real_start, so the returned indices stay 1-based for FLASH and FRAM.
                        uint index = start;
                        // Each successful read fills one slot's block; the loop ends at the first
                        // nonzero return, which ends the range.
                        while (PersistCalls.persistentIteratorRead(connection_id, data_block, out readSize, data_block.Length) == 0)
                        {
                            // A zero length byte marks an empty slot; the index still advances so
                            // later entries keep their positions.
                            if (data_block[2] == 0)
                            {
                                index++;
                                continue;
                            }
                            PersistentEntry item = new PersistentEntry();
                            item.index = index++;
                            // Bytes 0 and 1 choose the entry type; a block with any other pair is
                            // skipped, and its index has already been consumed.
                            if (data_block[0] == 0xCA && data_block[1] == 0xFE)
                            {
                                item.type = PersistentEntryType.TEXT;
                            }
                            else if (data_block[0] == 0xFA && data_block[1] == 0xCE)
                            {
                                item.type = PersistentEntryType.BINARY;
                            }
                            else
                            {
                                continue;
                            }
                            item.len = data_block[2];
                            if (item.len > 0)
                            {
                                item.data = new byte[item.len];
                                Array.Copy(data_block, 3, item.data, 0, item.len);
                                // The data's representation is built here on the worker thread,
                                // before the entry reaches the UI.
                                item.DataChanged();
                                entries.Add(item);
                            }
                        }
                        res = entries.ToArray();
                    }
                    Common.MpkExit();
                }
            });
            t.Start();
            if (uiThread)
            {
                // Pumping messages while the worker waits lets the window keep painting; without
                // it a UI-thread caller would freeze until the lock is free.
                while (t.IsAlive)
                {
                    Application.DoEvents();
                }
            }
            // Join guarantees the worker has finished assigning res before it is returned.
            t.Join();

            return res;
        }

        /// <summary>
        /// Writes entries in array order to successive iterator positions and does not use
        /// item.index. Entries of any other type are skipped. It returns false if the iterator
        /// cannot start or if any write fails, and the first failure stops the remaining writes.
        /// </summary>
        public bool WriteMemory(bool uiThread, MemoryType type, uint start, uint len, PersistentEntry[] data)
        {
            Thread t;
            uint real_start = Offset(type, start);
            bool res = true;
            t = new Thread(delegate()
            {
                Common.MpkEnter();
                int rc = PersistCalls.persistentIteratorStart(connection_id, real_start, real_start + len - 1, 1, (byte)type);
                if (rc != 0)
                {
                    Common.MpkExit();
                    res = false;
                }
                else
                {
                    byte[] data_block = new byte[1024];
                    uint seq = PersistCalls.persistentIteratorSeq(connection_id);
                    {
                        int writeSize = 0;
                        uint i = start;
                        foreach (var item in data)
                        {
                            if (item.type == PersistentEntryType.TEXT)
                            {
                                data_block[0] = 0xCA;
                                data_block[1] = 0xFE;
                            }
                            else if (item.type == PersistentEntryType.BINARY)
                            {
                                data_block[0] = 0xFA;
                                data_block[1] = 0xCE;
                            }
                            else
                            {
                                continue;
                            }
                            // The length is a single byte, so a block is at most 3 + 255 bytes and
                            // fits in the 1024-byte buffer.
                            data_block[2] = item.len;
                            if (item.len > 0)
                                Array.Copy(item.data, 0, data_block, 3, item.len);
                            // Only the header and the payload are passed, via item.len + 3, so
                            // unused buffer bytes are not written.
                            rc = PersistCalls.persistentIteratorWrite(connection_id, data_block, out writeSize, item.len + 3);
                            if (rc == 0)
                                Console.WriteLine("Data written {1}: {0} bytes", writeSize, i);
                            else
                            {
                                Console.WriteLine("Data write failed, rc={2} {1}: {0} bytes", writeSize, i, rc);
                                // The lock must be released before the early return, because the
                                // MpkExit after the loop is skipped.
                                Common.MpkExit();
                                res = false;
                                return;
                            }
                        }
                    }
                    Common.MpkExit();
                }
            });
            t.Start();
            if (uiThread)
            {
                while (t.IsAlive)
                {
                    Application.DoEvents();
                }
            }
            t.Join();

            return res;
        }

        /// <summary>
        /// Fills every slot in the range with a zero-length text block and keeps writing until the
        /// iterator refuses. Because ReadMemory treats length 0 as empty, those slots then read
        /// back as absent. It returns false only when the iterator cannot start.
        /// </summary>
        public bool EraseMemory(bool uiThread, MemoryType type, uint start, uint len)
        {
            Thread t;
            uint real_start = Offset(type, start);
            bool res = true;
            t = new Thread(delegate()
            {
                Common.MpkEnter();
                int rc = PersistCalls.persistentIteratorStart(connection_id, real_start, real_start + len - 1, 1, (byte)type);
                if (rc != 0)
                {
                    Common.MpkExit();
                    res = false;
                }
                else
                {
                    byte[] data_block = new byte[3];
                    uint seq = PersistCalls.persistentIteratorSeq(connection_id);
                    {
                        int writeSize = 0;
                        data_block[0] = 0xCA;
                        data_block[1] = 0xFE;
                        data_block[2] = 0x00;
                        while (PersistCalls.persistentIteratorWrite(connection_id, data_block, out writeSize, 3) == 0)
                        {
                        }
                    }
                    Common.MpkExit();
                }
            });
            t.Start();
            if (uiThread)
            {
                while (t.IsAlive)
                {
                    Application.DoEvents();
                }
            }
            t.Join();

            return res;
        }

        /// <summary>
        /// Every iterator call uses this same connection number.
        /// </summary>
        const int connection_id = 1;
        private static PersistCalls.persistNotification notification;
        /// <summary>
        /// Called from native code when an entry changes, and runs on that calling thread rather
        /// than the GUI thread. Type codes 0, 1 and 2 map to FLASH, FRAM and XFLASH, the same codes
        /// used by PersistentSize.
        /// </summary>
        private byte persistNotification(int type, int index, int binary, IntPtr data, int size)
        {
            MemoryType mtype;
            switch (type)
            {
                case 0:
                    mtype = MemoryType.FLASH;
                    break;
                case 1:
                    mtype = MemoryType.FRAM;
                    break;
                case 2:
                    mtype = MemoryType.XFLASH;
                    break;
                default:
                    return 2;
            }
            PersistentEntry item = new PersistentEntry();
            // Native indices are 0-based; for example, native index 0 becomes entry 1.
            item.index = (uint)(index + 1);
            if (binary == 0)
            {
                item.type = PersistentEntryType.TEXT;
            }
            else if (binary == 1)
            {
                item.type = PersistentEntryType.BINARY;
            }
            else
            {
                return 1;
            }
            // The cast keeps only the low eight bits of size; for example, 300 becomes 44.
            item.len = (byte)size;
            if (item.len > 0)
            {
                item.data = new byte[item.len];
                // The payload is copied into a managed array before the handler returns.
                Marshal.Copy(data, item.data, 0, item.len);
            }

            /// We must generate string representation of the data manually at client thread, not at GUI thread since accessing to
            /// string operation from GUI thread causes culture specific deadlock.
            item.DataChanged();

            form.EntryChanged(mtype, item);
            return 0;
        }

        /// <summary>
        /// Uses the same type codes as the notification handler, and returns 0 for an unknown type
        /// without calling native code.
        /// </summary>
        public uint PersistentSize(MemoryType type)
        {
            int t;
            switch (type)
            {
                case MemoryType.FLASH:
                    t = 0;
                    break;
                case MemoryType.FRAM:
                    t = 1;
                    break;
                case MemoryType.XFLASH:
                    t = 2;
                    break;
                default:
                    return 0;
            }
            uint rc = PersistCalls.persistentSize(t);
            Console.WriteLine("{0} = {1}", type, rc);
            return rc;
        }
    }
}
