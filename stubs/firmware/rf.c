/* Device firmware stand-in: the short range radio. The radio is opened at boot; the application
 * sends each package it receives back to its sender (sender and receiver swapped). A package is
 * [payload length + 2, receiver, sender, payload...]. */
#include "fw.h"
#include <string.h>

typedef int32_t (*rf_send_handler)(const uint8_t *msg, int32_t size);
typedef void (*rf_isr_handler)(void);
typedef void (*rf_open_handler)(uint8_t open, uint8_t type);

enum { RF_MAX = 3 + 255, RF_QUEUE = 16 };

static rf_send_handler send_handler;
static rf_open_handler open_handler;
static struct { uint8_t data[RF_MAX]; int32_t size; } queue[RF_QUEUE];
static int queue_head, queue_count;

EXPORT void rf_register_send(rf_send_handler send, rf_isr_handler isr, rf_open_handler open)
{
    send_handler = send;
    open_handler = open;
}

/* A package the program sends to the device: queued until the next turn of the loop. */
EXPORT void rf_incoming_message(const uint8_t *data, int32_t size)
{
    if (size < 3 || size > RF_MAX) {
        fw_log("RF package of %d bytes ignored", size);
        return;
    }
    fw_lock();
    int full = queue_count == RF_QUEUE;
    if (!full) {
        int i = (queue_head + queue_count++) % RF_QUEUE;
        memcpy(queue[i].data, data, size);
        queue[i].size = size;
    }
    fw_unlock();
    fw_log("RF package received from %u to %u, %d bytes%s", data[2], data[1], size - 3, full ? ", lost (queue full)" : "");
}

static void rf_boot(void)
{
    fw_lock();
    queue_count = 0;
    fw_unlock();
    rf_open_handler open = open_handler;
    if (open) open(1, 0);
    fw_log("RF open");
}

static void rf_tick(void)
{
    for (;;) {
        uint8_t msg[RF_MAX];
        int32_t size = 0;
        fw_lock();
        if (queue_count > 0) {
            size = queue[queue_head].size;
            memcpy(msg, queue[queue_head].data, size);
            queue_head = (queue_head + 1) % RF_QUEUE;
            queue_count--;
        }
        fw_unlock();
        rf_send_handler send = send_handler;
        if (!size || !send) return;
        uint8_t to = msg[1];
        msg[1] = msg[2];
        msg[2] = to;
        send(msg, size);
        fw_log("RF package sent from %u to %u, %d bytes", msg[2], msg[1], size - 3);
    }
}

static fw_module rf = { rf_boot, rf_tick, NULL };
FW_MODULE(rf)
