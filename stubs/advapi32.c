/* Stand-in for advapi32.dll: the process token gives the SID of the logged-on user that the state
 * folder names (file user), and the SID calls work on real binary SIDs. */
#include "winstub.h"

#include <string.h>

typedef struct {
    void *Sid;
    uint32_t Attributes;
} TOKEN_USER;

static int process_token;

BOOL OpenProcessToken(HANDLE process, uint32_t access, HANDLE *token)
{
    (void)process;
    (void)access;
    *token = &process_token;
    return TRUE;
}

uint32_t GetLengthSid(const uint8_t *sid)
{
    return 8 + 4 * sid[1];
}

BOOL GetTokenInformation(HANDLE token, uint32_t information_class, void *buffer, uint32_t length, uint32_t *needed)
{
    char text[256];
    uint8_t sid[SECURITY_MAX_SID_SIZE];
    (void)token, (void)information_class;
    current_user(text);
    int size = sid_parse(text, sid);
    if (size < 0) {
        SetLastError(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    *needed = sizeof(TOKEN_USER) + size;
    if (buffer == NULL || length < *needed) {
        SetLastError(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    TOKEN_USER *user = buffer;
    user->Sid = (uint8_t *)buffer + sizeof(TOKEN_USER);
    user->Attributes = 0;
    memcpy(user->Sid, sid, size);
    return TRUE;
}

BOOL CopySid(uint32_t length, void *destination, const uint8_t *source)
{
    if (length < GetLengthSid(source)) {
        SetLastError(ERROR_INSUFFICIENT_BUFFER);
        return FALSE;
    }
    memcpy(destination, source, GetLengthSid(source));
    return TRUE;
}
