/*
 * Stand-in for kernel32.dll's GlobalMemoryStatusEx, which Linux lacks: the Diagnostics module
 * P/Invokes it for the machine's physical memory. Answers from /proc/meminfo (MemTotal and
 * MemAvailable, or MemFree on kernels without it); the other fields of the structure stay zero.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct {
    uint32_t length, memory_load;
    uint64_t total_phys, avail_phys, total_page_file, avail_page_file, total_virtual, avail_virtual, avail_extended_virtual;
} memory_status;

int GlobalMemoryStatusEx(memory_status *status)
{
    FILE *meminfo = fopen("/proc/meminfo", "r");
    char line[256];
    unsigned long long kb, total = 0, available = 0, free_kb = 0;
    if (!meminfo || !status || status->length != sizeof(memory_status)) {
        if (meminfo) fclose(meminfo);
        return 0;
    }
    while (fgets(line, sizeof line, meminfo)) {
        if (sscanf(line, "MemTotal: %llu kB", &kb) == 1) total = kb;
        else if (sscanf(line, "MemAvailable: %llu kB", &kb) == 1) available = kb;
        else if (sscanf(line, "MemFree: %llu kB", &kb) == 1) free_kb = kb;
    }
    fclose(meminfo);
    if (!total) return 0;
    if (!available) available = free_kb;
    status->total_phys = total * 1024;
    status->avail_phys = available * 1024;
    status->memory_load = (uint32_t)(100 - available * 100 / total);
    return 1;
}
