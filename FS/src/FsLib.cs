/*
 * Connects the simulator's file-system window to the FSCalls layer and keeps a cached tree of
 * three media, indexed 0 to 2 and rooted at A:\, B:\ and P:\, which is reloaded on demand.
 * InitLibrary prepares FSCalls and the form, run_library registers the ready callback, and that
 * callback marks every root Not Present and enables the window; EmuStopping disables it again.
 * Almost every operation wraps its FSCalls work between FFS_ENTER and FFS_EXIT, and tree refreshes
 * save and restore the current directory because loading changes it. Exports and imports run on a
 * worker thread that the caller joins, and they share the fs field, which lets only one transfer
 * run at a time. The read, write and delete loops poll flags that the Abort methods change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Simulator;

namespace FS
{
    public class FsLib : GuiLibBase, ILibLoader
    {
        /// <summary>
        /// Chunk size for ReadEntireFile and the upper limit for Read32kFromFile. It stays below
        /// short.MaxValue (32767) because fsFileRead takes its count as a short.
        /// </summary>
        internal const short readBufferSize = 32000;

        private FileSystem form;
        /// <summary>
        /// Kept in a field so the delegate passed to ffs_register stays referenced for as long as
        /// the library is running.
        /// </summary>
        private FSCalls.ffs_setready ffs_ready_handler;
        private FSCalls.MediaInfo[] medias = new FSCalls.MediaInfo[FSCalls.MAX_DRIVES];

        /// <summary>
        /// The array index is the media number that RefreshTree, GetDir and the FSCalls media calls
        /// receive, so the order must stay A, B, P.
        /// </summary>
        private FsDirectory[] rootDirs = { new FsDirectory(0,"\\","A:\\"), 
                                           new FsDirectory(1,"\\","B:\\"),
                                           new FsDirectory(2,"\\","P:\\") };
        private char[] mediaNames = new char[] { 'A','B','P'};

        /// <summary>
        /// A snapshot of one catalog entry, filled in by LoadDirectory. Sorting uses FullName with
        /// culture-sensitive string comparison.
        /// </summary>
        internal class FsFile : IComparable<FsFile>
        {
            public string Name { get; set; }
            public string FullName { get; set; }
            public int Media { get; set; }
            public DateTime Date { get; set; }
            public long Size { get; set; }

            public override string ToString()
            {
                return String.Format("{0} ({1})", FullName, Size);
            }

            public int CompareTo(FsLib.FsFile other)
            {
                // An entry with no FullName sorts first. If both names are null, each one compares
                // as smaller than the other.
                if (FullName == null) return -1;
                return FullName.CompareTo(other.FullName);
            }
        }

        /// <summary>
        /// A node of the cached tree. error records the last failure for this node, and while it is
        /// set, Name returns status text instead of the directory name.
        /// </summary>
        internal class FsDirectory : IComparable<FsDirectory>
        {
            private string name;

            public string Name
            {
                get
                {
                    // RefreshTree matches path parts against Name, so a subdirectory whose error
                    // is set is never matched while its error stands.
                    if (error == FS_ERR.F_NO_ERROR)
                    {
                        return name;
                    }
                    switch (error)
                    {
                        case FS_ERR.F_ERR_NOTFORMATTED:
                            return "Not formatted";
                        case FS_ERR.F_ERR_CARDREMOVED:
                            return "No Card";
                        case FS_ERR.F_ERR_NOTAVAILABLE:
                            return "Not Present";
                        case FS_ERR.F_ERR_BUSY:
                            return "Busy";
                        default:
                            return "Error";
                    }
                }
                // Setting a name also clears error, so every node built by the constructors starts
                // without an error.
                set
                {
                    name = value;
                    error = FS_ERR.F_NO_ERROR;
                }
            }

            public string FullName { get; set; }
            public int Media { get; set; }
            public bool ReadOnly = false;
            /// <summary>
            /// LoadDirectory sets this only after a full successful load, and MarkDirty clears it.
            /// DeleteDirRec reloads a node when this is false.
            /// </summary>
            public bool ContentLoaded = false;
            public FS_ERR error = FS_ERR.F_NO_ERROR;
            /// <summary>
            /// Only subdirectories created by LoadDirectory get a parent; the roots keep null.
            /// </summary>
            public FsDirectory Parent = null;
            public List<FsDirectory> SubDirs = new List<FsDirectory>();
            public List<FsFile> Files = new List<FsFile>();

            /// <summary>
            /// Uses the name as FullName as well. LoadDirectory replaces that value with the full
            /// path right afterwards.
            /// </summary>
            public FsDirectory(int media, string name) : this(media,name,name)
            {
            }

            public FsDirectory(int media, string name, string fullName)
            {
                Media = media;
                Name = name;
                FullName = fullName;
            }

            public override string ToString()
            {
                return String.Format("{0}({1} sub, {2} files)", FullName, SubDirs.Count, Files.Count);
            }

            public int CompareTo(FsLib.FsDirectory other)
            {
                if (FullName == null) return -1;
                return FullName.CompareTo(other.FullName);
            }
        }

        public FsLib()
        {
            Bus = "fs";
            LibName = "fs";
            IntId = 0xd;
        }

        //---------------------------------------------------------------------

        public GuiLib GetInstance(ushort config, int idx)
        {
            // There is one shared instance, returned only for index 0.
            return (idx == 0) ? this : null;
        }

        //---------------------------------------------------------------------

        public override int InitLibrary(ushort config, Dictionary<string,string> settings, ILibManager manager)
        {
            // The same dictionary is stored here, not a copy, so SaveSetting writes straight into
            // the manager's settings.
            storedSettings = settings;
            FSCalls.Init();
            // Bit value 2 of config is passed on to the form as a flag. FSCalls.Init runs first,
            // before the form exists.
            form = new FileSystem(this, (config & 2) != 0);
            AddGUIForm(form);
            manager.EmuRunning += new Action(manager_EmuRunning);
            manager.EmuStopping += new Action(manager_EmuStopping);
            return base.InitLibrary(config,settings,manager);
        }

        public string GetSetting(string key)
        {
            // Returns null when the key is absent, never an empty string.
            if (storedSettings.ContainsKey(key))
            {
                return storedSettings[key];
            }
            return null;
        }

        public void SaveSetting(string key, string value)
        {
            storedSettings[key] = value;
        }

        //---------------------------------------------------------------------

        private void manager_EmuStopping()
        {
            // The file-system UI is switched back on only by ffsReadyHandler after the next ready
            // callback.
            form.EnableFileSystem(false);
        }

        //---------------------------------------------------------------------

        private void manager_EmuRunning()
        {
        }

        //---------------------------------------------------------------------

        public override void StopLibrary()
        {
            base.StopLibrary();
            // FSCalls is cleared only after the base class has stopped the library.
            FSCalls.Clear();
        }

        //---------------------------------------------------------------------

        public override int run_library()
        {
            ffs_ready_handler = new FSCalls.ffs_setready(ffsReadyHandler);
            FSCalls.ffs_register(ffs_ready_handler);
            form.IsStarting();
            return 0;
        }

        //---------------------------------------------------------------------

        private void ffsReadyHandler()
        {
            // Every root shows Not Present until a refresh loads it. A successful LoadDirectory
            // resets its error to F_NO_ERROR.
            foreach (FsDirectory dir in rootDirs)
            {
                dir.error = FS_ERR.F_ERR_NOTAVAILABLE;
            }
            form.EnableFileSystem(true);
        }

        //---------------------------------------------------------------------

        private FS_ERR GetErrCode(Exception e)
        {
            // The low 16 bits of an HRESULT built from a Win32 error hold that error code. For
            // example, a sharing violation, 0x80070020, masks to 32 and gives F_ERR_LOCKED. A
            // file-exists error, 80, as thrown when ExportFile uses CreateNew on an existing file,
            // falls through to F_ERR_UNKNOWN.
            int res = Marshal.GetHRForException(e) & 0xffff;
            switch (res)
            {
                case 3: // NotFound
                case 4: // Max Open
                    return FS_ERR.F_ERR_NOTFOUND;
                case 5: // Access
                    return FS_ERR.F_ERR_ACCESSDENIED;
                case 19: // protected
                    return FS_ERR.F_ERR_WRITEPROTECT;
                case 32: // Sharing
                case 33: // lock
                    return FS_ERR.F_ERR_LOCKED;
            }
            return FS_ERR.F_ERR_UNKNOWN;
        }

        //---------------------------------------------------------------------

        private void ClearDirectory(FsDirectory dirItem)
        {
            // Empties the subtree depth first. It leaves ContentLoaded and error unchanged, so
            // callers that need a reload must set those themselves.
            dirItem.Files.Clear();
            foreach (FsDirectory sub in dirItem.SubDirs)
            {
                ClearDirectory(sub);
            }
            dirItem.SubDirs.Clear();
        }

        //---------------------------------------------------------------------

        internal bool RefreshTree(int media, string path)
        {
            bool res = false;
            // Drops a drive prefix: "A:\DIR\SUB" becomes "\DIR\SUB". The media argument, not the
            // letter, picks which root is used.
            if((path.Length>2)&&(path[1]==':'))
            {
                path = path.Substring(2);
            }
            // The current directory is saved under the FFS lock because every LoadDirectory call
            // moves it. It is restored before the lock is released, so other callers find it
            // unchanged.
            FSCalls.FFS_ENTER();
            StringBuilder curbuf = new StringBuilder(FSCalls.F_MAXPATH);
            FSCalls.fsDirCurrent(curbuf);
            string[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            FsDirectory dir = rootDirs[media];
            // Reloads the root and then each path level in turn, each one non-recursively. The
            // walk stops without error at the first missing part and returns the result of the
            // last refresh. For "\X\Y" where only X exists, the root and X are reloaded and the
            // result is true.
            res = RefreshDirectory(dir, false);
            if (res)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    // Search subdirs for child with Name equals
                    FsDirectory found = null;
                    foreach (FsDirectory sub in dir.SubDirs)
                    {
                        if (sub.Name.Equals(parts[i]))
                        {
                            found = sub;
                            break;
                        }
                    }
                    if (found == null)
                    {
                        break;
                    }
                    dir = found;
                    res = RefreshDirectory(dir, false);
                    if (!res)
                    {
                        break;
                    }
                }
            }
            FSCalls.fsDirChange(curbuf.ToString());
            FSCalls.FFS_EXIT();
            return res;
        }

        //---------------------------------------------------------------------

        internal bool RefreshWrapper(FsDirectory parent, bool recursive)
        {
            // A null node returns false without taking the FFS lock. On success the refreshed
            // subtree is also printed to the console.
            if (parent == null) return false;
            bool res = false;
            FSCalls.FFS_ENTER();
            StringBuilder curbuf = new StringBuilder(FSCalls.F_MAXPATH);
            FSCalls.fsDirCurrent(curbuf);
            res = RefreshDirectory(parent, recursive);
            FSCalls.fsDirChange(curbuf.ToString());
            Console.WriteLine("Dir {0}", parent.FullName);
            PrintDir(parent);
            FSCalls.FFS_EXIT();
            return res;
        }

        //---------------------------------------------------------------------

        private bool RefreshDirectory(FsDirectory parent, bool recursive)
        {
            int media = parent.Media;
            // LoadDirectory locks the same node again, which Monitor allows on the same thread.
            lock (parent)
            {
                // If Media is not open, try to open
                if (FSCalls.fsMediaIsOpen(media) != FS_ERR.F_NO_ERROR)
                {
                    FS_ERR openRes = FSCalls.fsMediaOpen(media);
                    Debug.WriteLine("Media open {0} = {1}",media,openRes);
                    if (openRes != FS_ERR.F_NO_ERROR)
                    {
                        // Only a not-formatted result ends the refresh here. Other open failures
                        // fall through to the insertion check.
                        if (openRes == FS_ERR.F_ERR_NOTFORMATTED)
                        {
                            rootDirs[media].error = FS_ERR.F_ERR_NOTFORMATTED;
                            return false;
                        }
                    }
                }
                // The node is cleared before the insertion check, so a removed card leaves an
                // empty tree rather than stale entries.
                ClearDirectory(parent);
                if (FSCalls.fsMediaIsInserted(media) != FS_ERR.F_NO_ERROR)
                {
                    // Errors are recorded on the media root, whichever node is being refreshed.
                    // The SD card shows No Card and the other media show Not Present.
                    rootDirs[media].error = media == (int) SelectMedia.SDCARD ? FS_ERR.F_ERR_CARDREMOVED : FS_ERR.F_ERR_NOTAVAILABLE;
                    return false;
                }
                // Subdirectories copy this flag from their parent in LoadDirectory.
                parent.ReadOnly = FSCalls.fsMediaIsWriteprotect(media) == FS_ERR.F_ERR_WRITEPROTECT;
                int res = LoadDirectory(media, parent.FullName, parent, recursive);
                if (res != 0)
                {
                    return false;
                }
                return true;
            }
        }

        //---------------------------------------------------------------------

        private void PrintDir(FsDirectory dir,string prefix="")
        {
            Console.WriteLine(prefix+"{0}", dir.Name);
            foreach (FsFile f in dir.Files)
            {
                Console.WriteLine(prefix + " {0}\t{1}\t{2}", f.Name, f.Date, f.Size);
            }
            foreach (FsDirectory sub in dir.SubDirs)
            {
                PrintDir(sub, prefix + " ");
            }
        }
        //---------------------------------------------------------------------

        private int LoadDirectory(int media, string path, FsDirectory dirItem, bool recursive)
        {
            // Returns 0 on success, or 1 after storing the failure in dirItem.error. The current
            // directory is left at the last directory loaded.
            lock (dirItem)
            {
                FS_ERR res = FSCalls.fsDirChange(path);
                if (res != FS_ERR.F_NO_ERROR)
                {
                    dirItem.error = res;
                    return 1;
                }

                StringBuilder filename = new StringBuilder(FSCalls.F_MAXPATH);
                int idx = 0;
                // Entries are fetched by position, starting at 0, until the call stops returning
                // success.
                res = FSCalls.fsDirCatalog(idx, filename, out short year, out byte month, out byte day, out byte hour, out byte minute, out byte second, out int size);
                if (res == FS_ERR.F_NO_ERROR)
                {
                    do
                    {
                        string name = filename.ToString();
                        if (!(name.Equals(".") || name.Equals("..")))
                        {
                            Debug.WriteLine("File {0}: {1} ",idx,name);
                            // Bracketed names are directories: "[DOCS]" becomes "DOCS". Under the
                            // root "A:\", TrimEnd prevents a doubled separator and gives the
                            // FullName "A:\DOCS".
                            if(name.StartsWith("["))
                            {
                                // Directory
                                string dirname = name.Substring(1, name.Length - 2);
                                FsDirectory sub = new FsDirectory(media,dirname);
                                sub.FullName = path.TrimEnd('\\') + "\\" + dirname;
                                sub.Media = media;
                                sub.ReadOnly = dirItem.ReadOnly;
                                sub.Parent = dirItem;
                                dirItem.SubDirs.Add(sub);
                            }
                            else
                            {
                                // File
                                FsFile file = new FsFile();
                                file.Name = name;
                                file.FullName = path.TrimEnd('\\') + "\\" + name;
                                file.Media = media;
                                // An invalid catalog date, for example month 0, leaves the
                                // file's date unset.
                                try
                                {
                                    file.Date = new DateTime(year, month, day, hour, minute, second);
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                }
                                file.Size = size;
                                dirItem.Files.Add(file);
                            }
                        }
                        // The index also advances past the skipped "." and ".." entries, because
                        // it counts catalog positions, not the entries that are kept.
                        idx++;
                        res = FSCalls.fsDirCatalog(idx, filename, out year, out month, out day, out hour, out minute, out second, out size);
                    } while (res == FS_ERR.F_NO_ERROR);
                }
                if (res == FS_ERR.F_ERR_NOTFOUND)
                {
                    res = FS_ERR.F_NO_ERROR;
                }

                if (res != FS_ERR.F_NO_ERROR)
                {
                    dirItem.error = res;
                    return 1;
                }

                // The first failing subdirectory copies its error to this node and stops the loop.
                // Later siblings stay unloaded, and this node is not marked as loaded.
                if (recursive)
                {
                    foreach (FsDirectory subdir in dirItem.SubDirs)
                    {
                        int subres = LoadDirectory(media, subdir.FullName, subdir, recursive);
                        if (subres != 0)
                        {
                            dirItem.error = subdir.error;
                            return 1;
                        }
                    }
                }
                // Sorting happens only after the children are complete, and any earlier error on
                // the node is cleared.
                dirItem.ContentLoaded = true;
                dirItem.SubDirs.Sort();
                dirItem.Files.Sort();
                dirItem.error = FS_ERR.F_NO_ERROR;
            }
            return 0;
        }

        //---------------------------------------------------------------------

        internal FsDirectory GetDir(int media)
        {
            // No range check is made; media must be 0, 1 or 2.
            return rootDirs[media];
        }

        //---------------------------------------------------------------------

        internal delegate void FileDataHandler(FS_ERR result,long pos,FsFile file,byte[] data,short size);

        /// <summary>
        /// Reads at most the first readBufferSize bytes. It calls the handler exactly once, after
        /// leaving the FFS lock, and returns the same buffer, or null when nothing was read.
        /// </summary>
        internal byte[] Read32kFromFile(FsLib.FsFile file, FileDataHandler handler)
        {
            FSCalls.FFS_ENTER();
            // Switch media before open.
            FS_ERR res = FSCalls.fsDirChange(FSCalls.media_name[file.Media]);
            if (res != FS_ERR.F_NO_ERROR)
            {
                FSCalls.FFS_EXIT();
                handler(res, 0, file, null, 0);
                return null;
            }
            // Only the size is used; the date outputs are thrown away.
            res = FSCalls.fsFileGetInfo(file.FullName, out short year, out byte month, out byte day, out byte hour, out byte minute, out byte second, out int size);
            byte [] buffer = null;
            short rcount = 0;
            if (res == FS_ERR.F_NO_ERROR)
            {
                res = FSCalls.OpenFile(file.FullName, out FSCalls.FileDescr fd);
                if (res == FS_ERR.F_NO_ERROR)
                {
                    // A 100000-byte file gives a 32000-byte buffer holding only its first 32000
                    // bytes.
                    if (size > readBufferSize) size = readBufferSize;
                    buffer = new byte[size];
                    res = FSCalls.fsFileSeek(fd.fd, 0);
                    res = FSCalls.fsFileRead(fd.fd, (short)size, buffer, out rcount);
                    // A short read also discards the data, even when the code is still F_NO_ERROR.
                    // In that case the handler receives success with a null buffer.
                    if (res != FS_ERR.F_NO_ERROR || size != rcount)
                    {
                        buffer = null;
                        rcount = 0;
                    }
                    FSCalls.CloseFile(fd);
                }
            }
            FSCalls.FFS_EXIT();
            handler.Invoke(res, 0, file, buffer, rcount);
            return buffer;
        }

        //---------------------------------------------------------------------

        internal void AbortRead()
        {
            readRunning = false;
        }

        //---------------------------------------------------------------------

        private bool readRunning = false;

        /// <summary>
        /// Streams the file in readBufferSize chunks, calling the handler with each chunk and its
        /// starting offset. The one buffer is reused for every chunk, so the handler must use or
        /// copy the data before it returns.
        /// </summary>
        internal FS_ERR ReadEntireFile(FsLib.FsFile file, FileDataHandler handler)
        {
            FSCalls.FFS_ENTER();
            // Switch media before open.
            FS_ERR res = FSCalls.fsDirChange(FSCalls.media_name[file.Media]);
            if (res != FS_ERR.F_NO_ERROR)
            {
                FSCalls.FFS_EXIT();
                handler(res, 0, file, null, 0);
                return res;
            }
            res = FSCalls.fsFileGetInfo(file.FullName, out short year, out byte month, out byte day, out byte hour, out byte minute, out byte second, out int size);
            if (res == FS_ERR.F_NO_ERROR)
            {
                res = FSCalls.OpenFile(file.FullName, out FSCalls.FileDescr fd);
                if (res == FS_ERR.F_NO_ERROR)
                {
                    long pos = 0;
                    byte[] buffer = new byte[readBufferSize];
                    // The flag is set only here, so an AbortRead call made before this point has
                    // no effect.
                    readRunning = true;
                    res = FSCalls.fsFileSeek(fd.fd, 0);
                    while ((pos < size) && readRunning)
                    {
                        res = FSCalls.fsFileRead(fd.fd, readBufferSize, buffer, out short rcount);
                        if (res != FS_ERR.F_NO_ERROR)
                        {
                            FSCalls.CloseFile(fd);
                            FSCalls.FFS_EXIT();
                            // A failed read reports the offset of the chunk that failed, along
                            // with null data.
                            handler.Invoke(res, pos, file, null, 0);
                            return res;
                        }
                        handler.Invoke(res, pos, file, buffer, rcount);
                        // A short chunk ends the read with no further handler call. For example,
                        // 70000 bytes arrive as 32000 at 0, 32000 at 32000 and 6000 at 64000. For
                        // a size that is an exact multiple of the chunk size, such as 64000, or
                        // for an empty file, the loop ends on pos and the final call below passes
                        // success with null data.
                        if (rcount < readBufferSize)
                        {
                            FSCalls.CloseFile(fd);
                            FSCalls.FFS_EXIT();
                            return FS_ERR.F_NO_ERROR;
                        }
                        pos += rcount;
                    }
                    FSCalls.CloseFile(fd);
                    if (!readRunning)
                    {
                        // An abort is reported as F_ERR_UNKNOWN, both to the handler and in the
                        // return value.
                        res = FS_ERR.F_ERR_UNKNOWN;
                    }
                }
            }
            FSCalls.FFS_EXIT();
            handler.Invoke(res, 0, file, null, 0);
            return res;
        }

        //---------------------------------------------------------------------

        internal FS_ERR CreateFile(int media, string file, out FSCalls.FileDescr fd)
        {
            // The result of changing directory is ignored. Callers hold the FFS lock, as
            // ImportFile does.
            FSCalls.fsDirChange(FSCalls.media_name[media]);
            return FSCalls.CreateFile(file, out fd);
        }

        //= File Write ========================================================

        internal FS_ERR WriteToFile(FSCalls.FileDescr fd,byte[] data,short size)
        {
            short wcount = 0;
            // Only the returned code is passed back; the written count is not.
            return FSCalls.fsFileWrite(fd.fd, size, data, out wcount);
        }

        //---------------------------------------------------------------------

        internal FS_ERR CloseFile(FSCalls.FileDescr fd)
        {
            // Reports success whatever the close does.
            FSCalls.CloseFile(fd);
            return FS_ERR.F_NO_ERROR;
        }

        internal FS_ERR DeleteFile(string file)
        {
            FS_ERR err = FS_ERR.F_ERR_UNKNOWN;

            // The caller blocks on Join, so this is synchronous. err carries the worker thread's
            // result back to the caller.
            Thread t = new Thread(
                delegate()
                {
                    FSCalls.FFS_ENTER();
                    err = FSCalls.fsFileDelete(file);
                    FSCalls.FFS_EXIT();
                });
            t.Start();
            t.Join();
            return err;
        }

        private FS_ERR saveErr = FS_ERR.F_NO_ERROR;
        private System.IO.FileStream fs = null;

        //---------------------------------------------------------------------

        private void SaveFileHandler(FS_ERR result, long pos, FsFile file, byte[] data, short size)
        {
            // Writes each chunk from ReadEntireFile to fs and records error codes in saveErr,
            // which ExportFile returns. Null-data calls only signal the end or an error and write
            // nothing.
            if (fs == null) return;
            if(result!=FS_ERR.F_NO_ERROR)
            {
                saveErr = result;
                return;
            }
            if (data == null) return;
            try
            {
                fs.Write(data, 0, size);
            }
            catch(Exception)
            {
                saveErr = FS_ERR.F_ERR_WRITE;
            }
        }

        //---------------------------------------------------------------------

        internal FS_ERR ExportFile(FsLib.FsFile file, string newFile)
        {
            FS_ERR res = FS_ERR.F_ERR_UNKNOWN;
            Thread t = null;
            // A non-null fs means an export or import is already running.
            if (fs != null) return FS_ERR.F_ERR_TASKNOTFOUND;
            try
            {
                saveErr = FS_ERR.F_NO_ERROR;
                // CreateNew fails if the host file exists, and that IOException is mapped by
                // GetErrCode.
                fs = new System.IO.FileStream(newFile, System.IO.FileMode.CreateNew);
                t = new Thread(
                    delegate()
                    {
                        res = ReadEntireFile(file, SaveFileHandler);
                    });
                t.Start();
                t.Join();
                // The result comes from saveErr, not from ReadEntireFile's return value. Read
                // errors and aborts still arrive there through the handler's final call with the
                // error code.
                res = saveErr;
                fs.Close();
                if (res != FS_ERR.F_NO_ERROR)
                {
                    // Any failure, including an abort, deletes the partly written host file.
                    System.IO.File.Delete(newFile);
                }
                fs = null;
            }
            catch (System.IO.FileNotFoundException)
            {
                res = FS_ERR.F_ERR_NOTFOUND;
            }
            catch (System.IO.IOException ex)
            {
                res = GetErrCode(ex);
            }
            catch (Exception)
            {
                res = FS_ERR.F_ERR_UNKNOWN;
            }
            return res;
        }

        //---------------------------------------------------------------------

        private bool writeRunning = false;

        internal FS_ERR ImportFile(int media,string file, string realFile)
        {
            FS_ERR res = FS_ERR.F_ERR_UNKNOWN;
            Thread t = null;
            if (fs != null) return FS_ERR.F_ERR_TASKNOTFOUND;
            try
            {
                writeRunning = true;
                // The host file is opened before the worker starts, so a missing file fails with
                // F_ERR_NOTFOUND before anything is created on the media.
                fs = new System.IO.FileStream(realFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                t = new Thread(
                    delegate()
                    {
                        byte[] buffer = new byte[1024];
                        FSCalls.FFS_ENTER();
                        res = CreateFile(media, file, out FSCalls.FileDescr fd);
                        if (res == FS_ERR.F_NO_ERROR)
                        {
                            int rcount = fs.Read(buffer, 0, 1024);
                            // Copies in 1024-byte chunks, so the cast to short never overflows.
                            // AbortWrite ends the loop and closes the media file with what has
                            // been written so far, and res keeps the last write result.
                            while ((rcount > 0) && (res == FS_ERR.F_NO_ERROR) && writeRunning)
                            {
                                res = WriteToFile(fd, buffer, (short)rcount);
                                rcount = fs.Read(buffer, 0, 1024);
                            }
                            CloseFile(fd);
                        }
                        FSCalls.FFS_EXIT();
                    });
                t.Start();
                t.Join();
                fs.Close();
                fs = null;
            }
            catch (System.IO.FileNotFoundException)
            {
                res = FS_ERR.F_ERR_NOTFOUND;
            }
            catch (System.IO.IOException ex)
            {
                res = GetErrCode(ex);
            }
            catch (Exception)
            {
                res = FS_ERR.F_ERR_UNKNOWN;
            }
            return res;
        }

        //---------------------------------------------------------------------

        internal void AbortWrite()
        {
            writeRunning = false;
        }

        //---------------------------------------------------------------------

        internal FS_ERR QuickFormat(int media)
        {
            // Opens the media before formatting, and only formats if the open succeeds. A failed
            // enter still holds the monitor, which is released here instead of by FFS_EXIT.
            if (!FSCalls.FFS_ENTER())
            {
                FSCalls.curFfsThread = null;
                Monitor.Exit(FSCalls.ffsLock);
                return FS_ERR.F_ERR_UNKNOWN;
            }
            FS_ERR res = FSCalls.fsMediaOpen(media);
            if (res == FS_ERR.F_NO_ERROR)
            {
                res = FSCalls.fsMediaQuickFormat(media);
            }
            FSCalls.FFS_EXIT();
            return res;
        }

        //- MMC ---------------------------------------------------------------

        private void MarkDirty(FsDirectory dir)
        {
            // Marks the whole subtree as needing a reload without removing its entries.
            dir.ContentLoaded = false;
            foreach (FsDirectory sub in dir.SubDirs)
            {
                MarkDirty(sub);
            }
        }

        //---------------------------------------------------------------------

        internal FS_ERR MountSDCard(string image)
        {
            FSCalls.FFS_ENTER();
            // The cached entries stay in place until the next refresh reloads them.
            MarkDirty(rootDirs[(int) SelectMedia.SDCARD]);
            FS_ERR res = FSCalls.ffs_media_insert(image);
            FSCalls.FFS_EXIT();
            Debug.WriteLine("Mount {0}: {1}", image, res);
            return res;
        }

        //---------------------------------------------------------------------

        internal FS_ERR UnmountSDCard()
        {
            FSCalls.FFS_ENTER();
            FS_ERR res = FSCalls.ffs_media_remove();
            FSCalls.FFS_EXIT();
            if (res == FS_ERR.F_NO_ERROR)
            {
                // The cached SD-card tree is emptied only when the removal succeeds.
                ClearDirectory(rootDirs[(int) SelectMedia.SDCARD]);
            }
            return res;
        }

        //- Change -------------------------------------------------------------

        internal FS_ERR RenameFile(FsLib.FsFile oldFile,string newFile)
        {
            FSCalls.FFS_ENTER();
            FS_ERR res = FSCalls.fsFileRename(oldFile.FullName, newFile);
            FSCalls.FFS_EXIT();
            return res;
        }

        //---------------------------------------------------------------------

        internal FS_ERR CreateDir(string dir)
        {
            FSCalls.FFS_ENTER();
            FS_ERR res = FSCalls.fsDirCreate(dir);
            FSCalls.FFS_EXIT();
            return res;
        }

        //---------------------------------------------------------------------

        internal FS_ERR DeleteDir(string dir)
        {
            FSCalls.FFS_ENTER();
            FS_ERR res = FSCalls.fsDirDelete(dir);
            FSCalls.FFS_EXIT();
            return res;
        }

        //---------------------------------------------------------------------

        public delegate void ProgressHandler(string name);

        /// <summary>
        /// Deletes depth first: subdirectories, then files, then the directory itself. The progress
        /// handler receives each path just before it is deleted. Nodes that were never loaded are
        /// reloaded first, and the reload result is ignored. An abort is checked after each
        /// successful delete and returns F_ERR_UNKNOWN, leaving anything not yet deleted in place.
        /// </summary>
        private FS_ERR DeleteDirRec(FsDirectory dir, ProgressHandler prgHandler)
        {
            if (!dir.ContentLoaded)
            {
                RefreshDirectory(dir, false);
            }
            FS_ERR res;
            foreach (FsDirectory sub in dir.SubDirs)
            {
                res = DeleteDirRec(sub,prgHandler);
                if (res != FS_ERR.F_NO_ERROR)
                {
                    return res;
                }
                if (stopDeleteDir) return FS_ERR.F_ERR_UNKNOWN;
            }
            foreach (FsFile file in dir.Files)
            {
                prgHandler(file.FullName);
                res = FSCalls.fsFileDelete(file.FullName);
                if (res != FS_ERR.F_NO_ERROR)
                {
                    return res;
                }
                if (stopDeleteDir) return FS_ERR.F_ERR_UNKNOWN;
            }
            prgHandler(dir.FullName);
            res = FSCalls.fsDirDelete(dir.FullName);
            return res;
        }

        //---------------------------------------------------------------------

        internal FS_ERR DeleteDir(FsDirectory dir,ProgressHandler prgHandler)
        {
            FSCalls.FFS_ENTER();
            // The flag is reset on each call, so an earlier AbortDelete does not cancel this run.
            // The current directory moved by the reloads is not restored.
            stopDeleteDir = false;
            FS_ERR res = DeleteDirRec(dir, prgHandler);
            FSCalls.FFS_EXIT();
            return res;
        }

        private bool stopDeleteDir = true;

        internal void AbortDelete()
        {
            stopDeleteDir = true;
        }
    }
}
