/* Stand-in for Winbio.dll, the Windows Biometric Framework, and the fingerprint readers behind it.
 * Readers, enrolled fingers, the logged-on user and the swipes come from the state folder that
 * WINSTUB_DIR names; each swipe is a file in swipes/, taken in name order and deleted once
 * delivered, holding "<unit id> <SID> <finger>" or "cancel". */
#include "winstub.h"

#include <dirent.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define S_OK 0
#define S_FALSE 1
#define E_ACCESSDENIED ((int32_t)0x80070005)
#define WINBIO_E_UNSUPPORTED_FACTOR ((int32_t)0x80098001)
#define WINBIO_E_INVALID_UNIT ((int32_t)0x80098002)
#define WINBIO_E_UNKNOWN_ID ((int32_t)0x80098003)
#define WINBIO_E_CANCELED ((int32_t)0x80098004)
#define WINBIO_TYPE_FINGERPRINT 8
#define WINBIO_POOL_SYSTEM 1
#define WINBIO_ID_TYPE_SID 3
#define WINBIO_EVENT_FP_UNCLAIMED 1
#define WINBIO_EVENT_FP_UNCLAIMED_IDENTIFY 2
#define WINBIO_EVENT_ERROR 0xFFFFFFFF

typedef struct {
    uint32_t Type;
    union {
        uint32_t Null;
        uint8_t TemplateGuid[16];
        struct {
            uint32_t Size;
            uint8_t Data[SECURITY_MAX_SID_SIZE];
        } AccountSid;
    } Value;
} WINBIO_IDENTITY;

typedef struct {
    uint32_t Type;
    union {
        struct {
            int32_t ErrorCode;
        } Error;
        struct {
            uint32_t UnitId, RejectDetail;
        } Unclaimed;
        struct {
            uint32_t UnitId;
            WINBIO_IDENTITY Identity;
            uint8_t SubFactor;
            uint32_t RejectDetail;
        } UnclaimedIdentify;
    } Parameters;
} WINBIO_EVENT;

typedef struct {
    uint32_t UnitId, PoolType, BiometricFactor, SensorSubType, Capabilities;
    uint16_t DeviceInstanceId[256], Description[256], Manufacturer[256], Model[256], SerialNumber[256];
    struct {
        uint32_t MajorVersion, MinorVersion;
    } FirmwareVersion;
} WINBIO_UNIT_SCHEMA;

_Static_assert(sizeof(WINBIO_IDENTITY) == 76, "WINBIO_IDENTITY layout");
_Static_assert(sizeof(WINBIO_EVENT) == 92, "WINBIO_EVENT layout");
_Static_assert(sizeof(WINBIO_UNIT_SCHEMA) == 2588, "WINBIO_UNIT_SCHEMA layout");

typedef void (*WINBIO_EVENT_CALLBACK)(void *context, int32_t status, WINBIO_EVENT *event);

typedef struct {
    pthread_t monitor;
    int monitoring;
    volatile int cancelled, closing;
    WINBIO_EVENT_CALLBACK callback;
    void *context;
    char identified[256];
    uint32_t locked_unit;
    int locked;
} session_t;

static int enrolled(const char *sid, unsigned finger)
{
    char line_sid[256];
    unsigned line_finger;
    int found = 0;
    FILE *f = state_open("enrolled", "r");
    if (f == NULL)
        return 0;
    while (!found && fscanf(f, "%255s %u", line_sid, &line_finger) == 2)
        found = strcmp(line_sid, sid) == 0 && line_finger == finger;
    fclose(f);
    return found;
}

/* Delivers one swipe to the session's callback. */
static void deliver(session_t *s, const char *swipe)
{
    reader_t readers[MAX_READERS];
    int count = readers_load(readers);
    unsigned unit, finger;
    char sid[256];
    int32_t status;
    WINBIO_EVENT *event = calloc(1, sizeof *event);
    if (strncmp(swipe, "cancel", 6) == 0) {
        status = WINBIO_E_CANCELED;
        event->Type = WINBIO_EVENT_ERROR;
        event->Parameters.Error.ErrorCode = status;
    } else if (sscanf(swipe, "%u %255s %u", &unit, sid, &finger) != 3) {
        stub_log("Winbio", "swipe not understood: %s", swipe);
        free(event);
        return;
    } else if (reader_find(readers, count, unit) == NULL) {
        status = WINBIO_E_INVALID_UNIT;
        free(event);
        event = NULL;
    } else if (!enrolled(sid, finger)) {
        status = WINBIO_E_UNKNOWN_ID;
        event->Type = WINBIO_EVENT_FP_UNCLAIMED;
        event->Parameters.Unclaimed.UnitId = unit;
    } else {
        status = S_OK;
        event->Type = WINBIO_EVENT_FP_UNCLAIMED_IDENTIFY;
        event->Parameters.UnclaimedIdentify.UnitId = unit;
        event->Parameters.UnclaimedIdentify.Identity.Type = WINBIO_ID_TYPE_SID;
        event->Parameters.UnclaimedIdentify.Identity.Value.AccountSid.Size =
            sid_parse(sid, event->Parameters.UnclaimedIdentify.Identity.Value.AccountSid.Data);
        event->Parameters.UnclaimedIdentify.SubFactor = (uint8_t)finger;
        snprintf(s->identified, sizeof s->identified, "%s", sid);
    }
    stub_log("Winbio", "swipe \"%s\" delivered with status 0x%08X", swipe, (uint32_t)status);
    s->callback(s->context, status, event);
}

/* Takes the first swipe file in name order into swipe; 0 when there is none. */
static int next_swipe(char *path, size_t path_size, char *swipe, size_t swipe_size)
{
    const char *dir = getenv("WINSTUB_DIR");
    char folder[3072], first[256] = "";
    struct dirent *entry;
    DIR *d;
    if (dir == NULL)
        return 0;
    snprintf(folder, sizeof folder, "%s/swipes", dir);
    if ((d = opendir(folder)) == NULL)
        return 0;
    while ((entry = readdir(d)) != NULL)
        if (entry->d_name[0] != '.' && (first[0] == '\0' || strcmp(entry->d_name, first) < 0))
            snprintf(first, sizeof first, "%s", entry->d_name);
    closedir(d);
    if (first[0] == '\0')
        return 0;
    snprintf(path, path_size, "%s/%s", folder, first);
    FILE *f = fopen(path, "r");
    if (f == NULL || fgets(swipe, (int)swipe_size, f) == NULL) {
        if (f != NULL)
            fclose(f);
        return 0;
    }
    fclose(f);
    swipe[strcspn(swipe, "\r\n")] = '\0';
    return 1;
}

static void *monitor(void *argument)
{
    session_t *s = argument;
    char path[4096], swipe[512];
    while (!s->cancelled && !s->closing) {
        if (next_swipe(path, sizeof path, swipe, sizeof swipe)) {
            deliver(s, swipe);
            unlink(path);
        } else {
            usleep(20000);
        }
    }
    return NULL;
}

int32_t WinBioOpenSession(uint32_t factor, uint32_t pool, uint32_t flags, uint32_t *units, int32_t unit_count,
                          void *database, HANDLE *session)
{
    (void)pool, (void)flags, (void)units, (void)unit_count, (void)database;
    if (factor != WINBIO_TYPE_FINGERPRINT)
        return WINBIO_E_UNSUPPORTED_FACTOR;
    *session = calloc(1, sizeof(session_t));
    stub_log("Winbio", "session opened");
    return S_OK;
}

int32_t WinBioCloseSession(HANDLE session)
{
    session_t *s = session;
    s->closing = 1;
    if (s->monitoring)
        pthread_join(s->monitor, NULL);
    free(s);
    stub_log("Winbio", "session closed");
    return S_OK;
}

int32_t WinBioFree(void *address)
{
    free(address);
    return S_OK;
}

int32_t WinBioEnumBiometricUnits(uint32_t factor, WINBIO_UNIT_SCHEMA **schemas, size_t *count)
{
    reader_t readers[MAX_READERS];
    int n = readers_load(readers);
    (void)factor;
    *schemas = NULL;
    *count = (size_t)n;
    if (n == 0)
        return S_OK;
    *schemas = calloc((size_t)n, sizeof(WINBIO_UNIT_SCHEMA));
    for (int i = 0; i < n; i++) {
        (*schemas)[i].UnitId = readers[i].unit;
        (*schemas)[i].PoolType = WINBIO_POOL_SYSTEM;
        (*schemas)[i].BiometricFactor = WINBIO_TYPE_FINGERPRINT;
        for (int c = 0; c < 255 && readers[i].device[c] != '\0'; c++)
            (*schemas)[i].DeviceInstanceId[c] = (uint8_t)readers[i].device[c];
    }
    return S_OK;
}

int32_t WinBioRegisterEventMonitor(HANDLE session, uint32_t event_mask, WINBIO_EVENT_CALLBACK callback, void *context)
{
    session_t *s = session;
    (void)event_mask;
    s->callback = callback;
    s->context = context;
    s->monitoring = pthread_create(&s->monitor, NULL, monitor, s) == 0;
    stub_log("Winbio", "event monitor registered");
    return S_OK;
}

int32_t WinBioCancel(HANDLE session)
{
    ((session_t *)session)->cancelled = 1;
    stub_log("Winbio", "session's operations cancelled");
    return S_OK;
}

int32_t WinBioLogonIdentifiedUser(HANDLE session)
{
    session_t *s = session;
    char user[256];
    if (s->identified[0] == '\0')
        return WINBIO_E_UNKNOWN_ID;
    current_user(user);
    if (strcmp(user, s->identified) == 0) {
        stub_log("Winbio", "user %s is already logged on", user);
        return S_FALSE;
    }
    FILE *f = state_open("user", "w");
    if (f == NULL)
        return E_ACCESSDENIED;
    fprintf(f, "%s\n", s->identified);
    fclose(f);
    stub_log("Winbio", "user %s logged on", s->identified);
    return S_OK;
}

static int present(uint32_t unit)
{
    reader_t readers[MAX_READERS];
    return reader_find(readers, readers_load(readers), unit) != NULL;
}

int32_t WinBioLockUnit(HANDLE session, uint32_t unit)
{
    session_t *s = session;
    if (!present(unit))
        return WINBIO_E_INVALID_UNIT;
    s->locked = 1;
    s->locked_unit = unit;
    return S_OK;
}

int32_t WinBioUnlockUnit(HANDLE session, uint32_t unit)
{
    session_t *s = session;
    if (!present(unit))
        return WINBIO_E_INVALID_UNIT;
    if (s->locked && s->locked_unit == unit)
        s->locked = 0;
    return S_OK;
}

int32_t WinBioControlUnit(HANDLE session, uint32_t unit, uint32_t component, uint32_t control_code,
                          const uint8_t *send, int32_t send_size, uint8_t *receive, int32_t receive_size,
                          size_t *received, uint32_t *operation_status)
{
    session_t *s = session;
    uint32_t value = 0;
    (void)receive, (void)receive_size;
    if (!s->locked || s->locked_unit != unit)
        return E_ACCESSDENIED;
    memcpy(&value, send, send_size < 4 ? (size_t)send_size : 4);
    stub_log("Winbio", "component %u, unit %u control 0x%X value %u", component, unit, control_code, value);
    *received = 0;
    *operation_status = S_OK;
    return S_OK;
}
