/* Camera-library stand-in (see core.c): acquisition.
 *
 * GXStartGrab (on the stream handle) starts one worker thread per camera. While the stream grabs
 * and AcquisitionStart has run, the worker makes a frame every max(ExposureTime, 1 ms) with
 * TriggerMode Off, or one per trigger (TriggerSoftware or a matching action command) with
 * TriggerMode On. Each frame goes to the capture callback if one is registered, else into a free
 * buffer of the pool (StreamAnnouncedBufferCount buffers, or the caller's registered ones); with
 * every buffer full the camera waits, so no frame is lost and frame IDs stay consecutive. Frame
 * IDs count from 0 at each GXStartGrab; timestamps are monotonic-clock nanoseconds and rise.
 *
 * Pixels at sensor position (sx, sy) = (OffsetX + x or its mirror under ReverseX, OffsetY + y)
 * of frame n: v = (sx + 2*sy + n) masked to the format's depth (8 or 12 bits). 8-bit formats take
 * one byte a pixel; 12-bit unpacked formats a little-endian 16-bit slot; 12-bit PACKED formats
 * put two pixels p0, p1 in 3 bytes:
 *     byte0 = p0 >> 4,  byte1 = (p0 & 0xF) | (p1 & 0xF) << 4,  byte2 = p1 >> 4.
 * RGB8 and BGR8 give channel k (R = 0, G = 1, B = 2) the value (sx + 2*sy + n + 85*k) & 0xFF, in
 * R,G,B or B,G,R byte order. */
#include "gxiapi.h"
#include <stdlib.h>
#include <string.h>

static const pixfmt *cur_fmt(camera *c)
{
    int64_t code = cval(c, "PixelFormat");
    for (int i = 0; i < c->nfmts; i++)
        if (c->fmts[i].code == code) return &c->fmts[i];
    return &c->fmts[0];
}

uint32_t payload_of(camera *c)
{
    static const int TENTHS[] = { [LAY_8] = 10, [LAY_16] = 20, [LAY_PACKED] = 15, [LAY_RGB] = 30, [LAY_BGR] = 30 };
    return (uint32_t)(cval(c, "Width") * cval(c, "Height") * TENTHS[cur_fmt(c)->layout] / 10);
}

static void render(camera *c, uint8_t *dst, uint64_t id)
{
    const pixfmt *pf = cur_fmt(c);
    int w = (int)cval(c, "Width"), h = (int)cval(c, "Height"), ox = (int)cval(c, "OffsetX"),
        oy = (int)cval(c, "OffsetY"), rev = (int)cval(c, "ReverseX");
    uint32_t mask = (1u << pf->bits) - 1;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            uint32_t base = (uint32_t)(ox + (rev ? w - 1 - x : x) + 2 * (oy + y) + id), v = base & mask;
            size_t i = (size_t)y * w + x;
            switch (pf->layout) {
            case LAY_8: dst[i] = (uint8_t)v; break;
            case LAY_16: dst[2 * i] = (uint8_t)v; dst[2 * i + 1] = (uint8_t)(v >> 8); break;
            case LAY_PACKED: { /* the 3-byte group of pixel pair i / 2 (the width is even) */
                uint8_t *q = dst + i / 2 * 3;
                if (x & 1) { q[1] |= (uint8_t)((v & 0xF) << 4); q[2] = (uint8_t)(v >> 4); }
                else { q[0] = (uint8_t)(v >> 4); q[1] = (uint8_t)(v & 0xF); }
                break;
            }
            default:
                for (int k = 0; k < 3; k++) dst[3 * i + (pf->layout == LAY_RGB ? k : 2 - k)] = (uint8_t)(base + 85 * k);
            }
        }
}

/* ---- the worker ---- */
static framebuf *pick(camera *c, int state)
{
    framebuf *best = NULL;
    for (int i = 0; i < c->nbufs; i++)
        if (c->bufs[i].state == state && (!best || c->bufs[i].rec.nFrameID < best->rec.nFrameID)) best = &c->bufs[i];
    return best;
}

static void wait_until(camera *c, uint64_t deadline)
{
    struct timespec ts = { (time_t)(deadline / 1000000000), (long)(deadline % 1000000000) };
    pthread_cond_timedwait(&c->cv, &g_mu, &ts);
}

static void deliver(camera *c, framebuf *b, uint8_t *scratch, uint64_t now)
{
    uint64_t id = c->next_id++, ts = now > c->last_ts ? now : c->last_ts + 1;
    c->last_ts = ts;
    if (cval(c, "EventNotification") && c->events < EVENT_CAP) c->events++;
    const pixfmt *pf = cur_fmt(c);
    uint32_t w = (uint32_t)cval(c, "Width"), h = (uint32_t)cval(c, "Height"), size = payload_of(c);
    if (b) {
        render(c, b->data, id);
        GX_FRAME_BUFFER *r = &b->rec;
        r->nFrameID = id; r->nTimestamp = ts; r->nStatus = 0; r->nWidth = w; r->nHeight = h;
        r->nPixelFormat = pf->code; r->nImgSize = size;
        r->nOffsetX = (uint32_t)cval(c, "OffsetX"); r->nOffsetY = (uint32_t)cval(c, "OffsetY");
        b->state = B_READY;
    } else { /* to the capture callback, outside the lock */
        render(c, scratch, id);
        GX_FRAME_CALLBACK_PARAM fp = { c->cb_user, 0, scratch, (int32_t)size, (int32_t)w, (int32_t)h,
                                       (int32_t)pf->code, id, ts, { 0 } };
        capture_cb cb = c->cb;
        c->in_cb++;
        c->cb_thread = pthread_self();
        pthread_mutex_unlock(&g_mu);
        cb(&fp);
        pthread_mutex_lock(&g_mu);
        c->in_cb--;
    }
    pthread_cond_broadcast(&c->cv);
}

typedef struct { camera *c; int gen; uint8_t *scratch; } job;

static void *worker(void *arg)
{
    job *j = arg;
    camera *c = j->c;
    pthread_mutex_lock(&g_mu);
    while (c->grabbing && c->gen == j->gen) {
        uint64_t now = now_ns(), wake = now + 20000000;
        int t = -1, due = 0;
        if (c->acq && !cval(c, "TriggerMode")) {
            due = now >= c->next_due;
            if (!due) wake = c->next_due;
        } else if (c->acq) {
            for (int i = 0; i < c->ntrig; i++)
                if (t < 0 || c->trig[i] < c->trig[t]) t = i;
            if (t >= 0 && !(due = c->trig[t] <= now)) wake = c->trig[t];
        }
        framebuf *b = due && !c->cb ? pick(c, B_FREE) : NULL;
        if (!due || (!c->cb && !b)) { wait_until(c, wake); continue; } /* full pool: QBuf etc. wake us */
        if (t >= 0) c->trig[t] = c->trig[--c->ntrig];
        else {
            uint64_t period = (uint64_t)(cfeat(c, "ExposureTime")->fv * 1000);
            c->next_due = now + (period < 1000000 ? 1000000 : period);
        }
        deliver(c, b, j->scratch, now);
    }
    pthread_mutex_unlock(&g_mu);
    free(j->scratch);
    free(j);
    return NULL;
}

void cam_trigger(camera *c, uint64_t due)
{
    if (c->grabbing && c->acq && cval(c, "TriggerMode") && c->ntrig < MAX_TRIG) c->trig[c->ntrig++] = due;
    pthread_cond_broadcast(&c->cv);
}

void cam_after_set(camera *c, feature *f)
{
    if (!strcmp(f->name, "AcquisitionStart")) { c->acq = 1; c->next_due = now_ns(); }
    else if (!strcmp(f->name, "AcquisitionStop")) { c->acq = 0; c->ntrig = 0; }
    else if (!strcmp(f->name, "TriggerSoftware")) cam_trigger(c, 0);
    else if (!strcmp(f->name, "TriggerMode")) { c->ntrig = 0; c->next_due = now_ns(); }
    pthread_cond_broadcast(&c->cv);
}

static void free_bufs(camera *c)
{
    for (int i = 0; i < c->nbufs; i++)
        if (c->bufs[i].own) free(c->bufs[i].data);
    free(c->bufs);
    c->bufs = NULL;
    c->nbufs = 0;
}

/* with the lock held; lets it go while the worker is joined */
static void stop_grab(camera *c)
{
    c->grabbing = 0;
    c->ntrig = 0;
    free_bufs(c);
    pthread_cond_broadcast(&c->cv);
    if (!c->has_thr) return;
    pthread_t t = c->thr;
    c->has_thr = 0;
    if (pthread_equal(t, pthread_self())) { pthread_detach(t); return; } /* stopped from its own callback */
    pthread_mutex_unlock(&g_mu);
    pthread_join(t, NULL);
    pthread_mutex_lock(&g_mu);
}

/* the camera's per-session state ends: its last handle closed, it was reset, or the library closes */
void cam_shutdown(camera *c)
{
    stop_grab(c);
    c->acq = 0; c->cb = NULL; c->nreg = 0; c->events = 0;
    memset(c->local.fcb, 0, sizeof c->local.fcb);
    memset(c->stream.fcb, 0, sizeof c->stream.fcb);
}

/* ---- the stream API ---- */
static int stream_of(void *h, port **p)
{
    int st = port_of(h, p);
    if (!st && (*p)->kind != P_STREAM) st = fail(GX_STATUS_INVALID_HANDLE, "%p is not a stream handle", h);
    return st;
}

API int32_t GXStartGrab(void *h)
{
    ENTER; port *p;
    if ((st = stream_of(h, &p))) return done(st);
    camera *c = p->cam;
    uint32_t size = payload_of(c);
    int n = c->nreg ? c->nreg : (int)cval(c, "StreamAnnouncedBufferCount");
    if (c->grabbing) st = fail(GX_STATUS_INVALID_CALL, "the stream is already grabbing");
    else if (!cam_live(c, 1)) st = fail(GX_STATUS_INVALID_ACCESS, "the device is open read-only");
    for (int k = 0; k < c->nreg && !st; k++)
        if (c->reg[k].size < size)
            st = fail(GX_STATUS_INVALID_PARAMETER, "registered buffer %p holds %u bytes, a frame %u", c->reg[k].p, c->reg[k].size, size);
    if (st) return done(st);
    job *j = calloc(1, sizeof *j);
    c->bufs = calloc((size_t)n, sizeof *c->bufs);
    c->nbufs = c->bufs ? n : 0;
    for (int i = 0; i < c->nbufs; i++) {
        framebuf *b = &c->bufs[i];
        b->own = !c->nreg;
        b->data = b->own ? malloc(size) : c->reg[i].p;
        b->rec.nBufID = (uint64_t)i;
        b->rec.pImgBuf = (uint64_t)(uintptr_t)b->data;
        b->rec.pUserParam = b->own ? NULL : c->reg[i].user;
        if (!b->data) c->nbufs = i;
    }
    if (j) { j->c = c; j->gen = ++c->gen; j->scratch = malloc(size); }
    if (!j || !j->scratch || c->nbufs != n) st = fail(GX_STATUS_NOT_ENOUGH_MEMORY, "no memory for %d frames of %u bytes", n, size);
    else {
        if (c->nreg) *cfeat(c, "StreamAnnouncedBufferCount")->pi = n;
        c->grabbing = 1; c->next_id = 0; c->ntrig = 0; c->next_due = now_ns();
        if (pthread_create(&c->thr, NULL, worker, j)) { c->grabbing = 0; st = fail(GX_STATUS_ERROR, "cannot start the acquisition thread"); }
        else c->has_thr = 1;
    }
    if (st) { free_bufs(c); if (j) free(j->scratch); free(j); }
    LEAVE;
}

API int32_t GXStopGrab(void *h)
{
    ENTER; port *p;
    if (!(st = stream_of(h, &p))) {
        if (!p->cam->grabbing) st = fail(GX_STATUS_INVALID_CALL, "the stream is not grabbing");
        else stop_grab(p->cam);
    }
    LEAVE;
}

API int32_t GXGetPayLoadSize(void *h, uint32_t *size)
{
    ENTER; port *p;
    if (!(st = stream_of(h, &p)) && !(st = need(size))) *size = payload_of(p->cam);
    LEAVE;
}

static int no_callback(camera *c)
{
    return c->cb ? fail(GX_STATUS_INVALID_CALL, "a capture callback is registered") : 0;
}

static int wait_ready(camera *c, uint32_t timeout, framebuf **b)
{
    uint64_t deadline = now_ns() + (uint64_t)timeout * 1000000;
    for (;;) {
        if (!c->grabbing) return fail(GX_STATUS_INVALID_CALL, "the stream is not grabbing");
        if ((*b = pick(c, B_READY))) return 0;
        if (now_ns() >= deadline) return fail(GX_STATUS_TIMEOUT, "no frame arrived within %u ms", timeout);
        wait_until(c, deadline);
    }
}

API int32_t GXGetImage(void *h, GX_FRAME_DATA *fd, uint32_t timeout)
{
    ENTER; port *p; framebuf *b;
    if (!(st = dev_of(h, &p)) && !(st = need(fd)) && !(st = need(fd->pImgBuf)) && !(st = no_callback(p->cam)) &&
        !(st = wait_ready(p->cam, timeout, &b))) {
        GX_FRAME_BUFFER *r = &b->rec;
        memcpy(fd->pImgBuf, b->data, r->nImgSize);
        fd->nStatus = r->nStatus; fd->nWidth = (int32_t)r->nWidth; fd->nHeight = (int32_t)r->nHeight;
        fd->nPixelFormat = (int32_t)r->nPixelFormat; fd->nImgSize = (int32_t)r->nImgSize;
        fd->nFrameID = r->nFrameID; fd->nTimestamp = r->nTimestamp; fd->pUserParam = r->pUserParam;
        b->state = B_FREE;
        pthread_cond_broadcast(&p->cam->cv);
    }
    LEAVE;
}

API int32_t GXDQBuf(void *h, GX_FRAME_BUFFER **out, uint32_t timeout)
{
    ENTER; port *p; framebuf *b;
    if (!(st = dev_of(h, &p)) && !(st = need(out)) && !(st = no_callback(p->cam)) && !(st = wait_ready(p->cam, timeout, &b))) {
        b->state = B_OUT;
        *out = &b->rec;
    }
    LEAVE;
}

API int32_t GXQBuf(void *h, GX_FRAME_BUFFER *rec)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) {
        camera *c = p->cam;
        int i = 0;
        while (i < c->nbufs && rec != &c->bufs[i].rec) i++;
        if (i == c->nbufs) st = fail(GX_STATUS_INVALID_PARAMETER, "%p is not a frame buffer of this stream", (void *)rec);
        else if (c->bufs[i].state != B_OUT) st = fail(GX_STATUS_INVALID_CALL, "buffer %d was not taken with GXDQBuf", i);
        else { c->bufs[i].state = B_FREE; pthread_cond_broadcast(&c->cv); }
    }
    LEAVE;
}

API int32_t GXFlushQueue(void *h)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) {
        for (int i = 0; i < p->cam->nbufs; i++)
            if (p->cam->bufs[i].state == B_READY) p->cam->bufs[i].state = B_FREE;
        pthread_cond_broadcast(&p->cam->cv);
    }
    LEAVE;
}

API int32_t GXRegisterCaptureCallback(void *h, void *user, capture_cb cb)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(cb))) {
        p->cam->cb = cb;
        p->cam->cb_user = user;
    }
    LEAVE;
}

API int32_t GXUnregisterCaptureCallback(void *h)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) {
        camera *c = p->cam;
        if (!c->cb) st = fail(GX_STATUS_INVALID_CALL, "no capture callback is registered");
        c->cb = NULL;
        while (c->in_cb && !pthread_equal(c->cb_thread, pthread_self())) pthread_cond_wait(&c->cv, &g_mu);
    }
    LEAVE;
}

API int32_t GXSetAcqusitionBufferNumber(void *h, uint64_t n)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) st = fset_int(&p->cam->stream, "StreamAnnouncedBufferCount", n > 1u << 30 ? -1 : (int64_t)n);
    LEAVE;
}

API int32_t GXGetOptimalPacketSize(void *h, uint32_t *size)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(size))) {
        if (p->cam->cls != GX_DEVICE_CLASS_GEV) st = fail(GX_STATUS_NOT_IMPLEMENTED, "camera %s is not a GigE camera", p->cam->serial);
        else *size = (uint32_t)p->ifc->mtu;
    }
    LEAVE;
}

API int32_t GXRegisterBuffer(void *h, void *buf, uint32_t size, void *user)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(buf))) {
        camera *c = p->cam;
        int dup = 0;
        for (int k = 0; k < c->nreg; k++) dup |= c->reg[k].p == buf;
        if (c->grabbing) st = fail(GX_STATUS_INVALID_CALL, "buffers cannot be registered while the stream grabs");
        else if (dup) st = fail(GX_STATUS_INVALID_PARAMETER, "buffer %p is already registered", buf);
        else if (size < payload_of(c)) st = fail(GX_STATUS_INVALID_PARAMETER, "buffer %p holds %u bytes, a frame %u", buf, size, payload_of(c));
        else if (c->nreg == MAX_REGBUF) st = fail(GX_STATUS_INVALID_CALL, "%d buffers are registered already", MAX_REGBUF);
        else { c->reg[c->nreg].p = buf; c->reg[c->nreg].size = size; c->reg[c->nreg++].user = user; }
    }
    LEAVE;
}

API int32_t GXUnRegisterBuffer(void *h, void *buf)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) {
        camera *c = p->cam;
        int k = 0;
        while (k < c->nreg && c->reg[k].p != buf) k++;
        if (c->grabbing) st = fail(GX_STATUS_INVALID_CALL, "buffers cannot be unregistered while the stream grabs");
        else if (k == c->nreg) st = fail(GX_STATUS_INVALID_PARAMETER, "buffer %p is not registered", buf);
        else memmove(&c->reg[k], &c->reg[k + 1], (size_t)(--c->nreg - k) * sizeof c->reg[0]);
    }
    LEAVE;
}

API int32_t GXGetEventNumInQueue(void *h, uint32_t *num)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p)) && !(st = need(num))) *num = p->cam->events;
    LEAVE;
}

API int32_t GXFlushEvent(void *h)
{
    ENTER; port *p;
    if (!(st = dev_of(h, &p))) p->cam->events = 0;
    LEAVE;
}
