/* Stand-in for Windows' ole32.dll, which Linux lacks: the class registration and activation that Mono's
 * COM interop calls (CoRegisterClassObject, CoCreateInstance), and native connection points
 * (IConnectionPoint) for the COM_ConnectionServer stand-in, whose sinks it hands back to that stand-in. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct Unknown Unknown;
typedef struct {
    HRESULT (*QueryInterface)(Unknown *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown { const UnknownVtbl *vtbl; };
typedef struct {
    UnknownVtbl unknown;
    HRESULT (*CreateInstance)(Unknown *self, Unknown *outer, const GUID *iid, void **object);
} ClassFactoryVtbl;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_ADVISELIMIT ((HRESULT)0x80040201)
#define MAX_CLASSES 16
#define MAX_SINKS 64

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IClassFactory = {0x00000001, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};

static struct { GUID clsid; Unknown *factory; } classes[MAX_CLASSES];
static int class_count;
static pthread_mutex_t classes_lock = PTHREAD_MUTEX_INITIALIZER;

HRESULT CoRegisterClassObject(const GUID *clsid, Unknown *factory, uint32_t context, uint32_t flags, uint32_t *registration)
{
    HRESULT hr = E_OUTOFMEMORY;
    pthread_mutex_lock(&classes_lock);
    if (class_count < MAX_CLASSES) {
        factory->vtbl->AddRef(factory);
        classes[class_count].clsid = *clsid;
        classes[class_count].factory = factory;
        *registration = ++class_count;
        hr = S_OK;
    }
    pthread_mutex_unlock(&classes_lock);
    return hr;
}

HRESULT CoCreateInstance(const GUID *clsid, Unknown *outer, uint32_t context, const GUID *iid, void **object)
{
    Unknown *factory = NULL;
    HRESULT hr;
    *object = NULL;
    pthread_mutex_lock(&classes_lock);
    for (int i = class_count - 1; i >= 0 && factory == NULL; i--)
        if (memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0)
            factory = classes[i].factory;
    pthread_mutex_unlock(&classes_lock);
    if (factory == NULL)
        return REGDB_E_CLASSNOTREG;
    Unknown *class_factory;
    hr = factory->vtbl->QueryInterface(factory, &IID_IClassFactory, (void **)&class_factory);
    if (hr != S_OK)
        return hr;
    hr = ((const ClassFactoryVtbl *)class_factory->vtbl)->CreateInstance(class_factory, outer, iid, object);
    class_factory->vtbl->Release(class_factory);
    return hr;
}

typedef struct {
    const void *vtbl;
    pthread_mutex_t lock;
    uint32_t references;
    Unknown *sinks[MAX_SINKS]; /* a sink's cookie is its index + 1 */
} ConnectionPoint;

static uint32_t point_add_ref(ConnectionPoint *self)
{
    return __atomic_add_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
}

static uint32_t point_release(ConnectionPoint *self)
{
    uint32_t left = __atomic_sub_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
    if (left == 0) {
        for (int i = 0; i < MAX_SINKS; i++)
            if (self->sinks[i])
                self->sinks[i]->vtbl->Release(self->sinks[i]);
        pthread_mutex_destroy(&self->lock);
        free(self);
    }
    return left;
}

static HRESULT point_query_interface(ConnectionPoint *self, const GUID *iid, void **object)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IConnectionPoint, sizeof(GUID))) {
        *object = NULL;
        return E_NOINTERFACE;
    }
    point_add_ref(self);
    *object = self;
    return S_OK;
}

static HRESULT point_not_implemented(ConnectionPoint *self, void *out)
{
    return E_NOTIMPL;
}

static HRESULT point_advise(ConnectionPoint *self, Unknown *sink, uint32_t *cookie)
{
    HRESULT hr = CONNECT_E_ADVISELIMIT;
    pthread_mutex_lock(&self->lock);
    for (int i = 0; i < MAX_SINKS; i++)
        if (self->sinks[i] == NULL) {
            sink->vtbl->AddRef(sink);
            self->sinks[i] = sink;
            *cookie = i + 1;
            hr = S_OK;
            break;
        }
    pthread_mutex_unlock(&self->lock);
    return hr;
}

static HRESULT point_unadvise(ConnectionPoint *self, uint32_t cookie)
{
    Unknown *sink = NULL;
    pthread_mutex_lock(&self->lock);
    if (cookie >= 1 && cookie <= MAX_SINKS) {
        sink = self->sinks[cookie - 1];
        self->sinks[cookie - 1] = NULL;
    }
    pthread_mutex_unlock(&self->lock);
    if (sink == NULL)
        return CONNECT_E_NOCONNECTION;
    sink->vtbl->Release(sink);
    return S_OK;
}

static const void *point_vtbl[] = {
    point_query_interface, point_add_ref, point_release,
    point_not_implemented /* GetConnectionInterface */, point_not_implemented /* GetConnectionPointContainer */,
    point_advise, point_unadvise, point_not_implemented /* EnumConnections */
};

/* A new connection point, held once by its caller. */
ConnectionPoint *StandInConnectionPoint_Create(void)
{
    ConnectionPoint *self = calloc(1, sizeof(ConnectionPoint));
    self->vtbl = point_vtbl;
    self->references = 1;
    pthread_mutex_init(&self->lock, NULL);
    return self;
}

/* Its advised sinks, at most max of them, each held once more for the caller; returns their count. */
int StandInConnectionPoint_Sinks(ConnectionPoint *self, Unknown **sinks, int max)
{
    int count = 0;
    pthread_mutex_lock(&self->lock);
    for (int i = 0; i < MAX_SINKS && count < max; i++)
        if (self->sinks[i]) {
            self->sinks[i]->vtbl->AddRef(self->sinks[i]);
            sinks[count++] = self->sinks[i];
        }
    pthread_mutex_unlock(&self->lock);
    return count;
}
