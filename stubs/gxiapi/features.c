/* Camera-library stand-in (see core.c): the ports' features, the register space, feature
 * callbacks and settings files.
 *
 * Settings file (GXFeatureSave/Load, GXExportConfigFile/Import and their W forms): UTF-8 text,
 * first line "# camera stand-in settings", then one "Name=value" line for each read-write feature
 * of the port (not commands), in the port's feature order. Values: int in decimal, float as
 * %.17g, enum by symbol, bool as true/false, string as is, register as lowercase hex bytes.
 * Loading sets each line through the same checks as a caller's set (a line that fails is tried
 * once more after the others, for limits that depend on each other); with verify, every value is
 * read back and compared. */
#include "gxiapi.h"
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SETTINGS_HEADER "# camera stand-in settings"
#define SENSOR_W 128
#define SENSOR_H 96
#define USERID_MAX 32

static const char *const TYPE_NAME[] = { "?", "int", "float", "enum", "bool", "string", "register", "command" };
static const enum_entry OFF_ON[] = { { 0, "Off" }, { 1, "On" } };
static const enum_entry TL_TYPES[] = { { GX_TL_TYPE_GEV, "GigEVision" }, { GX_TL_TYPE_U3V, "USB3Vision" } };

/* ---- building the feature tables ---- */
static feature *fadd(feature *a, int *n, const char *name, int type, int access)
{
    feature *f = &a[(*n)++];
    memset(f, 0, sizeof *f);
    f->name = name; f->type = type; f->access = access; f->pi = &f->iv;
    return f;
}

static feature *f_int(feature *a, int *n, const char *name, int acc, int64_t v, int64_t lo, int64_t hi, int64_t inc)
{
    feature *f = fadd(a, n, name, GX_FEATURE_INT, acc);
    f->iv = v; f->min = lo; f->max = hi; f->inc = inc;
    return f;
}

/* a read-only int whose value lives in camera or interface state */
static void f_alias(feature *a, int *n, const char *name, int64_t *v, int64_t max)
{
    f_int(a, n, name, NA_RO, 0, 0, max, 1)->pi = v;
}

static void f_float(feature *a, int *n, const char *name, double v, double lo, double hi, const char *unit)
{
    feature *f = fadd(a, n, name, GX_FEATURE_FLOAT, NA_RW);
    f->fv = v; f->fmin = lo; f->fmax = hi; f->unit = unit;
}

static feature *f_enum(feature *a, int *n, const char *name, int acc, const enum_entry *e, int ne, int64_t v)
{
    feature *f = fadd(a, n, name, GX_FEATURE_ENUM, acc);
    f->ents = e; f->nents = ne; f->iv = v;
    return f;
}

static void f_str(feature *a, int *n, const char *name, int acc, const char *s, int64_t maxlen)
{
    feature *f = fadd(a, n, name, GX_FEATURE_STRING, acc);
    f->s = (char *)s; f->maxlen = maxlen; /* only read-write strings are ever written */
}

/* ColorCorrectionParam: nine signed 7-bit two's-complement fields in 1/32 units, field i (RR, RG,
 * RB, GR, GG, GB, BR, BG, BB) at bits 7*i..7*i+6; 0 means no correction */
static int64_t encode_cc(const int m[9])
{
    uint64_t v = 0;
    for (int i = 0; i < 9; i++) v |= (uint64_t)(m[i] & 0x7F) << (7 * i);
    return (int64_t)v;
}

void build_camera_features(camera *c)
{
    feature *a = c->rf;
    int n = 0, gev = c->cls == GX_DEVICE_CLASS_GEV;
    f_str(a, &n, "DeviceVendorName", NA_RO, c->vendor, 63);
    f_str(a, &n, "DeviceModelName", NA_RO, c->model, 63);
    f_str(a, &n, "DeviceSerialNumber", NA_RO, c->serial, 63);
    f_str(a, &n, "DeviceUserID", NA_RW, c->userid, USERID_MAX);
    f_int(a, &n, "WidthMax", NA_RO, SENSOR_W, SENSOR_W, SENSOR_W, 1);
    f_int(a, &n, "HeightMax", NA_RO, SENSOR_H, SENSOR_H, SENSOR_H, 1);
    f_int(a, &n, "Width", NA_RW, 64, 8, SENSOR_W, 8)->lock = 1;
    f_int(a, &n, "Height", NA_RW, 48, 8, SENSOR_H, 2)->lock = 1;
    f_int(a, &n, "OffsetX", NA_RW, 0, 0, SENSOR_W, 8)->lock = 1;
    f_int(a, &n, "OffsetY", NA_RW, 0, 0, SENSOR_H, 2)->lock = 1;
    for (int i = 0; i < c->nfmts; i++) c->fmt_ents[i] = (enum_entry){ c->fmts[i].code, c->fmts[i].symbol };
    f_enum(a, &n, "PixelFormat", NA_RW, c->fmt_ents, c->nfmts, c->fmts[0].code)->lock = 1;
    f_int(a, &n, "PayloadSize", NA_RO, 0, 0, INT32_MAX, 1);
    fadd(a, &n, "ReverseX", GX_FEATURE_BOOL, NA_RW);
    f_float(a, &n, "ExposureTime", 2000, 20, 1000000, "us");
    f_float(a, &n, "Gain", 0, 0, 24, "dB");
    f_enum(a, &n, "TriggerMode", NA_RW, OFF_ON, 2, 0);
    fadd(a, &n, "TriggerSoftware", GX_FEATURE_COMMAND, NA_WO);
    fadd(a, &n, "AcquisitionStart", GX_FEATURE_COMMAND, NA_WO);
    fadd(a, &n, "AcquisitionStop", GX_FEATURE_COMMAND, NA_WO);
    f_enum(a, &n, "EventNotification", NA_RW, OFF_ON, 2, 0);
    feature *r = fadd(a, &n, "UserData", GX_FEATURE_BUFFER, NA_RW);
    r->addr = 0x800; r->len = 64;
    if (c->cc) f_int(a, &n, "ColorCorrectionParam", NA_RO, encode_cc(c->cc), 0, INT64_MAX, 1);
    if (gev) {
        f_int(a, &n, "ActionDeviceKey", NA_RW, 0, 0, 0xFFFFFFFF, 1);
        f_int(a, &n, "ActionGroupKey", NA_RW, 0, 0, 0xFFFFFFFF, 1);
        f_int(a, &n, "ActionGroupMask", NA_RW, 0, 0, 0xFFFFFFFF, 1);
    }
    c->nrf = n;

    a = c->lf; n = 0; /* the local device port: the transport's view of the camera */
    f_str(a, &n, "DeviceVendorName", NA_RO, c->vendor, 63);
    f_str(a, &n, "DeviceModelName", NA_RO, c->model, 63);
    f_str(a, &n, "DeviceSerialNumber", NA_RO, c->serial, 63);
    f_str(a, &n, "DeviceDisplayName", NA_RO, c->display, 127);
    f_str(a, &n, "DeviceID", NA_RO, c->serial, 63);
    f_str(a, &n, "DeviceUserID", NA_RO, c->userid, USERID_MAX);
    if (gev) {
        f_alias(a, &n, "GevDeviceMACAddress", &c->mac, 0xFFFFFFFFFFFF);
        f_alias(a, &n, "GevDeviceIPAddress", &c->ip, 0xFFFFFFFF);
        f_alias(a, &n, "GevDeviceSubnetMask", &c->mask, 0xFFFFFFFF);
        f_alias(a, &n, "GevDeviceGateway", &c->gw, 0xFFFFFFFF);
    }
    c->nlf = n;

    n = 0;
    f_int(c->sf, &n, "StreamAnnouncedBufferCount", NA_RW, 5, 1, 64, 1)->lock = 1;
    c->nsf = n;
    cam_update(c);
}

void build_iface_features(iface *f)
{
    int n = 0;
    f_str(f->f, &n, "InterfaceID", NA_RO, f->id, 63);
    f_str(f->f, &n, "InterfaceDisplayName", NA_RO, f->display, 63);
    f_enum(f->f, &n, "InterfaceType", NA_RO, TL_TYPES, 2, f->tl);
    if (f->tl == GX_TL_TYPE_GEV) {
        f_alias(f->f, &n, "GevInterfaceMACAddress", &f->mac, 0xFFFFFFFFFFFF);
        f_alias(f->f, &n, "GevInterfaceSubnetIPAddress", &f->ip, 0xFFFFFFFF);
        f_alias(f->f, &n, "GevInterfaceSubnetMask", &f->mask, 0xFFFFFFFF);
        f_alias(f->f, &n, "GevInterfaceGateway", &f->gw, 0xFFFFFFFF);
        f_alias(f->f, &n, "GevInterfaceMTU", &f->mtu, 9000);
    }
    f->p.nf = n;
}

/* ---- lookups ---- */
static feature *find_in(feature *a, int n, const char *name)
{
    for (int i = 0; i < n; i++)
        if (!strcmp(a[i].name, name)) return &a[i];
    return NULL;
}

static feature *ffind(port *p, const char *name) { return find_in(p->f, p->nf, name); }

/* a camera feature by name: its remote port first, then its stream port */
feature *cfeat(camera *c, const char *name)
{
    feature *f = find_in(c->rf, c->nrf, name);
    return f ? f : find_in(c->sf, c->nsf, name);
}

int64_t cval(camera *c, const char *name) { return *cfeat(c, name)->pi; }

/* the derived limits and the payload follow size, offsets and format */
void cam_update(camera *c)
{
    feature *w = cfeat(c, "Width"), *h = cfeat(c, "Height"), *ox = cfeat(c, "OffsetX"), *oy = cfeat(c, "OffsetY");
    w->max = SENSOR_W - *ox->pi; ox->max = SENSOR_W - *w->pi;
    h->max = SENSOR_H - *oy->pi; oy->max = SENSOR_H - *h->pi;
    *cfeat(c, "PayloadSize")->pi = payload_of(c);
}

/* the access a feature has now: writes need a writable handle and an idle stream if locked */
static int faccess(port *p, feature *f)
{
    int a = f->access;
    if (a == NA_RW || a == NA_WO) {
        camera *c = p->cam;
        int w = p->kind == P_IFACE || (p->kind == P_REMOTE ? p->mode != GX_ACCESS_READONLY : cam_live(c, 1));
        if (!w || (f->lock && c->grabbing)) a = a == NA_RW ? NA_RO : NA_NA;
    }
    return a;
}

int need(const void *ptr)
{
    return ptr ? 0 : fail(GX_STATUS_INVALID_PARAMETER, "a required pointer argument is null");
}

static int check(port *p, feature *f, const char *name, int type, int write)
{
    if (!f) return fail(GX_STATUS_NOT_IMPLEMENTED, "\"%s\" is not a feature of this port", name);
    if (type && f->type != type)
        return fail(GX_STATUS_ERROR_TYPE, "\"%s\" is a %s feature, not a %s one", name, TYPE_NAME[f->type], TYPE_NAME[type]);
    int a = faccess(p, f);
    if (write && a != NA_RW && a != NA_WO)
        return fail(GX_STATUS_INVALID_ACCESS, "\"%s\" is not writable: %s", name, f->access == NA_RO ? "it is read-only"
                    : f->lock && p->cam && p->cam->grabbing ? "it is locked while the stream grabs" : "the device is open read-only");
    if (!write && a != NA_RW && a != NA_RO) return fail(GX_STATUS_INVALID_ACCESS, "\"%s\" is not readable", name);
    return 0;
}

static int lookup(void *h, const char *name, int type, int write, port **p, feature **f)
{
    int st = port_of(h, p);
    if (st || (st = need(name))) return st;
    *f = ffind(*p, name);
    return check(*p, *f, name, type, write);
}

static const enum_entry *entry_by_value(feature *f, int64_t v)
{
    for (int i = 0; i < f->nents; i++)
        if (f->ents[i].value == v) return &f->ents[i];
    return &f->ents[0];
}

/* ---- setting a value: one path for every caller, file loads included ---- */
typedef struct { int64_t i; double d; const char *s; const uint8_t *buf; uint64_t len; } fval;

static int fapply(port *p, feature *f, const fval *v)
{
    switch (f->type) {
    case GX_FEATURE_INT:
        if (v->i < f->min || v->i > f->max || (v->i - f->min) % f->inc)
            return fail(GX_STATUS_OUT_OF_RANGE, "%s = %lld is outside %lld..%lld in steps of %lld", f->name,
                        (long long)v->i, (long long)f->min, (long long)f->max, (long long)f->inc);
        *f->pi = v->i;
        break;
    case GX_FEATURE_FLOAT:
        if (!(v->d >= f->fmin && v->d <= f->fmax))
            return fail(GX_STATUS_OUT_OF_RANGE, "%s = %g is outside %g..%g", f->name, v->d, f->fmin, f->fmax);
        f->fv = v->d;
        break;
    case GX_FEATURE_ENUM: {
        int k = 0;
        while (k < f->nents && (!v->s || strcmp(f->ents[k].symbol, v->s))) k++;
        if (k == f->nents) return fail(GX_STATUS_OUT_OF_RANGE, "%s has no entry \"%s\"", f->name, v->s ? v->s : "(null)");
        *f->pi = f->ents[k].value;
        break;
    }
    case GX_FEATURE_BOOL:
        *f->pi = v->i != 0;
        break;
    case GX_FEATURE_STRING:
        if (!v->s) return need(NULL);
        if (strpbrk(v->s, "\r\n")) return fail(GX_STATUS_INVALID_PARAMETER, "%s cannot hold a line break", f->name);
        if (strlen(v->s) > (size_t)f->maxlen)
            return fail(GX_STATUS_OUT_OF_RANGE, "%s takes at most %lld characters", f->name, (long long)f->maxlen);
        strcpy(f->s, v->s);
        break;
    case GX_FEATURE_BUFFER:
        if (!v->buf) return need(NULL);
        if (v->len > f->len) return fail(GX_STATUS_OUT_OF_RANGE, "%s holds %llu bytes, not %llu", f->name,
                                         (unsigned long long)f->len, (unsigned long long)v->len);
        memcpy(p->cam->regs + f->addr, v->buf, v->len);
        break;
    }
    if (p->cam) { cam_update(p->cam); cam_after_set(p->cam, f); }
    note_feature(p, f->name);
    return 0;
}

static int set_value(void *h, const char *name, int type, fval v)
{
    ENTER; port *p; feature *f;
    if (!(st = lookup(h, name, type, 1, &p, &f))) st = fapply(p, f, &v);
    LEAVE;
}

int fset_int(port *p, const char *name, int64_t v)
{
    feature *f = ffind(p, name);
    int st = check(p, f, name, GX_FEATURE_INT, 1);
    return st ? st : fapply(p, f, &(fval){ .i = v });
}

/* ---- the feature API ---- */
API int32_t GXGetFeatureNameList(void *h, GX_FEATURE_NAME *list, uint32_t *count)
{
    ENTER; port *p;
    if (!(st = port_of(h, &p)) && !(st = need(count))) {
        uint32_t n = list && *count < (uint32_t)p->nf ? *count : (uint32_t)p->nf;
        for (uint32_t i = 0; list && i < n; i++) snprintf(list[i].strFeatureName, 64, "%s", p->f[i].name);
        if (n < (uint32_t)p->nf) st = fail(GX_STATUS_NEED_MORE_BUFFER, "%d names do not fit in %u entries", p->nf, *count);
        *count = n;
    }
    LEAVE;
}

API int32_t GXGetFeatureType(void *h, const char *name, int32_t *type)
{
    ENTER; port *p; feature *f;
    if (!(st = port_of(h, &p)) && !(st = need(name)) && !(st = need(type))) {
        if (!(f = ffind(p, name))) st = fail(GX_STATUS_NOT_IMPLEMENTED, "\"%s\" is not a feature of this port", name);
        else *type = f->type;
    }
    LEAVE;
}

API int32_t GXGetNodeAccessMode(void *h, const char *name, int32_t *mode)
{
    ENTER; port *p;
    if (!(st = port_of(h, &p)) && !(st = need(name)) && !(st = need(mode))) {
        feature *f = ffind(p, name);
        *mode = f ? faccess(p, f) : NA_NI;
    }
    LEAVE;
}

#define GETTER(type, out) ENTER; port *p; feature *f; \
    if (!(st = lookup(h, name, type, 0, &p, &f)) && !(st = need(out)))

API int32_t GXGetIntValue(void *h, const char *name, GX_INT_VALUE *out)
{
    GETTER(GX_FEATURE_INT, out) {
        memset(out, 0, sizeof *out);
        out->nCurValue = *f->pi; out->nMin = f->min; out->nMax = f->max; out->nInc = f->inc;
    }
    LEAVE;
}

API int32_t GXGetFloatValue(void *h, const char *name, GX_FLOAT_VALUE *out)
{
    GETTER(GX_FEATURE_FLOAT, out) {
        memset(out, 0, sizeof *out);
        out->dCurValue = f->fv; out->dMin = f->fmin; out->dMax = f->fmax;
        snprintf(out->szUnit, sizeof out->szUnit, "%s", f->unit);
    }
    LEAVE;
}

API int32_t GXGetEnumValue(void *h, const char *name, GX_ENUM_VALUE *out)
{
    GETTER(GX_FEATURE_ENUM, out) {
        memset(out, 0, sizeof *out);
        const enum_entry *cur = entry_by_value(f, *f->pi);
        out->stCurValue.nCurValue = cur->value;
        snprintf(out->stCurValue.strCurSymbolic, 64, "%s", cur->symbol);
        out->nSupportedNum = (uint32_t)f->nents;
        for (int i = 0; i < f->nents; i++) {
            out->nArrySupportedValue[i].nCurValue = f->ents[i].value;
            snprintf(out->nArrySupportedValue[i].strCurSymbolic, 64, "%s", f->ents[i].symbol);
        }
    }
    LEAVE;
}

API int32_t GXGetBoolValue(void *h, const char *name, int32_t *out)
{
    GETTER(GX_FEATURE_BOOL, out) *out = *f->pi != 0;
    LEAVE;
}

API int32_t GXGetStringValue(void *h, const char *name, GX_STRING_VALUE *out)
{
    GETTER(GX_FEATURE_STRING, out) {
        memset(out, 0, sizeof *out);
        snprintf(out->strCurValue, sizeof out->strCurValue, "%s", f->s);
        out->nMaxLength = f->maxlen;
    }
    LEAVE;
}

API int32_t GXGetRegisterLength(void *h, const char *name, uint64_t *len)
{
    GETTER(GX_FEATURE_BUFFER, len) *len = f->len;
    LEAVE;
}

API int32_t GXGetRegisterValue(void *h, const char *name, uint8_t *buf, uint64_t *size)
{
    GETTER(GX_FEATURE_BUFFER, size) {
        if (*size < f->len) st = fail(GX_STATUS_NEED_MORE_BUFFER, "%s needs %llu bytes", name, (unsigned long long)f->len);
        else if (!(st = need(buf))) memcpy(buf, p->cam->regs + f->addr, f->len);
        *size = f->len;
    }
    LEAVE;
}

API int32_t GXSetIntValue(void *h, const char *name, int64_t v) { return set_value(h, name, GX_FEATURE_INT, (fval){ .i = v }); }
API int32_t GXSetFloatValue(void *h, const char *name, double v) { return set_value(h, name, GX_FEATURE_FLOAT, (fval){ .d = v }); }
API int32_t GXSetEnumValueByString(void *h, const char *name, const char *v) { return set_value(h, name, GX_FEATURE_ENUM, (fval){ .s = v }); }
API int32_t GXSetBoolValue(void *h, const char *name, int32_t v) { return set_value(h, name, GX_FEATURE_BOOL, (fval){ .i = v }); }
API int32_t GXSetStringValue(void *h, const char *name, const char *v) { return set_value(h, name, GX_FEATURE_STRING, (fval){ .s = v }); }
API int32_t GXSetCommandValueEx(void *h, const char *name) { return set_value(h, name, GX_FEATURE_COMMAND, (fval){ 0 }); }
API int32_t GXSetRegisterValue(void *h, const char *name, const uint8_t *buf, uint64_t len)
{
    return set_value(h, name, GX_FEATURE_BUFFER, (fval){ .buf = buf, .len = len });
}

/* ---- feature callbacks ---- */
API int32_t GXRegisterFeatureCallbackByString(void *h, void *user, feature_cb cb, const char *name, void **handle)
{
    ENTER; port *p; feature *f;
    if (!(st = port_of(h, &p)) && !(st = need(cb)) && !(st = need(name)) && !(st = need(handle))) {
        int k = 0;
        while (k < MAX_FCB && p->fcb[k].used) k++;
        if (!(f = ffind(p, name))) st = fail(GX_STATUS_NOT_IMPLEMENTED, "\"%s\" is not a feature of this port", name);
        else if (k == MAX_FCB) st = fail(GX_STATUS_INVALID_CALL, "this port has %d feature callbacks already", MAX_FCB);
        else { p->fcb[k] = (fcb_slot){ 1, f->name, cb, user }; *handle = &p->fcb[k]; }
    }
    LEAVE;
}

API int32_t GXUnregisterFeatureCallbackByString(void *h, const char *name, void *handle)
{
    ENTER; port *p;
    if (!(st = port_of(h, &p))) {
        int k = 0;
        while (k < MAX_FCB && handle != (void *)&p->fcb[k]) k++;
        if (k == MAX_FCB || !p->fcb[k].used || !name || strcmp(p->fcb[k].name, name))
            st = fail(GX_STATUS_INVALID_PARAMETER, "%p is not a callback for \"%s\" on this port", handle, name ? name : "(null)");
        else p->fcb[k].used = 0;
    }
    LEAVE;
}

/* ---- the register space, reached through a device handle ---- */
static int regs_of(void *h, port **p, int write)
{
    int st = port_of(h, p);
    if (!st && (*p)->kind != P_REMOTE) st = fail(GX_STATUS_NOT_IMPLEMENTED, "only a device handle reaches the register space");
    if (!st && write && (*p)->mode == GX_ACCESS_READONLY) st = fail(GX_STATUS_INVALID_ACCESS, "the device is open read-only");
    return st;
}

static int reg_range(uint64_t addr, uint64_t len)
{
    if (addr >= REG_SIZE || len > REG_SIZE - addr)
        return fail(GX_STATUS_OUT_OF_RANGE, "%llu bytes at 0x%llx lie outside the register space 0x0..0x%x",
                    (unsigned long long)len, (unsigned long long)addr, REG_SIZE - 1);
    return 0;
}

static void reg_copy(camera *c, uint64_t addr, void *buf, uint64_t len, int write)
{
    if (write) memcpy(c->regs + addr, buf, len);
    else memcpy(buf, c->regs + addr, len);
}

static int port_io(void *h, uint64_t addr, void *buf, uint64_t *size, int write)
{
    ENTER; port *p;
    if (!(st = regs_of(h, &p, write)) && !(st = need(buf)) && !(st = need(size)) && !(st = reg_range(addr, *size)))
        reg_copy(p->cam, addr, buf, *size, write);
    LEAVE;
}

static int stacked_io(void *h, GX_REGISTER_STACK_ENTRY *e, uint64_t *count, int write)
{
    ENTER; port *p;
    if (!(st = regs_of(h, &p, write)) && !(st = need(e)) && !(st = need(count))) {
        for (uint64_t i = 0; i < *count && !st; i++)
            if (!(st = need(e[i].pBuffer))) st = reg_range(e[i].Address, e[i].Size);
        for (uint64_t i = 0; i < *count && !st; i++) reg_copy(p->cam, e[i].Address, e[i].pBuffer, e[i].Size, write);
    }
    LEAVE;
}

API int32_t GXReadPort(void *h, uint64_t addr, void *buf, uint64_t *size) { return port_io(h, addr, buf, size, 0); }
API int32_t GXWritePort(void *h, uint64_t addr, void *buf, uint64_t *size) { return port_io(h, addr, buf, size, 1); }
API int32_t GXReadPortStacked(void *h, GX_REGISTER_STACK_ENTRY *e, uint64_t *count) { return stacked_io(h, e, count, 0); }
API int32_t GXWritePortStacked(void *h, GX_REGISTER_STACK_ENTRY *e, uint64_t *count) { return stacked_io(h, e, count, 1); }

/* ---- settings files ---- */
static int saved(feature *f) { return f->access == NA_RW && f->type != GX_FEATURE_COMMAND; }

static void fmt_val(port *p, feature *f, char *out, size_t cap)
{
    switch (f->type) {
    case GX_FEATURE_INT: snprintf(out, cap, "%lld", (long long)*f->pi); break;
    case GX_FEATURE_FLOAT: snprintf(out, cap, "%.17g", f->fv); break;
    case GX_FEATURE_ENUM: snprintf(out, cap, "%s", entry_by_value(f, *f->pi)->symbol); break;
    case GX_FEATURE_BOOL: snprintf(out, cap, "%s", *f->pi ? "true" : "false"); break;
    case GX_FEATURE_STRING: snprintf(out, cap, "%s", f->s); break;
    case GX_FEATURE_BUFFER:
        for (uint64_t i = 0; i < f->len && 2 * i + 2 < cap; i++) snprintf(out + 2 * i, 3, "%02x", p->cam->regs[f->addr + i]);
        break;
    }
}

static int settings_save(port *p, const char *path)
{
    FILE *fp = fopen(path, "w");
    if (!fp) return fail(GX_STATUS_ERROR, "cannot write \"%s\": %s", path, strerror(errno));
    char v[600];
    fprintf(fp, "%s\n", SETTINGS_HEADER);
    for (int i = 0; i < p->nf; i++)
        if (saved(&p->f[i])) { fmt_val(p, &p->f[i], v, sizeof v); fprintf(fp, "%s=%s\n", p->f[i].name, v); }
    return fclose(fp) ? fail(GX_STATUS_ERROR, "cannot write \"%s\": %s", path, strerror(errno)) : 0;
}

static int load_line(port *p, const char *name, const char *text)
{
    feature *f = ffind(p, name);
    int st = check(p, f, name, 0, 1), bad = 0;
    if (st) return st;
    fval v = { .s = text };
    uint8_t buf[REG_SIZE];
    char *end = NULL;
    size_t n = strlen(text);
    switch (f->type) {
    case GX_FEATURE_INT: v.i = strtoll(text, &end, 10); bad = !*text || *end; break;
    case GX_FEATURE_FLOAT: v.d = strtod(text, &end); bad = !*text || *end; break;
    case GX_FEATURE_BOOL: v.i = !strcmp(text, "true"); bad = !v.i && strcmp(text, "false"); break;
    case GX_FEATURE_BUFFER:
        bad = n % 2 || n / 2 > sizeof buf;
        for (size_t i = 0; !bad && i < n / 2; i++) bad = sscanf(text + 2 * i, "%2hhx", &buf[i]) != 1;
        v.buf = buf; v.len = n / 2;
        break;
    case GX_FEATURE_COMMAND: bad = 1; break;
    }
    return bad ? fail(GX_STATUS_INVALID_PARAMETER, "\"%s\" is not a value for %s", text, name) : fapply(p, f, &v);
}

static int settings_load(port *p, const char *path, int verify)
{
    FILE *fp = fopen(path, "r");
    if (!fp) return fail(GX_STATUS_ERROR, "cannot read \"%s\": %s", path, strerror(errno));
    char *text = NULL, *name[128], *val[128], *save = NULL;
    long size = fseek(fp, 0, SEEK_END) ? -1 : ftell(fp);
    int n = 0, st = 0, todo[128], nt = 0;
    if (size >= 0 && !fseek(fp, 0, SEEK_SET) && (text = malloc(size + 1)))
        text[fread(text, 1, size, fp)] = 0;
    fclose(fp);
    if (!text) return fail(GX_STATUS_ERROR, "cannot read \"%s\"", path);
    char *line = strtok_r(text, "\n", &save);
    if (!line || strncmp(line, SETTINGS_HEADER, strlen(SETTINGS_HEADER)))
        st = fail(GX_STATUS_INVALID_PARAMETER, "\"%s\" is not a settings file", path);
    while (!st && (line = strtok_r(NULL, "\n", &save))) {
        char *eq = strchr(line, '=');
        line[strcspn(line, "\r")] = 0;
        if (!*line || *line == '#') continue;
        if (!eq || n == 128) { st = fail(GX_STATUS_INVALID_PARAMETER, "bad settings line \"%s\"", line); break; }
        *eq = 0;
        name[n] = line; val[n] = eq + 1; todo[nt++] = n++;
    }
    for (int pass = 0; pass < 2 && !st && nt; pass++) { /* a failed line is tried once more */
        int left = 0, r = 0;
        for (int i = 0; i < nt; i++)
            if ((r = load_line(p, name[todo[i]], val[todo[i]]))) { todo[left++] = todo[i]; if (pass) st = r; }
        nt = left;
    }
    char cur[600];
    for (int i = 0; verify && !st && i < n; i++) {
        fmt_val(p, ffind(p, name[i]), cur, sizeof cur);
        if (strcmp(cur, val[i])) st = fail(GX_STATUS_ERROR, "verify: %s is %s, the file says %s", name[i], cur, val[i]);
    }
    free(text);
    return st;
}

/* a UTF-16 path of the W forms, as UTF-8 */
static int utf16_path(const uint16_t *w, char *out, size_t cap)
{
    size_t n = 0;
    for (; w && *w; w++) {
        uint32_t cp = *w;
        if (cp >= 0xD800 && cp < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) cp = 0x10000 + ((cp - 0xD800) << 10) + (*++w - 0xDC00);
        else if (cp >= 0xD800 && cp < 0xE000) return fail(GX_STATUS_INVALID_PARAMETER, "the path has an unpaired UTF-16 surrogate");
        int len = cp < 0x80 ? 1 : cp < 0x800 ? 2 : cp < 0x10000 ? 3 : 4;
        if (n + len >= cap) return fail(GX_STATUS_INVALID_PARAMETER, "the path is too long");
        static const uint8_t LEAD[5] = { 0, 0, 0xC0, 0xE0, 0xF0 };
        out[n++] = (char)(LEAD[len] | cp >> (6 * (len - 1)));
        for (int k = len - 2; k >= 0; k--) out[n++] = (char)(0x80 | (cp >> (6 * k) & 0x3F));
    }
    out[n] = 0;
    return 0;
}

static int file_job(void *h, const char *path, const uint16_t *wpath, int load, int verify, int device)
{
    ENTER; port *p;
    char u8[4096];
    if (!(st = device ? dev_of(h, &p) : port_of(h, &p)) && wpath && !(st = utf16_path(wpath, u8, sizeof u8))) path = u8;
    if (!st && (!path || !*path)) st = fail(GX_STATUS_INVALID_PARAMETER, "the path is empty");
    if (!st) st = load ? settings_load(p, path, verify) : settings_save(p, path);
    LEAVE;
}

API int32_t GXFeatureSave(void *h, const char *path) { return file_job(h, path, NULL, 0, 0, 0); }
API int32_t GXFeatureLoad(void *h, const char *path, int32_t verify) { return file_job(h, path, NULL, 1, verify, 0); }
API int32_t GXFeatureSaveW(void *h, const uint16_t *path) { return file_job(h, NULL, path, 0, 0, 0); }
API int32_t GXFeatureLoadW(void *h, const uint16_t *path, int32_t verify) { return file_job(h, NULL, path, 1, verify, 0); }
API int32_t GXExportConfigFile(void *h, const char *path) { return file_job(h, path, NULL, 0, 0, 1); }
API int32_t GXImportConfigFile(void *h, const char *path, int32_t verify) { return file_job(h, path, NULL, 1, verify, 1); }
API int32_t GXExportConfigFileW(void *h, const uint16_t *path) { return file_job(h, NULL, path, 0, 0, 1); }
API int32_t GXImportConfigFileW(void *h, const uint16_t *path, int32_t verify) { return file_job(h, NULL, path, 1, verify, 1); }
