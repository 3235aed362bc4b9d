/* Device firmware stand-in: the data log. The loop writes a record on each change of a digital
 * input (read with io_get): its tag is the number of the input that changed, its values are the
 * states of the five digital inputs and its time is the local time in seconds since 1980. The
 * records are kept in datalog.bin in the device's folder; when the log is full the oldest record
 * gives way. Each reader (rdptr) has a cursor moved by logFirst/logLast/logPrev/logGotoLinsec.
 * The exports are called under the MPK lock, so they log nothing themselves. */
#include "fw.h"
#include <stdio.h>
#include <time.h>

int io_get(uint8_t type, int id);

#define LOG_VALUES 5
#define LOG_MAX 1000
#define LOG_READERS 4
enum { LOGRC_OK = 0, LOGRC_EOD = 3, LOGRC_NOLOG = -1 };
enum { TYPE_DIN = 0x01 };

typedef struct {
    int8_t tag;
    int32_t linsec;
    int32_t values[LOG_VALUES];
} record;

/* records[(first + i) % LOG_MAX] is the i-th oldest; a cursor is such an i, -1 for none. */
static record records[LOG_MAX];
static int first, count, exists, destroyed;
static int cursor[LOG_READERS];
static int last_in[LOG_VALUES];

static record *at(int i) { return &records[(first + i) % LOG_MAX]; }

static void log_save(void)
{
    if (!fw_device_dir()[0]) return;
    FILE *f = fopen(fw_device_file("datalog.bin"), "wb");
    if (!f) return;
    fwrite(&count, sizeof count, 1, f);
    for (int i = 0; i < count; i++) fwrite(at(i), sizeof(record), 1, f);
    fclose(f);
}

static int valid(uint8_t rdptr)
{
    return exists && rdptr < LOG_READERS;
}

EXPORT int logFirst(uint8_t rdptr)
{
    if (!valid(rdptr)) return LOGRC_NOLOG;
    cursor[rdptr] = count ? 0 : -1;
    return count ? LOGRC_OK : LOGRC_EOD;
}

EXPORT int logLast(uint8_t rdptr)
{
    if (!valid(rdptr)) return LOGRC_NOLOG;
    cursor[rdptr] = count - 1;
    return count ? LOGRC_OK : LOGRC_EOD;
}

/* At the oldest record the cursor stays. */
EXPORT int logPrev(uint8_t rdptr)
{
    if (!valid(rdptr)) return LOGRC_NOLOG;
    if (cursor[rdptr] <= 0) return LOGRC_EOD;
    cursor[rdptr]--;
    return LOGRC_OK;
}

EXPORT int logRead(uint8_t rdptr, int8_t *tag, int32_t *linsec, int32_t *values)
{
    if (!valid(rdptr)) return LOGRC_NOLOG;
    int i = cursor[rdptr];
    if (i < 0 || i >= count) return LOGRC_EOD;
    record *r = at(i);
    *tag = r->tag;
    *linsec = r->linsec;
    for (int v = 0; v < LOG_VALUES; v++) values[v] = r->values[v];
    return LOGRC_OK;
}

/* Back (0): the newest record at or before linsec, else the oldest and LOGRC_EOD. Forward: the
 * oldest record at or after linsec, else the newest and LOGRC_EOD. */
EXPORT int logGotoLinsec(uint8_t rdptr, int8_t direction, int32_t linsec)
{
    if (!valid(rdptr)) return LOGRC_NOLOG;
    if (!count) return LOGRC_EOD;
    if (direction == 0) {
        for (int i = count - 1; i >= 0; i--)
            if (at(i)->linsec <= linsec) return cursor[rdptr] = i, LOGRC_OK;
        cursor[rdptr] = 0;
    } else {
        for (int i = 0; i < count; i++)
            if (at(i)->linsec >= linsec) return cursor[rdptr] = i, LOGRC_OK;
        cursor[rdptr] = count - 1;
    }
    return LOGRC_EOD;
}

EXPORT int logGetValuesPerRecord(void) { return LOG_VALUES; }
EXPORT int logGetNumberOfRecords(void) { return count; }
EXPORT int logGetMaxNumberOfRecords(void) { return exists ? LOG_MAX : 0; }

EXPORT int logClear(void)
{
    if (!exists) return LOGRC_NOLOG;
    fw_lock();
    first = count = 0;
    for (int r = 0; r < LOG_READERS; r++) cursor[r] = -1;
    log_save();
    fw_unlock();
    return LOGRC_OK;
}

/* The log is gone (and its file) until the device starts again and makes a new one. */
EXPORT int logDestroy(void)
{
    if (!exists) return LOGRC_NOLOG;
    fw_lock();
    exists = first = count = 0;
    destroyed = 1;
    if (fw_device_dir()[0]) remove(fw_device_file("datalog.bin"));
    fw_unlock();
    return LOGRC_OK;
}

/* The inputs are read before the log opens, so that the first change after it is recorded. */
static void log_boot(void)
{
    for (int i = 0; i < LOG_VALUES; i++) last_in[i] = io_get(TYPE_DIN, i);
    fw_lock();
    first = count = 0;
    for (int r = 0; r < LOG_READERS; r++) cursor[r] = -1;
    FILE *f = fw_device_dir()[0] ? fopen(fw_device_file("datalog.bin"), "rb") : NULL;
    if (f) {
        if (fread(&count, sizeof count, 1, f) != 1 || count < 0 || count > LOG_MAX) count = 0;
        count = (int)fread(records, sizeof(record), count, f);
        fclose(f);
    }
    exists = 1;
    int n = count;
    fw_unlock();
    fw_log("Data log: %d records", n);
}

static void log_write(int8_t tag, const int32_t *values)
{
    time_t now = time(NULL);
    struct tm local;
    localtime_r(&now, &local);
    fw_lock();
    if (count == LOG_MAX) {
        first = (first + 1) % LOG_MAX;
        count--;
        for (int r = 0; r < LOG_READERS; r++)
            if (cursor[r] > 0) cursor[r]--;
    }
    record *rec = at(count++);
    rec->tag = tag;
    rec->linsec = (int32_t)(now + local.tm_gmtoff - 315532800);
    for (int v = 0; v < LOG_VALUES; v++) rec->values[v] = values[v];
    log_save();
    fw_unlock();
}

static void log_tick(void)
{
    int32_t in[LOG_VALUES];
    if (destroyed) {
        destroyed = 0;
        fw_log("Data log destroyed");
    }
    if (!exists) return;
    for (int i = 0; i < LOG_VALUES; i++) in[i] = io_get(TYPE_DIN, i);
    for (int i = 0; i < LOG_VALUES; i++) {
        if (in[i] == last_in[i]) continue;
        last_in[i] = in[i];
        log_write((int8_t)(i + 1), in);
        fw_log("Data log: input %d %s, %d records", i + 1, in[i] ? "on" : "off", count);
    }
}

static fw_module datalog = { log_boot, log_tick, NULL };
FW_MODULE(datalog)
