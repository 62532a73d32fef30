/*
 * Stand-in for the Windows COM runtime (ole32.dll), built to libole32.so beside
 * NorroFen.SudoVpnProviderExe.exe. It holds only the functions that the program calls on its
 * jobs' paths, with their documented results: class objects are kept in a table under fresh
 * cookies; apartments are counted per thread; security is initialised once per process.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

typedef int32_t HRESULT;
typedef uint32_t DWORD;

#define S_OK ((HRESULT)0)
#define S_FALSE ((HRESULT)1)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define CO_E_OBJNOTREG ((HRESULT)0x800401FB)
#define RPC_E_CHANGED_MODE ((HRESULT)0x80010106)
#define RPC_E_TOO_LATE ((HRESULT)0x80010119)
#define COINIT_APARTMENTTHREADED 0x2

typedef struct IUnknown IUnknown;
typedef struct
{
    HRESULT (*QueryInterface)(IUnknown *self, const void *riid, void **object);
    DWORD (*AddRef)(IUnknown *self);
    DWORD (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown
{
    const IUnknownVtbl *lpVtbl;
};

typedef struct ClassObject
{
    DWORD cookie;
    IUnknown *object;
    struct ClassObject *next;
} ClassObject;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static ClassObject *classObjects;
static DWORD lastCookie;
static int securityInitialized;

static __thread int apartmentCount;
static __thread DWORD apartmentModel;

HRESULT CoInitializeEx(void *reserved, DWORD coInit)
{
    DWORD model = coInit & COINIT_APARTMENTTHREADED;
    if (apartmentCount == 0)
    {
        apartmentModel = model;
        apartmentCount = 1;
        return S_OK;
    }
    if (model != apartmentModel)
    {
        return RPC_E_CHANGED_MODE;
    }
    apartmentCount++;
    return S_FALSE;
}

void CoUninitialize(void)
{
    if (apartmentCount > 0)
    {
        apartmentCount--;
    }
}

HRESULT CoInitializeSecurity(void *securityDescriptor, int32_t authServiceCount, void *authServices, void *reserved1,
                             DWORD authLevel, DWORD impersonationLevel, void *authList, DWORD capabilities, void *reserved3)
{
    pthread_mutex_lock(&lock);
    HRESULT hr = securityInitialized ? RPC_E_TOO_LATE : S_OK;
    securityInitialized = 1;
    pthread_mutex_unlock(&lock);
    return hr;
}

HRESULT CoRegisterClassObject(const void *clsid, IUnknown *object, DWORD context, DWORD flags, DWORD *cookie)
{
    ClassObject *entry = malloc(sizeof(ClassObject));
    if (entry == NULL)
    {
        return E_OUTOFMEMORY;
    }
    object->lpVtbl->AddRef(object);
    pthread_mutex_lock(&lock);
    entry->cookie = ++lastCookie;
    entry->object = object;
    entry->next = classObjects;
    classObjects = entry;
    pthread_mutex_unlock(&lock);
    *cookie = entry->cookie;
    return S_OK;
}

HRESULT CoResumeClassObjects(void)
{
    return S_OK;
}

HRESULT CoRevokeClassObject(DWORD cookie)
{
    pthread_mutex_lock(&lock);
    ClassObject **link = &classObjects;
    while (*link != NULL && (*link)->cookie != cookie)
    {
        link = &(*link)->next;
    }
    ClassObject *entry = *link;
    if (entry != NULL)
    {
        *link = entry->next;
    }
    pthread_mutex_unlock(&lock);
    if (entry == NULL)
    {
        return CO_E_OBJNOTREG;
    }
    entry->object->lpVtbl->Release(entry->object);
    free(entry);
    return S_OK;
}
