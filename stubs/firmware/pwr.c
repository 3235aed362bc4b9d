/* Device firmware stand-in: power management and battery.
 * At each start the device reports NORMAL_POWER and selects the ignition and a timer as its wake
 * sources. When the ignition input falls while it runs, it suspends (SW_SUSPEND) with those wake
 * sources; a RESET interrupt is answered with HOT_BOOT, the host's stop (SWITCH_SLEEP) with the
 * state SWITCH_SLEEP. The energy measurement (ENERGY_MEAS), entered by a received line "energy",
 * ends when the host calls the halt handlers: NORMAL_POWER follows in the next turn of the loop,
 * since the host holds the MPK lock in that call. The battery takes the supply voltage and level
 * the program sets: the charger is on from 8 V up, and the battery then charges by 1 % every 10 s
 * up to 100 %.
 * Persistent records written by the program (the run-on-battery marker "RUN" is type 1, index
 * 26) are kept as files in the device's folder. */
#include "fw.h"
#include <stdio.h>
#include <string.h>

/* Power states (pm_pwr_event) and interrupt codes (PWR_ISR_TYPES) as the program numbers them. */
enum { HOT_BOOT = 1, SW_SUSPEND = 2, NORMAL_POWER = 4, SWITCH_SLEEP = 5, ENERGY_MEAS = 6 };
#define ISR_RESET 0x80000000u
#define ISR_STOPPED 0x18000000u
/* Wake sources (WakeSources) and the SW_SUSPEND wake bits. */
#define WAKE_IGNITION 0x001u
#define WAKE_TIME 0x100u
#define SUSPEND_TIMER_SEC 0x01u
#define SUSPEND_IGNITION 0x04u
#define SLEEP_SECONDS 60

enum { TYPE_DIN = 0x01, TYPE_INT = 0x44 };
#define INT_POWER_FAIL 4
#define INT_CHARGING 261
#define CHARGE_MS 10000

typedef uint8_t (*pm_notify_cb)(int32_t event, uint32_t parm1, uint32_t parm2);
typedef void (*pm_select_cb)(uint32_t event1, uint32_t event2);
typedef void (*pm_wake_time_cb)(uint32_t seconds);
typedef void (*pm_run_on_battery_cb)(int32_t bat);
typedef void (*bat_charge_cb)(int32_t enabled);
typedef void (*bat_level_cb)(int8_t level);
typedef void (*bat_init_cb)(void);

int io_get(uint8_t type, int id);
void io_set_internal(int id, int value);
int ioGetIgnition(void);

static pm_notify_cb notify;
static pm_select_cb select_events;
static pm_wake_time_cb wake_time;
static pm_run_on_battery_cb run_on_battery;
static bat_charge_cb charge_enabled;
static bat_level_cb battery_level;
static bat_init_cb battery_init;

static uint32_t pending_isr;
static int suspended, ignition, power_fail, charger, charging, halted;
static int8_t level;
static uint16_t supply;
static uint64_t charge_since;

EXPORT void pm_set_notify(pm_notify_cb n, pm_select_cb s, pm_wake_time_cb w, pm_run_on_battery_cb r)
{
    notify = n;
    select_events = s;
    wake_time = w;
    run_on_battery = r;
}

/* Interrupts reach the application in the next turn of the loop; one given while the device is
 * stopped is the reason it wakes. */
EXPORT void pm_set_interrupt(uint32_t isr)
{
    pm_notify_cb n = notify;
    if (isr == ISR_STOPPED) {
        if (n) n(SWITCH_SLEEP, 0, 0);
        return;
    }
    fw_log(fw_running() ? "Power interrupt 0x%08X" : "Wake reason 0x%08X", isr);
    fw_lock();
    if (fw_running()) pending_isr |= isr;
    fw_unlock();
}

EXPORT void pm_break_sleep(void)
{
    fw_log("Sleep broken");
    suspended = 0;
}

EXPORT void bat_registerHandler(bat_charge_cb c, bat_level_cb l, bat_init_cb i)
{
    charge_enabled = c;
    battery_level = l;
    battery_init = i;
}

EXPORT void bat_setBatteryLevel(int8_t l)
{
    if (l != level) fw_log("Battery level %d %%", l);
    level = l;
}

EXPORT void bat_setSupplyVoltage(uint16_t tenths)
{
    if (tenths != supply) fw_log("Supply voltage %u.%u V", tenths / 10, tenths % 10);
    supply = tenths;
}

static const char *record_file(int32_t type, int32_t index)
{
    char name[64];
    snprintf(name, sizeof name, "persistent_%d_%d.bin", type, index);
    return fw_device_file(name);
}

int persist_save(int type, int index, int binary, const void *data, int size);

EXPORT void persistentSaveData(int32_t type, int32_t index, const void *data, int32_t size)
{
    persist_save(type, index, 1, data, size);
    FILE *f = fopen(record_file(type, index), "wb");
    if (!f) return;
    fwrite(data, 1, size, f);
    fclose(f);
    fw_log("Persistent record %d/%d written (%d bytes)", type, index, size);
}

/* Whether the run-on-battery marker is stored. */
EXPORT int32_t pmBatteryOperation(void)
{
    char buf[3] = { 0 };
    FILE *f = fopen(record_file(1, 26), "rb");
    if (!f) return 0;
    size_t n = fread(buf, 1, sizeof buf, f);
    fclose(f);
    return n == 3 && memcmp(buf, "RUN", 3) == 0;
}

void pwr_energy(void)
{
    fw_log("Energy measurement");
    if (notify) notify(ENERGY_MEAS, 0, 0);
}

void pwr_halted(void)
{
    fw_lock();
    halted = 1;
    fw_unlock();
}

static void pwr_boot(void)
{
    fw_lock();
    pending_isr = 0;
    halted = 0;
    fw_unlock();
    suspended = 0;
    charger = charging = power_fail = -1;
    ignition = io_get(TYPE_DIN, ioGetIgnition());
    if (battery_init) battery_init();
    if (run_on_battery) run_on_battery(pmBatteryOperation());
    fw_log("Power on");
    if (notify) notify(NORMAL_POWER, 0, 0);
    if (select_events) select_events(WAKE_IGNITION | WAKE_TIME, 0);
    if (wake_time) wake_time(SLEEP_SECONDS);
}

static void pwr_tick(void)
{
    if (suspended) return;
    fw_lock();
    uint32_t isr = pending_isr;
    int resume = halted;
    pending_isr = 0;
    halted = 0;
    fw_unlock();
    if (resume) {
        fw_log("Halted, running on");
        if (notify) notify(NORMAL_POWER, 0, 0);
    }
    if (isr & ISR_RESET) {
        fw_log("Reset");
        suspended = 1;
        if (notify) notify(HOT_BOOT, 0, 0);
        return;
    }
    int ign = io_get(TYPE_DIN, ioGetIgnition());
    if (ignition && !ign) {
        fw_log("Ignition off, sleeping for %d s or until the ignition is on", SLEEP_SECONDS);
        suspended = 1;
        if (notify) notify(SW_SUSPEND, SUSPEND_IGNITION | SUSPEND_TIMER_SEC, SLEEP_SECONDS);
        return;
    }
    ignition = ign;

    int fail = io_get(TYPE_INT, INT_POWER_FAIL);
    if (fail != power_fail) {
        power_fail = fail;
        fw_log(fail ? "Power fail" : "Power good");
    }
    int on = supply >= 80;
    if (on != charger) {
        charger = on;
        fw_log(on ? "Charger on" : "Charger off");
        if (charge_enabled) charge_enabled(on);
    }
    on = on && level < 100;
    if (on != charging) {
        charging = on;
        charge_since = fw_ms();
        io_set_internal(INT_CHARGING, on);
    }
    if (charging && fw_ms() - charge_since >= CHARGE_MS) {
        charge_since = fw_ms();
        level++;
        if (battery_level) battery_level(level);
    }
}

static fw_module pwr = { pwr_boot, pwr_tick, NULL };
FW_MODULE(pwr)
