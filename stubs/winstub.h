/* Shared helpers of the stand-ins for the Windows DLLs: the machine's state folder (WINSTUB_DIR),
 * the log lines on stderr, binary SIDs and the present readers. */
#ifndef WINSTUB_H
#define WINSTUB_H

#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

typedef int32_t BOOL;
typedef void *HANDLE;
#define TRUE 1
#define FALSE 0

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

#define SECURITY_MAX_SID_SIZE 68
/* Device nodes: the reader on line i of readers is devnode i + 1; its biometric interface belongs to
 * a child devnode, i + 1 with this bit set. */
#define DEVNODE_CHILD 0x10000
#define MAX_READERS 64

typedef struct {
    uint32_t unit;
    char device[256];
} reader_t;

/* kernel32 stand-in: the calling thread's last error. */
void SetLastError(uint32_t error);

/* Adds (add != 0) or removes a window handle in the file windows of the state folder. */
void windows_update(uintptr_t window, int add);
/* Opens a file of the state folder; NULL when WINSTUB_DIR is unset or the file is missing. */
FILE *state_open(const char *name, const char *mode);
/* Writes "[component] message" as one line to stderr. */
void stub_log(const char *component, const char *format, ...);
/* Turns "S-1-5-21-1-2-3-1001" into a binary SID; returns its length, or -1 when it is no SID. */
int sid_parse(const char *text, uint8_t sid[SECURITY_MAX_SID_SIZE]);
/* The SID of the logged-on user: the file user, else S-1-5-18 for root or S-1-5-21-0-0-0-<uid>. */
void current_user(char sid[256]);
/* Reads the file readers; returns how many it holds. */
int readers_load(reader_t readers[MAX_READERS]);
/* The reader with this unit id, or NULL. */
const reader_t *reader_find(const reader_t *readers, int count, uint32_t unit);

#endif
