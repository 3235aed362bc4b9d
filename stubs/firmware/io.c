/* Device firmware stand-in: the onboard IO, reached through the callbacks IOCore registers.
 * The application: each digital output follows the digital input of the same index, each analog
 * output follows the analog input of the same index, LEDs 0-3 follow the DIP switches and LED 4
 * blinks once a second while the device runs. */
#include "fw.h"
#include <stddef.h>

/* IO kinds as the program numbers them (IO_TYPES). */
enum { TYPE_DIN = 0x01, TYPE_AIN = 0x02, TYPE_DIP = 0x03, TYPE_DOUT = 0x10, TYPE_AOUT = 0x20, TYPE_LED = 0x30, TYPE_INT = 0x44 };

enum { DIN_COUNT = 5, DOUT_COUNT = 4, AIN_COUNT = 4, AOUT_COUNT = 1, DIP_COUNT = 4, LED_COUNT = 4, ADC_BITS = 10 };

typedef int (*io_write_cb)(uint8_t type, int32_t id, uint8_t value);
typedef int (*io_read_cb)(uint8_t type, int32_t id);
typedef void (*ana_write_cb)(uint8_t type, int32_t id, uint32_t value);
typedef uint32_t (*ana_read_cb)(uint8_t type, int32_t id);

static io_write_cb io_write;
static io_read_cb io_read;
static ana_write_cb ana_write;
static ana_read_cb ana_read;

static int dout[DOUT_COUNT], led[LED_COUNT + 1];
static uint32_t aout[AOUT_COUNT];

EXPORT void ioRegisterCallbacks(io_write_cb w, io_read_cb r, ana_write_cb aw, ana_read_cb ar)
{
    io_write = w;
    io_read = r;
    ana_write = aw;
    ana_read = ar;
}

EXPORT int ioGetCount(uint8_t type)
{
    switch (type) {
    case TYPE_DIN: return DIN_COUNT;
    case TYPE_DOUT: return DOUT_COUNT;
    case TYPE_AIN: return AIN_COUNT;
    case TYPE_AOUT: return AOUT_COUNT;
    case TYPE_DIP: return DIP_COUNT;
    case TYPE_LED: return LED_COUNT;
    default: return 0;
    }
}

EXPORT int ioGetResolution(uint8_t type)
{
    return ADC_BITS;
}

/* Digital input 0 is the ignition. */
EXPORT int ioGetIgnition(void)
{
    return 0;
}

/* For the other parts: an input read and an internal signal written through the program. */
int io_get(uint8_t type, int id)
{
    io_read_cb r = io_read;
    return r ? r(type, id) : 0;
}

void io_set_internal(int id, int value)
{
    io_write_cb w = io_write;
    if (w) w(TYPE_INT, id, (uint8_t)value);
}

static void set_led(int id, int value)
{
    if (led[id] != value && io_write) {
        led[id] = value;
        io_write(TYPE_LED, id, (uint8_t)value);
    }
}

static void io_boot(void)
{
    for (int i = 0; i < DOUT_COUNT; i++) dout[i] = -1;
    for (int i = 0; i <= LED_COUNT; i++) led[i] = -1;
    for (int i = 0; i < AOUT_COUNT; i++) aout[i] = 0xFFFFFFFF;
}

static void io_tick(void)
{
    if (!io_write || !io_read) return;
    for (int i = 0; i < DOUT_COUNT && i < DIN_COUNT; i++) {
        int in = io_read(TYPE_DIN, i);
        if (in != dout[i]) {
            if (dout[i] >= 0) fw_log("Input %d %s, output %d follows", i + 1, in ? "on" : "off", i + 1);
            dout[i] = in;
            io_write(TYPE_DOUT, i, (uint8_t)in);
        }
    }
    for (int i = 0; i < AOUT_COUNT && i < AIN_COUNT && ana_read && ana_write; i++) {
        uint32_t in = ana_read(TYPE_AIN, i);
        if (in != aout[i]) {
            fw_log("Analog input %d = %u, analog output %d follows", i + 1, in, i + 1);
            aout[i] = in;
            ana_write(TYPE_AOUT, i, in);
        }
    }
    for (int i = 0; i < LED_COUNT && i < DIP_COUNT; i++) set_led(i, io_read(TYPE_DIP, i));
    set_led(LED_COUNT, (fw_ms() / 1000) % 2);
}

static void io_stop(void)
{
    for (int i = 0; i <= LED_COUNT; i++) set_led(i, 0);
}

static fw_module io = { io_boot, io_tick, io_stop };
FW_MODULE(io)
