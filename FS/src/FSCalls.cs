/*
 * Binds native file-system functions, looked up by export name through
 * Simulator.Common.FindFunction, to static delegates and wraps a few of them for the rest of the
 * simulator. Init must run before any delegate or wrapper is used, and Clear sets every delegate
 * back to null. FFS_ENTER and FFS_EXIT serialize access: they hold the ffsLock monitor, record the
 * owning thread in curFfsThread, and bracket the native enter and exit calls with
 * Simulator.Common.MpkEnter and MpkExit. OpenFile and CreateFile hand native code an unmanaged
 * block that serves as the file handle, and CloseFile frees it. GetError turns FS_ERR codes into
 * display text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace FS
{
    class FSCalls
    {
        /// <summary>
        /// MAX_DRIVES equals the number of roots in media_name, one for each drive index from 0 to
        /// 2.
        /// </summary>
        public const int MAX_DRIVES = 3;
        public const int F_MAXPATH = 60;
        public const int F_MAXNAME = 8;
        public const int F_MAXEXT = 3;
        static public string[] media_name = new string[] { "A:\\", "B:\\", "P:\\" };

        #region Functions
        /// <summary>
        /// Each delegate is null until Init assigns it. ffs_enter, ffs_exit and the file open,
        /// create and close delegates are private, so other code reaches them only through
        /// FFS_ENTER, FFS_EXIT, OpenFile, CreateFile and CloseFile. The internal ones are called
        /// directly from elsewhere in the assembly.
        /// </summary>
        static DelegateDefines.ffs_enter ffs_enter;
        static DelegateDefines.ffs_exit ffs_exit;
        internal static DelegateDefines.ffs_register ffs_register;
        static DelegateDefines.ffs_init ffs_init;
        internal static DelegateDefines.ffs_media_create ffs_media_create;
        internal static DelegateDefines.ffs_mediainfo ffs_mediainfo;
        internal static DelegateDefines.ffs_media_validate ffs_media_validate;
        internal static DelegateDefines.ffs_mediainserted ffs_mediainserted;
        internal static DelegateDefines.ffs_media_getwriteprotect ffs_media_getwriteprotect;
        internal static DelegateDefines.ffs_media_setwriteprotect ffs_media_setwriteprotect;
        internal static DelegateDefines.ffs_media_insert ffs_media_insert;
        internal static DelegateDefines.ffs_media_remove ffs_media_remove;
        internal static DelegateDefines.fsMediaIsInserted fsMediaIsInserted;
        internal static DelegateDefines.fsMediaIsWriteprotect fsMediaIsWriteprotect;
        internal static DelegateDefines.fsMediaOpen fsMediaOpen;
        internal static DelegateDefines.fsMediaIsOpen fsMediaIsOpen;
        internal static DelegateDefines.fsMediaQuickFormat fsMediaQuickFormat;
        internal static DelegateDefines.fsDirCreate fsDirCreate;
        internal static DelegateDefines.fsDirChange fsDirChange;
        internal static DelegateDefines.fsDirDelete fsDirDelete;
        internal static DelegateDefines.fsDirCurrent fsDirCurrent;
        internal static DelegateDefines.fsDirCatalog fsDirCatalog;
        internal static DelegateDefines.fsFileGetInfo fsFileGetInfo;
        static DelegateDefines.fsFileOpen fsFileOpen;
        static DelegateDefines.fsFileCreate fsFileCreate;
        static DelegateDefines.fsFileClose fsFileClose;
        internal static DelegateDefines.fsFileRead fsFileRead;
        internal static DelegateDefines.fsFileWrite fsFileWrite;
        internal static DelegateDefines.fsFileSeek fsFileSeek;
        internal static DelegateDefines.fsFileDelete fsFileDelete;
        internal static DelegateDefines.fsFileRename fsFileRename;

        /// <summary>
        /// Cdecl callback type for ffs_register. Whoever passes an instance must keep a managed
        /// reference to it while native code may still call it, because the garbage collector does
        /// not track the pointer held on the native side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ffs_setready();

        /// <summary>
        /// Signatures of the native exports. All use Cdecl, and SetLastError lets
        /// Marshal.GetLastWin32Error read the native error after a call. String parameters use the
        /// attribute's default ANSI char set.
        /// </summary>
        public class DelegateDefines
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_enter();
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_exit();
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void ffs_init();
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_create(String filename, Boolean wrp, long size);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_getwriteprotect(String filename, [MarshalAs(UnmanagedType.U1)] out Boolean wrp);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_insert(String filename);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_remove();
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_setwriteprotect(String filename, [MarshalAs(UnmanagedType.U1)] Boolean wrp);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR ffs_media_validate(String filename, out int size, [MarshalAs(UnmanagedType.U1)] out Boolean wrp);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void ffs_mediainfo(int drvnumber, out byte type, out char drive, out uint size_lo, out uint size_hi, out uint free_lo, out uint free_hi);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate int ffs_mediainserted(int drvnumber);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate void ffs_register(ffs_setready ready);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsDirCatalog(int index, StringBuilder name, out short year, out byte month, out byte date, out byte hour, out byte minute, out byte second, out int size);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsDirChange(String path);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsDirCreate(String path);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsDirCurrent(StringBuilder path);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsDirDelete(String path);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileClose(IntPtr fd);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileCreate(String name, IntPtr fd);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileDelete(String name);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileGetInfo(String name, out short year, out byte month, out byte date, out byte hour, out byte minute, out byte second, out int size);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileOpen(String name, IntPtr fd);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileRead(IntPtr fd, Int16 length, byte[] buffer, out Int16 size);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileRename(String name_old, String name_new);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileSeek(IntPtr fd, int offset);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsFileWrite(IntPtr fd, Int16 length, byte[] buffer, out Int16 size);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsMediaIsInserted(int media);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsMediaIsOpen(int media);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsMediaIsWriteprotect(int media);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsMediaOpen(int media);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
            public delegate FS_ERR fsMediaQuickFormat(int media);
        }
        /// <summary>
        /// The monitor is held from FFS_ENTER to FFS_EXIT. Monitor is reentrant, so the owning
        /// thread can enter again, but other threads block. curFfsThread names the holder and is
        /// null otherwise; it is set after acquiring and cleared before releasing.
        /// </summary>
        internal static object ffsLock = new object();
        public static Thread curFfsThread = null;
        #endregion


        /// <summary>
        /// Resolves every delegate by its export name, which must match the native name exactly.
        /// Call this before any other member here that uses a delegate.
        /// </summary>
        public static void Init()
        {
            ffs_enter = Simulator.Common.FindFunction<DelegateDefines.ffs_enter>("ffs_enter");
            ffs_exit = Simulator.Common.FindFunction<DelegateDefines.ffs_exit>("ffs_exit");
            ffs_register = Simulator.Common.FindFunction<DelegateDefines.ffs_register>("ffs_register");
            ffs_init = Simulator.Common.FindFunction<DelegateDefines.ffs_init>("ffs_init");
            ffs_media_create = Simulator.Common.FindFunction<DelegateDefines.ffs_media_create>("ffs_media_create");
            ffs_mediainfo = Simulator.Common.FindFunction<DelegateDefines.ffs_mediainfo>("ffs_mediainfo");
            ffs_media_validate = Simulator.Common.FindFunction<DelegateDefines.ffs_media_validate>("ffs_media_validate");
            ffs_mediainserted = Simulator.Common.FindFunction<DelegateDefines.ffs_mediainserted>("ffs_mediainserted");
            ffs_media_insert = Simulator.Common.FindFunction<DelegateDefines.ffs_media_insert>("ffs_media_insert");
            ffs_media_remove = Simulator.Common.FindFunction<DelegateDefines.ffs_media_remove>("ffs_media_remove");
            ffs_media_getwriteprotect = Simulator.Common.FindFunction<DelegateDefines.ffs_media_getwriteprotect>("ffs_media_getwriteprotect");
            ffs_media_setwriteprotect = Simulator.Common.FindFunction<DelegateDefines.ffs_media_setwriteprotect>("ffs_media_setwriteprotect");
            fsMediaIsInserted = Simulator.Common.FindFunction<DelegateDefines.fsMediaIsInserted>("fsMediaIsInserted");
            fsMediaIsWriteprotect = Simulator.Common.FindFunction<DelegateDefines.fsMediaIsWriteprotect>("fsMediaIsWriteprotect");
            fsMediaOpen = Simulator.Common.FindFunction<DelegateDefines.fsMediaOpen>("fsMediaOpen");
            fsMediaIsOpen = Simulator.Common.FindFunction<DelegateDefines.fsMediaIsOpen>("fsMediaIsOpen");
            fsMediaQuickFormat = Simulator.Common.FindFunction<DelegateDefines.fsMediaQuickFormat>("fsMediaQuickFormat");
            fsDirCreate = Simulator.Common.FindFunction<DelegateDefines.fsDirCreate>("fsDirCreate");
            fsDirCurrent = Simulator.Common.FindFunction<DelegateDefines.fsDirCurrent>("fsDirCurrent");
            fsDirChange = Simulator.Common.FindFunction<DelegateDefines.fsDirChange>("fsDirChange");
            fsDirDelete = Simulator.Common.FindFunction<DelegateDefines.fsDirDelete>("fsDirDelete");
            fsDirCatalog = Simulator.Common.FindFunction<DelegateDefines.fsDirCatalog>("fsDirCatalog");
            fsFileGetInfo = Simulator.Common.FindFunction<DelegateDefines.fsFileGetInfo>("fsFileGetInfo");
            fsFileOpen = Simulator.Common.FindFunction<DelegateDefines.fsFileOpen>("fsFileOpen");
            fsFileCreate = Simulator.Common.FindFunction<DelegateDefines.fsFileCreate>("fsFileCreate");
            fsFileClose = Simulator.Common.FindFunction<DelegateDefines.fsFileClose>("fsFileClose");
            fsFileRead = Simulator.Common.FindFunction<DelegateDefines.fsFileRead>("fsFileRead");
            fsFileWrite = Simulator.Common.FindFunction<DelegateDefines.fsFileWrite>("fsFileWrite");
            fsFileSeek = Simulator.Common.FindFunction<DelegateDefines.fsFileSeek>("fsFileSeek");
            fsFileDelete = Simulator.Common.FindFunction<DelegateDefines.fsFileDelete>("fsFileDelete");
            fsFileRename = Simulator.Common.FindFunction<DelegateDefines.fsFileRename>("fsFileRename");
        }
        /// <summary>
        /// Sets every delegate to null. Until Init runs again, any call through them throws
        /// NullReferenceException.
        /// </summary>
        public static void Clear()
        {
            ffs_enter = null;
            ffs_exit = null;
            ffs_register = null;
            ffs_init = null;
            ffs_media_create = null;
            ffs_mediainfo = null;
            ffs_media_validate = null;
            ffs_mediainserted = null;
            ffs_media_insert = null;
            ffs_media_remove = null;
            ffs_media_getwriteprotect = null;
            ffs_media_setwriteprotect = null;
            fsMediaIsInserted = null;
            fsMediaIsWriteprotect = null;
            fsMediaOpen = null;
            fsMediaIsOpen = null;
            fsMediaQuickFormat = null;
            fsDirCreate = null;
            fsDirCurrent = null;
            fsDirChange = null;
            fsDirDelete = null;
            fsDirCatalog = null;            
            fsFileGetInfo = null;
            fsFileOpen = null;
            fsFileCreate = null;
            fsFileClose = null;
            fsFileRead = null;
            fsFileWrite = null;
            fsFileSeek = null;
            fsFileDelete = null;
            fsFileRename = null;
        }

        /// <summary>
        /// Holds the results of GetMediaInfo. Field order here does not matter, because each field
        /// is passed to the native call as a separate out argument.
        /// </summary>
        public struct MediaInfo
        {
            public char drive;
            public byte type;
            public uint size_lo;
            public uint size_hi;
            public uint free_lo;
            public uint free_hi;
        }

        /// <summary>
        /// Brackets the native call with MpkEnter and MpkExit but does not take ffsLock. Example:
        /// free_hi 0 and free_lo 1048576 mean 1048576 bytes free.
        /// </summary>
        public static MediaInfo GetMediaInfo(int media)
        {
            MediaInfo res = new MediaInfo();
            Simulator.Common.MpkEnter();
            ffs_mediainfo(	    media,
                                out res.type,
                                out res.drive,
                                out res.size_lo,
                                out res.size_hi,
                                out res.free_lo,
                                out res.free_hi);
            Simulator.Common.MpkExit();
            return res;
        }
        /// <summary>
        /// Any code not listed falls through to "Unknown error", the same text as F_ERR_UNKNOWN.
        /// </summary>
        internal static string GetError(FS_ERR err)
        {
            switch (err)
            {
                case FS_ERR.F_NO_ERROR: return "No error";
                case FS_ERR.F_ERR_INVALIDDRIVE: return "Invalid drive";
                case FS_ERR.F_ERR_NOTFORMATTED: return "Not formatted";
                case FS_ERR.F_ERR_INVALIDDIR: return "Invalid directory";
                case FS_ERR.F_ERR_INVALIDNAME: return "Invalid name";
                case FS_ERR.F_ERR_NOTFOUND: return "Not found";
                case FS_ERR.F_ERR_DUPLICATED: return "Already exists";
                case FS_ERR.F_ERR_NOMOREENTRY: return "The volume is full";
                case FS_ERR.F_ERR_NOTOPEN: return "The file is not open";
                case FS_ERR.F_ERR_EOF: return "End of file";
                case FS_ERR.F_ERR_RESERVED: return "Reserved";
                case FS_ERR.F_ERR_NOTUSEABLE: return "Invalid parameter";
                case FS_ERR.F_ERR_LOCKED: return "The file is locked";
                case FS_ERR.F_ERR_ACCESSDENIED: return "Acces denied";
                case FS_ERR.F_ERR_NOTEMPTY: return "Not empty";
                case FS_ERR.F_ERR_INITFUNC: return "Unknown error(INITFUNC)";
                case FS_ERR.F_ERR_CARDREMOVED: return "The card is not present";
                case FS_ERR.F_ERR_ONDRIVE: return "Non-recoverable error on the drive";
                case FS_ERR.F_ERR_INVALIDSECTOR: return "Invalid sector";
                case FS_ERR.F_ERR_READ: return "Read error";
                case FS_ERR.F_ERR_WRITE: return "Write error";
                case FS_ERR.F_ERR_INVALIDMEDIA: return "Invalid media";
                case FS_ERR.F_ERR_BUSY: return "Busy error";
                case FS_ERR.F_ERR_WRITEPROTECT: return "Write protected";
                case FS_ERR.F_ERR_INVFATTYPE: return "Unknown FAT type";
                case FS_ERR.F_ERR_MEDIATOOSMALL: return "Media too small for the format";
                case FS_ERR.F_ERR_MEDIATOOLARGE: return "Media too large for the format";
                case FS_ERR.F_ERR_NOTSUPPSECTORSIZE: return "Unsupported sector size";
                case FS_ERR.F_ERR_UNKNOWN: return "Unknown error";
                case FS_ERR.F_ERR_DRVALREADYMNT: return "Drive is already mounted";
                case FS_ERR.F_ERR_TOOLONGNAME: return "The name is too long";
                case FS_ERR.F_ERR_NOTFORREAD: return "Not for read";
                case FS_ERR.F_ERR_DELFUNC: return "Delete failed";
                case FS_ERR.F_ERR_ALLOCATION: return "Memory allocation error";
                case FS_ERR.F_ERR_INVALIDPOS: return "Invalid position";
                case FS_ERR.F_ERR_NOMORETASK: return "No more task entries available";
                case FS_ERR.F_ERR_NOTAVAILABLE: return "Function not supported";
                case FS_ERR.F_ERR_TASKNOTFOUND: return "Task not found";
                case FS_ERR.F_ERR_UNUSABLE: return "Filesystem is unusable";
            }
            return "Unknown error";
        }

        /// <summary>
        /// Calls ffs_media_create without FFS_ENTER or the MPK bracket. It logs the arguments and
        /// the result to the console and returns the native code unchanged.
        /// </summary>
        internal static FS_ERR CreateNew(string file, bool wp, long size)
        {
            Console.WriteLine("Create new image: {0}, wp: {1}, size: {2}", file, wp, size);
            FS_ERR rc = ffs_media_create(file, wp, size);
            Console.WriteLine("RC: {0}", rc);
            return rc;
        }

        /// <summary>
        /// Creates an FSCalls instance and discards it. The class declares no constructor, so only
        /// the default one runs.
        /// </summary>
        public static void InitFS()
        {
                new FSCalls();
        }

        /// <summary>
        /// The format runs only if fsMediaOpen succeeds, and the first failing code is the one
        /// logged. Example: if the open returns F_ERR_CARDREMOVED, the format is skipped, "Format 0
        /// = F_ERR_CARDREMOVED" is printed for media 0, and the method returns false.
        /// </summary>
        public static Boolean QuickFormat(int media)
        {
            // A failed enter has undone its MpkEnter but still holds the monitor, which is
            // released here instead of by FFS_EXIT; the media calls below are not made.
            if (!FFS_ENTER())
            {
                // The owner is cleared before the monitor is released, the same order FFS_EXIT
                // uses, so no other thread sees a stale owner.
                curFfsThread = null;
                Monitor.Exit(ffsLock);
                return false;
            }
            FS_ERR rc = fsMediaOpen(media);
            if (rc == FS_ERR.F_NO_ERROR)
            {
                rc = fsMediaQuickFormat(media);
            }
            // Runs whether or not the open or format failed, so the monitor and the MPK lock are
            // always released on this path.
            FFS_EXIT();
            Console.WriteLine("Format {0} = {1}", media, rc);
            return (rc == FS_ERR.F_NO_ERROR);
        }

        /// <summary>
        /// Returns true only when the native result is exactly 0; any other value, negative
        /// included, means not inserted. No lock is taken.
        /// </summary>
        static public Boolean MediaInserted(int drive)
        {
            return (ffs_mediainserted(drive) == 0);
        }

        public static Boolean FFS_ENTER()
        {
            // Blocks with no timeout until the monitor is free. The steps run in this order:
            // monitor, owner, MPK lock, native enter. FFS_EXIT undoes them in reverse.
            Monitor.Enter(ffsLock);
            curFfsThread = Thread.CurrentThread;
            Simulator.Common.MpkEnter();
            FS_ERR rc = ffs_enter();
            // On failure the MpkEnter is undone here and false is returned, but the monitor stays
            // held. The caller must release ffsLock before another thread can enter; FFS_EXIT
            // would exit the MPK lock a second time.
            if (rc != FS_ERR.F_NO_ERROR)
            {
                Simulator.Common.MpkExit();
                Console.WriteLine("ffs_enter failed: {0}", rc);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The native exit runs while both locks are still held. The MPK lock and the monitor are
        /// then released whatever the result, so a failed exit still frees the lock and is reported
        /// only through the return value. Call this on the thread that called FFS_ENTER; otherwise
        /// Monitor.Exit throws SynchronizationLockException.
        /// </summary>
        public static bool FFS_EXIT()
        {
            FS_ERR rc = ffs_exit();

            Simulator.Common.MpkExit();
            curFfsThread = null;
            Monitor.Exit(ffsLock);
            if (rc != FS_ERR.F_NO_ERROR)
            {
                Console.WriteLine("ffs_exit failed: {0}", rc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the unmanaged handle block. The internal constructor means only this assembly
        /// creates instances, through OpenFile and CreateFile.
        /// </summary>
        public class FileDescr
        {
            public IntPtr fd;
            internal FileDescr()
            {

            }
        }

        /// <summary>
        /// Allocates a 5-byte unmanaged block, whose contents start uninitialized, and passes it to
        /// fsFileOpen to fill. On success the caller owns it and must release it with CloseFile. On
        /// failure it is freed here and fd comes back null. No lock is taken, so the caller is
        /// expected to be inside FFS_ENTER and FFS_EXIT.
        /// </summary>
        public static FS_ERR OpenFile(string file, out FileDescr fd)
        {
            fd = new FileDescr();
            fd.fd = Marshal.AllocHGlobal(5);
            FS_ERR rc = fsFileOpen(file, fd.fd);
            if (rc == FS_ERR.F_NO_ERROR)
            {
                return rc;
            }
            Marshal.FreeHGlobal(fd.fd);
            fd = null;
            return rc;
        }
        /// <summary>
        /// Same allocation and ownership rules as OpenFile, but the block goes to fsFileCreate.
        /// </summary>
        public static FS_ERR CreateFile(string file, out FileDescr fd)
        {
            fd = new FileDescr();
            fd.fd = Marshal.AllocHGlobal(5);
            FS_ERR rc = fsFileCreate(file, fd.fd);
            if (rc == FS_ERR.F_NO_ERROR)
            {
                return rc;
            }
            Marshal.FreeHGlobal(fd.fd);
            fd = null;
            return rc;
        }
        /// <summary>
        /// The native close result is ignored, and the block is freed either way. Afterwards fd.fd
        /// still holds the freed address, so the same FileDescr must not be closed or used again. A
        /// null fd throws NullReferenceException.
        /// </summary>
        public static void CloseFile(FileDescr fd)
        {
            fsFileClose(fd.fd);
            Marshal.FreeHGlobal(fd.fd);
        }
    }


}
