/*
 * Stand-in for the Win32 entry points that CommTools.ShutDownWindows calls (kernel32 GetCurrentProcess /
 * CloseHandle, advapi32 OpenProcessToken / LookupPrivilegeValue / AdjustTokenPrivileges, user32
 * ExitWindowsEx), so that its jobs run under Mono on Linux. A device-level stand-in: it never shuts the
 * machine down or ends a session. ExitWindowsEx appends "flags reason" as one line to the file named by the
 * environment variable EXITWINDOWSEX_LOG (when set) and reports success.
 * Built as libuser32.so and libadvapi32.so (found by Mono on LD_LIBRARY_PATH); kernel32.dll is captured
 * by Mono's own dllmap, so GetCurrentProcess and CloseHandle resolve when this library is in LD_PRELOAD.
 */
#include <stdio.h>
#include <stdlib.h>

typedef int BOOL;
typedef void *HANDLE;

HANDLE GetCurrentProcess(void)
{
    return (HANDLE)-1; /* the pseudo handle Windows gives for the current process */
}

BOOL CloseHandle(HANDLE handle)
{
    return 1;
}

BOOL OpenProcessToken(HANDLE process, int access, HANDLE *token)
{
    *token = process;
    return 1;
}

BOOL LookupPrivilegeValueA(const char *host, const char *name, long long *luid)
{
    *luid = 19; /* SeShutdownPrivilege's LUID on Windows */
    return 1;
}

BOOL AdjustTokenPrivileges(HANDLE token, BOOL disableAll, void *newState, int length, void *previous, void *returnLength)
{
    return 1;
}

BOOL ExitWindowsEx(int flags, int reason)
{
    const char *log = getenv("EXITWINDOWSEX_LOG");
    if (log != NULL)
    {
        FILE *f = fopen(log, "a");
        if (f == NULL)
            return 0;
        fprintf(f, "%d %d\n", flags, reason);
        fclose(f);
    }
    return 1;
}
