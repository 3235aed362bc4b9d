/* Stand-in for the image builder (pdrv_image.dll) that lays out the files of an RPC container
 * (opened by the container stand-in) for FlashPrepare: each file gets an address in the
 * 1216 KiB file area (an offset from its start, 4-byte aligned) and a directory entry. The data
 * stays in the container until rpcClose. Mapped from pdrv_image.dll by a <dllmap> in
 * Simulator.exe.config. */
#include "../container/container.h"
#include <string.h>

#define AREA_SIZE (1216 * 1024)
#define FILE_MAGIC 0x454C4946u   /* "FILE" */

/* The layout FlashPrepare marshals (a directory entry is 36 bytes). */
typedef struct __attribute__((packed)) {
    uint32_t address;
    uint32_t size;
    const void *data;
} file_blob_t;

typedef struct {
    uint8_t filename[13];
    uint32_t size;
    int32_t timestamp;
    uint32_t address;
    uint32_t magic;
    uint32_t hash;
} table_t;

typedef struct {
    uint8_t numfiles;
    uint8_t numdir;
    file_blob_t data[RPC_MAX_FILES];
    table_t directory[RPC_MAX_FILES];
} image_t;

/* FNV-1a of the file's bytes. */
static uint32_t hash(const uint8_t *p, uint32_t n)
{
    uint32_t h = 2166136261u;
    while (n--) h = (h ^ *p++) * 16777619u;
    return h;
}

/* 0 = built; -1 = unknown handle, or the files do not fit the file area. */
EXPORT int cntBuildImage(uint32_t handle, void *device, image_t *image, void *map_data, int map_size)
{
    memset(image, 0, sizeof *image);
    const rpc_container *c = rpcFile(handle);
    if (!c) return -1;
    uint32_t address = 0;
    for (int i = 0; i < c->count; i++) {
        const rpc_file *f = &c->files[i];
        if (f->size > AREA_SIZE - address) {
            memset(image, 0, sizeof *image);
            return -1;
        }
        image->data[i] = (file_blob_t){ address, f->size, f->data };
        table_t *d = &image->directory[i];
        memcpy(d->filename, f->name, sizeof d->filename);
        d->size = f->size;
        d->timestamp = c->timestamp;
        d->address = address;
        d->magic = FILE_MAGIC;
        d->hash = hash(f->data, f->size);
        address = (address + f->size + 3) & ~3u;
    }
    image->numfiles = image->numdir = (uint8_t)c->count;
    return 0;
}

EXPORT int cntDestroyImage(image_t *image)
{
    memset(image, 0, sizeof *image);
    return 0;
}
