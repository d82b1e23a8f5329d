/*
 * Stand-in for the service manager functions of advapi32.dll, which Linux lacks: the ones that
 * Ralnovex.Agent's ServiceInfo P/Invokes to kill a service's process and to clear and restore its
 * recovery actions. A service is what the System.ServiceProcess stand-in records in Mono's
 * registry (HKLM\SYSTEM\CurrentControlSet\Services\<name>, kept in
 * $MONO_REGISTRY_PATH/LocalMachine or /etc/mono/registry/LocalMachine): its ProcessId and State.
 * There is no service manager here to restart a failed service, so recovery actions are only
 * remembered, per process, for the code that reads them back; a service has three "take no
 * action" entries until they are changed.
 */
#include <ctype.h>
#include <errno.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define SERVICE_WIN32_OWN_PROCESS 16
#define SERVICE_STOPPED 1
#define ACTIONS 3

typedef struct { int32_t type; int32_t delay; } service_action;
typedef struct { int32_t reset_period; void *reboot_message; void *command; int32_t count; service_action *actions; } failure_actions;
typedef struct { int32_t service_type, current_state, controls_accepted, win32_exit_code, specific_exit_code, check_point, wait_hint, process_id, service_flags; } status_process;
typedef struct { char name[256]; } service_handle;
typedef struct recovery { char name[256]; int32_t reset_period; int32_t count; service_action actions[ACTIONS]; struct recovery *next; } recovery;

static recovery *recoveries;
static char manager;

static void narrow_lower(const uint16_t *text, char *out, size_t size) {
    size_t i = 0;
    for (; text && text[i] && i + 1 < size; i++) out[i] = (char)tolower((unsigned char)text[i]);
    out[i] = 0;
}

static int service_file(const char *name, char *path, size_t size) {
    const char *root = getenv("MONO_REGISTRY_PATH");
    if (root && *root) return snprintf(path, size, "%s/LocalMachine/system/currentcontrolset/services/%s/values.xml", root, name) < (int)size;
    return snprintf(path, size, "/etc/mono/registry/LocalMachine/system/currentcontrolset/services/%s/values.xml", name) < (int)size;
}

/* The integer value of one registry value in the service's values.xml, or 0. */
static int32_t read_int(const char *name, const char *value) {
    char path[4096], text[16384], pattern[128];
    FILE *file;
    size_t length;
    char *at;
    if (!service_file(name, path, sizeof path) || !(file = fopen(path, "r"))) return 0;
    length = fread(text, 1, sizeof text - 1, file);
    fclose(file);
    text[length] = 0;
    snprintf(pattern, sizeof pattern, "name=\"%s\"", value);
    if (!(at = strstr(text, pattern)) || !(at = strchr(at, '>'))) return 0;
    return (int32_t)strtol(at + 1, NULL, 10);
}

static recovery *find_recovery(const char *name) {
    recovery *entry;
    int i;
    for (entry = recoveries; entry; entry = entry->next)
        if (strcmp(entry->name, name) == 0) return entry;
    entry = calloc(1, sizeof *entry);
    snprintf(entry->name, sizeof entry->name, "%s", name);
    entry->count = ACTIONS;
    for (i = 0; i < ACTIONS; i++) entry->actions[i].type = 0;
    entry->next = recoveries;
    recoveries = entry;
    return entry;
}

void *OpenSCManagerW(const uint16_t *machine, const uint16_t *database, uint32_t access) {
    (void)machine; (void)database; (void)access;
    return &manager;
}

void *OpenServiceW(void *scm, const uint16_t *serviceName, uint32_t access) {
    char path[4096];
    FILE *file;
    service_handle *handle;
    (void)scm; (void)access;
    handle = calloc(1, sizeof *handle);
    narrow_lower(serviceName, handle->name, sizeof handle->name);
    if (!service_file(handle->name, path, sizeof path) || !(file = fopen(path, "r"))) {
        free(handle);
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return NULL;
    }
    fclose(file);
    return handle;
}

int32_t QueryServiceStatusEx(service_handle *service, int32_t level, status_process *status, int32_t size, int32_t *needed) {
    int32_t process_id = read_int(service->name, "ProcessId");
    (void)level;
    *needed = sizeof *status;
    if (size < (int32_t)sizeof *status) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memset(status, 0, sizeof *status);
    status->service_type = SERVICE_WIN32_OWN_PROCESS;
    if (process_id > 0 && kill(process_id, 0) == 0) {
        status->process_id = process_id;
        status->current_state = read_int(service->name, "State");
    } else {
        status->current_state = SERVICE_STOPPED;
    }
    return 1;
}

int32_t QueryServiceConfig2W(service_handle *service, int32_t level, void *buffer, int32_t size, int32_t *needed) {
    recovery *entry = find_recovery(service->name);
    failure_actions *actions = buffer;
    (void)level;
    *needed = (int32_t)(sizeof(failure_actions) + entry->count * sizeof(service_action));
    if (!buffer || size < *needed) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memset(buffer, 0, *needed);
    actions->reset_period = entry->reset_period;
    actions->count = entry->count;
    actions->actions = (service_action *)((char *)buffer + sizeof(failure_actions));
    memcpy(actions->actions, entry->actions, entry->count * sizeof(service_action));
    return 1;
}

int32_t ChangeServiceConfig2W(service_handle *service, int32_t level, failure_actions *info) {
    recovery *entry = find_recovery(service->name);
    (void)level;
    entry->reset_period = info->reset_period;
    entry->count = info->count > ACTIONS ? ACTIONS : info->count;
    memcpy(entry->actions, info->actions, entry->count * sizeof(service_action));
    return 1;
}

int32_t CloseServiceHandle(void *handle) {
    if (handle && handle != &manager) free(handle);
    return 1;
}
