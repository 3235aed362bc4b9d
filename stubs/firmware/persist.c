/* Device firmware stand-in: the persistent memory, numbered entries of up to 255 bytes of three
 * kinds: FLASH (type 0) and XFLASH (type 2), the two flash devices, and FRAM (type 1), kept in the
 * battery-backed SRAM. A slot holds a record as the program writes it: a two-byte marker (CA FE
 * text, FA CE binary), the data's length, then the data; an empty slot has length 0. The program
 * reads and writes the slots of a range through an iterator, under the MPK lock; what the device
 * itself saves (persist_save) it learns through the notify callback. */
#include "fw.h"
#include <errno.h>
#include <stdio.h>
#include <string.h>

enum { FLASH, FRAM, XFLASH, TYPES };
#define REC_SIZE (3 + 255)
#define CONNECTIONS 4

static const char *const names[TYPES] = { "FLASH", "FRAM", "XFLASH" };
static const uint32_t slots[TYPES] = { 192, 128, 1024 };
static uint8_t flash_mem[192][REC_SIZE], fram_mem[128][REC_SIZE], xflash_mem[1024][REC_SIZE];
static uint8_t (*const mem[TYPES])[REC_SIZE] = { flash_mem, fram_mem, xflash_mem };

typedef struct { int open; uint8_t dir, type; uint32_t pos, stop; } iterator;
static iterator iter[CONNECTIONS];
/* Counts the changes of the memory. */
static uint32_t seq;

typedef uint8_t (*notify_cb)(int type, int index, int binary, const void *data, int size);
static notify_cb notify;
/* The slots the device itself changed since the last turn of the loop. */
static uint8_t changed[TYPES][1024];
static int any_changed;

EXPORT void persistentRegisterNotify(notify_cb cb)
{
    notify = cb;
}

EXPORT uint32_t persistentSize(int type)
{
    return type >= 0 && type < TYPES ? slots[type] : 0;
}

/* Device 0 holds FLASH, device 1 XFLASH. */
EXPORT int flashDevices(void)
{
    return 2;
}

/* A missing file is an empty memory. */
static int load(int type, const char *file)
{
    int ret = 0;
    fw_lock();
    memset(mem[type], 0, slots[type] * REC_SIZE);
    FILE *f = fopen(file, "rb");
    if (f) {
        if (fread(mem[type], REC_SIZE, slots[type], f) != slots[type]) ret = -1;
        fclose(f);
    } else if (errno != ENOENT) {
        ret = -1;
    }
    seq++;
    fw_unlock();
    fw_log("Persistent %s loaded from %s", names[type], file);
    return ret;
}

static int save(int type, const char *file)
{
    FILE *f = fopen(file, "wb");
    if (!f) return -1;
    fw_lock();
    size_t n = fwrite(mem[type], REC_SIZE, slots[type], f);
    fw_unlock();
    int ret = fclose(f) == 0 && n == slots[type] ? 0 : -1;
    fw_log("Persistent %s saved to %s", names[type], file);
    return ret;
}

EXPORT int sram_load(const char *file) { return load(FRAM, file); }
EXPORT int sram_save(const char *file) { return save(FRAM, file); }
EXPORT int flashLoad(int dev, const char *file) { return dev == 0 || dev == 1 ? load(dev ? XFLASH : FLASH, file) : -1; }
EXPORT int flashSave(int dev, const char *file) { return dev == 0 || dev == 1 ? save(dev ? XFLASH : FLASH, file) : -1; }

/* The range start..stop (inclusive) for reading (dir 0) or writing (dir 1). The program numbers
 * FLASH and FRAM entries from 0 here and XFLASH entries from 1; its notifications count every
 * kind from 0. */
EXPORT int persistentIteratorStart(int conn, uint32_t start, uint32_t stop, uint8_t dir, uint8_t type)
{
    if (conn < 0 || conn >= CONNECTIONS || type >= TYPES || dir > 1) return 1;
    if (type == XFLASH) {
        if (start == 0) return 1;
        start--;
        stop--;
    }
    if (start > stop || stop >= slots[type]) return 1;
    fw_lock();
    iter[conn] = (iterator){ 1, dir, type, start, stop };
    fw_unlock();
    return 0;
}

EXPORT uint32_t persistentIteratorSeq(int conn)
{
    return seq;
}

/* The next slot of the range, an empty one too; nonzero after the last. */
EXPORT int persistentIteratorRead(int conn, uint8_t *buf, int32_t *size, int32_t maxsize)
{
    if (conn < 0 || conn >= CONNECTIONS || maxsize < 3) return 1;
    int ret = 1;
    fw_lock();
    iterator *it = &iter[conn];
    if (it->open && it->dir == 0 && it->pos <= it->stop) {
        const uint8_t *rec = mem[it->type][it->pos++];
        int len = 3 + rec[2];
        if (len > maxsize) len = maxsize;
        memcpy(buf, rec, len);
        *size = len;
        ret = 0;
    }
    fw_unlock();
    return ret;
}

/* Writes the next slot of the range; nonzero once the range is used up, or for a record shorter
 * than its length byte says. */
EXPORT int persistentIteratorWrite(int conn, const uint8_t *rec, int32_t *written, int32_t reclen)
{
    if (conn < 0 || conn >= CONNECTIONS || reclen < 3 || reclen > REC_SIZE || rec[2] + 3 > reclen) return 1;
    int ret = 1;
    fw_lock();
    iterator *it = &iter[conn];
    if (it->open && it->dir == 1 && it->pos <= it->stop) {
        uint8_t *slot = mem[it->type][it->pos++];
        memset(slot, 0, REC_SIZE);
        memcpy(slot, rec, 3 + rec[2]);
        *written = reclen;
        seq++;
        ret = 0;
    }
    fw_unlock();
    return ret;
}

/* A save of the device itself (pwr.c's persistentSaveData), slot index counted from 0. The
 * program is told at the next turn of the loop, outside the MPK lock its caller may hold. */
int persist_save(int type, int index, int binary, const void *data, int size)
{
    if (type < 0 || type >= TYPES || index < 0 || (uint32_t)index >= slots[type] || size < 0 || size > 255) return -1;
    fw_lock();
    uint8_t *slot = mem[type][index];
    memset(slot, 0, REC_SIZE);
    slot[0] = binary ? 0xFA : 0xCA;
    slot[1] = binary ? 0xCE : 0xFE;
    slot[2] = (uint8_t)size;
    memcpy(slot + 3, data, size);
    changed[type][index] = 1;
    any_changed = 1;
    seq++;
    fw_unlock();
    return 0;
}

static void persist_tick(void)
{
    if (!any_changed) return;
    fw_lock();
    any_changed = 0;
    fw_unlock();
    uint8_t rec[REC_SIZE];
    for (int type = 0; type < TYPES; type++) {
        for (uint32_t i = 0; i < slots[type]; i++) {
            fw_lock();
            int found = changed[type][i];
            changed[type][i] = 0;
            if (found) memcpy(rec, mem[type][i], REC_SIZE);
            fw_unlock();
            if (!found) continue;
            notify_cb cb = notify;
            if (cb) cb(type, (int)i, rec[0] == 0xFA, rec + 3, rec[2]);
            fw_log("Persistent %s entry %u saved by the device", names[type], i);
        }
    }
}

static fw_module persist = { NULL, persist_tick, NULL };
FW_MODULE(persist)
