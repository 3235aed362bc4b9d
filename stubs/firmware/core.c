/* Device firmware stand-in: the run loop, the host's calls (FWCalls, the MPK lock, the debug
 * messages) and the helpers the parts share. See fw.h. */
#define _GNU_SOURCE
#include "fw.h"
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>
#include <unistd.h>

typedef void (*fault_cb)(uint8_t id, uint16_t tid, const char *file, uint16_t lineno, const char *errmsg);
typedef void (*app_name_cb)(const char *name, uint16_t version);
typedef void (*term_cb)(int16_t exit_code);
typedef void (*halt_cb)(void);
typedef void (*print_cb)(const char *msg, int32_t len, int32_t linsec);

static fw_module *modules;
static pthread_mutex_t mpk;
static volatile int running, stop_requested;
static struct timespec loaded;

static fault_cb on_fault;
static app_name_cb on_app_name;
static term_cb on_terminate;
static print_cb on_print;
#define MAX_HALT 8
static halt_cb halt_handlers[MAX_HALT];
static int halt_count;

static uint32_t serial;
static uint16_t link_port;
static char device_dir[4096];

static void __attribute__((constructor)) core_init(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&mpk, &attr);
    clock_gettime(CLOCK_MONOTONIC, &loaded);
}

void fw_register(fw_module *m)
{
    fw_module **p = &modules;
    while (*p) p = &(*p)->next;
    *p = m;
}

void fw_lock(void) { pthread_mutex_lock(&mpk); }
void fw_unlock(void) { pthread_mutex_unlock(&mpk); }
EXPORT void mpkEnter(void) { fw_lock(); }
EXPORT void mpkExit(void) { fw_unlock(); }

int fw_running(void) { return running; }

uint64_t fw_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint64_t)(now.tv_sec - loaded.tv_sec) * 1000 + (now.tv_nsec - loaded.tv_nsec) / 1000000;
}

/* The debug message callback gets local time in seconds since 1980-01-01. */
void fw_log(const char *fmt, ...)
{
    char msg[512];
    va_list ap;
    va_start(ap, fmt);
    int len = vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    if (len >= (int)sizeof msg) len = sizeof msg - 1;
    print_cb cb = on_print;
    if (cb) {
        time_t now = time(NULL);
        struct tm local;
        localtime_r(&now, &local);
        cb(msg, len, (int32_t)(now + local.tm_gmtoff - 315532800));
    }
}

EXPORT void registerGUI(print_cb cb) { on_print = cb; }

/* Set by fujiFlashLoad: the flash file lies in the device's folder. */
void fw_set_device_dir(const char *flash_file)
{
    snprintf(device_dir, sizeof device_dir, "%s", flash_file);
    char *slash = strrchr(device_dir, '/');
    if (slash) *slash = 0;
    else strcpy(device_dir, ".");
}

const char *fw_device_dir(void) { return device_dir; }

const char *fw_device_file(const char *name)
{
    static __thread char path[4096 + 256];
    snprintf(path, sizeof path, "%s/%s", device_dir, name);
    return path;
}

void fw_fault(const char *msg)
{
    fw_log("Fault: %s", msg);
    if (on_fault) on_fault(1, 0, "???", 0, msg);
}

void fw_terminate(int16_t code)
{
    fw_log("Terminate: %d", code);
    if (on_terminate) on_terminate(code);
}

EXPORT void registerCB(fault_cb fault, app_name_cb app_name, term_cb term)
{
    on_fault = fault;
    on_app_name = app_name;
    on_terminate = term;
}

/* Config words: nonzero = the library is used, the bits switch on its optional features. */
EXPORT uint16_t rtcu_uses_library(uint16_t id)
{
    switch (id) {
    case 1: return 0x05;     /* accelerometer: sensor, vibration */
    case 6: return 0x1F;     /* serial ports 0-4 */
    case 9: return 0x0E;     /* GSM: voice, antenna, dual SIM */
    case 10: return 0x06;    /* power: AC supply, 240 V */
    case 0x0b: return 0x0E;  /* IO: S0, DC out 1, DC out 2 */
    case 12: return 0x05;    /* board: temperature, intrusion */
    case 0x0d: return 0x02;  /* file system */
    default: return 1;
    }
}

EXPORT void rtcu_set_serial(uint32_t s)
{
    serial = s;
}

EXPORT void emu_link_port(uint16_t port)
{
    link_port = port;
}

/* Index 17: 2 when the target runs NX32 projects (RPC containers). */
EXPORT int boardGetProfile(int index)
{
#ifdef NX32
    return index == 17 ? 2 : 0;
#else
    return index == 17 ? 1 : 0;
#endif
}

EXPORT void moncInstallHaltHandler(void *desc, halt_cb handler)
{
    fw_lock();
    int i;
    for (i = 0; i < halt_count && halt_handlers[i] != handler; i++);
    if (i == halt_count && halt_count < MAX_HALT) halt_handlers[halt_count++] = handler;
    fw_unlock();
}

void pwr_energy(void);
void pwr_halted(void);

EXPORT void moncCallHaltHandlers(void)
{
    for (int i = 0; i < halt_count; i++) halt_handlers[i]();
    pwr_halted();
}

EXPORT int mpkUnInstall(void)
{
    halt_count = 0;
    return 0;
}

/* The program in flash: a VSX image or, on NX32, an RPC directory table. */
static int program_present(void)
{
#ifdef NX32
    const uint32_t areas[] = { 0x601A0000, 0x6000E000 };
#else
    const uint32_t areas[] = { 0x60120000 };
#endif
    for (unsigned a = 0; a < sizeof areas / sizeof areas[0]; a++)
        for (int i = 0; i < 32; i++)
            if (fw_flash[areas[a] - FLASH_BASE + i] != 0xFF) return 1;
    return 0;
}

/* A line of text the device received: "exit <code>" ends the program with that exit code,
 * "fault <text>" reports a fault, "energy" enters the energy measurement (ENERGY_MEAS). */
void fw_command(const char *line)
{
    if (strncmp(line, "exit ", 5) == 0) fw_terminate((int16_t)atoi(line + 5));
    else if (strncmp(line, "fault ", 6) == 0) fw_fault(line + 6);
    else if (strcmp(line, "energy") == 0) pwr_energy();
}

EXPORT int rtcurt_main(void)
{
    stop_requested = 0;
    running = 1;
    fw_log("Boot, serial %09u", serial);
    for (fw_module *m = modules; m; m = m->next)
        if (m->boot) m->boot();
    if (program_present()) {
        if (on_app_name) on_app_name("Echo", 100);
    } else {
        if (on_app_name) on_app_name(NULL, 0);
        fw_fault("No application in flash");
    }
    while (!stop_requested) {
        for (fw_module *m = modules; m; m = m->next)
            if (m->tick) m->tick();
        usleep(FW_TICK_MS * 1000);
    }
    for (fw_module *m = modules; m; m = m->next)
        if (m->stop) m->stop();
    fw_log("Stopped");
    running = 0;
    return 0;
}

EXPORT int rtcu_stop(void)
{
    stop_requested = 1;
    return 0;
}

/* Voice messages: the files of a project are copied into the device's voice folder. */
static int voice_expected, voice_written;

EXPORT int voice_WriteStart(int count)
{
    voice_expected = count;
    voice_written = 0;
    return 0;
}

EXPORT int voice_WriteAdd(const char *path)
{
    const char *name = strrchr(path, '/');
    name = name ? name + 1 : path;
    char dir[4096 + 8], target[4096 + 264];
    snprintf(dir, sizeof dir, "%s/voice", device_dir);
    mkdir(dir, 0777);
    snprintf(target, sizeof target, "%s/%s", dir, name);
    FILE *in = fopen(path, "rb");
    if (!in) return -1;
    FILE *out = fopen(target, "wb");
    if (!out) {
        fclose(in);
        return -2;
    }
    char buf[4096];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    voice_written++;
    fw_log("Voice message %s", name);
    return 0;
}

EXPORT int voice_WriteEnd(void)
{
    return voice_written == voice_expected ? 0 : -1;
}
