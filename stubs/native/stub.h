/*
 * Shared helpers for the native stand-ins in this folder.
 *
 * The stand-ins replace native libraries that the C# SDK loads through
 * DllImport, so the SDK can run on Linux without the real hardware.
 * They read small text files from a data folder and log what they are
 * asked to do.  Everything here is static so each library gets its own copy.
 *
 * Environment:
 *   OBBETIA_STUB_DATA     chosen data folder
 *   OBBETIA_STUB_DEFAULT  default data folder (used when a file is missing)
 *   OBBETIA_STUB_GEN      changed by the host whenever new data is loaded
 *   OBBETIA_STUB_LOG      optional file that every log line is appended to
 *
 * Data files: one "key values" entry a line; lines starting with '#'
 * and blank lines are skipped.
 */
#ifndef STUB_H
#define STUB_H

#define _POSIX_C_SOURCE 200809L

#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static pthread_mutex_t stub_log_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t stub_gen_lock = PTHREAD_MUTEX_INITIALIZER;

/* Open "$OBBETIA_STUB_DATA/name", else "$OBBETIA_STUB_DEFAULT/name", else NULL. */
static inline FILE *stub_open(const char *name)
{
    const char *vars[2] = { "OBBETIA_STUB_DATA", "OBBETIA_STUB_DEFAULT" };
    char path[4096];
    for (int i = 0; i < 2; i++) {
        const char *dir = getenv(vars[i]);
        if (!dir || !*dir)
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, name);
        FILE *f = fopen(path, "r");
        if (f)
            return f;
    }
    return NULL;
}

/*
 * Return 1 (and remember the new value) when OBBETIA_STUB_GEN differs from
 * the value seen last time; the first call always returns 1.  The cache
 * holds "=" + value, so an empty (never used) cache never matches.
 */
static inline int stub_changed(char *cache, size_t n)
{
    const char *gen = getenv("OBBETIA_STUB_GEN");
    char now[256];
    int changed;

    snprintf(now, sizeof now, "=%s", gen ? gen : "");
    pthread_mutex_lock(&stub_gen_lock);
    changed = n == 0 || cache[0] == '\0' || strncmp(cache, now, n - 1) != 0;
    if (changed && n > 0) {
        size_t len = strlen(now) < n - 1 ? strlen(now) : n - 1;
        memcpy(cache, now, len);
        cache[len] = '\0';
    }
    pthread_mutex_unlock(&stub_gen_lock);
    return changed;
}

/* Print "[lib] message" to stdout and, if OBBETIA_STUB_LOG is set, append it there. */
static inline void stub_log(const char *lib, const char *fmt, ...)
{
    char msg[2048];
    va_list ap;

    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);

    pthread_mutex_lock(&stub_log_lock);
    printf("[%s] %s\n", lib, msg);
    fflush(stdout);
    const char *logfile = getenv("OBBETIA_STUB_LOG");
    if (logfile && *logfile) {
        FILE *f = fopen(logfile, "a");
        if (f) {
            fprintf(f, "[%s] %s\n", lib, msg);
            fclose(f);
        }
    }
    pthread_mutex_unlock(&stub_log_lock);
}

/* Map "/storage/emulated/0/rest" to "$OBBETIA_STUB_DATA/sdcard/rest"; other paths are returned unchanged. */
static inline const char *stub_map(const char *path, char *buf, size_t n)
{
    static const char prefix[] = "/storage/emulated/0/";
    const char *dir = getenv("OBBETIA_STUB_DATA");

    if (!path || !dir || strncmp(path, prefix, sizeof prefix - 1) != 0)
        return path;
    snprintf(buf, n, "%s/sdcard/%s", dir, path + sizeof prefix - 1);
    return buf;
}

/*
 * Read the next data line of f into *line (growing it as needed, free it
 * when done).  Returns the line without its end-of-line characters and
 * leading blanks, skipping blank and '#' lines; NULL at end of file.
 */
static inline char *stub_next_line(FILE *f, char **line, size_t *cap)
{
    while (getline(line, cap, f) >= 0) {
        char *s = *line;
        s[strcspn(s, "\r\n")] = '\0';
        while (*s == ' ' || *s == '\t')
            s++;
        if (*s != '\0' && *s != '#')
            return s;
    }
    return NULL;
}

#endif
