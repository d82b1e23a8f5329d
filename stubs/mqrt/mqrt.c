/*
 * Stand-in for the MSMQ runtime (mqrt.dll), which Linux lacks: the functions that
 * Ralnovex.Common.Messaging P/Invokes, working on the queue folders that the System.Messaging
 * stand-in (stubs/System.Messaging) keeps. A queue is a folder under $MSMQ_ROOT (default
 * /var/tmp/msmq) named after the queue, a subqueue a folder inside it, and a message a file
 * <lookup id, 20 digits>.msg. A handle is the folder of the queue it opened.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MQ_OK 0
#define MQ_ERROR_QUEUE_NOT_FOUND ((int32_t)0xC00E0003)
#define MQ_ERROR_ILLEGAL_FORMATNAME ((int32_t)0xC00E001E)
#define MQ_ERROR_MESSAGE_NOT_FOUND ((int32_t)0xC00E0088)
#define MQ_ERROR_INVALID_HANDLE ((int32_t)0xC00E0007)
#define MQ_ERROR_ILLEGAL_PROPID ((int32_t)0xC00E0039)
#define MQ_ERROR ((int32_t)0xC00E0001)
#define PROPID_MGMT_QUEUE_SUBQUEUE_NAMES 27
#define VT_LPWSTR 31
#define VT_VECTOR 0x1000

typedef struct { char folder[4096]; } queue_handle;

typedef struct { uint32_t count; void *items; } counted_array;
typedef struct { uint16_t vt; uint16_t reserved[3]; counted_array value; } prop_variant;
typedef struct { uint32_t count; uint32_t *ids; prop_variant *values; int32_t *status; } mgmt_props;

/* Reads a UTF-16 string as ASCII/Latin-1 (queue names are plain ASCII). */
static void narrow(const uint16_t *text, char *out, size_t size) {
    size_t i = 0;
    for (; text[i] && i + 1 < size; i++) out[i] = (char)text[i];
    out[i] = 0;
}

/* The folder of a format name or path: the text after its last '\', lower-cased, with a
   ";subqueue" suffix becoming a child folder. Returns 0 when the name is empty. */
static int queue_folder(const char *name, char *folder, size_t size) {
    const char *root = getenv("MSMQ_ROOT");
    const char *last = strrchr(name, '\\');
    char queue[1024];
    size_t i;
    if (!root || !*root) root = "/var/tmp/msmq";
    last = last ? last + 1 : name;
    for (i = 0; last[i] && i + 1 < sizeof queue; i++)
        queue[i] = (last[i] >= 'A' && last[i] <= 'Z') ? (char)(last[i] + 32) : (last[i] == ';' ? '/' : last[i]);
    queue[i] = 0;
    if (!*queue) return 0;
    snprintf(folder, size, "%s/%s", root, queue);
    return 1;
}

int32_t MQOpenQueue(const uint16_t *formatName, int32_t access, int32_t share, queue_handle **handle) {
    char name[2048];
    queue_handle *opened;
    (void)access; (void)share;
    *handle = NULL;
    if (!formatName) return MQ_ERROR_ILLEGAL_FORMATNAME;
    narrow(formatName, name, sizeof name);
    opened = calloc(1, sizeof *opened);
    if (!opened) return MQ_ERROR;
    if (!queue_folder(name, opened->folder, sizeof opened->folder)) { free(opened); return MQ_ERROR_ILLEGAL_FORMATNAME; }
    *handle = opened;
    return MQ_OK;
}

int32_t MQCloseQueue(queue_handle *handle) {
    if (!handle) return MQ_ERROR_INVALID_HANDLE;
    free(handle);
    return MQ_OK;
}

/* Moves one message between queues of the same family by renaming its file; a target subqueue
   is created on first use. The transaction argument is not used: see the README. */
int32_t MQMoveMessage(queue_handle *source, queue_handle *target, int64_t lookupId, void *transaction) {
    char from[4200], to[4200];
    (void)transaction;
    if (!source || !target) return MQ_ERROR_INVALID_HANDLE;
    snprintf(from, sizeof from, "%s/%020lld.msg", source->folder, (long long)lookupId);
    snprintf(to, sizeof to, "%s/%020lld.msg", target->folder, (long long)lookupId);
    mkdir(target->folder, 0777);
    if (rename(from, to) != 0) return errno == ENOENT ? MQ_ERROR_MESSAGE_NOT_FOUND : MQ_ERROR;
    return MQ_OK;
}

/* Answers only the subqueue names of a queue ("QUEUE=<format name>"). */
int32_t MQMgmtGetInfo(const uint16_t *machine, const uint16_t *objectName, mgmt_props *props) {
    char name[2048], folder[4096];
    DIR *dir;
    struct dirent *entry;
    uint16_t **names = NULL;
    uint32_t count = 0;
    (void)machine;
    if (!objectName || !props || props->count != 1) return MQ_ERROR_ILLEGAL_FORMATNAME;
    if (props->ids[0] != PROPID_MGMT_QUEUE_SUBQUEUE_NAMES) return MQ_ERROR_ILLEGAL_PROPID;
    narrow(objectName, name, sizeof name);
    if (!queue_folder(name, folder, sizeof folder)) return MQ_ERROR_ILLEGAL_FORMATNAME;
    dir = opendir(folder);
    if (!dir) return MQ_ERROR_QUEUE_NOT_FOUND;
    /* Never a null array, even for a queue without subqueues: callers copy from it. */
    names = malloc(sizeof *names);
    if (!names) { closedir(dir); return MQ_ERROR; }
    while ((entry = readdir(dir)) != NULL) {
        char path[4400];
        struct stat info;
        size_t length, i;
        uint16_t **grown;
        if (entry->d_name[0] == '.') continue;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        if (stat(path, &info) != 0 || !S_ISDIR(info.st_mode)) continue;
        grown = realloc(names, (count + 1) * sizeof *names);
        if (!grown) break;
        names = grown;
        length = strlen(entry->d_name);
        names[count] = malloc((length + 1) * sizeof(uint16_t));
        for (i = 0; i <= length; i++) names[count][i] = (unsigned char)entry->d_name[i];
        count++;
    }
    closedir(dir);
    props->values[0].vt = VT_VECTOR | VT_LPWSTR;
    props->values[0].value.count = count;
    props->values[0].value.items = names;
    props->status[0] = MQ_OK;
    return MQ_OK;
}

int32_t MQFreeMemory(void *memory) {
    free(memory);
    return MQ_OK;
}
