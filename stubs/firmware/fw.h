/* Stand-in for the device firmware (the native target library named by <lib> in targets.xml).
 * It is a plain device, not a rebuilt one: rtcurt_main boots every part, then runs a small loop
 * until rtcu_stop, and that loop is the "application" the device runs.
 *
 * Each part of the device is one file of this folder that registers a fw_module with
 * FW_MODULE(); core.c holds the run loop, the host's calls, the debug messages and the MPK lock.
 *
 * Threads: the loop runs on the host's thread that called rtcurt_main; the program's UI threads
 * call the exports at any time, bracketed by mpkEnter/mpkExit (fw_lock). A part guards its own
 * data with fw_lock()/fw_unlock(), and never calls back into the program while it holds the lock:
 * the program's callbacks may wait for its UI thread, which may be waiting in mpkEnter. */
#ifndef FW_H
#define FW_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* Milliseconds between two turns of the loop. */
#define FW_TICK_MS 20

typedef struct fw_module {
    void (*boot)(void);   /* at each start of rtcurt_main, before the loop (may be NULL) */
    void (*tick)(void);   /* at each turn of the loop (may be NULL) */
    void (*stop)(void);   /* when the run ends (may be NULL) */
    struct fw_module *next;
} fw_module;

void fw_register(fw_module *m);
#define FW_MODULE(m) static void __attribute__((constructor)) m##_register(void) { fw_register(&m); }

/* The MPK lock (recursive). */
void fw_lock(void);
void fw_unlock(void);

/* Nonzero while rtcurt_main runs. */
int fw_running(void);

/* Milliseconds since the library was loaded. */
uint64_t fw_ms(void);

/* A line of the device's debug messages (registerGUI). */
void fw_log(const char *fmt, ...) __attribute__((format(printf, 1, 2)));

/* The device's folder (taken from the flash file the host loads at each start), and a file in it;
 * the result of fw_device_file stays valid until the next call from the same thread. */
const char *fw_device_dir(void);
const char *fw_device_file(const char *name);

/* The firmware callbacks of registerCB. */
void fw_fault(const char *msg);
void fw_terminate(int16_t code);

/* The flash: base address and size of the byte array. */
#define FLASH_BASE 0x60000000u
#define FLASH_SIZE 0x002C0000u
extern uint8_t fw_flash[FLASH_SIZE];

#endif
