/* Stand-in for advapi32.dll as far as PriveDor.Utils.CSP imports it (the key's Windows CSP login of
 * Pridevio.Cores.UTCKey.LoginKey for keys other than FT3000): CryptAcquireContextW, CryptSetProvParam with
 * PP_KEYEXCHANGE_PIN, CryptReleaseContext. The CSP is the stand-in key's: the PIN is checked by a login to
 * the key's PKCS#11 module (env PKCS11_MODULE, else SoftHSM2's), first slot with a token. Mono maps
 * advapi32.dll to this library (Security/Security.dll.config). A wrong PIN answers FALSE with errno set
 * (Marshal.GetLastWin32Error reads it). */
#include "standin_pkcs11.h"
#include <errno.h>
#include <stdint.h>
#include <string.h>

#define CKR_OK 0UL
#define CKR_USER_ALREADY_LOGGED_IN 0x100UL
#define CKR_CRYPTOKI_ALREADY_INITIALIZED 0x191UL
#define PP_KEYEXCHANGE_PIN 32

static CK_RV login(const char *pin)
{
    const char *path = getenv("PKCS11_MODULE");
    void *module = dlopen(path && *path ? path : "/usr/lib/softhsm/libsofthsm2.so", RTLD_NOW | RTLD_LOCAL | RTLD_DEEPBIND);
    if (!module)
        return 0x5UL; /* CKR_GENERAL_ERROR */
    CK_RV (*init)(void *) = (CK_RV(*)(void *))dlsym(module, "C_Initialize");
    CK_RV (*fini)(void *) = (CK_RV(*)(void *))dlsym(module, "C_Finalize");
    CK_RV (*slots)(unsigned char, CK_ULONG *, CK_ULONG *) = (CK_RV(*)(unsigned char, CK_ULONG *, CK_ULONG *))dlsym(module, "C_GetSlotList");
    CK_RV (*open)(CK_ULONG, CK_ULONG, void *, void *, CK_ULONG *) = (CK_RV(*)(CK_ULONG, CK_ULONG, void *, void *, CK_ULONG *))dlsym(module, "C_OpenSession");
    CK_RV (*in)(CK_ULONG, CK_ULONG, const unsigned char *, CK_ULONG) = (CK_RV(*)(CK_ULONG, CK_ULONG, const unsigned char *, CK_ULONG))dlsym(module, "C_Login");
    CK_RV (*out)(CK_ULONG) = (CK_RV(*)(CK_ULONG))dlsym(module, "C_Logout");
    CK_RV (*close)(CK_ULONG) = (CK_RV(*)(CK_ULONG))dlsym(module, "C_CloseSession");
    CK_RV rv = init(NULL);
    int initialized = rv == CKR_OK;
    if (rv != CKR_OK && rv != CKR_CRYPTOKI_ALREADY_INITIALIZED)
        return rv;
    CK_ULONG slot[16], count = 16, session = 0;
    rv = slots(1, slot, &count);
    if (rv == CKR_OK && count == 0)
        rv = 0xE0UL; /* CKR_TOKEN_NOT_PRESENT */
    if (rv == CKR_OK)
        rv = open(slot[0], 4 /* CKF_SERIAL_SESSION */, NULL, NULL, &session);
    if (rv == CKR_OK)
    {
        rv = in(session, 1 /* CKU_USER */, (const unsigned char *)pin, strlen(pin));
        if (rv == CKR_OK)
            out(session);
        else if (rv == CKR_USER_ALREADY_LOGGED_IN)
            rv = CKR_OK;
        close(session);
    }
    if (initialized)
        fini(NULL);
    return rv;
}

int32_t CryptAcquireContextW(intptr_t *phProv, const uint16_t *container, const uint16_t *provider, uint32_t type, uint32_t flags)
{
    *phProv = 1;
    return 1;
}

int32_t CryptSetProvParam(intptr_t hProv, uint32_t param, const char *data, uint32_t flags)
{
    if (param != PP_KEYEXCHANGE_PIN || data == NULL)
    {
        errno = 87; /* ERROR_INVALID_PARAMETER */
        return 0;
    }
    CK_RV rv = login(data);
    if (rv != CKR_OK)
    {
        errno = rv == 0xA0UL /* CKR_PIN_INCORRECT */ ? 0x8010006B /* SCARD_W_WRONG_CHV */ : (int)rv;
        return 0;
    }
    return 1;
}

int32_t CryptReleaseContext(intptr_t hProv, uint32_t flags)
{
    return 1;
}
