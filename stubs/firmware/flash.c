/* Device firmware stand-in: the program flash. A byte array saved to and loaded from the file the
 * host names (memory_f.bin in the device's folder); sectors are 8 KiB below 0x60010000 and 64 KiB
 * above. */
#include "fw.h"
#include <stdio.h>
#include <string.h>

uint8_t fw_flash[FLASH_SIZE];

void fw_set_device_dir(const char *flash_file);

static uint32_t sector_size(uint32_t addr)
{
    return addr < FLASH_BASE + 0x10000 ? 0x2000 : 0x10000;
}

/* A missing file leaves the flash erased. */
EXPORT int fujiFlashLoad(const char *file)
{
    fw_set_device_dir(file);
    fw_lock();
    memset(fw_flash, 0xFF, sizeof fw_flash);
    FILE *f = fopen(file, "rb");
    int ret = -1;
    if (f) {
        ret = fread(fw_flash, 1, sizeof fw_flash, f) > 0 ? 0 : -1;
        fclose(f);
    }
    fw_unlock();
    return ret;
}

EXPORT void fujiFlashInit(void)
{
}

EXPORT int fujiFlashSave(const char *file)
{
    FILE *f = fopen(file, "wb");
    if (!f) return -1;
    fw_lock();
    size_t n = fwrite(fw_flash, 1, sizeof fw_flash, f);
    fw_unlock();
    return fclose(f) == 0 && n == sizeof fw_flash ? 0 : -1;
}

EXPORT uint8_t fujiflashSectorErase(uint32_t addr)
{
    uint32_t size = sector_size(addr);
    if (addr < FLASH_BASE || addr % size || addr - FLASH_BASE + size > FLASH_SIZE) return 1;
    fw_lock();
    memset(fw_flash + (addr - FLASH_BASE), 0xFF, size);
    fw_unlock();
    return 0;
}

/* numwords 16-bit words from buf, within one sector. */
EXPORT uint8_t fujiflashWrite(uint32_t addr, const void *buf, int numwords)
{
    uint32_t len = (uint32_t)numwords * 2;
    if (addr < FLASH_BASE || addr - FLASH_BASE + len > FLASH_SIZE) return 1;
    fw_lock();
    memcpy(fw_flash + (addr - FLASH_BASE), buf, len);
    fw_unlock();
    return 0;
}
