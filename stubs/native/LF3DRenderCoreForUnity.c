/*
 * Stand-in for the light-field renderer LF3DRenderCoreForUnity: it keeps
 * and logs what the SDK hands it, reads a plain-text device config, refuses
 * every licence check and draws nothing.
 *
 * Device config (this stand-in's own format, one "key values" a line):
 *   signX <float>
 *   signY <float>
 *   parallax <float>
 *   lens <porttype> <portname> <baudrate>
 */
#include "stub.h"

#define LIB "LF3DRenderCoreForUnity"

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char gen[64];

/* Everything the renderer keeps; zeroed on reload. */
static struct {
    int device_type;
    void *texture;
    int tex_w, tex_h, color_format;
    void *comp_texture;
    int comp_w, comp_h, defect_type;
    int format_h, format_v;
    float depth, d3;
    float sign_x, sign_y, parallax;
    float eye_x, eye_y, eye_z, eye_zl, eye_zr;
    int eye_enabled;
    long frames;
} st;

/* Called with the lock held. */
static void reset_if_changed(void)
{
    if (stub_changed(gen, sizeof gen))
        memset(&st, 0, sizeof st);
}

static unsigned long long handle(void *p)
{
    return (unsigned long long)(uintptr_t)p;
}

int Version(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    return 100;
}

void CheckLicenseFromFile(const char *path)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "licence check from file %s: refused (the stand-in renderer holds no licence)",
             path ? path : "(null)");
}

void CheckLicenseFromBuffer(const unsigned char *buf, int len)
{
    (void)buf;
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "licence check from buffer of %d bytes: refused (the stand-in renderer holds no licence)", len);
}

void InitGraphic(int deviceType)
{
    static const char *names[] = { "default", "650C", "156C" };
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.device_type = deviceType;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "InitGraphic: device type %d (%s)", deviceType,
             deviceType >= 0 && deviceType <= 2 ? names[deviceType] : "unknown");
}

void Release(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "released");
}

void SetTextureFromUnity(void *tex, int w, int h, int colorFormat)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.texture = tex;
    st.tex_w = w;
    st.tex_h = h;
    st.color_format = colorFormat;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "SetTextureFromUnity: texture %llu, %dx%d, colour format %d", handle(tex), w, h, colorFormat);
}

void SetCompTexFromUnity(void *tex, int w, int h, int defectType)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.comp_texture = tex;
    st.comp_w = w;
    st.comp_h = h;
    st.defect_type = defectType;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "SetCompTexFromUnity: texture %llu, %dx%d, defect type %d", handle(tex), w, h, defectType);
}

void SetFormat(int h, int v)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.format_h = h;
    st.format_v = v;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "SetFormat: h=%d v=%d", h, v);
}

void SetDepth(float fDpt, float dD3)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.depth = fDpt;
    st.d3 = dD3;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "SetDepth: fDpt=%g dD3=%g", fDpt, dD3);
}

float SetDeviceConfigFilePath(const char *path, int viewpointOffset, int colorInversion)
{
    char buf[4096];
    const char *real = stub_map(path, buf, sizeof buf);
    FILE *f = real ? fopen(real, "r") : NULL;
    float sx = 1, sy = 1, par = 0;

    if (!f) {
        pthread_mutex_lock(&lock);
        reset_if_changed();
        pthread_mutex_unlock(&lock);
        stub_log(LIB, "device config %s not found", path ? path : "(null)");
        return -1;
    }

    char *line = NULL, *s;
    size_t cap = 0;
    while ((s = stub_next_line(f, &line, &cap)) != NULL) {
        if (strncmp(s, "signX ", 6) == 0)
            sscanf(s + 6, "%f", &sx);
        else if (strncmp(s, "signY ", 6) == 0)
            sscanf(s + 6, "%f", &sy);
        else if (strncmp(s, "parallax ", 9) == 0)
            sscanf(s + 9, "%f", &par);
    }
    free(line);
    fclose(f);

    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.sign_x = sx;
    st.sign_y = sy;
    st.parallax = par;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "device config %s (read from %s): signX=%g signY=%g parallax=%g, viewpoint offset %d, colour inversion %d",
             path, real, sx, sy, par, viewpointOffset, colorInversion);
    return 0;
}

float UpdateEyeInfo(float x, float y, float z, int enabled, float z_l, float z_r)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    st.eye_x = x;
    st.eye_y = y;
    st.eye_z = z;
    st.eye_enabled = enabled;
    st.eye_zl = z_l;
    st.eye_zr = z_r;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "UpdateEyeInfo: x=%g y=%g z=%g enabled=%d z_l=%g z_r=%g", x, y, z, enabled, z_l, z_r);
    return 0;
}

float GetSignX(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    float v = st.sign_x;
    pthread_mutex_unlock(&lock);
    return v;
}

float GetSignY(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    float v = st.sign_y;
    pthread_mutex_unlock(&lock);
    return v;
}

float GetParallax(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    float v = st.parallax;
    pthread_mutex_unlock(&lock);
    return v;
}

/* Called by Unity's render thread through GetRenderEventFunc. */
static void OnRenderEvent(int eventId)
{
    pthread_mutex_lock(&lock);
    long n = ++st.frames;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "render event %d, frame %ld: unlicensed, nothing drawn", eventId, n);
}

void *GetRenderEventFunc(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    return (void *)OnRenderEvent;
}

void GetLensInfo(const char *configFile, unsigned char *portType, unsigned char *portName, int *baudRate)
{
    char buf[4096], type[128], name[128];
    const char *real = stub_map(configFile, buf, sizeof buf);
    FILE *f = real ? fopen(real, "r") : NULL;
    int baud, found = 0;

    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    if (f) {
        char *line = NULL, *s;
        size_t cap = 0;
        while (!found && (s = stub_next_line(f, &line, &cap)) != NULL)
            found = strncmp(s, "lens ", 5) == 0 && sscanf(s + 5, "%127s %127s %d", type, name, &baud) == 3;
        free(line);
        fclose(f);
    }
    if (!found) {
        stub_log(LIB, "lens info: no lens line in %s", configFile ? configFile : "(null)");
        return;
    }
    if (portType)
        memcpy(portType, type, strlen(type) + 1);
    if (portName)
        memcpy(portName, name, strlen(name) + 1);
    if (baudRate)
        *baudRate = baud;
    stub_log(LIB, "lens info from %s: port type %s, port name %s, baud rate %d", configFile, type, name, baud);
}
