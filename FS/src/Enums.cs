namespace FS
{
    /// <summary>
    /// The media numbers, in the order of the drive list: A: (SD card), B: (internal), P: (project).
    /// </summary>
    internal enum SelectMedia
    {
        SDCARD = 0,
        INTERNAL = 1,
        PROJECT = 2,
    }

    /// <summary>
    /// Indexes of the folder icons in dirIconsList; UNKNOWN is a node without an icon of its own.
    /// </summary>
    internal enum DirIcons
    {
        UNKNOWN = -1,
        OPEN = 0,
        CLOSED = 1,
        ERROR = 2,
    }
}
