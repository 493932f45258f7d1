/* Stand-in for the two kernel32 calls the plug-in makes (Mono cannot load kernel32.dll):
   GetNativeSystemInfo with this machine's architecture, page size and processors, and
   GetVersionEx with the kernel's version on a workstation, in the two forms kernel32 exports
   (GetVersionExA and GetVersionExW, each checking the size of its own structure). The dllmap in
   MibeNo.dll.config points kernel32.dll at this library. */
#include <stdint.h>
#include <string.h>
#include <stdio.h>
#include <unistd.h>
#include <sys/utsname.h>

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

typedef struct {
    int32_t dwOSVersionInfoSize;
    int32_t dwMajorVersion;
    int32_t dwMinorVersion;
    int32_t dwBuildNumber;
    int32_t dwPlatformId;
    uint16_t szCSDVersion[128];
    int16_t wServicePackMajor;
    int16_t wServicePackMinor;
    int16_t wSuiteMask;
    uint8_t wProductType;
    uint8_t wReserved;
} OSVERSIONINFOEXW;

typedef struct {
    int32_t dwOSVersionInfoSize;
    int32_t dwMajorVersion;
    int32_t dwMinorVersion;
    int32_t dwBuildNumber;
    int32_t dwPlatformId;
    char szCSDVersion[128];
    int16_t wServicePackMajor;
    int16_t wServicePackMinor;
    int16_t wSuiteMask;
    uint8_t wProductType;
    uint8_t wReserved;
} OSVERSIONINFOEXA;

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    struct utsname name;
    long processors = sysconf(_SC_NPROCESSORS_ONLN);
    memset(info, 0, sizeof *info);
    uname(&name);
    if (strcmp(name.machine, "x86_64") == 0)
        info->wProcessorArchitecture = 9;      /* AMD64 */
    else if (strcmp(name.machine, "aarch64") == 0)
        info->wProcessorArchitecture = 12;     /* ARM64 */
    else if (name.machine[0] == 'i' && strcmp(name.machine + 2, "86") == 0)
        info->wProcessorArchitecture = 0;      /* INTEL */
    else
        info->wProcessorArchitecture = 0xffff; /* UNKNOWN */
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwAllocationGranularity = info->dwPageSize;
    info->dwNumberOfProcessors = (uint32_t)processors;
    info->dwActiveProcessorMask = processors >= 64 ? ~(uintptr_t)0 : (((uintptr_t)1 << processors) - 1);
}

/* info points at the structure's five leading int32 fields; size is the structure's own size. */
static int FillVersion(int32_t *info, size_t size, uint8_t *productType)
{
    struct utsname name;
    if (info[0] != (int32_t)size)
        return 0;
    uname(&name);
    memset(info + 1, 0, size - sizeof *info);
    sscanf(name.release, "%d.%d.%d", &info[1], &info[2], &info[3]);
    info[4] = 2;                               /* VER_PLATFORM_WIN32_NT */
    *productType = 1;                          /* VER_NT_WORKSTATION */
    return 1;
}

int GetVersionExW(OSVERSIONINFOEXW *info)
{
    return FillVersion(&info->dwOSVersionInfoSize, sizeof *info, &info->wProductType);
}

int GetVersionExA(OSVERSIONINFOEXA *info)
{
    return FillVersion(&info->dwOSVersionInfoSize, sizeof *info, &info->wProductType);
}
