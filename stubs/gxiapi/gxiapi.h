/* Internal header of the camera-library stand-in (see core.c): the records as the managed side
 * marshals them on Linux x64, the status codes, and the in-memory model of interfaces, cameras,
 * ports and features shared by core.c, features.c and stream.c. */
#ifndef GXIAPI_STANDIN_H
#define GXIAPI_STANDIN_H

#include <stddef.h>
#include <stdint.h>
#include <pthread.h>

#define API __attribute__((visibility("default")))

/* ---- numeric values of the managed enums ---- */
enum { GX_STATUS_SUCCESS = 0, GX_STATUS_ERROR = -1, GX_STATUS_NOT_FOUND_TL = -2,
       GX_STATUS_NOT_FOUND_DEVICE = -3, GX_STATUS_OFFLINE = -4, GX_STATUS_INVALID_PARAMETER = -5,
       GX_STATUS_INVALID_HANDLE = -6, GX_STATUS_INVALID_CALL = -7, GX_STATUS_INVALID_ACCESS = -8,
       GX_STATUS_NEED_MORE_BUFFER = -9, GX_STATUS_ERROR_TYPE = -10, GX_STATUS_OUT_OF_RANGE = -11,
       GX_STATUS_NOT_IMPLEMENTED = -12, GX_STATUS_NOT_INIT_API = -13, GX_STATUS_TIMEOUT = -14,
       GX_STATUS_NOT_ENOUGH_MEMORY = -15 };
enum { GX_ACCESS_READONLY = 2, GX_ACCESS_CONTROL = 3, GX_ACCESS_EXCLUSIVE = 4 };
enum { GX_ACCESS_STATUS_UNKNOWN, GX_ACCESS_STATUS_READWRITE, GX_ACCESS_STATUS_READONLY,
       GX_ACCESS_STATUS_NOACCESS };
enum { GX_DEVICE_CLASS_GEV = 2, GX_DEVICE_CLASS_U3V = 3 };
enum { GX_TL_TYPE_GEV = 2, GX_TL_TYPE_U3V = 4 };
enum { GX_FEATURE_INT = 1, GX_FEATURE_FLOAT, GX_FEATURE_ENUM, GX_FEATURE_BOOL, GX_FEATURE_STRING,
       GX_FEATURE_BUFFER, GX_FEATURE_COMMAND };
enum { NA_NI, NA_NA, NA_WO, NA_RO, NA_RW };              /* GX_NODE_ACCESS_MODE */
enum { GX_OPEN_SN, GX_OPEN_IP, GX_OPEN_MAC, GX_OPEN_INDEX, GX_OPEN_USERID };
enum { IP_LLA = 4, IP_STATIC = 5, IP_DHCP = 6, IP_DEFAULT = 7 };   /* GX_IP_CONFIGURE_MODE */
enum { RESET_RECONNECT = 1, RESET_RESET = 2 };                      /* GX_RESET_DEVICE_MODE */
#define GX_LOG_ALL 0x00111111u                                      /* every GX_LOG_TYPE_LIST bit */

/* GX_PIXEL_FORMAT_ENTRY codes the simulated cameras offer */
#define PF_MONO8          0x01080001u
#define PF_MONO12         0x01100005u
#define PF_MONO12_PACKED  0x010C0006u
#define PF_BAYER_RG8      0x01080009u
#define PF_BAYER_RG12     0x01100011u
#define PF_BAYER_RG12_PACKED 0x010C002Bu
#define PF_RGB8           0x02180014u
#define PF_BGR8           0x02180015u

/* ---- records, byte for byte as Marshal lays them out (checked in core.c) ---- */
typedef struct { const char *pszContent; int32_t openMode, accessMode; } GX_OPEN_PARAM;
typedef struct { int64_t nCurValue, nMin, nMax, nInc; int32_t reserved[16]; } GX_INT_VALUE;
typedef struct { char strCurValue[256]; int64_t nMaxLength; int32_t reserved[4]; } GX_STRING_VALUE;
typedef struct { double dCurValue, dMin, dMax, dInc; int32_t bIncIsValid; char szUnit[16];
                 int32_t reserved[4]; } GX_FLOAT_VALUE;
typedef struct { int64_t nCurValue; char strCurSymbolic[64]; int32_t reserved[8]; } GX_ENUM_VALUE_ITEM;
typedef struct { GX_ENUM_VALUE_ITEM stCurValue; uint32_t nSupportedNum; int32_t nReserved;
                 GX_ENUM_VALUE_ITEM nArrySupportedValue[64]; } GX_ENUM_VALUE;
typedef struct { char strFeatureName[64]; } GX_FEATURE_NAME;
typedef struct { int32_t nStatus; void *pImgBuf; int32_t nWidth, nHeight, nPixelFormat, nImgSize;
                 uint64_t nFrameID, nTimestamp; void *pUserParam; int32_t reserved[2]; } GX_FRAME_DATA;
typedef struct { void *pUserParam; int32_t status; const void *pImgBuf; int32_t nImgSize, nWidth,
                 nHeight, nPixelFormat; uint64_t nFrameID, nTimestamp; int32_t reserved[1];
} GX_FRAME_CALLBACK_PARAM;
typedef struct { uint64_t nFrameID, nTimestamp, nBufID, pImgBuf; int32_t nStatus; uint32_t nWidth,
                 nHeight, nPixelFormat, nImgSize, nOffsetX, nOffsetY; void *pUserParam;
                 uint32_t reserved[23]; } GX_FRAME_BUFFER;
typedef struct { uint64_t Address; void *pBuffer; uint32_t Size; } GX_REGISTER_STACK_ENTRY;
typedef struct { uint8_t DeviceAddress[16]; int32_t Status; } GX_GIGE_ACTION_COMMAND_RESULT;
typedef struct { char chModelName[64], chInterfaceID[64], chDisplayName[64], chSerialNumber[64],
                 szDescription[256]; uint32_t nIp, nSubNetMask, nGateWay, nNop; uint64_t nMacAddress;
                 uint32_t nReserved[64]; } GX_GEV_SPECIAL_INTERFACE_INFO;
typedef struct { char chModelName[64], chInterfaceID[64], chDisplayName[64], chSerialNumber[64],
                 szDescription[256]; uint32_t nReserved[64]; } GX_U3V_SPECIAL_INTERFACE_INFO;
typedef GX_U3V_SPECIAL_INTERFACE_INFO GX_USB_SPECIAL_INTERFACE_INFO;
typedef struct { char chModelName[64], chInterfaceID[64], chDisplayName[64], chSerialNumber[64],
                 szDescription[256]; uint32_t ui32InitFlag, nReserved[63]; } GX_CXP_SPECIAL_INTERFACE_INFO;
typedef struct { int32_t emTLayerType; uint32_t nReserved[5];
                 union { GX_GEV_SPECIAL_INTERFACE_INFO gev; GX_U3V_SPECIAL_INTERFACE_INFO u3v;
                         GX_USB_SPECIAL_INTERFACE_INFO usb; GX_CXP_SPECIAL_INTERFACE_INFO cxp;
                         uint8_t raw[1024]; } ifInfo; } GX_INTERFACE_SPECIAL_INFO;
/* the text block shared by GX_FULL_GEV/U3V/USB/CXP_DEVICE_INFO (the GEV record puts its addresses
 * in front of it) */
typedef struct { char chVendorName[64], chModelName[64], chSerialNumber[64], chDisplayName[128],
                 chDeviceID[64], chManufacturerInfo[64], chDeviceVersion[64],
                 chUserDefinedName[64]; uint32_t nReserved[64]; } GX_DEVICE_TEXT;
typedef struct { uint32_t nCurrentIp, nCurrentSubNetMask, nDefaultGateWay, nNetExport;
                 uint64_t nMacAddress; GX_DEVICE_TEXT text; } GX_FULL_GEV_DEVICE_INFO;
typedef GX_DEVICE_TEXT GX_FULL_U3V_DEVICE_INFO;
typedef struct { int32_t emDevType, emAccessStatus;
                 union { GX_FULL_GEV_DEVICE_INFO gev; GX_FULL_U3V_DEVICE_INFO u3v;
                         uint8_t raw[1024]; } devInfo; } GX_FULL_DEVICE_INFO;

typedef void (*capture_cb)(GX_FRAME_CALLBACK_PARAM *frame);
typedef void (*feature_cb)(const char *featureName, void *userParam);
typedef void (*device_cb)(void *userParam);

/* ---- the simulated world ---- */
typedef struct { int64_t value; const char *symbol; } enum_entry;
typedef struct { uint32_t code; const char *symbol; int bits, layout; } pixfmt;
enum { LAY_8, LAY_16, LAY_PACKED, LAY_RGB, LAY_BGR };

typedef struct feature {
    const char *name;
    int type, access, lock;          /* lock: read-only while the stream grabs */
    int64_t iv, min, max, inc, *pi; /* INT, ENUM and BOOL value live in *pi (&iv or camera state) */
    double fv, fmin, fmax; const char *unit;
    char *s; int64_t maxlen;         /* STRING: text in camera or interface state */
    const enum_entry *ents; int nents;
    uint64_t addr, len;              /* BUFFER: a window of the register space */
} feature;

enum { P_IFACE, P_REMOTE, P_LOCAL, P_STREAM };
#define MAX_FCB 16
#define MAX_SESS 4
#define MAX_OFFCB 4
typedef struct { int used; const char *name; feature_cb cb; void *user; } fcb_slot;
typedef struct { int used; device_cb cb; void *user; } dcb_slot;
struct camera;
struct iface;

typedef struct port {              /* every handle the library gives out is a port */
    int kind;
    struct camera *cam; struct iface *ifc;
    feature *f; int nf;
    fcb_slot fcb[MAX_FCB];
    int live, offline, mode;        /* P_REMOTE: one per open session */
    dcb_slot offcb[MAX_OFFCB], reconnect, disconnect;
} port;

typedef struct iface {
    int tl; const char *model, *id, *display, *serial, *desc;
    int64_t ip, mask, gw, mac, mtu;
    feature f[12];
    port p;
} iface;

typedef struct { GX_FRAME_BUFFER rec; uint8_t *data; int state; int own; } framebuf;
enum { B_FREE, B_READY, B_OUT };
#define REG_SIZE 4096
#define MAX_REGBUF 64
#define MAX_TRIG 64
#define EVENT_CAP 64

typedef struct camera {
    int index, cls; const int *cc; iface *ifc;  /* cc: colour-correction matrix, if any */
    const char *vendor, *model, *serial, *version; /* the device ID is the serial number */
    char display[128], userid[64];
    int64_t ip, mask, gw, mac, pip, pmask, pgw, ipmode;
    const pixfmt *fmts; int nfmts; enum_entry fmt_ents[8];
    feature rf[40], lf[12], sf[2]; int nrf, nlf, nsf;
    port sess[MAX_SESS], local, stream;
    uint8_t regs[REG_SIZE];
    /* acquisition, guarded by the library lock, signalled through cv */
    pthread_cond_t cv; pthread_t thr, cb_thread; int has_thr, gen, grabbing, acq, in_cb;
    uint64_t next_id, next_due, last_ts, trig[MAX_TRIG]; int ntrig;
    framebuf *bufs; int nbufs; uint32_t events;
    struct { void *p; uint32_t size; void *user; } reg[MAX_REGBUF]; int nreg;
    capture_cb cb; void *cb_user;
} camera;

/* core.c */
extern pthread_mutex_t g_mu;                 /* the library lock: guards all state */
int fail(int code, const char *fmt, ...);    /* records the calling thread's last error */
int begin(void);                             /* takes the lock; fails before GXInitLib */
int done(int st);                            /* lets the lock go, then runs noted callbacks */
#define ENTER int st = begin(); if (st) return st
#define LEAVE return done(st)
void note_feature(port *p, const char *name);
uint64_t now_ns(void);
int port_of(void *h, port **out);
int dev_of(void *h, port **out);
int cam_live(camera *c, int writer);

/* features.c */
void build_camera_features(camera *c);
void build_iface_features(iface *f);
feature *cfeat(camera *c, const char *name);
int64_t cval(camera *c, const char *name);
void cam_update(camera *c);
int fset_int(port *p, const char *name, int64_t v);
int need(const void *ptr);

/* stream.c */
uint32_t payload_of(camera *c);
void cam_trigger(camera *c, uint64_t due);
void cam_after_set(camera *c, feature *f);
void cam_shutdown(camera *c);

#endif
