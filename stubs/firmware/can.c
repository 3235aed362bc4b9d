/* Device firmware stand-in: the CAN bus. The application sends each frame it receives back
 * through the program's send handler; the program may refuse it (monitor mode). At boot the
 * internal signal Power1 (262) is written low: the CAN transceiver is powered, so the program
 * lets the user send. */
#include "fw.h"
#include <string.h>

#pragma pack(push, 1)
struct canmsg {
    uint32_t IdType; /* 1 = 29-bit extended ID */
    uint32_t Id;
    uint8_t Dlc;
    uint8_t Data[8];
};
#pragma pack(pop)

typedef int32_t (*can_send_handler)(struct canmsg *message);

void io_set_internal(int id, int value);

enum { CAN_POWER1 = 262, CAN_QUEUE = 64 };

static can_send_handler send_handler;
static struct canmsg queue[CAN_QUEUE];
static int queue_head, queue_count;

EXPORT void canRegisterSend(can_send_handler handler)
{
    send_handler = handler;
}

/* A frame the program puts on the bus: queued until the next turn of the loop. */
EXPORT void canIncomingMessage(struct canmsg *message)
{
    struct canmsg msg = *message;
    if (msg.Dlc > 8) msg.Dlc = 8;
    memset(msg.Data + msg.Dlc, 0, 8 - msg.Dlc);
    fw_lock();
    int full = queue_count == CAN_QUEUE;
    if (!full) queue[(queue_head + queue_count++) % CAN_QUEUE] = msg;
    fw_unlock();
    fw_log("CAN frame received: ID 0x%X%s, %u bytes%s", msg.Id, msg.IdType == 1 ? " (extended)" : "", msg.Dlc,
           full ? ", lost (queue full)" : "");
}

static void can_boot(void)
{
    fw_lock();
    queue_count = 0;
    fw_unlock();
    io_set_internal(CAN_POWER1, 0);
}

static void can_tick(void)
{
    for (;;) {
        struct canmsg msg;
        fw_lock();
        int have = queue_count > 0;
        if (have) {
            msg = queue[queue_head];
            queue_head = (queue_head + 1) % CAN_QUEUE;
            queue_count--;
        }
        fw_unlock();
        can_send_handler send = send_handler;
        if (!have || !send) return;
        int32_t refused = send(&msg);
        fw_log("CAN frame sent: ID 0x%X, %u bytes%s", msg.Id, msg.Dlc, refused ? ", refused" : "");
    }
}

static fw_module can = { can_boot, can_tick, NULL };
FW_MODULE(can)
