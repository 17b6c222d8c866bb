/*
 * Stand-in for the eye-tracking unit library EvvalixOnlyEye: no unit is
 * driven; PixGetEyeInfo plays back the frames recorded in eye.txt:
 *
 *   start <code>    what PixDeviceStart returns (1..999 = no unit, any
 *                   other code = unit attached); default 0
 *   frame <l2x> <l2y> <r2x> <r2y> <l3x> <l3y> <l3z> <r3x> <r3y> <r3z>
 *         <count> <timestamp> <hour> <min> <sec>      (any number of lines)
 */
#include "stub.h"

#define LIB "EvvalixOnlyEye"

typedef struct {
    unsigned short TwoD_Left_Eye_X1, TwoD_Left_Eye_Y1, TwoD_Right_Eye_X2, TwoD_Right_Eye_Y2;
    int ThreeD_Left_Eye_X1, ThreeD_Left_Eye_Y1, ThreeD_Left_Eye_Z1;
    int ThreeD_Right_Eye_X2, ThreeD_Right_Eye_Y2, ThreeD_Right_Eye_Z2;
    int FrameCNT;
    unsigned int TimeStamp;
    unsigned char Hour, Min, Sec;
} EyeTrackingInfo;

_Static_assert(sizeof(EyeTrackingInfo) == 44, "EyeTrackingInfo must be 44 bytes");

enum { STOPPED, INITIALISED, STARTED, PAUSED };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char gen[64];
static int start_code;
static EyeTrackingInfo *frames;
static int frame_count;
static int frame_index;
static int next_type;                 /* 1 or 2: frame type of the next read */
static int state;

static void read_eye(void)
{
    FILE *f = stub_open("eye.txt");
    char *line = NULL, *s;
    size_t cap = 0;
    int room = 0;

    free(frames);
    frames = NULL;
    frame_count = 0;
    start_code = 0;
    if (!f)
        return;
    while ((s = stub_next_line(f, &line, &cap)) != NULL) {
        if (strncmp(s, "start ", 6) == 0) {
            sscanf(s + 6, "%d", &start_code);
        } else if (strncmp(s, "frame ", 6) == 0) {
            int v[11], hour, min, sec;
            unsigned int ts;
            if (sscanf(s + 6, "%d %d %d %d %d %d %d %d %d %d %d %u %d %d %d",
                       &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7],
                       &v[8], &v[9], &v[10], &ts, &hour, &min, &sec) != 15)
                continue;
            if (frame_count == room) {
                room = room ? room * 2 : 16;
                frames = realloc(frames, room * sizeof *frames);
            }
            frames[frame_count++] = (EyeTrackingInfo){
                (unsigned short)v[0], (unsigned short)v[1], (unsigned short)v[2], (unsigned short)v[3],
                v[4], v[5], v[6], v[7], v[8], v[9], v[10], ts,
                (unsigned char)hour, (unsigned char)min, (unsigned char)sec };
        }
    }
    free(line);
    fclose(f);
}

/* Called with the lock held. */
static void reset_if_changed(void)
{
    if (!stub_changed(gen, sizeof gen))
        return;
    read_eye();
    frame_index = 0;
    next_type = 1;
    state = STOPPED;
}

void PixDeviceInit(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    read_eye();
    frame_index = 0;
    state = INITIALISED;
    stub_log(LIB, "initialised, %d frames recorded", frame_count);
    pthread_mutex_unlock(&lock);
}

int PixDeviceStart(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    int code = start_code;
    if (code <= 0 || code >= 1000) {
        state = STARTED;
        next_type = 1;
        stub_log(LIB, "started, code %d", code);
    } else {
        stub_log(LIB, "no unit attached: code %d", code);
    }
    pthread_mutex_unlock(&lock);
    return code;
}

void PixDevicePause(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    state = PAUSED;
    stub_log(LIB, "paused");
    pthread_mutex_unlock(&lock);
}

void PixDeviceStop(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    state = STOPPED;
    stub_log(LIB, "stopped");
    pthread_mutex_unlock(&lock);
}

int GetDeviceStatus(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    int s = state;
    pthread_mutex_unlock(&lock);
    return s;
}

void StartLogger(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "logger started");
}

void CloseLogger(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "logger closed");
}

int PixGetEyeInfo(EyeTrackingInfo *info)
{
    int type = 0;

    pthread_mutex_lock(&lock);
    reset_if_changed();
    if (state == STARTED && frame_count > 0 && info) {
        *info = frames[frame_index];
        frame_index = (frame_index + 1) % frame_count;
        type = next_type;
        next_type = 3 - next_type;
    }
    pthread_mutex_unlock(&lock);
    return type;
}
