/*
 * Plain stand-in for SHGetFolderPathA of Windows' Shell32.dll, for Linux machines.
 * Not Microsoft's library: whatever folder is asked for, it answers the application-data
 * folder, the environment variable APPDATA or else HOME.
 * Built by WelroMex.csproj into bin/libShell32.so, the name Mono looks for beside the exe.
 */
#include <stdlib.h>
#include <string.h>

#define MAX_PATH 260

long long SHGetFolderPathA(int hwndOwner, int nFolder, int hToken, int dwFlags, char *pszPath)
{
    const char *folder = getenv("APPDATA");

    if (folder == NULL)
        folder = getenv("HOME");
    if (folder == NULL)
        return 1;
    strncpy(pszPath, folder, MAX_PATH - 1);
    pszPath[MAX_PATH - 1] = '\0';
    return 0;
}
