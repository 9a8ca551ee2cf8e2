/* Stand-in for cfgmgr32.dll: the device tree of the readers in the state folder's file readers.
 * A reader's biometric interface belongs to a child devnode, whose parent is the reader. */
#include "winstub.h"

#include <string.h>

#define CR_SUCCESS 0x00
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A

int32_t CM_Get_Parent(uint32_t *parent, uint32_t devnode, uint32_t flags)
{
    (void)flags;
    if (!(devnode & DEVNODE_CHILD))
        return CR_NO_SUCH_DEVNODE;
    *parent = devnode & ~DEVNODE_CHILD;
    return CR_SUCCESS;
}

int32_t CM_Get_Device_ID(uint32_t devnode, char *buffer, uint32_t length, uint32_t flags)
{
    reader_t readers[MAX_READERS];
    int count = readers_load(readers);
    (void)flags;
    if (devnode == 0 || devnode > (uint32_t)count)
        return CR_NO_SUCH_DEVNODE;
    if (strlen(readers[devnode - 1].device) + 1 > length)
        return CR_BUFFER_SMALL;
    strcpy(buffer, readers[devnode - 1].device);
    return CR_SUCCESS;
}
