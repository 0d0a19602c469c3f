/*
 * Stand-in for the Windows host: the few functions of wtsapi32, advapi32, kernel32 and winhttp
 * that the proxy library calls through DllImport, so that it runs under Mono on Linux. test.sh
 * builds this one file as libwtsapi32.so, libadvapi32.so, libkernel32.so and libwinhttp.so.
 *
 * - One active console session (id 1, "Console"); its user is `nobody`, or the account that
 *   WTS_SESSION_USER names. Only root (Windows: SYSTEM) gets its token, which is that user's uid,
 *   as Mono's WindowsIdentity takes it.
 * - A token's user SID is S-1-22-1-<uid>, the usual SID of a Unix user.
 * - WinHttpGetProxyForUrl reads the PAC script at a file: URL and returns the PROXY entries it
 *   names, in order. It runs no JavaScript.
 * Errors are Windows error codes, left in errno, where Mono's GetLastWin32Error reads them.
 */
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define ERROR_NO_SUCH_USER 1317
#define ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT 12167
#define TOKEN_USER_CLASS 1
#define WTS_ACTIVE 0
#define SESSION_ID 1
#define WINHTTP_ACCESS_TYPE_NO_PROXY 1
#define WINHTTP_ACCESS_TYPE_NAMED_PROXY 3
#define WINHTTP_AUTOPROXY_CONFIG_URL 2

static BOOL fail(int error)
{
    errno = error;
    return 0;
}

/* Strings cross as UTF-16, two bytes a character; these are all ASCII. */
static WCHAR *widen(const char *text)
{
    size_t length = strlen(text);
    WCHAR *wide = malloc((length + 1) * sizeof(WCHAR));
    for (size_t i = 0; i <= length; i++)
        wide[i] = (unsigned char)text[i];
    return wide;
}

/* ---- wtsapi32 ---- */

typedef struct { DWORD SessionId; char *pWinStationName; int State; } WTS_SESSION_INFOA;

BOOL WTSEnumerateSessionsA(void *server, DWORD reserved, DWORD version, WTS_SESSION_INFOA **sessions, DWORD *count)
{
    static char station[] = "Console";
    WTS_SESSION_INFOA *info = malloc(sizeof *info);
    info->SessionId = SESSION_ID;
    info->pWinStationName = station;
    info->State = WTS_ACTIVE;
    *sessions = info;
    *count = 1;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

BOOL WTSQueryUserToken(uint32_t sessionId, intptr_t *token)
{
    if (geteuid() != 0)
        return fail(ERROR_PRIVILEGE_NOT_HELD);
    if (sessionId != SESSION_ID)
        return fail(ERROR_INVALID_PARAMETER);

    const char *name = getenv("WTS_SESSION_USER");
    struct passwd *user = getpwnam(name && *name ? name : "nobody");
    if (!user)
        return fail(ERROR_NO_SUCH_USER);
    *token = user->pw_uid;
    return 1;
}

/* ---- advapi32 ---- */

/* Windows' binary SID: revision, sub-authority count, a big-endian 48-bit authority, then the
   sub-authorities. */
typedef struct { uint8_t Revision; uint8_t SubAuthorityCount; uint8_t Authority[6]; DWORD SubAuthority[2]; } SID;
typedef struct { SID *Sid; DWORD Attributes; } TOKEN_USER;

BOOL GetTokenInformation(intptr_t token, int informationClass, void *information, DWORD length, DWORD *returnLength)
{
    if (informationClass != TOKEN_USER_CLASS)
        return fail(ERROR_INVALID_PARAMETER);

    *returnLength = sizeof(TOKEN_USER) + sizeof(SID);
    if (!information || length < *returnLength)
        return fail(ERROR_INSUFFICIENT_BUFFER);

    TOKEN_USER *tokenUser = information;
    SID *sid = (SID *)(tokenUser + 1);
    *sid = (SID){ 1, 2, { 0, 0, 0, 0, 0, 22 }, { 1, (DWORD)token } };
    tokenUser->Sid = sid;
    tokenUser->Attributes = 0;
    return 1;
}

BOOL ConvertSidToStringSidW(SID *sid, WCHAR **stringSid)
{
    char text[128];
    uint64_t authority = 0;
    for (int i = 0; i < 6; i++)
        authority = authority << 8 | sid->Authority[i];
    int used = snprintf(text, sizeof text, "S-%u-%llu", sid->Revision, (unsigned long long)authority);
    for (int i = 0; i < sid->SubAuthorityCount; i++)
        used += snprintf(text + used, sizeof text - used, "-%u", sid->SubAuthority[i]);
    *stringSid = widen(text);
    return 1;
}

/* ---- kernel32 ---- */

BOOL CloseHandle(intptr_t handle)
{
    return 1;
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}

void *GlobalFree(void *memory)
{
    free(memory);
    return NULL;
}

/* ---- winhttp ---- */

typedef struct {
    DWORD dwFlags;
    DWORD dwAutoDetectFlags;
    const WCHAR *lpszAutoConfigUrl;
    void *lpvReserved;
    DWORD dwReserved;
    BOOL fAutoLogonIfChallenged;
} WINHTTP_AUTOPROXY_OPTIONS;

typedef struct { DWORD dwAccessType; WCHAR *lpszProxy; WCHAR *lpszProxyBypass; } WINHTTP_PROXY_INFO;

void *WinHttpOpen(const WCHAR *agent, DWORD accessType, const WCHAR *proxy, const WCHAR *bypass, DWORD flags)
{
    return malloc(1);
}

BOOL WinHttpCloseHandle(void *handle)
{
    free(handle);
    return 1;
}

static char *read_file_url(const WCHAR *url)
{
    char path[4096];
    size_t length = 0;
    while (url[length] && length < sizeof path - 1) {
        path[length] = url[length] < 128 ? (char)url[length] : '?';
        length++;
    }
    path[length] = 0;

    const char *file = strncmp(path, "file://", 7) == 0 ? path + 7 : strncmp(path, "file:", 5) == 0 ? path + 5 : NULL;
    FILE *stream = file ? fopen(file, "rb") : NULL;
    if (!stream)
        return NULL;

    char *script = NULL;
    size_t size = 0;
    FILE *text = open_memstream(&script, &size);
    int c;
    while ((c = fgetc(stream)) != EOF)
        fputc(c, text);
    fclose(stream);
    fclose(text);
    return script;
}

BOOL WinHttpGetProxyForUrl(void *session, const WCHAR *url, WINHTTP_AUTOPROXY_OPTIONS *options, WINHTTP_PROXY_INFO *proxyInfo)
{
    if (!session || !url || !(options->dwFlags & WINHTTP_AUTOPROXY_CONFIG_URL) || !options->lpszAutoConfigUrl)
        return fail(ERROR_INVALID_PARAMETER);

    char *script = read_file_url(options->lpszAutoConfigUrl);
    if (!script)
        return fail(ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT);

    /* Every "PROXY host:port" entry, in order, joined as "host:port;host:port". */
    char *list = calloc(strlen(script) + 1, 1);
    for (char *entry = strstr(script, "PROXY"); entry; entry = strstr(entry, "PROXY")) {
        entry += 5;
        size_t skip = strspn(entry, " \t"), length = strcspn(entry + skip, "; \t\r\n\"'");
        if (skip > 0 && length > 0) {
            if (*list)
                strcat(list, ";");
            strncat(list, entry + skip, length);
        }
    }
    free(script);

    proxyInfo->dwAccessType = *list ? WINHTTP_ACCESS_TYPE_NAMED_PROXY : WINHTTP_ACCESS_TYPE_NO_PROXY;
    proxyInfo->lpszProxy = *list ? widen(list) : NULL;
    proxyInfo->lpszProxyBypass = NULL;
    free(list);
    return 1;
}
