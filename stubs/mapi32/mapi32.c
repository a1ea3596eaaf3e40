/*
 * Plain stand-in for Windows' MAPI32.DLL (Simple MAPI), for Linux machines without a mail client.
 * Not Microsoft's library: it acts as a mail client whose outbox is the folder named by the
 * environment variable MAPI_OUTBOX. MAPISendMail writes each message there as one text file.
 * Built by WelroMex.csproj into bin/libMAPI32.DLL.so, the name Mono looks for beside the exe.
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <unistd.h>

typedef uint32_t ULONG;
typedef uintptr_t LHANDLE;

typedef struct
{
    ULONG ulReserved;
    ULONG ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    ULONG ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct
{
    ULONG ulReserved;
    ULONG flFlags;
    ULONG nPosition;
    char *lpszPathName;
    char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    ULONG ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    ULONG flFlags;
    MapiRecipDesc *lpOriginator;
    ULONG nRecipCount;
    MapiRecipDesc *lpRecips;
    ULONG nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

#define MAPI_DIALOG 0x00000008
#define MAPI_E_FAILURE 2
#define MAPI_E_LOGIN_FAILURE 3

static const char *recip_classes[] = { "From", "To", "Cc", "Bcc" };
static int message_count = 0;

ULONG MAPILogon(uintptr_t ulUIParam, char *lpszProfileName, char *lpszPassword, ULONG flFlags, ULONG ulReserved, LHANDLE *lplhSession)
{
    if (getenv("MAPI_OUTBOX") == NULL)
        return MAPI_E_LOGIN_FAILURE;
    *lplhSession = 1;
    return 0;
}

ULONG MAPISendMail(LHANDLE lhSession, uintptr_t ulUIParam, MapiMessage *lpMessage, ULONG flFlags, ULONG ulReserved)
{
    const char *outbox = getenv("MAPI_OUTBOX");
    char path[4096];
    FILE *f;
    ULONG i;

    if (outbox == NULL)
        return MAPI_E_LOGIN_FAILURE;
    snprintf(path, sizeof(path), "%s/message-%d-%d.txt", outbox, (int)getpid(), ++message_count);
    f = fopen(path, "w");
    if (f == NULL)
        return MAPI_E_FAILURE;
    fprintf(f, "Dialog: %s\n", (flFlags & MAPI_DIALOG) ? "yes" : "no");
    for (i = 0; i < lpMessage->nRecipCount; i++)
        fprintf(f, "%s: %s\n", recip_classes[lpMessage->lpRecips[i].ulRecipClass & 3], lpMessage->lpRecips[i].lpszAddress);
    fprintf(f, "Subject: %s\n", lpMessage->lpszSubject ? lpMessage->lpszSubject : "");
    for (i = 0; i < lpMessage->nFileCount; i++)
        fprintf(f, "Attachment: %s\n", lpMessage->lpFiles[i].lpszPathName);
    fprintf(f, "\n%s", lpMessage->lpszNoteText ? lpMessage->lpszNoteText : "");
    fclose(f);
    return 0;
}

ULONG MAPILogoff(LHANDLE lhSession, uintptr_t ulUIParam, ULONG flFlags, ULONG ulReserved)
{
    return 0;
}
