/*
 * Read and write access to indexed memory, used by memory tabs.
 */
namespace MemoryIO
{
    interface MIO
    {
        int Read(int index, uint[] data, int len);
        int Write(int index, uint data);
    }
}
