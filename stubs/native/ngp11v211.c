/* Stand-in for ngp11v211.dll, the key vendor's PKCS#11 library, as far as TorbeRio/GetPinCount.cs imports it:
 * C_Initialize, C_Finalize, C_GetSlotList, C_GetSlotInfo, C_GetTokenInfo and the vendor extension
 * E_GetAuxFunctionList, whose table entry 7 is GetPinInfo (PIN tries left). The C_ calls go to the stand-in
 * key's PKCS#11 module ($UTCEKACI_DIR/ngp11v211.dll, standin_token.c); Mono maps ngp11v211.dll to this library
 * (Security/Security.dll.config).
 *
 * The C# declarations were written for 32-bit Windows: CK_ULONG, slot ids and flags are 4 bytes and the
 * pointer arguments are passed as uint. The module here has 8-byte CK_ULONG, so each call converts between
 * the two layouts. GetPinInfo derives the tries left from the token's PIN flags, which the module sets from
 * its retry counter (locked 0, final try 1, count low 2) and otherwise answers the maximum, UTCEKACI [PinCount] max
 * (default 10). */
#include "standin_pkcs11.h"
#include <stdint.h>
#include <string.h>

typedef struct {
    unsigned char slotDescription[64], manufacturerID[32];
    CK_ULONG flags;
    CK_VERSION hardwareVersion, firmwareVersion;
} CK_SLOT_INFO;

/* The caller's types: GetPinCount.cs, 4-byte integers. */
#pragma pack(push, 1)
typedef struct {
    unsigned char slotDescription[64], manufacturerID[32];
    uint32_t flags;
    CK_VERSION hardwareVersion, firmwareVersion;
} W_SLOT_INFO;
typedef struct {
    unsigned char label[32], manufacturerID[32], model[16], serialNumber[16];
    uint32_t flags, ulMaxSessionCount, ulSessionCount, ulMaxRwSessionCount, ulRwSessionCount, ulMaxPinLen,
        ulMinPinLen, ulTotalPublicMemory, ulFreePublicMemory, ulTotalPrivateMemory, ulFreePrivateMemory;
    CK_VERSION hardwareVersion, firmwareVersion;
    unsigned char utcTime[16];
} W_TOKEN_INFO;
typedef struct {
    uint8_t bSOPinMaxRetries, bSOPinCurCounter, bUserPinMaxRetries, bUserPinCurCounter;
    uint32_t pinflags;
} AUX_PIN_INFO;
#pragma pack(pop)
#pragma pack(push, 4)
typedef struct {
    CK_VERSION version;
    uint32_t ulFuncCount;
    void *pFunc[20];
} AUX_FUNC_LIST;
#pragma pack(pop)
_Static_assert(sizeof(W_SLOT_INFO) == 104 && sizeof(W_TOKEN_INFO) == 160 && sizeof(AUX_PIN_INFO) == 8,
               "layouts of GetPinCount.cs");

#define CKR_OK 0x0UL
#define CKR_HOST_MEMORY 0x2UL
#define CKR_GENERAL_ERROR 0x5UL
#define CKR_ARGUMENTS_BAD 0x7UL
#define CKR_CRYPTOKI_NOT_INITIALIZED 0x190UL
#define CKF_USER_PIN_COUNT_LOW 0x10000UL
#define CKF_USER_PIN_FINAL_TRY 0x20000UL
#define CKF_USER_PIN_LOCKED 0x40000UL
#define CKF_SO_PIN_COUNT_LOW 0x100000UL
#define CKF_SO_PIN_FINAL_TRY 0x200000UL
#define CKF_SO_PIN_LOCKED 0x400000UL
#define PIN_FLAGS 0x770000UL

int GetPrivateProfileStringA(const char *, const char *, const char *, char *, int, const char *);

static CK_RV (*m_Initialize)(void *);
static CK_RV (*m_Finalize)(void *);
static CK_RV (*m_GetSlotList)(unsigned char, CK_ULONG *, CK_ULONG *);
static CK_RV (*m_GetSlotInfo)(CK_ULONG, CK_SLOT_INFO *);
static CK_RV (*m_GetTokenInfo)(CK_ULONG, CK_TOKEN_INFO *);

/* Loaded when this library is: Mono loads P/Invoke libraries RTLD_GLOBAL, and the C_ exports here (4-byte
 * layout) would otherwise take the place of the module's own in the function table that the module's
 * C_GetFunctionList gives Pkcs11Interop. RTLD_DEEPBIND binds the module to its own functions. */
__attribute__((constructor)) static void load_module(void)
{
    const char *dir = getenv("UTCEKACI_DIR");
    char path[4096];
    void *module;
    CK_FUNCTION_LIST *list;
    CK_RV (*get_list)(CK_FUNCTION_LIST **);

    snprintf(path, sizeof path, "%s/ngp11v211.dll", dir && *dir ? dir : "/tmp/security-standin");
    module = dlopen(path, RTLD_NOW | RTLD_LOCAL | RTLD_DEEPBIND);
    if (!module) {
        fprintf(stderr, "ngp11v211 stand-in: %s\n", dlerror());
        return;
    }
    /* The module's function list (PKCS#11 2.40 order), which holds its PIN retry counter. */
    get_list = (CK_RV(*)(CK_FUNCTION_LIST **))dlsym(module, "C_GetFunctionList");
    if (!get_list || get_list(&list) != CKR_OK)
        return;
    m_Initialize = (CK_RV(*)(void *))list->f[0];
    m_Finalize = (CK_RV(*)(void *))list->f[1];
    m_GetSlotList = (CK_RV(*)(unsigned char, CK_ULONG *, CK_ULONG *))list->f[4];
    m_GetSlotInfo = (CK_RV(*)(CK_ULONG, CK_SLOT_INFO *))list->f[5];
    m_GetTokenInfo = (CK_RV(*)(CK_ULONG, CK_TOKEN_INFO *))list->f[6];
}

/* A CK_ULONG as 4 bytes: "unavailable" (all ones) stays all ones, larger values stop just below it. */
static uint32_t u32(CK_ULONG v)
{
    return v == (CK_ULONG)-1 ? 0xFFFFFFFFu : v > 0xFFFFFFFEUL ? 0xFFFFFFFEu : (uint32_t)v;
}

/* pInitArgs is declared uint: only 0 (NULL) can come through it. */
uint32_t C_Initialize(uint32_t pInitArgs)
{
    if (!m_Initialize)
        return CKR_GENERAL_ERROR;
    return pInitArgs ? CKR_ARGUMENTS_BAD : (uint32_t)m_Initialize(NULL);
}

uint32_t C_Finalize(uint32_t pReserved)
{
    if (!m_Finalize)
        return CKR_GENERAL_ERROR;
    return pReserved ? CKR_ARGUMENTS_BAD : (uint32_t)m_Finalize(NULL);
}

/* pSlotList is 0 (uint overload, count only) or points to 4-byte slot ids (C_GetSlotList2, ref uint). */
uint32_t C_GetSlotList(unsigned char tokenPresent, uint32_t *pSlotList, uint32_t *pulCount)
{
    CK_ULONG count, *ids = NULL, i;
    CK_RV rv;

    if (!m_GetSlotList)
        return CKR_GENERAL_ERROR;
    if (!pulCount)
        return CKR_ARGUMENTS_BAD;
    count = *pulCount;
    if (pSlotList && !(ids = calloc(count ? count : 1, sizeof *ids)))
        return CKR_HOST_MEMORY;
    rv = m_GetSlotList(tokenPresent, ids, &count);
    for (i = 0; rv == CKR_OK && pSlotList && i < count; i++) {
        if (ids[i] > 0xFFFFFFFFUL)
            rv = CKR_GENERAL_ERROR; /* a slot id the 4-byte caller cannot hold */
        else
            pSlotList[i] = (uint32_t)ids[i];
    }
    *pulCount = (uint32_t)count;
    free(ids);
    return (uint32_t)rv;
}

uint32_t C_GetSlotInfo(uint32_t slotID, W_SLOT_INFO *pInfo)
{
    CK_SLOT_INFO si;
    CK_RV rv;

    if (!m_GetSlotInfo)
        return CKR_GENERAL_ERROR;
    if (!pInfo)
        return CKR_ARGUMENTS_BAD;
    rv = m_GetSlotInfo(slotID, &si);
    if (rv == CKR_OK) {
        memcpy(pInfo->slotDescription, si.slotDescription, 64);
        memcpy(pInfo->manufacturerID, si.manufacturerID, 32);
        pInfo->flags = u32(si.flags);
        pInfo->hardwareVersion = si.hardwareVersion;
        pInfo->firmwareVersion = si.firmwareVersion;
    }
    return (uint32_t)rv;
}

uint32_t C_GetTokenInfo(uint32_t slotID, W_TOKEN_INFO *pInfo)
{
    CK_TOKEN_INFO ti;
    CK_RV rv;

    if (!m_GetTokenInfo)
        return CKR_GENERAL_ERROR;
    if (!pInfo)
        return CKR_ARGUMENTS_BAD;
    rv = m_GetTokenInfo(slotID, &ti);
    if (rv == CKR_OK) {
        memcpy(pInfo->label, ti.label, 32);
        memcpy(pInfo->manufacturerID, ti.manufacturerID, 32);
        memcpy(pInfo->model, ti.model, 16);
        memcpy(pInfo->serialNumber, ti.serialNumber, 16);
        pInfo->flags = u32(ti.flags);
        pInfo->ulMaxSessionCount = u32(ti.ulMaxSessionCount);
        pInfo->ulSessionCount = u32(ti.ulSessionCount);
        pInfo->ulMaxRwSessionCount = u32(ti.ulMaxRwSessionCount);
        pInfo->ulRwSessionCount = u32(ti.ulRwSessionCount);
        pInfo->ulMaxPinLen = u32(ti.ulMaxPinLen);
        pInfo->ulMinPinLen = u32(ti.ulMinPinLen);
        pInfo->ulTotalPublicMemory = u32(ti.ulTotalPublicMemory);
        pInfo->ulFreePublicMemory = u32(ti.ulFreePublicMemory);
        pInfo->ulTotalPrivateMemory = u32(ti.ulTotalPrivateMemory);
        pInfo->ulFreePrivateMemory = u32(ti.ulFreePrivateMemory);
        pInfo->hardwareVersion = ti.hardwareVersion;
        pInfo->firmwareVersion = ti.firmwareVersion;
        memcpy(pInfo->utcTime, ti.utcTime, 16);
    }
    return (uint32_t)rv;
}

/* UTCEKACI [PinCount] max, 1..255; 10 when unset. */
static unsigned max_tries(void)
{
    const char *dir = getenv("UTCEKACI_DIR");
    char path[4096], value[32];
    long max;

    if (!dir || snprintf(path, sizeof path, "%s/UTCEKACI", dir) >= (int)sizeof path)
        return 10;
    GetPrivateProfileStringA("PinCount", "max", "10", value, sizeof value, path);
    max = strtol(value, NULL, 10);
    return max < 1 ? 10 : max > 255 ? 255 : (unsigned)max;
}

static uint8_t tries_left(CK_ULONG flags, CK_ULONG locked, CK_ULONG final_try, CK_ULONG count_low, unsigned max)
{
    if (flags & locked)
        return 0;
    if (flags & final_try)
        return 1;
    if (flags & count_low)
        return max > 2 ? 2 : 1;
    return (uint8_t)max;
}

/* Entry 7 of the aux table (GETPININFO): the SO and user PIN tries of the token in slotID. Works whether
 * or not the caller has initialised the library, as the vendor's did. */
static uint32_t GetPinInfo(uint32_t slotID, AUX_PIN_INFO *pInfo)
{
    CK_TOKEN_INFO ti;
    CK_RV rv;
    unsigned max;

    if (!m_GetTokenInfo)
        return CKR_GENERAL_ERROR;
    if (!pInfo)
        return CKR_ARGUMENTS_BAD;
    rv = m_GetTokenInfo(slotID, &ti);
    if (rv == CKR_CRYPTOKI_NOT_INITIALIZED && m_Initialize(NULL) == CKR_OK) {
        rv = m_GetTokenInfo(slotID, &ti);
        m_Finalize(NULL);
    }
    if (rv != CKR_OK)
        return (uint32_t)rv;
    max = max_tries();
    pInfo->bSOPinMaxRetries = (uint8_t)max;
    pInfo->bSOPinCurCounter = tries_left(ti.flags, CKF_SO_PIN_LOCKED, CKF_SO_PIN_FINAL_TRY, CKF_SO_PIN_COUNT_LOW, max);
    pInfo->bUserPinMaxRetries = (uint8_t)max;
    pInfo->bUserPinCurCounter =
        tries_left(ti.flags, CKF_USER_PIN_LOCKED, CKF_USER_PIN_FINAL_TRY, CKF_USER_PIN_COUNT_LOW, max);
    pInfo->pinflags = (uint32_t)(ti.flags & PIN_FLAGS);
    return CKR_OK;
}

/* The vendor's table; of its entries only 7 (GetPinInfo) is called, the others stay empty. */
static AUX_FUNC_LIST aux_functions = { { 2, 11 }, 20, { [7] = (void *)GetPinInfo } };

uint32_t E_GetAuxFunctionList(AUX_FUNC_LIST **ppList)
{
    if (!ppList)
        return CKR_ARGUMENTS_BAD;
    *ppList = &aux_functions;
    return CKR_OK;
}
