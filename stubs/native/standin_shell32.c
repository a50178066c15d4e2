/* Stand-in for shell32.dll's SHGetSpecialFolderPath (the ANSI form), which UkeyDetector.exe calls for the
 * folder of the vendor INI UTCEKACI (CSIDL_SYSTEMX86 = 41; CSIDL_SYSTEM = 37). Mono has no system folder:
 * the stand-in key's folder, $UTCEKACI_DIR, where make-key.sh writes the INI, answers for both. Any other
 * folder id gives FALSE and an empty path, as for a folder that does not exist. Mono maps shell32.dll to
 * this library (UkeyDetector's App.config) and passes the buffer as UTF-8 (MAX_PATH = 260 bytes). */
#include <stdlib.h>
#include <string.h>

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    const char *dir = getenv("UTCEKACI_DIR");
    (void)hwndOwner;
    (void)fCreate;
    lpszPath[0] = '\0';
    if ((nFolder != 41 && nFolder != 37) || !dir || !*dir)
        return 0;
    strncpy(lpszPath, dir, 259);
    lpszPath[259] = '\0';
    return 1;
}
