/*
 * Stand-in for Windows' GetLogicalProcessorInformation (kernel32.dll), which Mono on Linux
 * lacks. It answers from this machine's CPU topology in /sys/devices/system/cpu: one
 * RelationProcessorCore record per physical core, with the mask of that core's logical
 * processors, laid out as CpuCores' HyperThreading.cs reads the records.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define MAX_CORES 64

struct logical_processor_information {
    uintptr_t processor_mask;
    int32_t relationship; /* 0: RelationProcessorCore */
    uint64_t reserved[2];
};

/* Reads a list such as "0-1,4" into a mask; 0 when the file can't be read. */
static uint64_t read_cpu_list(const char *path)
{
    FILE *file = fopen(path, "r");
    uint64_t mask = 0;
    int first, last;
    char separator;
    if (!file)
        return 0;
    while (fscanf(file, "%d", &first) == 1) {
        last = first;
        if (fscanf(file, "%c", &separator) == 1 && separator == '-') {
            if (fscanf(file, "%d", &last) != 1)
                break;
            if (fscanf(file, "%c", &separator) != 1)
                separator = '\n';
        }
        for (int cpu = first; cpu <= last && cpu < MAX_CORES; cpu++)
            mask |= (uint64_t)1 << cpu;
        if (separator != ',')
            break;
    }
    fclose(file);
    return mask;
}

static int read_core_masks(uint64_t masks[MAX_CORES])
{
    char path[128];
    int count = 0;
    uint64_t online = read_cpu_list("/sys/devices/system/cpu/online");
    for (int cpu = 0; cpu < MAX_CORES; cpu++) {
        if (!(online & ((uint64_t)1 << cpu)))
            continue;
        snprintf(path, sizeof path, "/sys/devices/system/cpu/cpu%d/topology/thread_siblings_list", cpu);
        uint64_t siblings = read_cpu_list(path);
        if (!siblings)
            siblings = (uint64_t)1 << cpu;
        int known = 0;
        for (int i = 0; i < count; i++)
            known |= masks[i] == siblings;
        if (!known)
            masks[count++] = siblings;
    }
    return count;
}

int GetLogicalProcessorInformation(struct logical_processor_information *buffer, uint32_t *return_length)
{
    uint64_t masks[MAX_CORES];
    int count = read_core_masks(masks);
    uint32_t needed = (uint32_t)(count * sizeof(struct logical_processor_information));
    if (!buffer || *return_length < needed) {
        *return_length = needed;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(buffer, 0, needed);
    for (int i = 0; i < count; i++)
        buffer[i].processor_mask = (uintptr_t)masks[i];
    *return_length = needed;
    return 1;
}
