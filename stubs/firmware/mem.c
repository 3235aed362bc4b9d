/* Device firmware stand-in: the memory cells the Memory window reads and writes, 4096 32-bit
 * values shared with the device's application, numbered from 0. */
#include "fw.h"

#define MEM_CELLS 4096

static uint32_t cells[MEM_CELLS];

/* len cells from index; 0, or -1 when the range leaves the cells. */
EXPORT int16_t ioReadMem(int16_t index, uint32_t *data, int16_t len)
{
    if (index < 0 || len < 0 || index + len > MEM_CELLS) return -1;
    fw_lock();
    for (int i = 0; i < len; i++) data[i] = cells[index + i];
    fw_unlock();
    return 0;
}

EXPORT int16_t ioWriteMem(int16_t index, const uint32_t *data, int16_t len)
{
    if (index < 0 || len < 0 || index + len > MEM_CELLS) return -1;
    fw_lock();
    for (int i = 0; i < len; i++) cells[index + i] = data[i];
    fw_unlock();
    for (int i = 0; i < len; i++) fw_log("Memory cell %d = %u", index + i, data[i]);
    return 0;
}
