/* Device firmware stand-in: the file system the file system window works on (the ffs_* and fs*
 * calls). Three media: A: the SD card, an image file the user picks (made by ffs_media_create);
 * B: internal and P: project, images in the device's folder (drive_b.img, drive_p.img, made
 * at the first boot). An image is this stand-in's own format, read whole when the medium is
 * mounted and written whole after each change:
 *   "SDIMAGE1", write protection (1 byte), 7 bytes 0, capacity in bytes (8 bytes),
 *   then for each entry: 1 for a directory or 0 for a file (1 byte), the length of its path
 *   (1 byte), its path below the root ("DOCS\A.TXT"), its time (8 bytes, seconds since 1970),
 *   its data length (4 bytes) and data (numbers in the machine's byte order).
 * Names are 8.3 and kept in upper case; a path is at most 60 characters with its drive.
 * The program calls these under the MPK lock (FFS_ENTER); boot, stop and the log take it
 * themselves. Events are logged from the loop, never while the program holds the lock. */
#include "fw.h"
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* Result codes (FS_ERR of the program). */
enum {
    F_NO_ERROR = 0, F_ERR_INVALIDDRIVE = 1, F_ERR_INVALIDDIR = 3, F_ERR_INVALIDNAME = 4,
    F_ERR_NOTFOUND = 5, F_ERR_DUPLICATED = 6, F_ERR_NOMOREENTRY = 7, F_ERR_NOTOPEN = 8,
    F_ERR_LOCKED = 12, F_ERR_ACCESSDENIED = 13, F_ERR_NOTEMPTY = 14, F_ERR_CARDREMOVED = 16,
    F_ERR_WRITE = 20, F_ERR_INVALIDMEDIA = 21, F_ERR_WRITEPROTECT = 23, F_ERR_TOOLONGNAME = 30,
    F_ERR_INVALIDPOS = 34, F_ERR_NOTAVAILABLE = 36
};

#define F_MAXPATH 60
#define MEDIA 3
#define MAX_OPEN 16
#define INTERNAL_SIZE (8u << 20)
#define SECTOR_SIZE 512
#define HEAD_SIZE 24

typedef struct {
    char path[F_MAXPATH + 1];
    int dir;
    int64_t time;
    uint8_t *data;
    uint32_t len, cap;
} entry;

typedef struct {
    int present, open, wp;
    char image[4096];
    uint64_t capacity;
    entry **e;
    int n;
} medium;

typedef struct {
    int used, write;
    medium *md;
    entry *e;
    uint32_t pos;
} open_file;

typedef void (*ready_cb)(void);

static const char letters[MEDIA] = { 'A', 'B', 'P' };
static const char *internal_images[MEDIA] = { NULL, "drive_b.img", "drive_p.img" };
static medium media[MEDIA];
static open_file files[MAX_OPEN];
static int cur_media;
static char cur_dir[F_MAXPATH + 1];
static ready_cb on_ready;

#define LOG_LINES 64
static char log_lines[LOG_LINES][128];
static int log_count, log_dropped;

static void fs_log(const char *fmt, ...) __attribute__((format(printf, 1, 2)));
static void fs_log(const char *fmt, ...)
{
    fw_lock();
    if (log_count < LOG_LINES) {
        va_list ap;
        va_start(ap, fmt);
        vsnprintf(log_lines[log_count++], sizeof log_lines[0], fmt, ap);
        va_end(ap);
    } else log_dropped++;
    fw_unlock();
}

/* 0 when s is an 8.3 name: 1-8 characters, then optionally a dot and 1-3 characters. */
static int check_name(const char *s)
{
    const char *dot = strchr(s, '.');
    size_t base = dot ? (size_t)(dot - s) : strlen(s), ext = dot ? strlen(dot + 1) : 0;
    if (base == 0 || (dot && (ext == 0 || strchr(dot + 1, '.')))) return F_ERR_INVALIDNAME;
    if (base > 8 || ext > 3) return F_ERR_TOOLONGNAME;
    for (; *s; s++)
        if (*s != '.' && !isalnum((unsigned char)*s) && !strchr("!#$%&'()-@^_`{}~", *s)) return F_ERR_INVALIDNAME;
    return F_NO_ERROR;
}

/* The medium and the path below its root (upper case, "" for the root) of a device path:
 * "A:\DIR\FILE.EXT", "\DIR" on the current medium, or relative to the current directory. */
static int resolve(const char *p, medium **md, char *out)
{
    char copy[256], *save, *part;
    int m = cur_media;
    if (!p || strlen(p) >= sizeof copy) return F_ERR_TOOLONGNAME;
    if (p[0] && p[1] == ':') {
        const char *d = memchr(letters, toupper((unsigned char)p[0]), MEDIA);
        if (!d) return F_ERR_INVALIDDRIVE;
        m = d - letters;
        p += 2;
        out[0] = 0;
    } else if (p[0] == '\\') out[0] = 0;
    else strcpy(out, cur_dir);
    strcpy(copy, p);
    for (part = strtok_r(copy, "\\", &save); part; part = strtok_r(NULL, "\\", &save)) {
        if (!strcmp(part, ".")) continue;
        if (!strcmp(part, "..")) {
            char *s = strrchr(out, '\\');
            *(s ? s : out) = 0;
            continue;
        }
        for (char *c = part; *c; c++) *c = toupper((unsigned char)*c);
        int r = check_name(part);
        if (r) return r;
        if (strlen(out) + strlen(part) + 4 > F_MAXPATH) return F_ERR_TOOLONGNAME;
        if (out[0]) strcat(out, "\\");
        strcat(out, part);
    }
    *md = &media[m];
    return F_NO_ERROR;
}

static int absent(medium *md)
{
    return md == &media[0] ? F_ERR_CARDREMOVED : F_ERR_NOTAVAILABLE;
}

/* resolve, for a medium that is there (and may be written when write is set). */
static int use(const char *p, int write, medium **md, char *path)
{
    int r = resolve(p, md, path);
    if (r) return r;
    if (!(*md)->present) return absent(*md);
    return write && (*md)->wp ? F_ERR_WRITEPROTECT : F_NO_ERROR;
}

static medium *get_medium(int m)
{
    return m >= 0 && m < MEDIA ? &media[m] : NULL;
}

static entry *find(medium *md, const char *path)
{
    for (int i = 0; i < md->n; i++)
        if (!strcmp(md->e[i]->path, path)) return md->e[i];
    return NULL;
}

/* Whether path lies directly in the directory dir ("" is the root). */
static int in_dir(const char *path, const char *dir)
{
    size_t n = strlen(dir);
    if (n == 0) return path[0] && !strchr(path, '\\');
    return !strncmp(path, dir, n) && path[n] == '\\' && !strchr(path + n + 1, '\\');
}

static int parent_exists(medium *md, const char *path)
{
    char parent[F_MAXPATH + 1];
    strcpy(parent, path);
    char *s = strrchr(parent, '\\');
    if (!s) return 1;
    *s = 0;
    entry *e = find(md, parent);
    return e && e->dir;
}

static entry *add(medium *md, const char *path, int dir)
{
    entry **e = realloc(md->e, (md->n + 1) * sizeof *e);
    if (!e) return NULL;
    md->e = e;
    entry *n = calloc(1, sizeof *n);
    if (!n) return NULL;
    snprintf(n->path, sizeof n->path, "%s", path);
    n->dir = dir;
    n->time = time(NULL);
    return md->e[md->n++] = n;
}

static int is_open(entry *e)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (files[i].used && files[i].e == e) return 1;
    return 0;
}

static void remove_entry(medium *md, entry *e)
{
    for (int i = 0; i < md->n; i++)
        if (md->e[i] == e) {
            memmove(md->e + i, md->e + i + 1, (md->n - i - 1) * sizeof *md->e);
            md->n--;
            break;
        }
    free(e->data);
    free(e);
}

/* Drops the entries (and the open files) of a medium. */
static void clear(medium *md)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (files[i].md == md) files[i].used = 0;
    while (md->n) remove_entry(md, md->e[md->n - 1]);
    free(md->e);
    md->e = NULL;
    if (md == &media[cur_media]) cur_dir[0] = 0;
}

static void unmount(medium *md)
{
    clear(md);
    md->present = md->open = 0;
}

static uint64_t used_bytes(medium *md)
{
    uint64_t n = 0;
    for (int i = 0; i < md->n; i++) n += md->e[i]->len;
    return n;
}

static int save(medium *md)
{
    char tmp[sizeof md->image + 8];
    snprintf(tmp, sizeof tmp, "%s.tmp", md->image);
    FILE *f = fopen(tmp, "wb");
    if (!f) return F_ERR_WRITE;
    uint8_t head[HEAD_SIZE] = "SDIMAGE1";
    head[8] = (uint8_t)md->wp;
    memcpy(head + 16, &md->capacity, 8);
    int ok = fwrite(head, 1, HEAD_SIZE, f) == HEAD_SIZE;
    for (int i = 0; ok && i < md->n; i++) {
        entry *e = md->e[i];
        uint8_t h[2] = { (uint8_t)e->dir, (uint8_t)strlen(e->path) };
        ok = fwrite(h, 1, 2, f) == 2 && fwrite(e->path, 1, h[1], f) == h[1] && fwrite(&e->time, 8, 1, f) == 1
            && fwrite(&e->len, 4, 1, f) == 1 && (e->len == 0 || fwrite(e->data, 1, e->len, f) == e->len);
    }
    if (fclose(f) != 0 || !ok || rename(tmp, md->image) != 0) {
        remove(tmp);
        return F_ERR_WRITE;
    }
    return F_NO_ERROR;
}

static int read_head(FILE *f, uint8_t *wp, uint64_t *capacity)
{
    uint8_t head[HEAD_SIZE];
    if (fread(head, 1, HEAD_SIZE, f) != HEAD_SIZE || memcmp(head, "SDIMAGE1", 8)) return F_ERR_INVALIDMEDIA;
    *wp = head[8];
    memcpy(capacity, head + 16, 8);
    return F_NO_ERROR;
}

static int mount(medium *md, const char *image)
{
    unmount(md);
    FILE *f = fopen(image, "rb");
    if (!f) return F_ERR_NOTFOUND;
    uint8_t wp, h[2];
    int r = read_head(f, &wp, &md->capacity);
    while (!r && fread(h, 1, 2, f) == 2) {
        entry *e = add(md, "", h[0]);
        if (!e || h[1] > F_MAXPATH || fread(e->path, 1, h[1], f) != h[1] || fread(&e->time, 8, 1, f) != 1
            || fread(&e->len, 4, 1, f) != 1 || !(e->data = malloc(e->len + 1)) || fread(e->data, 1, e->len, f) != e->len)
            r = F_ERR_INVALIDMEDIA;
        else e->cap = e->len;
    }
    fclose(f);
    if (r) {
        unmount(md);
        return r;
    }
    snprintf(md->image, sizeof md->image, "%s", image);
    md->wp = wp;
    md->present = 1;
    return F_NO_ERROR;
}

static int create_image(const char *file, int wp, uint64_t size)
{
    medium blank = { 0 };
    snprintf(blank.image, sizeof blank.image, "%s", file);
    blank.wp = wp;
    blank.capacity = size;
    return save(&blank);
}

static open_file *get_file(uint8_t *fd)
{
    if (!fd || fd[0] == 0 || fd[0] > MAX_OPEN || !files[fd[0] - 1].used) return NULL;
    return &files[fd[0] - 1];
}

static int open_slot(medium *md, entry *e, int write, uint8_t *fd)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (!files[i].used) {
            files[i] = (open_file){ 1, write, md, e, 0 };
            memset(fd, 0, 5);
            fd[0] = (uint8_t)(i + 1);
            return F_NO_ERROR;
        }
    return F_ERR_NOMOREENTRY;
}

/*--- the file system's own calls --------------------------------------------------------------*/

EXPORT int ffs_enter(void) { return F_NO_ERROR; }
EXPORT int ffs_exit(void) { return F_NO_ERROR; }
EXPORT void ffs_init(void) {}

/* The program's callback for "the file system may be used", called at each boot. */
EXPORT void ffs_register(ready_cb ready) { on_ready = ready; }

EXPORT int ffs_media_create(const char *file, int32_t wp, int64_t size)
{
    int r = create_image(file, wp != 0, (uint64_t)size);
    if (!r) fs_log("FS: new SD card image %s", file);
    return r;
}

/* size is the sector size of the image. */
EXPORT int ffs_media_validate(const char *file, int32_t *size, uint8_t *wp)
{
    uint64_t capacity;
    FILE *f = fopen(file, "rb");
    if (!f) return F_ERR_NOTFOUND;
    int r = read_head(f, wp, &capacity);
    fclose(f);
    *size = SECTOR_SIZE;
    return r;
}

EXPORT int ffs_media_getwriteprotect(const char *file, uint8_t *wp)
{
    int32_t size;
    return ffs_media_validate(file, &size, wp);
}

EXPORT int ffs_media_setwriteprotect(const char *file, uint8_t wp)
{
    uint8_t old;
    uint64_t capacity;
    FILE *f = fopen(file, "r+b");
    if (!f) return F_ERR_NOTFOUND;
    int r = read_head(f, &old, &capacity);
    if (!r && (fseek(f, 8, SEEK_SET) != 0 || fputc(wp ? 1 : 0, f) == EOF)) r = F_ERR_WRITE;
    if (fclose(f) != 0 && !r) r = F_ERR_WRITE;
    if (!r && media[0].present && !strcmp(media[0].image, file)) media[0].wp = wp != 0;
    return r;
}

EXPORT int ffs_media_insert(const char *file)
{
    int r = mount(&media[0], file);
    if (r) fs_log("FS: SD card %s could not be mounted (%d)", file, r);
    else fs_log("FS: SD card %s inserted%s", file, media[0].wp ? ", write protected" : "");
    return r;
}

EXPORT int ffs_media_remove(void)
{
    if (media[0].present) fs_log("FS: SD card removed");
    unmount(&media[0]);
    return F_NO_ERROR;
}

EXPORT int ffs_mediainserted(int m)
{
    medium *md = get_medium(m);
    if (!md) return F_ERR_INVALIDDRIVE;
    return md->present ? F_NO_ERROR : absent(md);
}

EXPORT void ffs_mediainfo(int m, uint8_t *type, char *drive, uint32_t *size_lo, uint32_t *size_hi,
                          uint32_t *free_lo, uint32_t *free_hi)
{
    medium *md = get_medium(m);
    uint64_t size = md && md->present ? md->capacity : 0;
    uint64_t free = md && md->present && size > used_bytes(md) ? size - used_bytes(md) : 0;
    *type = md && md->present;
    *drive = md ? letters[m] : '?';
    *size_lo = (uint32_t)size;
    *size_hi = (uint32_t)(size >> 32);
    *free_lo = (uint32_t)free;
    *free_hi = (uint32_t)(free >> 32);
}

/*--- media ------------------------------------------------------------------------------------*/

EXPORT int fsMediaIsInserted(int m)
{
    return ffs_mediainserted(m);
}

EXPORT int fsMediaIsWriteprotect(int m)
{
    medium *md = get_medium(m);
    return md && md->present && md->wp ? F_ERR_WRITEPROTECT : F_NO_ERROR;
}

EXPORT int fsMediaOpen(int m)
{
    medium *md = get_medium(m);
    if (!md) return F_ERR_INVALIDDRIVE;
    if (!md->present) return absent(md);
    md->open = 1;
    return F_NO_ERROR;
}

EXPORT int fsMediaIsOpen(int m)
{
    medium *md = get_medium(m);
    if (!md) return F_ERR_INVALIDDRIVE;
    return md->present && md->open ? F_NO_ERROR : F_ERR_NOTOPEN;
}

/* Deletes every file and directory of the medium. */
EXPORT int fsMediaQuickFormat(int m)
{
    medium *md = get_medium(m);
    if (!md) return F_ERR_INVALIDDRIVE;
    if (!md->present) return absent(md);
    if (md->wp) return F_ERR_WRITEPROTECT;
    clear(md);
    fs_log("FS: %c: formatted", letters[m]);
    return save(md);
}

/*--- directories ------------------------------------------------------------------------------*/

EXPORT int fsDirChange(const char *p)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 0, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (path[0] && !(e && e->dir)) return F_ERR_INVALIDDIR;
    cur_media = md - media;
    strcpy(cur_dir, path);
    return F_NO_ERROR;
}

EXPORT int fsDirCurrent(char *buf)
{
    snprintf(buf, F_MAXPATH + 1, "%c:\\%.57s", letters[cur_media], cur_dir);
    return F_NO_ERROR;
}

EXPORT int fsDirCreate(const char *p)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 1, &md, path);
    if (r) return r;
    if (!path[0] || find(md, path)) return F_ERR_DUPLICATED;
    if (!parent_exists(md, path)) return F_ERR_INVALIDDIR;
    if (!add(md, path, 1)) return F_ERR_NOMOREENTRY;
    fs_log("FS: directory %c:\\%s created", letters[md - media], path);
    return save(md);
}

/* Only an empty directory is deleted. */
EXPORT int fsDirDelete(const char *p)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 1, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (!path[0]) return F_ERR_ACCESSDENIED;
    if (!e || !e->dir) return F_ERR_NOTFOUND;
    for (int i = 0; i < md->n; i++)
        if (in_dir(md->e[i]->path, path)) return F_ERR_NOTEMPTY;
    remove_entry(md, e);
    fs_log("FS: directory %c:\\%s deleted", letters[md - media], path);
    return save(md);
}

static void split_time(int64_t t, int16_t *year, uint8_t *month, uint8_t *day, uint8_t *hour, uint8_t *minute, uint8_t *second)
{
    time_t tt = (time_t)t;
    struct tm tm;
    localtime_r(&tt, &tm);
    *year = (int16_t)(tm.tm_year + 1900);
    *month = (uint8_t)(tm.tm_mon + 1);
    *day = (uint8_t)tm.tm_mday;
    *hour = (uint8_t)tm.tm_hour;
    *minute = (uint8_t)tm.tm_min;
    *second = (uint8_t)(tm.tm_sec > 59 ? 59 : tm.tm_sec);
}

/* Entry number index of the current directory; a directory is named "[NAME]". */
EXPORT int fsDirCatalog(int index, char *name, int16_t *year, uint8_t *month, uint8_t *day, uint8_t *hour,
                        uint8_t *minute, uint8_t *second, int32_t *size)
{
    medium *md = &media[cur_media];
    if (!md->present) return absent(md);
    for (int i = 0; i < md->n; i++) {
        entry *e = md->e[i];
        if (!in_dir(e->path, cur_dir) || index-- > 0) continue;
        const char *s = strrchr(e->path, '\\');
        snprintf(name, F_MAXPATH + 1, e->dir ? "[%s]" : "%s", s ? s + 1 : e->path);
        split_time(e->time, year, month, day, hour, minute, second);
        *size = (int32_t)e->len;
        return F_NO_ERROR;
    }
    return F_ERR_NOTFOUND;
}

/*--- files ------------------------------------------------------------------------------------*/

EXPORT int fsFileGetInfo(const char *p, int16_t *year, uint8_t *month, uint8_t *day, uint8_t *hour,
                         uint8_t *minute, uint8_t *second, int32_t *size)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 0, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (!e) return F_ERR_NOTFOUND;
    split_time(e->time, year, month, day, hour, minute, second);
    *size = (int32_t)e->len;
    return F_NO_ERROR;
}

/* Opens a file for reading; fd is the program's 5-byte descriptor. */
EXPORT int fsFileOpen(const char *p, uint8_t *fd)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 0, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (!e || e->dir) return F_ERR_NOTFOUND;
    return open_slot(md, e, 0, fd);
}

/* Creates a file, or empties one, for writing. */
EXPORT int fsFileCreate(const char *p, uint8_t *fd)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 1, &md, path);
    if (r) return r;
    if (!path[0]) return F_ERR_INVALIDNAME;
    if (!parent_exists(md, path)) return F_ERR_INVALIDDIR;
    entry *e = find(md, path);
    if (e && e->dir) return F_ERR_ACCESSDENIED;
    if (e && is_open(e)) return F_ERR_LOCKED;
    if (e) e->len = 0;
    else if (!(e = add(md, path, 0))) return F_ERR_NOMOREENTRY;
    return open_slot(md, e, 1, fd);
}

/* A written file is saved to its medium when it is closed. */
EXPORT int fsFileClose(uint8_t *fd)
{
    open_file *f = get_file(fd);
    if (!f) return F_ERR_NOTOPEN;
    f->used = 0;
    if (!f->write) return F_NO_ERROR;
    f->e->time = time(NULL);
    fs_log("FS: file %c:\\%s written, %u bytes", letters[f->md - media], f->e->path, f->e->len);
    return save(f->md);
}

/* Reads up to len bytes; fewer at the end of the file, which is no error. */
EXPORT int fsFileRead(uint8_t *fd, int16_t len, uint8_t *buf, int16_t *got)
{
    open_file *f = get_file(fd);
    *got = 0;
    if (!f) return F_ERR_NOTOPEN;
    uint32_t n = f->pos < f->e->len ? f->e->len - f->pos : 0;
    if (len < 0) len = 0;
    if (n > (uint32_t)len) n = (uint32_t)len;
    if (n) memcpy(buf, f->e->data + f->pos, n);
    f->pos += n;
    *got = (int16_t)n;
    return F_NO_ERROR;
}

EXPORT int fsFileWrite(uint8_t *fd, int16_t len, const uint8_t *buf, int16_t *written)
{
    open_file *f = get_file(fd);
    *written = 0;
    if (!f) return F_ERR_NOTOPEN;
    if (!f->write) return F_ERR_ACCESSDENIED;
    if (len <= 0) return F_NO_ERROR;
    entry *e = f->e;
    uint32_t end = f->pos + (uint32_t)len;
    if (end > e->len && used_bytes(f->md) + (end - e->len) > f->md->capacity) return F_ERR_NOMOREENTRY;
    if (end > e->cap) {
        uint32_t cap = e->cap ? e->cap : 1024;
        while (cap < end) cap *= 2;
        uint8_t *data = realloc(e->data, cap);
        if (!data) return F_ERR_NOMOREENTRY;
        e->data = data;
        e->cap = cap;
    }
    memcpy(e->data + f->pos, buf, (size_t)len);
    f->pos = end;
    if (end > e->len) e->len = end;
    *written = len;
    return F_NO_ERROR;
}

EXPORT int fsFileSeek(uint8_t *fd, int32_t offset)
{
    open_file *f = get_file(fd);
    if (!f) return F_ERR_NOTOPEN;
    if (offset < 0 || (uint32_t)offset > f->e->len) return F_ERR_INVALIDPOS;
    f->pos = (uint32_t)offset;
    return F_NO_ERROR;
}

EXPORT int fsFileDelete(const char *p)
{
    medium *md;
    char path[F_MAXPATH + 1];
    int r = use(p, 1, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (!e || e->dir) return F_ERR_NOTFOUND;
    if (is_open(e)) return F_ERR_LOCKED;
    remove_entry(md, e);
    fs_log("FS: file %c:\\%s deleted", letters[md - media], path);
    return save(md);
}

/* new_name is a bare 8.3 name: the file stays in its directory. */
EXPORT int fsFileRename(const char *p, const char *new_name)
{
    medium *md;
    char path[F_MAXPATH + 1], name[F_MAXPATH + 1], target[2 * F_MAXPATH + 2];
    int r = use(p, 1, &md, path);
    if (r) return r;
    entry *e = find(md, path);
    if (!e || e->dir) return F_ERR_NOTFOUND;
    if (strlen(new_name) > 12) return F_ERR_TOOLONGNAME;
    for (int i = 0; (name[i] = toupper((unsigned char)new_name[i])); i++);
    if ((r = check_name(name))) return r;
    const char *s = strrchr(path, '\\');
    snprintf(target, sizeof target, "%.*s%s%s", s ? (int)(s - path) : 0, path, s ? "\\" : "", name);
    if (strlen(target) + 3 > F_MAXPATH) return F_ERR_TOOLONGNAME;
    if (find(md, target)) return F_ERR_DUPLICATED;
    if (is_open(e)) return F_ERR_LOCKED;
    strcpy(e->path, target);
    fs_log("FS: file %c:\\%s renamed to %s", letters[md - media], path, name);
    return save(md);
}

/*--- boot, loop, stop -------------------------------------------------------------------------*/

/* B: and P: are mounted from the device's folder (made there at the first boot); then the
 * program hears that the file system is ready. */
static void fs_boot(void)
{
    fw_lock();
    cur_media = 0;
    cur_dir[0] = 0;
    for (int m = 1; m < MEDIA && fw_device_dir()[0]; m++) {
        const char *image = fw_device_file(internal_images[m]);
        FILE *f = fopen(image, "rb");
        if (f) fclose(f);
        else create_image(image, 0, INTERNAL_SIZE);
        if (mount(&media[m], image)) fs_log("FS: %s could not be mounted", image);
    }
    fw_unlock();
    ready_cb ready = on_ready;
    fw_log("FS: ready");
    if (ready) ready();
}

static void fs_tick(void)
{
    char lines[LOG_LINES][sizeof log_lines[0]];
    fw_lock();
    int n = log_count, dropped = log_dropped;
    memcpy(lines, log_lines, n * sizeof lines[0]);
    log_count = log_dropped = 0;
    fw_unlock();
    for (int i = 0; i < n; i++) fw_log("%s", lines[i]);
    if (dropped) fw_log("FS: %d more events", dropped);
}

static void fs_stop(void)
{
    fs_tick();
    fw_lock();
    for (int m = 0; m < MEDIA; m++) unmount(&media[m]);
    fw_unlock();
}

static fw_module fs = { fs_boot, fs_tick, fs_stop };
FW_MODULE(fs)
