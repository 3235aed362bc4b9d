/*
 * Programs images into a flash that native functions emulate. LoadVSX writes a file straight into
 * a fixed region, while LoadRPC opens a container through container.dll, has pdrv_image.dll unpack
 * it into files and a directory, and writes the files and a 32-byte-per-entry directory table into
 * separate regions. Init must bind the native flash functions before any load, save, erase or
 * write, and Clear drops them again. Both loaders erase the target sectors first, write in 64 KiB
 * chunks and report failures as negative codes.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace Simulator.flash
{
    class FlashPrepare
    {
        /// <summary>
        /// One 8 KiB sector at this address holds the directory table that LoadRPC writes; the
        /// largest table, 127 * 32 = 4064 bytes, fits in it.
        /// </summary>
        private const uint pdrvFatAddr   = 0x6000E000;
        private const int  pdrvFatSecCount = 1;
        private const uint pdrvFatSecSize  = 8*1024;

        #region Fuji Flash

        /// <summary>
        /// Delegates to native flash functions looked up by name; each is null until Init runs and
        /// again after Clear, and calling one then throws NullReferenceException.
        /// </summary>
        class FujiFlash
        {
            /// <summary>
            /// Cdecl delegate types for the native functions; file names are passed as ANSI
            /// strings, and callers treat a nonzero erase or write result as failure.
            /// </summary>
            public class DelegateDefines
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate void fujiFlashInit();

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int fujiFlashLoad(
                    [MarshalAs(UnmanagedType.LPStr)]string filename);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate int fujiFlashSave(
                    [MarshalAs(UnmanagedType.LPStr)]string filename);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate byte fujiflashSectorErase(uint sector_add);

                /// <summary>
                /// numwords counts 16-bit words, not bytes; FujiWrite rounds a byte count up, so 5
                /// bytes become 3 words.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
                public delegate byte fujiflashWrite (uint Flash_Add, IntPtr Buffer_Add, int numwords);
            }

            public static DelegateDefines.fujiFlashSave         fujiFlashSave;
            public static DelegateDefines.fujiFlashLoad         fujiFlashLoad;
            public static DelegateDefines.fujiFlashInit         fujiFlashInit;
            public static DelegateDefines.fujiflashWrite        fujiflashWrite;
            public static DelegateDefines.fujiflashSectorErase  fujiflashSectorErase;

            /// <summary>
            /// Each function is resolved from its exported name through Common.FindFunction.
            /// </summary>
            public static void Init()
            {
                fujiFlashSave        = Common.FindFunction<DelegateDefines.fujiFlashSave >("fujiFlashSave");
                fujiFlashLoad        = Common.FindFunction<DelegateDefines.fujiFlashLoad >("fujiFlashLoad");
                fujiFlashInit        = Common.FindFunction<DelegateDefines.fujiFlashInit >("fujiFlashInit");
                fujiflashWrite       = Common.FindFunction<DelegateDefines.fujiflashWrite >("fujiflashWrite");
                fujiflashSectorErase = Common.FindFunction<DelegateDefines.fujiflashSectorErase >("fujiflashSectorErase");
            }

            public static void Clear()
            {
                fujiFlashSave = null;
                fujiFlashLoad = null;
                fujiFlashInit = null;
                fujiflashWrite = null;
                fujiflashSectorErase = null;
            }
        }

        public static void Init()
        {
            FujiFlash.Init();
        }
        public static void Clear()
        {
            FujiFlash.Clear();
        }
        #endregion


        /// <summary>
        /// Loads base_name plus "_f.bin" ("proj" reads "proj_f.bin") and then calls fujiFlashInit
        /// whether or not the load succeeded; returns true only when the native load returned 0.
        /// </summary>
        public static bool LoadFlash(string base_name)
        {
            Console.WriteLine("Load fuji: " + base_name);
            bool handled = FujiFlash.fujiFlashLoad(base_name + "_f.bin") == 0;
            FujiFlash.fujiFlashInit();

            return handled;
        }

        /// <summary>
        /// Uses the same file name that LoadFlash reads; true only when the native save returned 0.
        /// </summary>
        public static bool SaveFlash(string base_name)
        {
            return FujiFlash.fujiFlashSave(base_name + "_f.bin") == 0;
        }


        #region Pdrv

        /// <summary>
        /// Native container and image-building entry points; LoadRPC has cntBuildImage fill an
        /// image_t in memory it allocates, and releases it with cntDestroyImage, then rpcClose,
        /// then frees that memory.
        /// </summary>
        class PdrvDLL
        {
            [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable()]
            public struct file_blob_t
            {
                public UInt32 address;
                public UInt32 size;
                public IntPtr data;
            }

            /// <summary>
            /// Both arrays in image_t have this fixed length; numfiles and numdir give how many
            /// leading entries are used.
            /// </summary>
            public const int PDRV_MAX_FILES = 127;
            public static uint ILLEGAL_CTNID = 0;

            [StructLayout(LayoutKind.Sequential), Serializable()]
            public struct image_t
            {
                public Byte numfiles;
                public Byte numdir;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = PDRV_MAX_FILES)]
                public file_blob_t[] data;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = PDRV_MAX_FILES)]
                public table_t[] directory;
            }

            /// <summary>
            /// The fields take 36 bytes (the name is padded to 16), more than Size, so an entry
            /// marshals at 36 bytes, as the image builder lays it out. BuildDirectory writes each
            /// one as a 32-byte record.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 32 /*sizeof(pdrv_file_hdr_t)*/), Serializable()]
            public struct table_t
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
                public byte[] filename;
                public UInt32 size;
                public Int32 timestamp;
                public UInt32 address;
                public UInt32 magic;
                public UInt32 hash;
            }

            //pdrv_ver
            [DllImport("pdrv_image.dll",
                     SetLastError = true,
                 CharSet = CharSet.Ansi, 
               BestFitMapping = false, 
                     ThrowOnUnmappableChar = true,
            CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 cntPdrvGetVer();

            //cntBuildImage returns [0]=Success [-1]=handle [-2]=failed to open file [-3]=Failed to map file 
            [DllImport("pdrv_image.dll",
                SetLastError = true,
                CharSet = CharSet.Ansi,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int cntBuildImage(uint handle, IntPtr device, IntPtr image, IntPtr map_data, int map_size);


            //destroy workspace
            [DllImport("pdrv_image.dll",
                SetLastError = true,
                CharSet = CharSet.Ansi,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int cntDestroyImage(IntPtr image);

            //container.dll
            [DllImport("container.dll",
                SetLastError = true,
                CharSet = CharSet.Ansi,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int rpcLoad(string filename, out uint pdrvid);

            [DllImport("container.dll",
                SetLastError = true,
                CharSet = CharSet.Ansi,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void rpcClose(uint pdrvid);
        }


        /// <summary>
        /// Erases count sectors spaced sectorSize apart from startAddr, stopping at the first
        /// nonzero result and leaving earlier sectors erased; 0x60190000 with 64 KiB and 19 covers
        /// up to 0x602C0000.
        /// </summary>
        static bool FujiErase(UInt32 startAddr, UInt32 sectorSize, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (FujiFlash.fujiflashSectorErase((uint)(startAddr + i * sectorSize)) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes dataLen bytes in sectorSize chunks to consecutive sectors from startAddr,
        /// stopping after maxLen chunks even if bytes remain; one unmanaged buffer of sectorSize is
        /// reused for every chunk and freed on both exits. 150000 bytes at 64 KiB become writes of
        /// 65536, 65536 and 18928 bytes, that is 32768, 32768 and 9464 words.
        /// </summary>
        static bool FujiWrite(UInt32 startAddr, UInt32 sectorSize, int maxLen, byte[] data, int dataLen)
        {
            int i = 0;
            int left = dataLen;
            IntPtr buffer = Marshal.AllocHGlobal((int)sectorSize);

            while (left > 0 && i < maxLen)
            {
                int cnt = (int)(sectorSize > left? (uint)left : sectorSize);
                int src_pos = (int)(i * sectorSize);
                Marshal.Copy(data, src_pos, buffer, cnt);

                UInt32 flashAddr = (uint)(startAddr + (i * sectorSize));
                if (FujiFlash.fujiflashWrite(flashAddr, buffer, (cnt + 1) / 2) != 0)
                {
                    Marshal.FreeHGlobal(buffer);
                    return false;
                }
                i++;
                left -= cnt;
            }
            Marshal.FreeHGlobal(buffer);
            return true;
        }

        /// <summary>
        /// Lays out each used entry as a 32-byte record, in an order that differs from the
        /// struct's: filename bytes 0-11, timestamp 12-15, size 16-19, address 20-23, hash 24-27,
        /// magic 28-31, each number in the machine's byte order. Returns numdir * 32 as the length
        /// to write; the rest of the 4064-byte table stays zero.
        /// </summary>
        static int BuildDirectory(ref PdrvDLL.image_t image, out byte[] table)
        {
            table = new byte[PdrvDLL.PDRV_MAX_FILES * 32];
            for(int i = 0; i < image.numdir; i++)
            {
                // Addresses below the region base are treated as offsets into it and rebased, so
                // 0x2000 becomes 0x60192000; this changes the entry in the image's directory array
                // too.
                if (image.directory[i].address < 0x60190000)
                {
                    image.directory[i].address += 0x60190000;
                }

                int d = i*32;
                Array.Copy(image.directory[i].filename, 0, table, d+0, 12);
                Array.Copy(BitConverter.GetBytes(image.directory[i].timestamp), 0, table, d + 12, 4);
                Array.Copy(BitConverter.GetBytes(image.directory[i].size), 0, table, d + 16, 4);
                Array.Copy(BitConverter.GetBytes(image.directory[i].address), 0, table, d + 20, 4);
                Array.Copy(BitConverter.GetBytes(image.directory[i].hash), 0, table, d + 24, 4);
                Array.Copy(BitConverter.GetBytes(image.directory[i].magic), 0, table, d + 28, 4);
            }
            return image.numdir * 32;
        }

        /// <summary>
        /// Returns 0 on success or when the container holds no files and no directory, -1 when
        /// rpcLoad returns 1, -5 for its other errors, -4 or -6 when building the image fails, -2
        /// when an erase fails and -3 when a write fails. Every exit after rpcLoad succeeds calls
        /// cntDestroyImage, then rpcClose, then frees the image memory.
        /// </summary>
        public static int LoadRPC(string filename)
        {
            uint containerId;

            int err = PdrvDLL.rpcLoad(filename, out containerId);

            if (err == 1) return -1;
            else if (err != 0) return -5;

            // The native builder fills this block, sized to image_t's marshaled layout with both
            // 127-entry arrays.
            IntPtr imagePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(PdrvDLL.image_t)));
            Console.WriteLine("Image size: {0:X}, addr: {1}", System.Runtime.InteropServices.Marshal.SizeOf(typeof(PdrvDLL.image_t)), imagePtr.ToString("X"));
            err = PdrvDLL.cntBuildImage(containerId, IntPtr.Zero, imagePtr, IntPtr.Zero, 0);

            if (err != 0)
            {
                PdrvDLL.cntDestroyImage(imagePtr);
                PdrvDLL.rpcClose(containerId);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                switch (err)
                {
                    case -2:
                        return -4;  //failed to open
                    case -1:
                        return -4;  //unable to allocate workspace
                    default:
                        return -6;  //failed to process file
                }
            }
            PdrvDLL.image_t image = (PdrvDLL.image_t)System.Runtime.InteropServices.Marshal.PtrToStructure(imagePtr, typeof(PdrvDLL.image_t));

            if (image.numfiles == 0 && 0 == image.numdir)
            {
                PdrvDLL.cntDestroyImage(imagePtr);
                PdrvDLL.rpcClose(containerId);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                return 0;
            }
            byte[] table;
            int tableLen = BuildDirectory(ref image, out table);
            // Erases the 19 sectors of 64 KiB from 0x60190000 that the files go into, then the
            // directory sector, before anything is written.
            if(!FujiErase(0x60190000, 64 * 1024, 19))
            {
                Console.WriteLine("Failed to erase flash");
                PdrvDLL.cntDestroyImage(imagePtr);
                PdrvDLL.rpcClose(containerId);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                return -2;
            }

            if(!FujiErase(pdrvFatAddr, pdrvFatSecSize, pdrvFatSecCount))
            {
                Console.WriteLine("Failed to erase flash2");
                PdrvDLL.cntDestroyImage(imagePtr);
                PdrvDLL.rpcClose(containerId);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                return -2;
            }


            for (int i = 0; i < image.numfiles; i++)
            {
                // 1216 * 1024 equals the 19 erased 64 KiB sectors; the file's offset is subtracted
                // and the result is passed as FujiWrite's maxLen.
                int max_len = (1216 * 1024) - (int)image.data[i].address;
                // The file's bytes are copied into a managed array here, before cntDestroyImage
                // runs, because FujiWrite takes a byte array.
                Byte[] data = new Byte[(long)image.data[i].size];
                System.Runtime.InteropServices.Marshal.Copy(image.data[i].data, data, 0, data.Length);

                if (!FujiWrite(0x60190000 + image.data[i].address, 64 * 1024, max_len, data, data.Length))
                {
                    PdrvDLL.cntDestroyImage(imagePtr);
                    PdrvDLL.rpcClose(containerId);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                    return -3;
                }
            }

            // The directory table, at most 4064 bytes, goes out as a single chunk to the 8 KiB
            // directory sector.
            if (!FujiWrite(pdrvFatAddr, 64 * 1024, 64 * 1024, table, tableLen))
            {
                PdrvDLL.cntDestroyImage(imagePtr);
                PdrvDLL.rpcClose(containerId);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
                return -3;
            }

            PdrvDLL.cntDestroyImage(imagePtr);
            PdrvDLL.rpcClose(containerId);
            Console.WriteLine("RPC loaded");
            System.Runtime.InteropServices.Marshal.FreeHGlobal(imagePtr);
            return 0;
        }
        #endregion

        /// <summary>
        /// Reads the whole file and writes it to a fixed region chosen by nx32. Returns -1 when the
        /// file can't be read, -4 when it is larger than nine 64 KiB sectors (589824 bytes), -2
        /// when an erase fails, -3 when a write fails and 0 on success.
        /// </summary>
        public static int LoadVSX(string filename, bool nx32)
        {

            byte[] data;
            
            try
            {
                data = File.ReadAllBytes(filename);
            }
            catch (Exception)
            {
                return -1;
            }

            uint startAddr;
            int imageSectors;
            uint erasestart;
            int erasesections;

            uint sectorSize = 64 * 1024;
            // In nx32 mode the image goes at 0x601A0000 and the erase starts one sector lower at
            // 0x60190000, so ten sectors cover the sector below the image and its nine; otherwise
            // both start at 0x60120000 with nine sectors.
            if (nx32)
            {
                startAddr = 0x601A0000;
                imageSectors = 9;
                erasestart = 0x60190000;
                erasesections = 10;
            }
            else
            {
                startAddr = 0x60120000;
                imageSectors = 9;
                erasestart = 0x60120000;
                erasesections = 9;
            }

            // A 589825-byte file is rejected here, before anything is erased.
            if ((imageSectors * sectorSize) < data.Length)
            {
                return -4;  //image too big
            }
            if (!FujiErase(erasestart, sectorSize, erasesections))
            {
                Console.WriteLine("Failed to erase flash");
                return -2;
            }

            // Only nx32 mode also clears the directory sector that LoadRPC writes.
            if(nx32)
            {
                if (!FujiErase(pdrvFatAddr, pdrvFatSecSize, pdrvFatSecCount))
                {
                    Console.WriteLine("Failed to erase flash2");
                    return -2;
                }
            }

            if(!FujiWrite(startAddr, sectorSize, imageSectors, data, data.Length))
            {
                Console.WriteLine("Failed to write flash");
                return -3;
            }
            return 0;
        }
    }
}
