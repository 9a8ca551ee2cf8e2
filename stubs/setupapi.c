/* Stand-in for setupapi.dll: a device information set holds the present interfaces of one
 * interface class; each reader in the state folder's file readers has one interface of
 * GUID_DEVINTERFACE_BIOMETRIC_READER, and no other class has any. */
#include "winstub.h"

#include <stdlib.h>
#include <string.h>

#define SPINT_ACTIVE 1

typedef struct {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    uint32_t cbSize;
    GUID InterfaceClassGuid;
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
    uint32_t cbSize;
    char DevicePath[1];
} SP_DEVICE_INTERFACE_DETAIL_DATA;

typedef struct {
    uint32_t cbSize;
    GUID ClassGuid;
    uint32_t DevInst;
    uintptr_t Reserved;
} SP_DEVINFO_DATA;

typedef struct {
    GUID interface_class;
    int count;
    reader_t readers[MAX_READERS];
} device_set_t;

static const GUID GUID_DEVINTERFACE_BIOMETRIC_READER =
    {0xE2B5183A, 0x99EA, 0x4CC3, {0xAD, 0x6B, 0x80, 0xCA, 0x8D, 0x71, 0x5B, 0x80}};

HANDLE SetupDiGetClassDevs(const GUID *class_guid, const char *enumerator, HANDLE parent, uint32_t flags)
{
    device_set_t *set = calloc(1, sizeof *set);
    (void)enumerator, (void)parent, (void)flags;
    set->interface_class = *class_guid;
    if (memcmp(class_guid, &GUID_DEVINTERFACE_BIOMETRIC_READER, sizeof(GUID)) == 0)
        set->count = readers_load(set->readers);
    stub_log("setupapi", "device information set of %d interfaces", set->count);
    return set;
}

BOOL SetupDiEnumDeviceInterfaces(HANDLE device_set, SP_DEVINFO_DATA *device, const GUID *interface_class,
                                 uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
    device_set_t *set = device_set;
    (void)device;
    if (index >= (uint32_t)set->count || memcmp(interface_class, &set->interface_class, sizeof(GUID)) != 0) {
        SetLastError(ERROR_NO_MORE_ITEMS);
        return FALSE;
    }
    data->InterfaceClassGuid = *interface_class;
    data->Flags = SPINT_ACTIVE;
    data->Reserved = index;
    return TRUE;
}

BOOL SetupDiGetDeviceInterfaceDetail(HANDLE device_set, const SP_DEVICE_INTERFACE_DATA *data,
                                     SP_DEVICE_INTERFACE_DETAIL_DATA *detail, uint32_t detail_size,
                                     uint32_t *required, SP_DEVINFO_DATA *device)
{
    device_set_t *set = device_set;
    char path[512];
    int i = (int)data->Reserved;
    int length = snprintf(path, sizeof path, "\\\\?\\%s#{e2b5183a-99ea-4cc3-ad6b-80ca8d715b80}", set->readers[i].device);
    for (char *c = path + 4; *c != '\0'; c++)
        if (*c == '\\')
            *c = '#';
    if (required != NULL)
        *required = (uint32_t)(sizeof detail->cbSize + length + 1);
    if (detail == NULL || detail_size < sizeof detail->cbSize + length + 1) {
        SetLastError(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    memcpy(detail->DevicePath, path, (size_t)length + 1);
    if (device != NULL)
        device->DevInst = (uint32_t)(i + 1) | DEVNODE_CHILD;
    return TRUE;
}

BOOL SetupDiDestroyDeviceInfoList(HANDLE device_set)
{
    free(device_set);
    return TRUE;
}
