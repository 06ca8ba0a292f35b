/*
 * ole32.c - a stand-in for two Windows functions, for running the tool under
 * Mono on Linux. This is NOT Windows' ole32 and there is no COM here: it only
 * provides GetRunningObjectTable and CreateBindCtx as src/Utils.cs declares
 * them with [DllImport("ole32.dll")], and the few COM objects that
 * Utils.EnumRunningObjects / Utils.GetMonikerString use through their vtables
 * (IRunningObjectTable, IEnumMoniker, IMoniker, IBindCtx).
 *
 * Build:  gcc -shared -fPIC -O2 -o libole32.so ole32.c -ldl
 * Mono finds libole32.so when it lies beside the exe (no .config needed).
 *
 * The running object table lists the display names found in the environment
 * variable ROT_DISPLAY_NAMES, separated by '|' (UTF-8; empty parts are
 * skipped; unset or empty = an empty table). It is read at each
 * GetRunningObjectTable call. Only EnumRunning, IEnumMoniker's
 * Next/Skip/Reset/Clone and IMoniker's GetDisplayName do something; the other
 * methods return E_NOTIMPL. GetDisplayName's string is allocated with malloc,
 * which is what Mono 6.8 on Linux frees it with (g_free, i.e. free).
 *
 * Known limit, in Mono and not here: Mono 6.8 does not copy the pointers that
 * Next writes back into a managed [Out] IMoniker[] (the declaration of
 * ComTypes.IEnumMoniker.Next), so that array stays null; a declaration with a
 * blittable IntPtr[] instead receives the monikers.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK          ((HRESULT)0)
#define S_FALSE       ((HRESULT)1)
#define E_NOTIMPL     ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER     ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG  ((HRESULT)0x80070057)

/* Every object starts with its vtable pointer and a reference count. */
typedef struct Obj { void **vtbl; int refs; } Obj;

typedef struct { Obj o; int count; WCHAR **names; } Rot;     /* IRunningObjectTable */
typedef struct { Obj o; Rot *rot; int pos; } Enum;           /* IEnumMoniker */
typedef struct { Obj o; WCHAR *name; } Moniker;              /* IMoniker */
typedef struct { Obj o; } BindCtx;                           /* IBindCtx */

/* The standard IIDs are {xxxxxxxx-0000-0000-C000-000000000046}. */
static int is_iid(const GUID *g, uint32_t d1)
{
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    return g->d1 == d1 && g->d2 == 0 && g->d3 == 0 && memcmp(g->d4, tail, 8) == 0;
}

#define IID_IUnknown            0x00000000
#define IID_IBindCtx            0x0000000E
#define IID_IMoniker            0x0000000F
#define IID_IRunningObjectTable 0x00000010
#define IID_IEnumMoniker        0x00000102
#define IID_IPersistStream      0x00000109
#define IID_IPersist            0x0000010C

static void destroy(Obj *o);

static HRESULT AddRef(Obj *o) { return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static HRESULT Release(Obj *o)
{
    int left = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
    if (left == 0) destroy(o);
    return left;
}

static HRESULT NotImpl(void) { return E_NOTIMPL; }

static WCHAR *wcs_dup(const WCHAR *s)
{
    size_t n = 0;
    WCHAR *d;
    while (s[n]) n++;
    d = malloc((n + 1) * sizeof(WCHAR));
    if (d) memcpy(d, s, (n + 1) * sizeof(WCHAR));
    return d;
}

/* Converts n bytes of UTF-8 to a new NUL-terminated UTF-16 string (bad bytes become U+FFFD). */
static WCHAR *utf8_to_utf16(const char *s, size_t n)
{
    WCHAR *d = malloc((n + 1) * sizeof(WCHAR)), *p = d;
    size_t i = 0;
    if (!d) return NULL;
    while (i < n) {
        unsigned char c = (unsigned char)s[i];
        int more = c < 0x80 ? 0 : (c & 0xE0) == 0xC0 ? 1 : (c & 0xF0) == 0xE0 ? 2 : (c & 0xF8) == 0xF0 ? 3 : -1;
        uint32_t cp = more == 0 ? c : more == 1 ? (c & 0x1Fu) : more == 2 ? (c & 0x0Fu) : (c & 0x07u);
        int k;
        for (k = 1; more > 0 && k <= more && i + k < n && (s[i + k] & 0xC0) == 0x80; k++)
            cp = (cp << 6) | (s[i + k] & 0x3Fu);
        if (more < 0 || k <= more) { *p++ = 0xFFFD; i += more < 0 ? 1 : (size_t)k; continue; }
        i += (size_t)more + 1;
        if (cp >= 0x10000) {
            cp -= 0x10000;
            *p++ = (WCHAR)(0xD800 | (cp >> 10));
            *p++ = (WCHAR)(0xDC00 | (cp & 0x3FF));
        } else {
            *p++ = (WCHAR)cp;
        }
    }
    *p = 0;
    return d;
}

static Obj *new_obj(size_t size, void **vtbl)
{
    Obj *o = calloc(1, size);
    if (o) { o->vtbl = vtbl; o->refs = 1; }
    return o;
}

/* ---- QueryInterface, one per object kind ---- */

static HRESULT query(Obj *o, const GUID *iid, void **out, int ok)
{
    if (!out) return E_POINTER;
    *out = NULL;
    if (!iid) return E_INVALIDARG;
    if (!ok && !is_iid(iid, IID_IUnknown)) return E_NOINTERFACE;
    AddRef(o);
    *out = o;
    return S_OK;
}

static HRESULT RotQI(Obj *o, const GUID *iid, void **out)
{ return query(o, iid, out, iid && is_iid(iid, IID_IRunningObjectTable)); }

static HRESULT EnumQI(Obj *o, const GUID *iid, void **out)
{ return query(o, iid, out, iid && is_iid(iid, IID_IEnumMoniker)); }

static HRESULT MonikerQI(Obj *o, const GUID *iid, void **out)
{
    return query(o, iid, out, iid && (is_iid(iid, IID_IMoniker) || is_iid(iid, IID_IPersist) ||
                                      is_iid(iid, IID_IPersistStream)));
}

static HRESULT BindCtxQI(Obj *o, const GUID *iid, void **out)
{ return query(o, iid, out, iid && is_iid(iid, IID_IBindCtx)); }

/* ---- IMoniker ---- */

static HRESULT MonikerGetDisplayName(Moniker *m, void *pbc, void *pmkToLeft, WCHAR **out)
{
    (void)pbc; (void)pmkToLeft;
    if (!out) return E_POINTER;
    *out = wcs_dup(m->name); /* the caller frees it (CoTaskMemFree = free under Mono) */
    return *out ? S_OK : E_OUTOFMEMORY;
}

/* IUnknown 0-2, IPersist 3 (GetClassID), IPersistStream 4-7 (IsDirty, Load, Save,
 * GetSizeMax), IMoniker 8-22 (BindToObject, BindToStorage, Reduce, ComposeWith,
 * Enum, IsEqual, Hash, IsRunning, GetTimeOfLastChange, Inverse, CommonPrefixWith,
 * RelativePathTo, GetDisplayName = 20, ParseDisplayName, IsSystemMoniker). */
static void *moniker_vtbl[23] = {
    (void *)MonikerQI, (void *)AddRef, (void *)Release,
    (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)MonikerGetDisplayName, (void *)NotImpl,
    (void *)NotImpl,
};

/* ---- IEnumMoniker ---- */

static HRESULT EnumNext(Enum *e, uint32_t celt, Obj **rgelt, uint32_t *fetched)
{
    uint32_t got = 0;
    if (fetched) *fetched = 0;
    if (!rgelt || (celt > 1 && !fetched)) return E_POINTER;
    while (got < celt && e->pos < e->rot->count) {
        Moniker *m = (Moniker *)new_obj(sizeof(Moniker), moniker_vtbl);
        if (m) m->name = wcs_dup(e->rot->names[e->pos]);
        if (!m || !m->name) {
            free(m);
            while (got > 0) { Release(rgelt[--got]); rgelt[got] = NULL; }
            return E_OUTOFMEMORY;
        }
        rgelt[got++] = &m->o;
        e->pos++;
    }
    if (fetched) *fetched = got;
    return got == celt ? S_OK : S_FALSE;
}

static HRESULT EnumSkip(Enum *e, uint32_t celt)
{
    int left = e->rot->count - e->pos;
    if (celt > (uint32_t)left) { e->pos = e->rot->count; return S_FALSE; }
    e->pos += (int)celt;
    return S_OK;
}

static HRESULT EnumReset(Enum *e) { e->pos = 0; return S_OK; }

static void *enum_vtbl[7];

static Enum *new_enum(Rot *rot, int pos)
{
    Enum *e = (Enum *)new_obj(sizeof(Enum), enum_vtbl);
    if (!e) return NULL;
    AddRef(&rot->o);
    e->rot = rot;
    e->pos = pos;
    return e;
}

static HRESULT EnumClone(Enum *e, Enum **out)
{
    if (!out) return E_POINTER;
    *out = new_enum(e->rot, e->pos);
    return *out ? S_OK : E_OUTOFMEMORY;
}

static void *enum_vtbl[7] = {
    (void *)EnumQI, (void *)AddRef, (void *)Release,
    (void *)EnumNext, (void *)EnumSkip, (void *)EnumReset, (void *)EnumClone,
};

/* ---- IRunningObjectTable ---- */

static HRESULT RotEnumRunning(Rot *rot, Enum **out)
{
    if (!out) return E_POINTER;
    *out = new_enum(rot, 0);
    return *out ? S_OK : E_OUTOFMEMORY;
}

/* Register, Revoke, IsRunning, GetObject, NoteChangeTime, GetTimeOfLastChange, EnumRunning */
static void *rot_vtbl[10] = {
    (void *)RotQI, (void *)AddRef, (void *)Release,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)RotEnumRunning,
};

/* ---- IBindCtx ---- */

/* RegisterObjectBound, RevokeObjectBound, ReleaseBoundObjects, SetBindOptions,
 * GetBindOptions, GetRunningObjectTable, RegisterObjectParam, GetObjectParam,
 * EnumObjectParam, RevokeObjectParam */
static void *bindctx_vtbl[13] = {
    (void *)BindCtxQI, (void *)AddRef, (void *)Release,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
    (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl, (void *)NotImpl,
};

static void destroy(Obj *o)
{
    if (o->vtbl == (void **)rot_vtbl) {
        Rot *r = (Rot *)o;
        for (int i = 0; i < r->count; i++) free(r->names[i]);
        free(r->names);
    } else if (o->vtbl == (void **)enum_vtbl) {
        Release(&((Enum *)o)->rot->o);
    } else if (o->vtbl == (void **)moniker_vtbl) {
        free(((Moniker *)o)->name);
    }
    free(o);
}

/* ---- exported functions ---- */

HRESULT GetRunningObjectTable(uint32_t reserved, Rot **out)
{
    const char *env = getenv("ROT_DISPLAY_NAMES");
    const char *p = env ? env : "";
    Rot *rot;
    (void)reserved;
    if (!out) return E_INVALIDARG;
    *out = NULL;
    rot = (Rot *)new_obj(sizeof(Rot), rot_vtbl);
    if (!rot) return E_OUTOFMEMORY;
    rot->names = calloc(strlen(p) / 2 + 1, sizeof(WCHAR *)); /* enough for every non-empty part */
    if (!rot->names) { Release(&rot->o); return E_OUTOFMEMORY; }
    while (*p) {
        const char *bar = strchr(p, '|');
        size_t n = bar ? (size_t)(bar - p) : strlen(p);
        if (n > 0) {
            WCHAR *w = utf8_to_utf16(p, n);
            if (!w) { Release(&rot->o); return E_OUTOFMEMORY; }
            rot->names[rot->count++] = w;
        }
        p += n + (bar ? 1 : 0);
    }
    *out = rot;
    return S_OK;
}

HRESULT CreateBindCtx(uint32_t reserved, BindCtx **out)
{
    (void)reserved;
    if (!out) return E_INVALIDARG;
    *out = (BindCtx *)new_obj(sizeof(BindCtx), bindctx_vtbl);
    return *out ? S_OK : E_OUTOFMEMORY;
}
