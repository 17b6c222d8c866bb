/*
 * Stand-in for GetShareData, the stylus tracker's shared memory: no
 * shared memory is opened; the blocks recorded in stylus.txt are handed
 * out once each, in order:
 *
 *   block <header> <type> <keystatus> <gyrox> <gyroy> <gyroz> <tail> <length|auto> <json text>
 *
 * Block layout written by get_share_data: byte 0 header, 1 type,
 * 2 keystatus, 3-4 / 5-6 / 7-8 gyro x / y / z (int16 little-endian),
 * 15 tail, 32-35 length (int32 little-endian), JSON text from byte 36.
 */
#include "stub.h"

#define LIB "GetShareData"
#define HEAD 36

typedef struct {
    int header, type, keystatus, gyro[3], tail;
    int length;       /* the length field to write */
    char *json;
} Block;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char gen[64];
static Block *blocks;
static int block_count;
static int next_block;

static void read_stylus(void)
{
    FILE *f = stub_open("stylus.txt");
    char *line = NULL, *s;
    size_t cap = 0;
    int room = 0;

    for (int i = 0; i < block_count; i++)
        free(blocks[i].json);
    free(blocks);
    blocks = NULL;
    block_count = 0;
    if (!f)
        return;
    while ((s = stub_next_line(f, &line, &cap)) != NULL) {
        Block b;
        char len[32];
        int end = 0;
        if (sscanf(s, "block %d %d %d %d %d %d %d %31s%n", &b.header, &b.type, &b.keystatus,
                   &b.gyro[0], &b.gyro[1], &b.gyro[2], &b.tail, len, &end) != 8)
            continue;
        const char *json = s + end;
        if (*json == ' ')
            json++;
        b.json = strdup(json);
        b.length = strcmp(len, "auto") == 0 ? (int)strlen(json) : atoi(len);
        if (block_count == room) {
            room = room ? room * 2 : 16;
            blocks = realloc(blocks, room * sizeof *blocks);
        }
        blocks[block_count++] = b;
    }
    free(line);
    fclose(f);
}

/* Called with the lock held. */
static void reset_if_changed(void)
{
    if (!stub_changed(gen, sizeof gen))
        return;
    read_stylus();
    next_block = 0;
}

int init_share_memory(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    read_stylus();
    next_block = 0;
    int n = block_count;
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "shared memory opened, %d blocks", n);
    return 0;
}

int deinit_share_memory(void)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "shared memory closed");
    return 0;
}

static void put16(unsigned char *p, int v)
{
    p[0] = (unsigned char)(v & 0xff);
    p[1] = (unsigned char)((v >> 8) & 0xff);
}

static void put32(unsigned char *p, int v)
{
    for (int i = 0; i < 4; i++)
        p[i] = (unsigned char)(((unsigned int)v >> (8 * i)) & 0xff);
}

int get_share_data(unsigned char *p, int len)
{
    int written = 0;

    pthread_mutex_lock(&lock);
    reset_if_changed();
    /* Too small a buffer gets nothing, and the block stays for the next call. */
    if (p && len >= HEAD && next_block < block_count) {
        const Block *b = &blocks[next_block++];
        int n = (int)strlen(b->json);
        if (n > len - HEAD)
            n = len - HEAD;
        memset(p, 0, len);
        p[0] = (unsigned char)b->header;
        p[1] = (unsigned char)b->type;
        p[2] = (unsigned char)b->keystatus;
        put16(p + 3, b->gyro[0]);
        put16(p + 5, b->gyro[1]);
        put16(p + 7, b->gyro[2]);
        p[15] = (unsigned char)b->tail;
        put32(p + 32, b->length);
        memcpy(p + HEAD, b->json, n);
        written = HEAD + n;
    }
    pthread_mutex_unlock(&lock);
    return written;
}

int set_share_data(unsigned char type, unsigned char data, unsigned char status)
{
    pthread_mutex_lock(&lock);
    reset_if_changed();
    pthread_mutex_unlock(&lock);
    stub_log(LIB, "command type=%u data=%u status=%u", type, data, status);
    return 0;
}
