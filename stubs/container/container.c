/* Stand-in for the container library (container.dll) that opens the RPC file of an NX32
 * project for FlashPrepare. The file format is this stand-in's own: a first line "RPC1", then
 * for each file a line "<name> <size>" (a name of up to 12 characters, no spaces) followed by
 * its <size> bytes. Mapped from container.dll by a <dllmap> in Simulator.exe.config. */
#include "container.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_OPEN 8

/* Handle n is opened[n - 1]; 0 is no container. */
static rpc_container *opened[MAX_OPEN];

static void release(rpc_container *c)
{
    for (int i = 0; i < c->count; i++) free(c->files[i].data);
    free(c);
}

/* 0 = opened, 1 = the file cannot be opened, 2 = not a valid container. */
EXPORT int rpcLoad(const char *filename, uint32_t *pdrvid)
{
    *pdrvid = 0;
    FILE *f = fopen(filename, "rb");
    if (!f) return 1;
    rpc_container *c = calloc(1, sizeof *c);
    struct stat st;
    fstat(fileno(f), &st);
    c->timestamp = (int32_t)st.st_mtime;
    char line[8], name[64];
    unsigned long size;
    int n = 0, ok = fgets(line, sizeof line, f) && strcmp(line, "RPC1\n") == 0;
    while (ok && (n = fscanf(f, "%63s %lu", name, &size)) == 2) {
        ok = strlen(name) <= 12 && c->count < RPC_MAX_FILES && fgetc(f) == '\n';
        if (!ok) break;
        rpc_file *file = &c->files[c->count++];
        strcpy(file->name, name);
        file->size = (uint32_t)size;
        file->data = malloc(size ? size : 1);
        ok = fread(file->data, 1, size, f) == size;
    }
    ok = ok && n == EOF;
    fclose(f);
    int slot;
    for (slot = 0; ok && slot < MAX_OPEN && opened[slot]; slot++);
    if (!ok || slot == MAX_OPEN) {
        release(c);
        return 2;
    }
    opened[slot] = c;
    *pdrvid = slot + 1;
    return 0;
}

EXPORT void rpcClose(uint32_t pdrvid)
{
    if (pdrvid == 0 || pdrvid > MAX_OPEN || !opened[pdrvid - 1]) return;
    release(opened[pdrvid - 1]);
    opened[pdrvid - 1] = NULL;
}

EXPORT const rpc_container *rpcFile(uint32_t id)
{
    return id == 0 || id > MAX_OPEN ? NULL : opened[id - 1];
}
