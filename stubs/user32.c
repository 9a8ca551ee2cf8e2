/* Stand-in for user32.dll: RegisterDeviceNotification records the window in the state folder's
 * file windows, to which the command winevent sends the system's messages. */
#include "winstub.h"

HANDLE RegisterDeviceNotification(HANDLE recipient, const void *filter, uint32_t flags)
{
    (void)filter, (void)flags;
    windows_update((uintptr_t)recipient, 1);
    stub_log("user32", "window %lu registered for device notifications", (unsigned long)(uintptr_t)recipient);
    return recipient;
}
