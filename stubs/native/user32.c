/*
 * Stand-in for the Windows desktop part of user32.dll: monitors, the
 * foreground window and the player's window.  No real windows exist;
 * the monitors and the foreground answers come from desktop.txt:
 *
 *   platform <name>                     (read by the C# side, ignored here)
 *   monitor <number> <x> <y> <width> <height> [friendly name]
 *   foreground <v> <v> ...              (1 = this program's window, 0 = another;
 *                                        one value per call, the last repeats)
 *
 * Handles: window 1 is the player's window, window 2 is another program's;
 * monitor i (counted from 0 in file order) has the handle i + 1.
 */
#include "stub.h"

#include <unistd.h>

#define LIB "user32"
#define MAX_MONITORS 16
#define MAX_FOREGROUND 256

typedef struct { int left, top, right, bottom; } RECT;

typedef struct {
    unsigned int cbSize;
    RECT rcMonitor;
    RECT rcWork;
    unsigned int dwFlags;
    char szDevice[32];
} MONITORINFOEXA;

typedef int (*MonitorEnumProc)(void *hmon, void *hdc, RECT *rc, intptr_t data);

typedef struct {
    int number;
    RECT rect;
    char name[128];
} Monitor;

static char gen[64];
static Monitor monitors[MAX_MONITORS];
static int monitor_count;
static int foreground[MAX_FOREGROUND];
static int foreground_count;
static int foreground_index;
static int last_foreground;           /* -1: no call yet since the last reload */
static RECT window;                   /* the player's window */

static void read_desktop(void)
{
    FILE *f = stub_open("desktop.txt");
    char *line = NULL, *s;
    size_t cap = 0;

    monitor_count = 0;
    foreground_count = 0;
    if (!f)
        return;
    while ((s = stub_next_line(f, &line, &cap)) != NULL) {
        if (strncmp(s, "monitor ", 8) == 0 && monitor_count < MAX_MONITORS) {
            Monitor *m = &monitors[monitor_count];
            int x, y, w, h, end = 0;
            if (sscanf(s + 8, "%d %d %d %d %d%n", &m->number, &x, &y, &w, &h, &end) < 5)
                continue;
            m->rect = (RECT){ x, y, x + w, y + h };
            const char *name = s + 8 + end;
            if (*name == ' ')
                name++;
            snprintf(m->name, sizeof m->name, "%s", name);
            monitor_count++;
        } else if (strncmp(s, "foreground ", 11) == 0) {
            char *p = s + 11, *end;
            for (;;) {
                long v = strtol(p, &end, 10);
                if (end == p || foreground_count >= MAX_FOREGROUND)
                    break;
                foreground[foreground_count++] = v != 0;
                p = end;
            }
        }
    }
    free(line);
    fclose(f);
}

static void reset_if_changed(void)
{
    if (!stub_changed(gen, sizeof gen))
        return;
    read_desktop();
    foreground_index = 0;
    last_foreground = -1;
    window = monitor_count > 0 ? monitors[0].rect : (RECT){ 0, 0, 0, 0 };
}

void *GetForegroundWindow(void)
{
    reset_if_changed();
    int v = 1;
    if (foreground_count > 0) {
        v = foreground[foreground_index];
        if (foreground_index < foreground_count - 1)
            foreground_index++;
    }
    if (v != last_foreground)
        stub_log(LIB, v ? "foreground: this program's window"
                        : "foreground: another program's window");
    last_foreground = v;
    return (void *)(intptr_t)(v ? 1 : 2);
}

unsigned int GetWindowThreadProcessId(void *hwnd, int *pid)
{
    reset_if_changed();
    if (pid)
        *pid = (int)getpid() + (hwnd == (void *)1 ? 0 : 1);
    return 1;
}

void *GetActiveWindow(void)
{
    reset_if_changed();
    return (void *)1;
}

int EnumDisplayMonitors(void *hdc, const RECT *clip, MonitorEnumProc proc, intptr_t data)
{
    (void)clip;
    reset_if_changed();
    /* Copy first: the callback may call back into this library. */
    int count = monitor_count;
    RECT rects[MAX_MONITORS];
    for (int i = 0; i < count; i++)
        rects[i] = monitors[i].rect;
    for (int i = 0; i < count && proc; i++) {
        if (!proc((void *)(intptr_t)(i + 1), hdc, &rects[i], data))
            break;
    }
    return 1;
}

int GetMonitorInfoA(void *hmon, MONITORINFOEXA *mi)
{
    reset_if_changed();
    intptr_t i = (intptr_t)hmon - 1;
    if (!mi || i < 0 || i >= monitor_count)
        return 0;
    mi->rcMonitor = monitors[i].rect;
    mi->rcWork = monitors[i].rect;
    mi->dwFlags = i == 0 ? 1 : 0;
    /* A plain MONITORINFO (40 bytes) has no room for the device name. */
    if (mi->cbSize != 40)
        snprintf(mi->szDevice, sizeof mi->szDevice, "\\\\.\\DISPLAY%d", monitors[i].number);
    return 1;
}

int MoveWindow(void *hwnd, int x, int y, int w, int h, int repaint)
{
    (void)hwnd;
    (void)repaint;
    reset_if_changed();
    window = (RECT){ x, y, x + w, y + h };
    stub_log(LIB, "MoveWindow: window at %d,%d size %dx%d", x, y, w, h);
    return 1;
}

int GetWindowRect(void *hwnd, RECT *rc)
{
    (void)hwnd;
    reset_if_changed();
    if (rc)
        *rc = window;
    return 1;
}
