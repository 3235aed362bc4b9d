/*
 * Saves a device as device.xml inside a folder named by its nine-digit serial. Save prepares that
 * folder, renaming the old serial's folder when the serial has changed. SaveClone copies another
 * device's folder under the new serial. Failures come back as SaveResult values, and GetError
 * turns them into messages.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Simulator.data
{
    public class Device
    {
        /// <summary>
        /// INVALID_ARG is returned only by SaveClone, when the source and target serials match.
        /// </summary>
        public enum SaveResult { SUCCESS, ERROR, LOCKED, ALREADY_EXISTS, INVALID_ARG}

        public Int16 target;
        public string Name;
        public UInt32 Serial;

        [XmlIgnore]
        public Target trg;

        /// <summary>
        /// Prepares the folder for the current serial. When oldSerial is non-zero and differs, the
        /// old folder is moved to the new name, which is how a rename keeps the device's other
        /// files. With overwrite an existing folder of the new name is deleted first.
        /// </summary>
        private SaveResult CheckFolders(String folder, UInt32 oldSerial, UInt32 newSerial, bool overwrite)
        {
            // D9 pads the serial to nine digits, so serial 1234 gives the folder "000001234".
            String newFolder = Path.Combine(folder, Serial.ToString("D9"));
            try
            {
                if ((oldSerial != 0) && (oldSerial != Serial))
                {

                    String oldFolder = Path.Combine(folder, oldSerial.ToString("D9"));
                    if (Directory.Exists(oldFolder))
                    {
                        if (Directory.Exists(newFolder))
                        {
                            if (!overwrite) return SaveResult.ALREADY_EXISTS;
                            else Directory.Delete(newFolder, true);
                        }
                        Directory.Move(oldFolder, newFolder);
                        return SaveResult.SUCCESS;
                    }
                }

                // When there is no rename and overwrite is set, an existing folder is kept as it
                // is and only device.xml is replaced.
                if (Directory.Exists(newFolder))
                {
                    if (!overwrite) return SaveResult.ALREADY_EXISTS;
                } else Directory.CreateDirectory(newFolder);
                return SaveResult.SUCCESS;
            }
            catch (IOException)
            {
                return SaveResult.ERROR;
            }
            catch (UnauthorizedAccessException)
            {
                return SaveResult.LOCKED;
            }

        }

        /// <summary>
        /// With oldSerial left at 0 no rename is tried. Folder checks run first, so device.xml is
        /// written only after the folder exists.
        /// </summary>
        public SaveResult Save(String folder, bool overwrite, UInt32 oldSerial = 0)
        {
            String deviceFolder = Path.Combine(folder, Serial.ToString("D9"));

            SaveResult chk = CheckFolders(folder, oldSerial, Serial, overwrite);
            if (chk != SaveResult.SUCCESS)
                return chk;

            if (!Common.SaveData<Device>(Path.Combine(deviceFolder, "device.xml"), this))
                return SaveResult.ERROR;
            else
                return SaveResult.SUCCESS;
        }

        public override String ToString()
        {
            return String.Format("{0}\t{1}\t{2}", target, Name, Serial);
        }

        /// <summary>
        /// Copies the three serialized fields and also the trg field, which is not serialized.
        /// </summary>
        public Device Clone()
        {
            return new Device()
            {
                target = this.target,
                Name = this.Name,
                Serial = this.Serial,
                trg = this.trg,
            };
        }

        /// <summary>
        /// A missing lock file counts as unlocked. An existing one counts as locked only if opening
        /// it for read/write throws.
        /// </summary>
        private bool IsLocked(String devFolder)
        {
            try
            {
                String lockFile = Path.Combine(devFolder, "lock");
                if (File.Exists(lockFile))
                {
                    FileStream fs = File.Open(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    fs.Close();
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Only files directly inside oldFolder are copied, not subfolders. Any exception, such as
        /// a name clash in the target, gives false.
        /// </summary>
        private bool CopyFolder(String oldFolder, String newFolder)
        {
            try {
                DirectoryInfo diSource = new DirectoryInfo(oldFolder);
                if (!Directory.Exists(newFolder)) Directory.CreateDirectory(newFolder);
                FileInfo[] files = diSource.GetFiles();
                foreach (FileInfo fi in files)
                {
                    fi.CopyTo(Path.Combine(newFolder, fi.Name));
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        public SaveResult SaveClone(String folder, UInt32 oldSerial)
        {
            if (oldSerial == Serial)
                return SaveResult.INVALID_ARG;

            String oldFolder = Path.Combine(folder, oldSerial.ToString("D9"));
            String newFolder = Path.Combine(folder, Serial.ToString("D9"));
            String deviceFile = Path.Combine(newFolder, "device.xml");

            if (Directory.Exists(newFolder)) return SaveResult.ALREADY_EXISTS;

            if (IsLocked(oldFolder)) return SaveResult.LOCKED;

            if (!CopyFolder(oldFolder, newFolder)) return SaveResult.ERROR;

            // This overwrites the copied device.xml with this device's own data.
            if (!Common.SaveData<Device>(deviceFile, this)) return SaveResult.ERROR;
            
            return SaveResult.SUCCESS;
        }

        /// <summary>
        /// ERROR and INVALID_ARG fall to the default, so action "save" gives "Failed to save
        /// device".
        /// </summary>
        public static String GetError(SaveResult res, String action)
        {
            switch (res)
            {
                case Device.SaveResult.LOCKED:
                    return "Device is locked";
                case Device.SaveResult.ALREADY_EXISTS:
                    return "Device already exists";
                case Device.SaveResult.SUCCESS:
                    return "Success";
                default:
                    return "Failed to " + action + " device";
            }
        }
    }
}
