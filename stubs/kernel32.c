/* Stand-in for kernel32.dll: the debugger's output and the handle and last-error calls that the
 * programs make. Mono maps kernel32.dll to itself, so this library is preloaded (LD_PRELOAD). */
#include "winstub.h"

static __thread uint32_t last_error;

void OutputDebugString(const char *text)
{
    fprintf(stderr, "%s\n", text);
    fflush(stderr);
}

HANDLE GetCurrentProcess(void)
{
    return (HANDLE)-1;
}

BOOL CloseHandle(HANDLE handle)
{
    (void)handle;
    return TRUE;
}

uint32_t GetLastError(void)
{
    return last_error;
}

void SetLastError(uint32_t error)
{
    last_error = error;
}
