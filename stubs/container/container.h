/* The RPC containers opened by the container stand-in, as the pdrv_image stand-in reads them. */
#ifndef CONTAINER_H
#define CONTAINER_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))
#define RPC_MAX_FILES 127

typedef struct {
    char name[13];
    uint32_t size;
    uint8_t *data;
} rpc_file;

typedef struct {
    int count;
    int32_t timestamp;   /* modification time of the container file */
    rpc_file files[RPC_MAX_FILES];
} rpc_container;

/* The container of a handle from rpcLoad; NULL for an unknown handle. */
EXPORT const rpc_container *rpcFile(uint32_t id);

#endif
