/* Stand-in for the USB key's PKCS#11 module (the file the INI names, $UTCEKACI_DIR/ngp11v211.dll): SoftHSM2's
 * module (env PKCS11_MODULE, else SoftHSM2's), which this library is linked to, with the user PIN's retry
 * counter that a key keeps and SoftHSM2 does not. A wrong user PIN at C_Login takes one try off, a right one
 * (or C_InitPIN, the SO's reset of the user PIN) gives back the maximum, UTCEKACI [PinCount] max (default 10);
 * with no tries left C_Login answers CKR_PIN_LOCKED. C_GetTokenInfo reports the counter in the token's PIN
 * flags (count low, final try, locked). The counter is the file userpin.tries in $UTCEKACI_DIR, so
 * that every process sees one key. The counter is in the function list (C_GetFunctionList), which Pkcs11Interop
 * and libngp11v211 use; a caller that looks each name up gets SoftHSM2's own functions through the link (these
 * are not exported under their names: SoftHSM2's own function list, linked here, would take them). */
#include "standin_pkcs11.h"

#define CKR_OK 0x0UL
#define CKR_GENERAL_ERROR 0x5UL
#define CKR_PIN_INCORRECT 0xA0UL
#define CKR_PIN_LOCKED 0xA4UL
#define CKU_USER 1UL
#define CKF_USER_PIN_COUNT_LOW 0x10000UL
#define CKF_USER_PIN_FINAL_TRY 0x20000UL
#define CKF_USER_PIN_LOCKED 0x40000UL

int GetPrivateProfileStringA(const char *, const char *, const char *, char *, int, const char *);

static CK_FUNCTION_LIST *real, list;

static void path_of(char *path, size_t size, const char *name)
{
    const char *dir = getenv("UTCEKACI_DIR");
    snprintf(path, size, "%s/%s", dir && *dir ? dir : "/tmp/security-standin", name);
}

static long max_tries(void)
{
    char path[4096], value[32];
    long max;
    path_of(path, sizeof path, "UTCEKACI");
    GetPrivateProfileStringA("PinCount", "max", "10", value, sizeof value, path);
    max = strtol(value, NULL, 10);
    return max < 1 ? 10 : max > 255 ? 255 : max;
}

static long tries_left(void)
{
    char path[4096];
    long left = -1;
    FILE *f;
    path_of(path, sizeof path, "userpin.tries");
    if ((f = fopen(path, "r"))) {
        if (fscanf(f, "%ld", &left) != 1)
            left = -1;
        fclose(f);
    }
    return left < 0 ? max_tries() : left;
}

static void set_tries_left(long left)
{
    char path[4096];
    FILE *f;
    path_of(path, sizeof path, "userpin.tries");
    if ((f = fopen(path, "w"))) {
        fprintf(f, "%ld\n", left);
        fclose(f);
    }
}

static CK_RV load(void)
{
    const char *path = getenv("PKCS11_MODULE");
    void *module;
    CK_RV (*get)(CK_FUNCTION_LIST **);
    if (real)
        return CKR_OK;
    module = dlopen(path && *path ? path : "/usr/lib/softhsm/libsofthsm2.so", RTLD_NOW | RTLD_LOCAL | RTLD_DEEPBIND);
    get = module ? (CK_RV(*)(CK_FUNCTION_LIST **))dlsym(module, "C_GetFunctionList") : NULL;
    return get ? get(&real) : CKR_GENERAL_ERROR;
}

static CK_RV login(CK_ULONG session, CK_ULONG user, unsigned char *pin, CK_ULONG len)
{
    CK_RV rv;
    long left;
    if (load() != CKR_OK)
        return CKR_GENERAL_ERROR;
    if (user != CKU_USER)
        return ((CK_RV(*)(CK_ULONG, CK_ULONG, unsigned char *, CK_ULONG))real->f[18])(session, user, pin, len);
    if ((left = tries_left()) == 0)
        return CKR_PIN_LOCKED;
    rv = ((CK_RV(*)(CK_ULONG, CK_ULONG, unsigned char *, CK_ULONG))real->f[18])(session, user, pin, len);
    if (rv == CKR_PIN_INCORRECT)
        set_tries_left(left - 1);
    else if (rv == CKR_OK)
        set_tries_left(max_tries());
    return rv;
}

static CK_RV init_pin(CK_ULONG session, unsigned char *pin, CK_ULONG len)
{
    CK_RV rv;
    if (load() != CKR_OK)
        return CKR_GENERAL_ERROR;
    rv = ((CK_RV(*)(CK_ULONG, unsigned char *, CK_ULONG))real->f[10])(session, pin, len);
    if (rv == CKR_OK)
        set_tries_left(max_tries());
    return rv;
}

static CK_RV token_info(CK_ULONG slot, CK_TOKEN_INFO *info)
{
    CK_RV rv;
    long left, max;
    if (load() != CKR_OK)
        return CKR_GENERAL_ERROR;
    rv = ((CK_RV(*)(CK_ULONG, CK_TOKEN_INFO *))real->f[6])(slot, info);
    if (rv == CKR_OK) {
        left = tries_left();
        max = max_tries();
        info->flags &= ~(CKF_USER_PIN_COUNT_LOW | CKF_USER_PIN_FINAL_TRY | CKF_USER_PIN_LOCKED);
        info->flags |= left == 0 ? CKF_USER_PIN_LOCKED : left == 1 ? CKF_USER_PIN_FINAL_TRY : left < max ? CKF_USER_PIN_COUNT_LOW : 0;
    }
    return rv;
}

static CK_RV function_list(CK_FUNCTION_LIST **ppList)
{
    if (load() != CKR_OK)
        return CKR_GENERAL_ERROR;
    list = *real;
    list.f[3] = (void *)function_list;
    list.f[6] = (void *)token_info;
    list.f[10] = (void *)init_pin;
    list.f[18] = (void *)login;
    *ppList = &list;
    return CKR_OK;
}

CK_RV C_GetFunctionList(CK_FUNCTION_LIST **ppList) { return function_list(ppList); }
