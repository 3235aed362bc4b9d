namespace Persistent
{
    /// <summary>
    /// The kinds of persistent memory; the values are the firmware's numbers.
    /// </summary>
    public enum MemoryType
    {
        FLASH = 0,
        FRAM = 1,
        XFLASH = 2
    }

    public enum PersistentEntryType
    {
        TEXT,
        BINARY
    }

    /// <summary>
    /// Entries of one kind of memory, numbered from 1; uiThread tells that the caller is the UI
    /// thread, which keeps handling messages while it waits.
    /// </summary>
    public interface PersistentAccess
    {
        PersistentEntry[] ReadMemory(bool uiThread, MemoryType type, uint start, uint len);
        bool WriteMemory(bool uiThread, MemoryType type, uint start, uint len, PersistentEntry[] data);
        bool EraseMemory(bool uiThread, MemoryType type, uint start, uint len);
        uint PersistentSize(MemoryType type);
    }
}
