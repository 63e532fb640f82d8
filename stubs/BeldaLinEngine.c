/* Stand-in for the X-Sec native engine library (libBeldaLinEngine), which can't be had here.
   ScanFile reads the file and names a verdict from a few byte markers; no signature is checked. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SCAN_FINISHED 0x2000
#define SCAN_CAN_NOT_ACCESS 0x2001
#define HOLDS(marker) memmem(data, size, marker, sizeof(marker) - 1)

static const char *Verdict(const char *data, size_t size, int heurEngineLevel)
{
    if (HOLDS("X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*"))
        return "Virus.EICAR-Test-File";
    if (heurEngineLevel > 0 && HOLDS("WScript.Shell"))
        return "Heur:Trojan.Script.ShellRunner";
    if (HOLDS("eval(unescape("))
        return "Suspicious:Script.Obfuscated";
    return "Clean";
}

int ScanFile(const char *path, int fileFormat, int heurEngineLevel, char *result)
{
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return SCAN_CAN_NOT_ACCESS;
    char chunk[65536], *data = NULL;
    size_t size = 0, n;
    while ((n = fread(chunk, 1, sizeof(chunk), file)) > 0)
    {
        data = realloc(data, size + n);
        memcpy(data + size, chunk, n);
        size += n;
    }
    int failed = ferror(file);
    fclose(file);
    if (!failed)
        snprintf(result, 64, "%s", Verdict(data, size, heurEngineLevel));
    free(data);
    return failed ? SCAN_CAN_NOT_ACCESS : SCAN_FINISHED;
}

int SignVerify(const char *path)
{
    return 0;
}

int GetFileCertNameMD5(const char *path, char *certNameMD5)
{
    return 0;
}
