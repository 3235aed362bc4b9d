/* Device firmware stand-in: the accelerometer, whose window registers its callbacks with
 * acc_register and sends its readings and events with acc_incoming. The application opens the
 * sensor at each start (absolute readings, 50 Hz, 8 g) with the event and the shock detection on,
 * prints each reading and event, and closes the sensor when the run ends. */
#include "fw.h"
#include <stddef.h>

typedef int32_t (*acc_open_cb)(uint8_t mode, uint8_t rate, uint8_t res);
typedef void (*acc_close_cb)(void);
typedef int32_t (*acc_event_cb)(int32_t enable, int32_t once, int32_t threshold, int32_t duration, int32_t combined, int32_t axes);
typedef int32_t (*acc_shock_cb)(int32_t enable, int32_t once, int32_t threshold, int32_t duration, int16_t latency, int16_t window, int32_t src);

enum { MODE_ABSOLUTE = 2, RATE_HZ = 50, RES_8G = 8 };
enum { NO_EVENT = 0, ACC_EVENT = 1, SHOCK_EVENT = 2 };

static acc_open_cb acc_open;
static acc_close_cb acc_close;
static acc_event_cb acc_event;
static acc_shock_cb acc_shock;

EXPORT void acc_register(acc_open_cb open, acc_close_cb close, acc_event_cb event, acc_shock_cb shock)
{
    acc_open = open;
    acc_close = close;
    acc_event = event;
    acc_shock = shock;
}

/* x, y, z: the reading, 16 per step of the sensor's resolution. param: for an event the axis
 * mask (X 0x01 within / 0x02 beyond the threshold, Y 0x04/0x08, Z 0x10/0x20), for a shock the
 * axes (X 1, Y 2, Z 4). */
EXPORT void acc_incoming(int32_t x, int32_t y, int32_t z, int32_t events, uint8_t param)
{
    switch (events) {
    case ACC_EVENT: fw_log("Accelerometer event, axes 0x%02X: x %d, y %d, z %d", param, x, y, z); break;
    case SHOCK_EVENT: fw_log("Shock event, axes 0x%X: x %d, y %d, z %d", param, x, y, z); break;
    default: fw_log("Acceleration x %d, y %d, z %d", x, y, z); break;
    }
}

/* Events: each axis beyond 500 mg, not combined, repeated; shocks on every axis. */
static void acc_boot(void)
{
    if (!acc_open) return;
    fw_log("Accelerometer open");
    acc_open(MODE_ABSOLUTE, RATE_HZ, RES_8G);
    acc_event(1, 0, 500, 0, 0, 0x2A);
    acc_shock(1, 0, 1000, 0, 0, 0, 0x3F);
}

static void acc_stop(void)
{
    if (acc_close) acc_close();
}

/* Not named acc: FW_MODULE would make a second acc_register. */
static fw_module accelerometer = { acc_boot, NULL, acc_stop };
FW_MODULE(accelerometer)
