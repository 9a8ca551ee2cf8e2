/* Stand-in for wtsapi32.dll: session notifications go to the windows in the state folder's file
 * windows, to which the command winevent sends the system's messages. */
#include "winstub.h"

BOOL WTSRegisterSessionNotification(HANDLE window, uint32_t flags)
{
    (void)flags;
    windows_update((uintptr_t)window, 1);
    stub_log("wtsapi32", "window %lu registered for session notifications", (unsigned long)(uintptr_t)window);
    return TRUE;
}

BOOL WTSUnRegisterSessionNotification(HANDLE window)
{
    windows_update((uintptr_t)window, 0);
    stub_log("wtsapi32", "window %lu unregistered", (unsigned long)(uintptr_t)window);
    return TRUE;
}
