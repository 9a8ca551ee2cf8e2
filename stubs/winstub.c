/* Shared helpers of the stand-ins for the Windows DLLs, compiled into each of them. */
#include "winstub.h"

#include <inttypes.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

FILE *state_open(const char *name, const char *mode)
{
    const char *dir = getenv("WINSTUB_DIR");
    char path[4096];
    if (dir == NULL)
        return NULL;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return fopen(path, mode);
}

void stub_log(const char *component, const char *format, ...)
{
    char line[1024];
    va_list args;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    fprintf(stderr, "[%s] %s\n", component, line);
    fflush(stderr);
}

int sid_parse(const char *text, uint8_t sid[SECURITY_MAX_SID_SIZE])
{
    unsigned revision;
    unsigned long long authority;
    int used, count = 0;
    if (sscanf(text, "S-%u-%llu%n", &revision, &authority, &used) != 2)
        return -1;
    text += used;
    while (*text == '-' && count < 15) {
        char *end;
        unsigned long value = strtoul(text + 1, &end, 10);
        if (end == text + 1)
            return -1;
        for (int i = 0; i < 4; i++)
            sid[8 + 4 * count + i] = (uint8_t)(value >> (8 * i));
        count++;
        text = end;
    }
    if (*text != '\0' && *text != '\n')
        return -1;
    sid[0] = (uint8_t)revision;
    sid[1] = (uint8_t)count;
    for (int i = 0; i < 6; i++)
        sid[2 + i] = (uint8_t)(authority >> (8 * (5 - i)));
    return 8 + 4 * count;
}

void current_user(char sid[256])
{
    FILE *f = state_open("user", "r");
    if (f != NULL) {
        int found = fscanf(f, "%255s", sid) == 1;
        fclose(f);
        if (found)
            return;
    }
    if (getuid() == 0)
        snprintf(sid, 256, "S-1-5-18");
    else
        snprintf(sid, 256, "S-1-5-21-0-0-0-%u", (unsigned)getuid());
}

int readers_load(reader_t readers[MAX_READERS])
{
    int count = 0;
    FILE *f = state_open("readers", "r");
    if (f == NULL)
        return 0;
    while (count < MAX_READERS && fscanf(f, "%u %255s", &readers[count].unit, readers[count].device) == 2)
        count++;
    fclose(f);
    return count;
}

const reader_t *reader_find(const reader_t *readers, int count, uint32_t unit)
{
    for (int i = 0; i < count; i++)
        if (readers[i].unit == unit)
            return &readers[i];
    return NULL;
}

void windows_update(uintptr_t window, int add)
{
    uintptr_t windows[256], line;
    int count = 0, found = 0;
    FILE *f = state_open("windows", "r");
    if (f != NULL) {
        while (count < 256 && fscanf(f, "%" SCNuPTR, &line) == 1)
            if (line == window)
                found = 1;
            else
                windows[count++] = line;
        fclose(f);
    }
    if (found == add)
        return;
    if (add)
        windows[count++] = window;
    if ((f = state_open("windows", "w")) == NULL)
        return;
    for (int i = 0; i < count; i++)
        fprintf(f, "%" PRIuPTR "\n", windows[i]);
    fclose(f);
}
