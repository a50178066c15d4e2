/* Stand-in for kernel32.dll's GetPrivateProfileString (the ANSI form), the one kernel32 call on the path
 * of the key jobs: the product reads the vendor INI file UTCEKACI with it (TorbeRio/UExterns.cs).
 * Mono maps kernel32.dll to this library (Security/Security.dll.config) and passes the strings as UTF-8.
 *
 * Windows behaviour kept: section and key names match without regard to (ASCII) case, the first match
 * wins, lines starting with ';' are comments, names and the value are trimmed of blanks and a value in
 * matching quotes loses them; a missing file, section or key gives lpDefault (NULL = "", trailing blanks
 * cut). At most nSize-1 bytes are copied, never splitting a UTF-8 character, and the count copied is
 * returned. Not kept: the NULL section or key form that lists names (no caller uses it). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = '\0';
    return s;
}

/* Finds [app] key in the file; returns a malloc'ed copy of the value, or NULL. */
static char *find_value(const char *app, const char *key, const char *file)
{
    FILE *f = fopen(file, "r");
    char *line = NULL, *found = NULL;
    size_t cap = 0;
    int in_section = 0, first = 1;

    if (!f)
        return NULL;
    while (!found && getline(&line, &cap, f) != -1) {
        char *s = line, *eq;
        if (first && (unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
            s += 3; /* UTF-8 byte order mark */
        first = 0;
        s = trim(s);
        if (*s == ';' || *s == '\0')
            continue;
        if (*s == '[') {
            char *close = strchr(s, ']');
            if (close)
                *close = '\0';
            in_section = strcasecmp(trim(s + 1), app) == 0;
            continue;
        }
        if (!in_section || !(eq = strchr(s, '=')))
            continue;
        *eq = '\0';
        if (strcasecmp(trim(s), key) == 0) {
            char *v = trim(eq + 1);
            size_t n = strlen(v);
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) {
                v[n - 1] = '\0';
                v++;
            }
            found = strdup(v);
        }
    }
    free(line);
    fclose(f);
    return found;
}

int GetPrivateProfileStringA(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
                             char *lpReturnedString, int nSize, const char *lpFileName)
{
    char *value = NULL;
    const char *src;
    size_t n;

    if (!lpReturnedString || nSize <= 0)
        return 0;
    if (lpAppName && lpKeyName && lpFileName)
        value = find_value(lpAppName, lpKeyName, lpFileName);
    src = value ? value : (lpDefault ? lpDefault : "");
    n = strlen(src);
    if (!value)
        while (n > 0 && src[n - 1] == ' ')
            n--;
    if (n > (size_t)nSize - 1) {
        n = (size_t)nSize - 1;
        while (n > 0 && ((unsigned char)src[n] & 0xC0) == 0x80)
            n--; /* src[n] continues a character: cut before that character */
    }
    memcpy(lpReturnedString, src, n);
    lpReturnedString[n] = '\0';
    free(value);
    return (int)n;
}

/* The name as the C# code declares it; Mono looks it up before the "A" form. */
int GetPrivateProfileString(const char *, const char *, const char *, char *, int, const char *)
    __attribute__((alias("GetPrivateProfileStringA")));
