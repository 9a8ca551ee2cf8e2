/* Stand-in for dbghelp.dll: MiniDumpWriteDump writes a minidump header and a MiscInfo stream with
 * the process id to the file, whose handle under Mono is a file descriptor. */
#include "winstub.h"

#include <string.h>
#include <time.h>
#include <unistd.h>

#define MINIDUMP_SIGNATURE 0x504D444D
#define MINIDUMP_VERSION 0xA793
#define MiscInfoStream 15
#define MINIDUMP_MISC1_PROCESS_ID 1

typedef struct {
    uint32_t Signature, Version, NumberOfStreams, StreamDirectoryRva, CheckSum, TimeDateStamp;
    uint64_t Flags;
} MINIDUMP_HEADER;

typedef struct {
    uint32_t StreamType, DataSize, Rva;
} MINIDUMP_DIRECTORY;

typedef struct {
    uint32_t SizeOfInfo, Flags1, ProcessId, ProcessCreateTime, ProcessUserTime, ProcessKernelTime;
} MINIDUMP_MISC_INFO;

BOOL MiniDumpWriteDump(HANDLE process, uint32_t process_id, HANDLE file, uint32_t dump_type,
                       void *exception, void *user_stream, void *callback)
{
    struct {
        MINIDUMP_HEADER header;
        MINIDUMP_DIRECTORY directory;
        MINIDUMP_MISC_INFO misc;
    } __attribute__((packed)) dump;
    (void)process, (void)dump_type, (void)exception, (void)user_stream, (void)callback;
    memset(&dump, 0, sizeof dump);
    dump.header.Signature = MINIDUMP_SIGNATURE;
    dump.header.Version = MINIDUMP_VERSION;
    dump.header.NumberOfStreams = 1;
    dump.header.StreamDirectoryRva = sizeof dump.header;
    dump.header.TimeDateStamp = (uint32_t)time(NULL);
    dump.directory.StreamType = MiscInfoStream;
    dump.directory.DataSize = sizeof dump.misc;
    dump.directory.Rva = sizeof dump.header + sizeof dump.directory;
    dump.misc.SizeOfInfo = sizeof dump.misc;
    dump.misc.Flags1 = MINIDUMP_MISC1_PROCESS_ID;
    dump.misc.ProcessId = process_id;
    if (write((int)(intptr_t)file, &dump, sizeof dump) != (ssize_t)sizeof dump)
        return FALSE;
    stub_log("dbghelp", "minidump of process %u written", process_id);
    return TRUE;
}
