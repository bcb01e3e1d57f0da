/* Stand-in for the native camera library "GxIAPI.dll" and the cameras behind it.
 *
 * The real library and its cameras cannot be had on these machines, so this plain C library
 * simulates them, written from the managed callers in src/ alone: two interfaces (a GigE one with
 * its NIC and a USB3 one), each with one camera (a GigE colour camera with a Bayer sensor, a USB3
 * mono camera). All state lives in memory; GXInitLib builds it fresh and GXCloseLib tears it down.
 * Every address of the simulated network lies in 127.0.0.0/8; nothing is sent anywhere.
 *
 *   core.c      errors, library start/stop, handles, enumeration, open/close, GigE network jobs
 *   features.c  the ports' features, registers, feature callbacks, settings files
 *   stream.c    acquisition: frames, capture callback, GetImage, DQBuf/QBuf, events
 */
#include "gxiapi.h"
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* record layouts as Marshal.SizeOf/OffsetOf report them for the managed declarations */
_Static_assert(sizeof(GX_OPEN_PARAM) == 16 && offsetof(GX_OPEN_PARAM, accessMode) == 12, "open");
_Static_assert(sizeof(GX_INT_VALUE) == 96, "int");
_Static_assert(sizeof(GX_STRING_VALUE) == 280 && offsetof(GX_STRING_VALUE, nMaxLength) == 256, "str");
_Static_assert(sizeof(GX_FLOAT_VALUE) == 72 && offsetof(GX_FLOAT_VALUE, szUnit) == 36, "float");
_Static_assert(sizeof(GX_ENUM_VALUE_ITEM) == 104 && offsetof(GX_ENUM_VALUE_ITEM, reserved) == 72, "item");
_Static_assert(sizeof(GX_ENUM_VALUE) == 6768 && offsetof(GX_ENUM_VALUE, nArrySupportedValue) == 112, "enum");
_Static_assert(sizeof(GX_FEATURE_NAME) == 64, "name");
_Static_assert(sizeof(GX_FRAME_DATA) == 64 && offsetof(GX_FRAME_DATA, pImgBuf) == 8 &&
               offsetof(GX_FRAME_DATA, nFrameID) == 32 && offsetof(GX_FRAME_DATA, pUserParam) == 48, "fd");
_Static_assert(sizeof(GX_FRAME_CALLBACK_PARAM) == 64 && offsetof(GX_FRAME_CALLBACK_PARAM, pImgBuf) == 16 &&
               offsetof(GX_FRAME_CALLBACK_PARAM, nImgSize) == 24 && offsetof(GX_FRAME_CALLBACK_PARAM, nFrameID) == 40 &&
               offsetof(GX_FRAME_CALLBACK_PARAM, reserved) == 56, "cbp");
_Static_assert(sizeof(GX_FRAME_BUFFER) == 168 && offsetof(GX_FRAME_BUFFER, nStatus) == 32 &&
               offsetof(GX_FRAME_BUFFER, nOffsetY) == 56 && offsetof(GX_FRAME_BUFFER, pUserParam) == 64 &&
               offsetof(GX_FRAME_BUFFER, reserved) == 72, "fb");
_Static_assert(sizeof(GX_REGISTER_STACK_ENTRY) == 24 && offsetof(GX_REGISTER_STACK_ENTRY, Size) == 16, "stack");
_Static_assert(sizeof(GX_GIGE_ACTION_COMMAND_RESULT) == 20, "action");
_Static_assert(sizeof(GX_GEV_SPECIAL_INTERFACE_INFO) == 792 && offsetof(GX_GEV_SPECIAL_INTERFACE_INFO, nIp) == 512 &&
               offsetof(GX_GEV_SPECIAL_INTERFACE_INFO, nMacAddress) == 528, "gevif");
_Static_assert(sizeof(GX_U3V_SPECIAL_INTERFACE_INFO) == 768 && sizeof(GX_CXP_SPECIAL_INTERFACE_INFO) == 768, "u3vif");
_Static_assert(sizeof(GX_INTERFACE_SPECIAL_INFO) == 1048 && offsetof(GX_INTERFACE_SPECIAL_INFO, ifInfo) == 24, "ifinfo");
_Static_assert(sizeof(GX_FULL_GEV_DEVICE_INFO) == 856 && offsetof(GX_FULL_GEV_DEVICE_INFO, text.chVendorName) == 24 &&
               offsetof(GX_FULL_GEV_DEVICE_INFO, text.chDeviceID) == 344 &&
               offsetof(GX_FULL_GEV_DEVICE_INFO, text.chUserDefinedName) == 536, "gevdev");
_Static_assert(sizeof(GX_FULL_U3V_DEVICE_INFO) == 832 && offsetof(GX_DEVICE_TEXT, chDeviceID) == 320, "u3vdev");
_Static_assert(sizeof(GX_FULL_DEVICE_INFO) == 1032 && offsetof(GX_FULL_DEVICE_INFO, devInfo) == 8, "fulldev");

/* ---- the simulated world's fixed identities ---- */
static const struct ifdef {
    int tl; const char *model, *id, *display, *serial, *desc, *ip, *mask, *gw; uint64_t mac;
} IFDEF[2] = {
    { GX_TL_TYPE_GEV, "Simulated GigE Interface", "GEV-IF-0", "Simulated GigE NIC", "NIC-0001",
      "Simulated loopback Ethernet adapter", "127.0.1.1", "255.255.255.0", "127.0.1.254", 0x020000000101ull },
    { GX_TL_TYPE_U3V, "Simulated USB3 Interface", "U3V-IF-0", "Simulated USB3 host controller", "USB-0002",
      "Simulated USB 3.0 host controller", NULL, NULL, NULL, 0 },
};
static const pixfmt COLOUR_FMTS[] = {
    { PF_BAYER_RG8, "BayerRG8", 8, LAY_8 }, { PF_BAYER_RG12, "BayerRG12", 12, LAY_16 },
    { PF_BAYER_RG12_PACKED, "BayerRG12Packed", 12, LAY_PACKED },
    { PF_RGB8, "RGB8", 8, LAY_RGB }, { PF_BGR8, "BGR8", 8, LAY_BGR } };
static const pixfmt MONO_FMTS[] = {
    { PF_MONO8, "Mono8", 8, LAY_8 }, { PF_MONO12, "Mono12", 12, LAY_16 },
    { PF_MONO12_PACKED, "Mono12Packed", 12, LAY_PACKED } };
static const int COLOUR_CC[9] = { 40, -4, -4, -4, 40, -4, -4, -4, 40 }; /* 1/32 units */
static const struct camdef {
    int cls; const char *vendor, *model, *serial, *version, *userid, *ip, *mask, *gw; uint64_t mac;
    const pixfmt *fmts; int nfmts; const int *cc;
} CAMDEF[2] = {
    { GX_DEVICE_CLASS_GEV, "Stub Optics", "SO-GC64 Colour", "SOGC0001", "1.2.0", "left-colour",
      "127.0.1.10", "255.255.255.0", "127.0.1.254", 0x02000000010Aull, COLOUR_FMTS, 5, COLOUR_CC },
    { GX_DEVICE_CLASS_U3V, "Stub Sensors", "SS-UM64 Mono", "SSUM0002", "2.0.1", "right-mono",
      NULL, NULL, NULL, 0, MONO_FMTS, 3, NULL },
};

static struct {
    int init; uint32_t log;
    iface ifs[2]; camera cams[2];
    iface *listed[2]; int nlisted;     /* what the last enumeration found */
    camera *found[2]; int nfound;
} g;

pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;

/* ---- errors, locking and deferred callbacks ---- */
static _Thread_local struct { int code; char msg[256]; } last;
/* callbacks noted while the lock is held run from done(), after it is released */
typedef struct { port *p; const char *name; device_cb dcb; void *user; } pending;
static _Thread_local pending pend[64];
static _Thread_local int npend;

int fail(int code, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last.msg, sizeof last.msg, fmt, ap);
    va_end(ap);
    last.code = code;
    return code;
}

int begin(void)
{
    pthread_mutex_lock(&g_mu);
    if (g.init) return 0;
    pthread_mutex_unlock(&g_mu);
    return fail(GX_STATUS_NOT_INIT_API, "the library is not initialised: call GXInitLib first");
}

void note_feature(port *p, const char *name)
{
    if (npend < 64) pend[npend++] = (pending){ p, name, NULL, NULL };
}

static void note_device(const dcb_slot *s)
{
    if (s->used && npend < 64) pend[npend++] = (pending){ NULL, NULL, s->cb, s->user };
}

int done(int st)
{
    pthread_mutex_unlock(&g_mu);
    pending q[64];
    int n = npend;
    memcpy(q, pend, n * sizeof *q);
    npend = 0;
    for (int i = 0; i < n; i++) {
        if (q[i].dcb) { q[i].dcb(q[i].user); continue; }
        fcb_slot hit[MAX_FCB];
        int nh = 0;
        pthread_mutex_lock(&g_mu);
        for (int k = 0; k < MAX_FCB; k++)
            if (q[i].p->fcb[k].used && !strcmp(q[i].p->fcb[k].name, q[i].name)) hit[nh++] = q[i].p->fcb[k];
        pthread_mutex_unlock(&g_mu);
        for (int k = 0; k < nh; k++) hit[k].cb(q[i].name, hit[k].user);
    }
    return st;
}

uint64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000000000ull + (uint64_t)ts.tv_nsec;
}

/* ---- addresses ---- */
static void ip_text(int64_t ip, char out[16])
{
    snprintf(out, 16, "%u.%u.%u.%u", (unsigned)(ip >> 24) & 255, (unsigned)(ip >> 16) & 255,
             (unsigned)(ip >> 8) & 255, (unsigned)ip & 255);
}

static int parse_ip(const char *s, int64_t *out)
{
    unsigned a, b, c, d;
    char tail;
    if (!s || sscanf(s, "%u.%u.%u.%u%c", &a, &b, &c, &d, &tail) != 4 || (a | b | c | d) > 255) return -1;
    *out = (int64_t)a << 24 | b << 16 | c << 8 | d;
    return 0;
}

static int parse_mac(const char *s, int64_t *out)
{
    int64_t v = 0;
    int digits = 0;
    for (; s && *s; s++) {
        int h = *s >= '0' && *s <= '9' ? *s - '0' : *s >= 'a' && *s <= 'f' ? *s - 'a' + 10
              : *s >= 'A' && *s <= 'F' ? *s - 'A' + 10 : -1;
        if (h >= 0) { v = v << 4 | h; digits++; }
        else if ((*s != ':' && *s != '-') || digits % 2) return -1;
    }
    if (digits != 12) return -1;
    *out = v;
    return 0;
}

/* ip and gateway in 127.0.0.0/8 (a gateway may be empty: 0), mask a run of leading ones */
static int parse_net(const char *ip, const char *mask, const char *gw, int64_t out[3])
{
    if (parse_ip(ip, &out[0]) || (out[0] >> 24) != 127)
        return fail(GX_STATUS_INVALID_PARAMETER, "IP address \"%s\" is not an address in 127.0.0.0/8", ip ? ip : "(null)");
    uint32_t m;
    if (parse_ip(mask, &out[1]) || !(m = (uint32_t)out[1]) || ((~m + 1) & ~m))
        return fail(GX_STATUS_INVALID_PARAMETER, "subnet mask \"%s\" is not valid", mask ? mask : "(null)");
    out[2] = 0;
    if (gw && *gw && (parse_ip(gw, &out[2]) || (out[2] >> 24) != 127))
        return fail(GX_STATUS_INVALID_PARAMETER, "gateway \"%s\" is not an address in 127.0.0.0/8", gw);
    return 0;
}

/* the current address a GigE camera takes under its IP configuration mode */
static void apply_ipmode(camera *c)
{
    iface *f = c->ifc;
    if (c->ipmode == IP_DHCP) {
        c->ip = (f->ip & f->mask) | (100 + c->index); c->mask = f->mask; c->gw = f->gw;
    } else if (c->ipmode == IP_LLA) {
        c->ip = (int64_t)127 << 24 | 254 << 16 | (c->mac & 0xFFFF); c->mask = 0xFFFF0000; c->gw = 0;
    } else {
        c->ip = c->pip; c->mask = c->pmask; c->gw = c->pgw;
    }
}

/* ---- setup ---- */
static void setup(void)
{
    memset(&g, 0, sizeof g);
    g.log = 0x111; /* fatal, error, warn */
    for (int i = 0; i < 2; i++) {
        const struct ifdef *d = &IFDEF[i];
        iface *f = &g.ifs[i];
        f->tl = d->tl; f->model = d->model; f->id = d->id; f->display = d->display;
        f->serial = d->serial; f->desc = d->desc; f->mac = (int64_t)d->mac; f->mtu = d->ip ? 1500 : 0;
        if (d->ip) { parse_ip(d->ip, &f->ip); parse_ip(d->mask, &f->mask); parse_ip(d->gw, &f->gw); }
        f->p.kind = P_IFACE; f->p.ifc = f; f->p.f = f->f;
        build_iface_features(f);
    }
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    for (int i = 0; i < 2; i++) {
        const struct camdef *d = &CAMDEF[i];
        camera *c = &g.cams[i];
        c->index = i; c->cls = d->cls; c->cc = d->cc; c->ifc = &g.ifs[i];
        c->vendor = d->vendor; c->model = d->model; c->serial = d->serial; c->version = d->version;
        snprintf(c->userid, sizeof c->userid, "%s", d->userid);
        snprintf(c->display, sizeof c->display, "%s %s (%s)", d->vendor, d->model, d->serial);
        if (d->ip) {
            c->mac = (int64_t)d->mac; c->ipmode = IP_STATIC;
            parse_ip(d->ip, &c->pip); parse_ip(d->mask, &c->pmask); parse_ip(d->gw, &c->pgw);
            apply_ipmode(c);
        }
        c->fmts = d->fmts; c->nfmts = d->nfmts;
        build_camera_features(c);
        for (int s = 0; s < MAX_SESS; s++)
            c->sess[s] = (port){ .kind = P_REMOTE, .cam = c, .ifc = c->ifc, .f = c->rf, .nf = c->nrf };
        c->local = (port){ .kind = P_LOCAL, .cam = c, .ifc = c->ifc, .f = c->lf, .nf = c->nlf };
        c->stream = (port){ .kind = P_STREAM, .cam = c, .ifc = c->ifc, .f = c->sf, .nf = c->nsf };
        pthread_cond_init(&c->cv, &ca);
    }
    pthread_condattr_destroy(&ca);
}

API int32_t GXInitLib(void)
{
    pthread_mutex_lock(&g_mu);
    if (!g.init) { setup(); g.init = 1; }
    pthread_mutex_unlock(&g_mu);
    return GX_STATUS_SUCCESS;
}

API int32_t GXCloseLib(void)
{
    ENTER;
    for (int i = 0; i < 2; i++) {
        camera *c = &g.cams[i];
        for (int s = 0; s < MAX_SESS; s++) c->sess[s].live = 0;
        cam_shutdown(c);
        pthread_cond_destroy(&c->cv);
    }
    g.init = 0;
    LEAVE;
}

API int32_t GXGetLastError(int32_t *code, char *text, uint32_t *size)
{
    pthread_mutex_lock(&g_mu);
    int init = g.init;
    pthread_mutex_unlock(&g_mu);
    if (code) *code = last.code;
    if (size) {
        uint32_t len = (uint32_t)strlen(last.msg) + 1;
        if (text && *size) {
            uint32_t n = len < *size ? len : *size;
            memcpy(text, last.msg, n - 1);
            text[n - 1] = 0;
        }
        *size = len;
    }
    /* before GXInitLib it still reports why the last call failed, but fails itself */
    return init ? GX_STATUS_SUCCESS : GX_STATUS_NOT_INIT_API;
}

API int32_t GXSetLogType(uint32_t type)
{
    ENTER;
    if (type & ~GX_LOG_ALL) st = fail(GX_STATUS_INVALID_PARAMETER, "log type 0x%x has unknown bits", type);
    else g.log = type;
    LEAVE;
}

API int32_t GXGetLogType(uint32_t *type)
{
    ENTER;
    if (!(st = need(type))) *type = g.log;
    LEAVE;
}

/* ---- handles ---- */
/* whether the camera has an online handle (one that may write, if asked) */
int cam_live(camera *c, int writer)
{
    for (int s = 0; s < MAX_SESS; s++)
        if (c->sess[s].live && !c->sess[s].offline && (!writer || c->sess[s].mode != GX_ACCESS_READONLY)) return 1;
    return 0;
}

int port_of(void *h, port **out)
{
    for (int i = 0; h && i < 2; i++) {
        camera *c = &g.cams[i];
        if (h == &g.ifs[i].p) { *out = h; return 0; }
        for (int s = 0; s < MAX_SESS; s++) {
            if (h != &c->sess[s]) continue;
            if (!c->sess[s].live) return fail(GX_STATUS_INVALID_HANDLE, "device handle %p is closed", h);
            if (c->sess[s].offline) return fail(GX_STATUS_OFFLINE, "camera %s is offline", c->serial);
            *out = h;
            return 0;
        }
        if (h == &c->local || h == &c->stream) {
            if (!cam_live(c, 0)) return fail(GX_STATUS_INVALID_HANDLE, "handle %p belongs to a camera that is not open", h);
            *out = h;
            return 0;
        }
    }
    return fail(GX_STATUS_INVALID_HANDLE, "%p is not a handle of this library", h);
}

int dev_of(void *h, port **out)
{
    int st = port_of(h, out);
    if (!st && (*out)->kind != P_REMOTE) st = fail(GX_STATUS_INVALID_HANDLE, "%p is not a device handle", h);
    return st;
}

/* ---- enumeration ---- */
static int reachable(camera *c)
{
    return c->cls != GX_DEVICE_CLASS_GEV || !((c->ip ^ c->ifc->ip) & c->ifc->mask);
}

static int enumerate(uint32_t *num, uint64_t tlmask, int all)
{
    ENTER;
    if ((st = need(num))) return done(st);
    g.nlisted = g.nfound = 0;
    for (int i = 0; i < 2; i++) {
        if (g.ifs[i].tl & tlmask) g.listed[g.nlisted++] = &g.ifs[i];
        if ((g.cams[i].ifc->tl & tlmask) && (all || reachable(&g.cams[i]))) g.found[g.nfound++] = &g.cams[i];
    }
    *num = (uint32_t)g.nfound;
    LEAVE;
}

/* the timeouts do not matter: the simulated cameras answer at once */
API int32_t GXUpdateDeviceList(uint32_t *num, uint32_t timeout) { (void)timeout; return enumerate(num, GX_TL_TYPE_GEV | GX_TL_TYPE_U3V, 0); }
API int32_t GXUpdateAllDeviceList(uint32_t *num, uint32_t timeout) { (void)timeout; return enumerate(num, GX_TL_TYPE_GEV | GX_TL_TYPE_U3V, 1); }
API int32_t GXUpdateAllDeviceListEx(uint64_t tl, uint32_t *num, uint32_t timeout) { (void)timeout; return enumerate(num, tl, 1); }

API int32_t GXGetInterfaceNum(uint32_t *num)
{
    ENTER;
    if (!(st = need(num))) *num = (uint32_t)g.nlisted;
    LEAVE;
}

static void scopy(char *dst, size_t cap, const char *src)
{
    snprintf(dst, cap, "%s", src ? src : "");
}

static void fill_ifinfo(iface *f, GX_INTERFACE_SPECIAL_INFO *o)
{
    memset(o, 0, sizeof *o);
    o->emTLayerType = f->tl;
    GX_U3V_SPECIAL_INTERFACE_INFO *u = &o->ifInfo.u3v; /* the text fields sit alike in every member */
    scopy(u->chModelName, 64, f->model);
    scopy(u->chInterfaceID, 64, f->id);
    scopy(u->chDisplayName, 64, f->display);
    scopy(u->chSerialNumber, 64, f->serial);
    scopy(u->szDescription, 256, f->desc);
    if (f->tl == GX_TL_TYPE_GEV) {
        GX_GEV_SPECIAL_INTERFACE_INFO *e = &o->ifInfo.gev;
        e->nIp = (uint32_t)f->ip; e->nSubNetMask = (uint32_t)f->mask; e->nGateWay = (uint32_t)f->gw;
        e->nMacAddress = (uint64_t)f->mac;
    }
}

static int checked_index(uint32_t index, int count, const char *what)
{
    if (index < 1 || index > (uint32_t)count)
        return fail(GX_STATUS_OUT_OF_RANGE, "%s index %u is outside 1..%d", what, index, count);
    return 0;
}

API int32_t GxGetInterfaceSpecialInfo(uint32_t index, GX_INTERFACE_SPECIAL_INFO *info)
{
    ENTER;
    if (!(st = need(info)) && !(st = checked_index(index, g.nlisted, "interface"))) fill_ifinfo(g.listed[index - 1], info);
    LEAVE;
}

API int32_t GXGetInterfaceHandle(uint32_t index, void **handle)
{
    ENTER;
    if (!(st = need(handle)) && !(st = checked_index(index, g.nlisted, "interface"))) *handle = &g.listed[index - 1]->p;
    LEAVE;
}

static int access_status(camera *c)
{
    int a = GX_ACCESS_STATUS_READWRITE;
    for (int s = 0; s < MAX_SESS; s++) {
        if (!c->sess[s].live) continue;
        if (c->sess[s].offline || c->sess[s].mode == GX_ACCESS_EXCLUSIVE) return GX_ACCESS_STATUS_NOACCESS;
        if (c->sess[s].mode == GX_ACCESS_CONTROL) a = GX_ACCESS_STATUS_READONLY;
    }
    return a;
}

static void fill_devinfo(camera *c, GX_FULL_DEVICE_INFO *d)
{
    memset(d, 0, sizeof *d);
    d->emDevType = c->cls;
    d->emAccessStatus = access_status(c);
    GX_DEVICE_TEXT *t = &d->devInfo.u3v;
    if (c->cls == GX_DEVICE_CLASS_GEV) {
        GX_FULL_GEV_DEVICE_INFO *e = &d->devInfo.gev;
        e->nCurrentIp = (uint32_t)c->ip; e->nCurrentSubNetMask = (uint32_t)c->mask;
        e->nDefaultGateWay = (uint32_t)c->gw; e->nMacAddress = (uint64_t)c->mac;
        e->nNetExport = (uint32_t)c->ifc->ip;
        t = &e->text;
    }
    scopy(t->chVendorName, 64, c->vendor);
    scopy(t->chModelName, 64, c->model);
    scopy(t->chSerialNumber, 64, c->serial);
    scopy(t->chDisplayName, 128, c->display);
    scopy(t->chDeviceID, 64, c->serial);
    scopy(t->chManufacturerInfo, 64, "simulated camera");
    scopy(t->chDeviceVersion, 64, c->version);
    scopy(t->chUserDefinedName, 64, c->userid);
}

API int32_t GXGetDeviceInfoFromInterface(void *hIface, GX_FULL_DEVICE_INFO *info, uint32_t *count)
{
    ENTER; port *p;
    if (!(st = port_of(hIface, &p)) && p->kind != P_IFACE) st = fail(GX_STATUS_INVALID_HANDLE, "%p is not an interface handle", hIface);
    if (!st && !(st = need(count))) {
        uint32_t n = 0;
        for (int i = 0; i < g.nfound; i++) {
            if (g.found[i]->ifc != p->ifc) continue;
            if (info && n == *count) break;
            if (info) fill_devinfo(g.found[i], &info[n]);
            n++;
        }
        *count = n;
    }
    LEAVE;
}

/* ---- open and close ---- */
static camera *find_camera(int mode, const char *key)
{
    int64_t v = 0;
    if (mode == GX_OPEN_IP) {
        if (parse_ip(key, &v)) return NULL;
        for (int i = 0; i < 2; i++) {
            camera *c = &g.cams[i];
            int listed = 0;
            for (int k = 0; k < g.nfound; k++) listed |= g.found[k] == c;
            if (c->cls == GX_DEVICE_CLASS_GEV && c->ip == v && (listed || reachable(c))) return c;
        }
        return NULL;
    }
    if (mode == GX_OPEN_MAC && parse_mac(key, &v)) return NULL;
    if (mode == GX_OPEN_INDEX) return atoi(key) >= 1 && atoi(key) <= g.nfound ? g.found[atoi(key) - 1] : NULL;
    for (int k = 0; k < g.nfound; k++) {
        camera *c = g.found[k];
        if ((mode == GX_OPEN_SN && !strcmp(c->serial, key)) || (mode == GX_OPEN_USERID && !strcmp(c->userid, key)) ||
            (mode == GX_OPEN_MAC && c->cls == GX_DEVICE_CLASS_GEV && c->mac == v)) return c;
    }
    return NULL;
}

API int32_t GXOpenDevice(GX_OPEN_PARAM *op, void **handle)
{
    static const char *const MODE[] = { "serial number", "IP", "MAC", "index", "user ID" };
    ENTER;
    camera *c = NULL;
    if (!op || !handle || !op->pszContent) st = fail(GX_STATUS_INVALID_PARAMETER, "null open parameter");
    else if (op->openMode < GX_OPEN_SN || op->openMode > GX_OPEN_USERID) st = fail(GX_STATUS_INVALID_PARAMETER, "unknown open mode %d", op->openMode);
    else if (op->accessMode < GX_ACCESS_READONLY || op->accessMode > GX_ACCESS_EXCLUSIVE) st = fail(GX_STATUS_INVALID_PARAMETER, "unknown access mode %d", op->accessMode);
    else if (!(c = find_camera(op->openMode, op->pszContent)))
        st = fail(GX_STATUS_NOT_FOUND_DEVICE, "no camera with %s \"%s\"%s", MODE[op->openMode], op->pszContent,
                  op->openMode == GX_OPEN_IP ? " is reachable" : " in the last enumeration");
    for (int s = 0; !st && s < MAX_SESS; s++) {
        port *o = &c->sess[s];
        if (!o->live) continue;
        if (o->offline) st = fail(GX_STATUS_OFFLINE, "camera %s went offline: close its old handle first", c->serial);
        else if (op->accessMode == GX_ACCESS_EXCLUSIVE || o->mode == GX_ACCESS_EXCLUSIVE ||
                 (op->accessMode == GX_ACCESS_CONTROL && o->mode == GX_ACCESS_CONTROL))
            st = fail(GX_STATUS_INVALID_ACCESS, "camera %s is already open with %s access", c->serial,
                      o->mode == GX_ACCESS_EXCLUSIVE ? "exclusive" : o->mode == GX_ACCESS_CONTROL ? "control" : "read-only");
    }
    if (!st) {
        int s = 0;
        while (s < MAX_SESS && c->sess[s].live) s++;
        if (s == MAX_SESS) st = fail(GX_STATUS_INVALID_ACCESS, "camera %s has too many open handles", c->serial);
        else {
            port *o = &c->sess[s];
            memset(o->fcb, 0, sizeof o->fcb);
            memset(o->offcb, 0, sizeof o->offcb);
            o->reconnect.used = o->disconnect.used = 0;
            o->live = 1; o->offline = 0; o->mode = op->accessMode;
            *handle = o;
        }
    }
    LEAVE;
}

API int32_t GXCloseDevice(void *h)
{
    ENTER;
    port *o = NULL;
    for (int i = 0; i < 2; i++)
        for (int s = 0; s < MAX_SESS; s++)
            if (h == &g.cams[i].sess[s]) o = h;
    if (!o || !o->live) st = fail(GX_STATUS_INVALID_HANDLE, "%p is not an open device handle", h);
    else {
        int was_offline = o->offline;
        o->live = o->offline = 0;
        if (!was_offline && !cam_live(o->cam, 0)) cam_shutdown(o->cam);
    }
    LEAVE;
}

/* the handles and records a device handle leads to */
API int32_t GXGetParentInterfaceFromDev(void *h, void **out)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(out))) *out = &p->ifc->p;
    LEAVE;
}

API int32_t GXGetInterfaceInfoByDeviceHandle(void *h, GX_INTERFACE_SPECIAL_INFO *info)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(info))) fill_ifinfo(p->ifc, info);
    LEAVE;
}

API int32_t GXGetLocalDeviceHandleFromDev(void *h, void **out)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(out))) *out = &p->cam->local;
    LEAVE;
}

API int32_t GXGetDataStreamNumFromDev(void *h, uint32_t *num)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(num))) *num = 1;
    LEAVE;
}

API int32_t GXGetDataStreamHandleFromDev(void *h, uint32_t index, void **out)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(out)) && !(st = checked_index(index, 1, "stream"))) *out = &p->cam->stream;
    LEAVE;
}

/* ---- device callbacks ---- */
API int32_t GXRegisterDeviceOfflineCallback(void *h, void *user, device_cb cb, void **handle)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(cb)) && !(st = need(handle))) {
        int k = 0;
        while (k < MAX_OFFCB && p->offcb[k].used) k++;
        if (k == MAX_OFFCB) st = fail(GX_STATUS_INVALID_CALL, "this device has %d offline callbacks already", MAX_OFFCB);
        else { p->offcb[k] = (dcb_slot){ 1, cb, user }; *handle = &p->offcb[k]; }
    }
    LEAVE;
}

API int32_t GXUnregisterDeviceOfflineCallback(void *h, void *handle)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) {
        int k = 0;
        while (k < MAX_OFFCB && handle != (void *)&p->offcb[k]) k++;
        if (k == MAX_OFFCB || !p->offcb[k].used) st = fail(GX_STATUS_INVALID_PARAMETER, "%p is not an offline callback of this device", handle);
        else p->offcb[k].used = 0;
    }
    LEAVE;
}

static int set_dcb(void *h, int which, void *user, device_cb cb, int reg)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = reg ? need(cb) : 0)) {
        dcb_slot *s = which ? &p->reconnect : &p->disconnect;
        if (!reg && !s->used) st = fail(GX_STATUS_INVALID_CALL, "no %s callback is registered", which ? "reconnect" : "disconnect");
        else *s = (dcb_slot){ reg, cb, user };
    }
    LEAVE;
}

API int32_t GXRegisterDeviceReconnectCallback(void *h, void *user, device_cb cb) { return set_dcb(h, 1, user, cb, 1); }
API int32_t GXUnregisterDeviceReconnectCallback(void *h) { return set_dcb(h, 1, NULL, NULL, 0); }
API int32_t GXRegisterDeviceDisconnectCallback(void *h, void *user, device_cb cb) { return set_dcb(h, 0, user, cb, 1); }
API int32_t GXUnregisterDeviceDisconnectCallback(void *h) { return set_dcb(h, 0, NULL, NULL, 0); }

/* ---- GigE network jobs ---- */
static int gev_of(void *h, port **p)
{
    int st = dev_of(h, p);
    if (!st && (*p)->cam->cls != GX_DEVICE_CLASS_GEV) st = fail(GX_STATUS_NOT_IMPLEMENTED, "camera %s is not a GigE camera", (*p)->cam->serial);
    return st;
}

API int32_t GXGetDevicePersistentIpAddress(void *h, char *ip, uint32_t *iplen, char *mask, uint32_t *masklen,
                                           char *gw, uint32_t *gwlen)
{
    ENTER; port *p;
    if (!(st = gev_of(h, &p))) {
        char *dst[3] = { ip, mask, gw }, txt[3][16];
        uint32_t *len[3] = { iplen, masklen, gwlen };
        int64_t v[3] = { p->cam->pip, p->cam->pmask, p->cam->pgw };
        for (int i = 0; i < 3; i++) ip_text(v[i], txt[i]);
        for (int i = 0; i < 3 && !st; i++)
            if (!(st = need(dst[i])) && !(st = need(len[i])) && *len[i] <= strlen(txt[i]))
                st = fail(GX_STATUS_NEED_MORE_BUFFER, "a %u-byte buffer cannot hold \"%s\"", *len[i], txt[i]);
        for (int i = 0; i < 3; i++) {
            if (!st) memcpy(dst[i], txt[i], strlen(txt[i]) + 1);
            if (len[i]) *len[i] = (uint32_t)strlen(txt[i]) + 1;
        }
    }
    LEAVE;
}

API int32_t GXSetDevicePersistentIpAddress(void *h, const char *ip, const char *mask, const char *gw)
{
    ENTER; port *p;
    int64_t n[3];
    if (!(st = gev_of(h, &p))) {
        if (p->mode == GX_ACCESS_READONLY) st = fail(GX_STATUS_INVALID_ACCESS, "the device is open read-only");
        else if (!(st = parse_net(ip, mask, gw, n))) { p->cam->pip = n[0]; p->cam->pmask = n[1]; p->cam->pgw = n[2]; }
    }
    LEAVE;
}

/* a GigE camera by MAC, not open when `closed` is asked for */
static camera *gev_by_mac(const char *mac, int closed, int *st)
{
    int64_t v;
    if (parse_mac(mac, &v)) { *st = fail(GX_STATUS_INVALID_PARAMETER, "\"%s\" is not a MAC address", mac ? mac : "(null)"); return NULL; }
    for (int i = 0; i < 2; i++) {
        camera *c = &g.cams[i];
        if (c->cls != GX_DEVICE_CLASS_GEV || c->mac != v) continue;
        if (closed && cam_live(c, 0)) { *st = fail(GX_STATUS_INVALID_ACCESS, "camera %s is open", c->serial); return NULL; }
        return c;
    }
    *st = fail(GX_STATUS_NOT_FOUND_DEVICE, "no GigE camera has MAC %s", mac);
    return NULL;
}

API int32_t GXGigEIpConfiguration(const char *mac, int32_t mode, const char *ip, const char *mask, const char *gw,
                                  const char *userid)
{
    ENTER;
    int64_t n[3];
    camera *c = gev_by_mac(mac, 1, &st);
    if (c && (mode < IP_LLA || mode > IP_DEFAULT)) st = fail(GX_STATUS_INVALID_PARAMETER, "unknown IP configuration mode %d", mode);
    else if (c && userid && strlen(userid) > (size_t)cfeat(c, "DeviceUserID")->maxlen)
        st = fail(GX_STATUS_OUT_OF_RANGE, "user ID \"%s\" is longer than %lld characters", userid, (long long)cfeat(c, "DeviceUserID")->maxlen);
    else if (c && mode == IP_STATIC) st = parse_net(ip, mask, gw, n);
    if (c && !st) {
        if (mode == IP_STATIC) { c->pip = n[0]; c->pmask = n[1]; c->pgw = n[2]; }
        if (mode == IP_DEFAULT) { parse_ip(CAMDEF[c->index].ip, &c->pip); parse_ip(CAMDEF[c->index].mask, &c->pmask); parse_ip(CAMDEF[c->index].gw, &c->pgw); }
        c->ipmode = mode;
        apply_ipmode(c);
        if (userid && *userid) scopy(c->userid, sizeof c->userid, userid);
    }
    LEAVE;
}

API int32_t GXGigEForceIp(const char *mac, const char *ip, const char *mask, const char *gw)
{
    ENTER;
    int64_t n[3];
    camera *c = gev_by_mac(mac, 1, &st);
    if (c && !(st = parse_net(ip, mask, gw, n))) { c->ip = n[0]; c->mask = n[1]; c->gw = n[2]; }
    LEAVE;
}

API int32_t GXGigEResetDevice(const char *mac, int32_t mode)
{
    ENTER;
    camera *c = gev_by_mac(mac, 0, &st);
    if (c && mode != RESET_RECONNECT && mode != RESET_RESET) st = fail(GX_STATUS_INVALID_PARAMETER, "unknown reset mode %d", mode);
    else if (c) {
        for (int s = 0; s < MAX_SESS; s++) {
            port *o = &c->sess[s];
            if (!o->live || o->offline) continue;
            for (int k = 0; k < MAX_OFFCB; k++) note_device(&o->offcb[k]);
            note_device(&o->disconnect);
            if (mode == RESET_RESET) o->offline = 1;
        }
        if (mode == RESET_RESET) { cam_shutdown(c); apply_ipmode(c); }
        else for (int s = 0; s < MAX_SESS; s++)
            if (c->sess[s].live && !c->sess[s].offline) note_device(&c->sess[s].reconnect);
    }
    LEAVE;
}

static int action(uint32_t dkey, uint32_t gkey, uint32_t gmask, uint64_t when, const char *bcast,
                  const char *special, uint32_t *num, GX_GIGE_ACTION_COMMAND_RESULT *res)
{
    ENTER;
    int64_t b, only = -1;
    if (!num || (*num && !res)) st = fail(GX_STATUS_INVALID_PARAMETER, "null result count or result buffer");
    else if (bcast && *bcast && parse_ip(bcast, &b)) st = fail(GX_STATUS_INVALID_PARAMETER, "\"%s\" is not a broadcast address", bcast);
    else if (special && *special && parse_ip(special, &only)) st = fail(GX_STATUS_INVALID_PARAMETER, "\"%s\" is not an address", special);
    uint32_t n = 0;
    for (int i = 0; i < 2 && !st; i++) {
        camera *c = &g.cams[i];
        if (c->cls != GX_DEVICE_CLASS_GEV || (only >= 0 && c->ip != only)) continue;
        if (cval(c, "ActionDeviceKey") != dkey || cval(c, "ActionGroupKey") != gkey || !(cval(c, "ActionGroupMask") & gmask)) continue;
        cam_trigger(c, when);
        if (n < *num) {
            memset(&res[n], 0, sizeof res[n]);
            ip_text(c->ip, (char *)res[n].DeviceAddress);
            res[n++].Status = GX_STATUS_SUCCESS;
        }
    }
    if (!st) *num = n;
    LEAVE;
}

API int32_t GXGigEIssueActionCommand(uint32_t dkey, uint32_t gkey, uint32_t gmask, const char *bcast,
                                     const char *special, uint32_t timeout, uint32_t *num,
                                     GX_GIGE_ACTION_COMMAND_RESULT *res)
{
    (void)timeout;
    return action(dkey, gkey, gmask, 0, bcast, special, num, res);
}

API int32_t GXGigEIssueScheduledActionCommand(uint32_t dkey, uint32_t gkey, uint32_t gmask, uint64_t when,
                                              const char *bcast, const char *special, uint32_t timeout,
                                              uint32_t *num, GX_GIGE_ACTION_COMMAND_RESULT *res)
{
    (void)timeout;
    return action(dkey, gkey, gmask, when, bcast, special, num, res);
}
