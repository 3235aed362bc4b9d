/* Device firmware stand-in: the serial ports 0-4, reached through the callbacks each port's
 * library registers with serSetupCB before a start.
 * The application: at boot the device opens every registered port (115200 8N1, opened by the
 * system); then it announces itself on each open port with a line, sends every byte it receives
 * back on the same port, hands each complete text line it receives to fw_command, and sets RTS
 * to follow CTS and DTR to follow DSR. At the end of a run it closes its ports and forgets the
 * callbacks, which the libraries register again at the next start. */
#include "fw.h"
#include <stdio.h>
#include <string.h>

void fw_command(const char *line);

/* Registers as the program numbers them (PortRegConsts). */
enum { REG_CTS = 10, REG_DCD = 11, REG_DSR = 12, REG_DTR = 13, REG_RTS = 14 };

enum { SER_PORTS = 5, SER_RX = 4096, SER_LINE = 256 };

typedef int32_t (*ser_open_cb)(int8_t id, int32_t baud, int8_t bits, int8_t parity, int8_t stopbits, int8_t rs485, int8_t sys_open);
typedef void (*ser_id_cb)(int8_t id);
typedef void (*ser_write_cb)(int8_t id, const void *data, int16_t size);
typedef void (*ser_write_stuff_cb)(int8_t id, const void *data, int16_t size, uint8_t sof, uint8_t eof, uint8_t stuff);
typedef void (*ser_set_reg_cb)(int8_t id, uint8_t regid, int32_t value);
typedef int32_t (*ser_get_reg_cb)(int8_t id, uint8_t regid);

typedef struct {
    ser_open_cb open;
    ser_id_cb enable;
    ser_id_cb close;
    ser_write_cb write;
    ser_write_stuff_cb write_stuff;
    ser_set_reg_cb set_reg;
    ser_get_reg_cb get_reg;
} ser_callbacks;

static struct ser_port {
    ser_callbacks cb;
    int open, greeted;
    int cts, dsr, dcd;        /* last states read, -1 before the first */
    uint8_t rx[SER_RX];       /* received from the program, not yet handled (under fw_lock) */
    int rx_len;
    char line[SER_LINE];
    int line_len;
} ports[SER_PORTS];

EXPORT void serSetupCB(int8_t id, ser_open_cb open, ser_id_cb enable, ser_id_cb close, ser_write_cb write,
                       ser_write_stuff_cb write_stuff, ser_set_reg_cb set_reg, ser_get_reg_cb get_reg)
{
    if (id < 0 || id >= SER_PORTS) return;
    fw_lock();
    ports[id].cb = (ser_callbacks){ open, enable, close, write, write_stuff, set_reg, get_reg };
    fw_unlock();
}

/* Bytes sent to the device on port id; the loop handles them. */
EXPORT void serSend(int8_t id, const uint8_t *data, int32_t size)
{
    if (id < 0 || id >= SER_PORTS || size <= 0) return;
    fw_lock();
    struct ser_port *p = &ports[id];
    if (size > SER_RX - p->rx_len) size = SER_RX - p->rx_len;
    memcpy(p->rx + p->rx_len, data, size);
    p->rx_len += size;
    fw_unlock();
}

static ser_callbacks callbacks(int id)
{
    fw_lock();
    ser_callbacks cb = ports[id].cb;
    fw_unlock();
    return cb;
}

static void ser_boot(void)
{
    for (int id = 0; id < SER_PORTS; id++) {
        struct ser_port *p = &ports[id];
        fw_lock();
        p->open = p->greeted = 0;
        p->cts = p->dsr = p->dcd = -1;
        p->rx_len = p->line_len = 0;
        fw_unlock();
        ser_callbacks cb = callbacks(id);
        if (!cb.open) continue;
        int32_t ret = cb.open(id, 115200, 8, 0, 1, 0, 1);
        p->open = ret == 0;
        if (p->open) fw_log("Serial port %d opened", id);
        else fw_log("Serial port %d: open failed (%d)", id, ret);
    }
}

/* The modem lines: RTS follows CTS, DTR follows DSR. */
static void ser_lines(int id, struct ser_port *p, ser_callbacks *cb)
{
    if (!cb->get_reg || !cb->set_reg) return;
    int cts = cb->get_reg(id, REG_CTS) != 0, dsr = cb->get_reg(id, REG_DSR) != 0, dcd = cb->get_reg(id, REG_DCD) != 0;
    if (cts == p->cts && dsr == p->dsr && dcd == p->dcd) return;
    if (p->cts >= 0) fw_log("Serial port %d: CTS %d, DSR %d, DCD %d", id, cts, dsr, dcd);
    if (cts != p->cts) cb->set_reg(id, REG_RTS, cts);
    if (dsr != p->dsr) cb->set_reg(id, REG_DTR, dsr);
    p->cts = cts;
    p->dsr = dsr;
    p->dcd = dcd;
}

static void ser_lines_received(int id, struct ser_port *p, const uint8_t *data, int n)
{
    for (int i = 0; i < n; i++) {
        if (data[i] == '\n') {
            if (p->line_len > 0 && p->line[p->line_len - 1] == '\r') p->line_len--;
            p->line[p->line_len] = 0;
            p->line_len = 0;
            fw_log("Serial port %d: line \"%s\"", id, p->line);
            fw_command(p->line);
        } else if (p->line_len < SER_LINE - 1) {
            p->line[p->line_len++] = (char)data[i];
        }
    }
}

static void ser_tick(void)
{
    static uint8_t buf[SER_RX];
    for (int id = 0; id < SER_PORTS; id++) {
        struct ser_port *p = &ports[id];
        if (!p->open) continue;
        ser_callbacks cb = callbacks(id);
        ser_lines(id, p, &cb);
        if (!cb.write) continue;
        if (!p->greeted) {
            char hello[32];
            int len = snprintf(hello, sizeof hello, "Port %d ready\r\n", id);
            cb.write(id, hello, len);
            p->greeted = 1;
        }
        fw_lock();
        int n = p->rx_len;
        memcpy(buf, p->rx, n);
        p->rx_len = 0;
        fw_unlock();
        if (n == 0) continue;
        fw_log("Serial port %d: %d bytes received, sent back", id, n);
        cb.write(id, buf, n);
        ser_lines_received(id, p, buf, n);
    }
}

static void ser_stop(void)
{
    for (int id = 0; id < SER_PORTS; id++) {
        ser_callbacks cb = callbacks(id);
        if (ports[id].open && cb.close) {
            cb.close(id);
            fw_log("Serial port %d closed", id);
        }
        fw_lock();
        ports[id].open = 0;
        memset(&ports[id].cb, 0, sizeof ports[id].cb);
        fw_unlock();
    }
}

static fw_module ser = { ser_boot, ser_tick, ser_stop };
FW_MODULE(ser)
