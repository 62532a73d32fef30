/*
 * Stand-in for the Windows OLE Automation library's type library functions (oleaut32.dll), built
 * to liboleaut32.so beside NorroFen.SudoVpnProviderExe.exe. It holds only the two functions that
 * the program's TypeLib calls. LoadTypeLibEx reads a type library file at a UTF-16 path, in this
 * stand-in's form: one text line with the library's GUID, its major.minor version and its LCID,
 * for example "{01234567-89ab-cdef-0123-456789abcdef} 1.0 0". It hands out an ITypeLib whose
 * GetLibAttr answers those. Registering and unregistering keep no state here, because nothing on
 * this machine reads a type library registration.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef uint16_t WORD;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define TYPE_E_CANTLOADLIBRARY ((HRESULT)0x80029C4A)
#define SYS_WIN32 1

typedef struct
{
    DWORD data1;
    WORD data2;
    WORD data3;
    unsigned char data4[8];
} GUID;

typedef struct
{
    GUID guid;
    DWORD lcid;
    int32_t syskind;
    WORD wMajorVerNum;
    WORD wMinorVerNum;
    WORD wLibFlags;
} TLIBATTR;

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_ITypeLib = {0x00020402, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};

typedef struct TypeLib TypeLib;
typedef struct
{
    HRESULT (*QueryInterface)(TypeLib *self, const GUID *riid, void **object);
    DWORD (*AddRef)(TypeLib *self);
    DWORD (*Release)(TypeLib *self);
    HRESULT (*GetTypeInfoCount)();
    HRESULT (*GetTypeInfo)();
    HRESULT (*GetTypeInfoType)();
    HRESULT (*GetTypeInfoOfGuid)();
    HRESULT (*GetLibAttr)(TypeLib *self, TLIBATTR **attr);
    HRESULT (*GetTypeComp)();
    HRESULT (*GetDocumentation)();
    HRESULT (*IsName)();
    HRESULT (*FindName)();
    void (*ReleaseTLibAttr)(TypeLib *self, TLIBATTR *attr);
} TypeLibVtbl;
struct TypeLib
{
    const TypeLibVtbl *lpVtbl;
    DWORD references;
    TLIBATTR attr;
};

static HRESULT QueryInterface(TypeLib *self, const GUID *riid, void **object)
{
    if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(riid, &IID_ITypeLib, sizeof(GUID)) != 0)
    {
        *object = NULL;
        return E_NOINTERFACE;
    }
    self->lpVtbl->AddRef(self);
    *object = self;
    return S_OK;
}

static DWORD AddRef(TypeLib *self)
{
    return __atomic_add_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
}

static DWORD Release(TypeLib *self)
{
    DWORD references = __atomic_sub_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
    if (references == 0)
    {
        free(self);
    }
    return references;
}

static HRESULT NotImplemented()
{
    return E_NOTIMPL;
}

static HRESULT GetLibAttr(TypeLib *self, TLIBATTR **attr)
{
    *attr = malloc(sizeof(TLIBATTR));
    if (*attr == NULL)
    {
        return E_OUTOFMEMORY;
    }
    **attr = self->attr;
    return S_OK;
}

static void ReleaseTLibAttr(TypeLib *self, TLIBATTR *attr)
{
    free(attr);
}

static const TypeLibVtbl typeLibVtbl = {
    QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented, NotImplemented,
    GetLibAttr, NotImplemented, NotImplemented, NotImplemented, NotImplemented, ReleaseTLibAttr};

/* Opens the file at a UTF-16 path, converted to this machine's UTF-8 file names. */
static FILE *openUtf16(const uint16_t *file)
{
    size_t length = 0;
    while (file[length] != 0)
    {
        length++;
    }
    char path[4096];
    char *in = (char *)file, *out = path;
    size_t inLeft = length * 2, outLeft = sizeof(path) - 1;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    if (converter == (iconv_t)-1)
    {
        return NULL;
    }
    size_t converted = iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    if (converted == (size_t)-1)
    {
        return NULL;
    }
    *out = 0;
    return fopen(path, "r");
}

HRESULT LoadTypeLibEx(const uint16_t *file, int32_t regkind, TypeLib **typeLib)
{
    *typeLib = NULL;
    FILE *stream = openUtf16(file);
    if (stream == NULL)
    {
        return TYPE_E_CANTLOADLIBRARY;
    }
    TLIBATTR attr = {0};
    unsigned char *d = attr.guid.data4;
    int fields = fscanf(stream, " {%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx} %hu.%hu %u",
                        &attr.guid.data1, &attr.guid.data2, &attr.guid.data3, &d[0], &d[1], &d[2], &d[3], &d[4],
                        &d[5], &d[6], &d[7], &attr.wMajorVerNum, &attr.wMinorVerNum, &attr.lcid);
    fclose(stream);
    if (fields != 14)
    {
        return TYPE_E_CANTLOADLIBRARY;
    }
    attr.syskind = SYS_WIN32;
    TypeLib *result = malloc(sizeof(TypeLib));
    if (result == NULL)
    {
        return E_OUTOFMEMORY;
    }
    result->lpVtbl = &typeLibVtbl;
    result->references = 1;
    result->attr = attr;
    *typeLib = result;
    return S_OK;
}

HRESULT UnRegisterTypeLib(const GUID *libID, WORD wVerMajor, WORD wVerMinor, DWORD lcid, int32_t syskind)
{
    return S_OK;
}
