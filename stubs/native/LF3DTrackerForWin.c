/*
 * Stand-in for the face tracker LF3DTrackerForWin: no camera is used; a
 * thread plays back the face positions recorded in face.txt to the
 * receiver the SDK registered:
 *
 *   interval <ms>                              time between samples (default 33)
 *   <x> <y> <z> <z_l> <z_r> <enable> [repeat]  metres; repeat = times sent (default 1)
 *
 * After the last sample the last one is sent again every interval until
 * the tracker is closed.
 */
#include "stub.h"

#include <time.h>

#define LIB "LF3DTrackerForWin"

typedef void (*Receiver)(float x, float y, float z, unsigned short z_l, unsigned short z_r, int enable);

typedef struct {
    float x, y, z;
    unsigned short z_l, z_r;
    int enable;
    int repeat;
} Sample;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;   /* guards receiver and running */
static char gen[64];
static Receiver receiver;
static pthread_t thread;
static int thread_exists;     /* only touched by the exported functions */
static int running;           /* cleared to ask the thread to stop */
static Sample *samples;       /* owned by the thread while it exists */
static int sample_count;
static int interval_ms;

static void read_face(void)
{
    FILE *f = stub_open("face.txt");
    char *line = NULL, *s;
    size_t cap = 0;
    int room = 0;

    free(samples);
    samples = NULL;
    sample_count = 0;
    interval_ms = 33;
    if (!f)
        return;
    while ((s = stub_next_line(f, &line, &cap)) != NULL) {
        if (strncmp(s, "interval ", 9) == 0) {
            sscanf(s + 9, "%d", &interval_ms);
            continue;
        }
        Sample v = { 0 };
        int zl, zr;
        v.repeat = 1;
        if (sscanf(s, "%f %f %f %d %d %d %d", &v.x, &v.y, &v.z, &zl, &zr, &v.enable, &v.repeat) < 6)
            continue;
        v.z_l = (unsigned short)zl;
        v.z_r = (unsigned short)zr;
        if (sample_count == room) {
            room = room ? room * 2 : 16;
            samples = realloc(samples, room * sizeof *samples);
        }
        samples[sample_count++] = v;
    }
    free(line);
    fclose(f);
    if (interval_ms < 1)
        interval_ms = 1;
}

static int still_running(void)
{
    pthread_mutex_lock(&lock);
    int r = running;
    pthread_mutex_unlock(&lock);
    return r;
}

/* Sleep ms milliseconds in short naps; returns 0 as soon as a stop is asked for. */
static int nap(int ms)
{
    while (ms > 0) {
        int step = ms < 10 ? ms : 10;
        struct timespec ts = { 0, step * 1000000L };
        nanosleep(&ts, NULL);
        ms -= step;
        if (!still_running())
            return 0;
    }
    return still_running();
}

static void send_sample(const Sample *v)
{
    pthread_mutex_lock(&lock);
    if (receiver)
        receiver(v->x, v->y, v->z, v->z_l, v->z_r, v->enable);
    pthread_mutex_unlock(&lock);
}

static void *play(void *arg)
{
    (void)arg;
    for (int i = 0; i < sample_count; i++) {
        for (int k = 0; k < samples[i].repeat; k++) {
            if (!still_running())
                return NULL;
            send_sample(&samples[i]);
            if (!nap(interval_ms))
                return NULL;
        }
    }
    while (sample_count > 0 && still_running()) {
        send_sample(&samples[sample_count - 1]);
        if (!nap(interval_ms))
            break;
    }
    /* No samples: just wait to be closed. */
    while (still_running())
        nap(interval_ms);
    return NULL;
}

static int stop_thread(void)
{
    if (!thread_exists)
        return 0;
    pthread_mutex_lock(&lock);
    running = 0;
    pthread_mutex_unlock(&lock);
    pthread_join(thread, NULL);
    thread_exists = 0;
    return 1;
}

static void reset_if_changed(void)
{
    if (stub_changed(gen, sizeof gen) && stop_thread())
        stub_log(LIB, "closed (new data loaded)");
}

void setReceiver(Receiver r)
{
    reset_if_changed();
    pthread_mutex_lock(&lock);
    receiver = r;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, r ? "receiver set" : "receiver cleared");
}

void openEyeTracker(int port)
{
    reset_if_changed();
    stop_thread();
    read_face();
    pthread_mutex_lock(&lock);
    running = 1;
    pthread_mutex_unlock(&lock);
    thread_exists = pthread_create(&thread, NULL, play, NULL) == 0;
    stub_log(LIB, "open, port %d%s", port, port == 5555 ? " (external tracker)" : "");
}

void closeEyeTracker(void)
{
    reset_if_changed();
    stop_thread();
    stub_log(LIB, "closed");
}
