/*
 * libDxImageProc.dll.so: a small working replacement for the native image-processing library
 * that src/GxIAPINET.cs imports as "DxImageProc.dll" (class DxImageProc). It was written from
 * the managed callers alone (CFrameData, CGXImageFormatConvert, CGXImageProcess,
 * CGXImageSpecialFunction, CImageProcessConfig) and does the real work on the caller's pixels.
 * Only the entry points the managed code calls are exported.
 *
 * Status codes: 0 = DX_OK; every failure is negative (see DX_* below):
 *   -101 DX_PARAMETER_INVALID       null pointer, zero width/height/size, unknown handle
 *   -102 DX_PARAMETER_OUT_OF_BOUND  a value outside its range (valid-bit window, enum, factor)
 *   -103 DX_NOT_SUPPORT_FORMAT      pixel format or format pair not supported
 *   -104 DX_NOT_ENOUGH_BUFFER       a buffer smaller than the data needs
 *   -105 DX_FILE_ERROR              LUT file missing, unreadable or not of the layout below
 *   -106 DX_NOT_ENOUGH_MEMORY       scratch allocation failed
 *
 * Layouts (Linux x64, as the managed side marshals them; checked by _Static_assert below):
 *   MONO_IMG_PROCESS 56 bytes, COLOR_IMG_PROCESS 80, STATIC_DEFECT_CORRECTION 28 (by value),
 *   COLOR_TRANSFORM_FACTOR 36; a C# bool argument is a 4-byte int, enums are 4-byte ints,
 *   strings are UTF-8 char*.
 *
 * Pixel formats (GX_PIXEL_FORMAT_ENTRY): bits 16-23 give the bits of one pixel slot.
 *   8-bit mono/Bayer: 1 byte a pixel.  Unpacked 10/12/14/16: little-endian uint16 a pixel.
 *   _P (10/12/14): one LSB-first bit stream over the whole image, pixel i at bit i*depth.
 *   PACKED (10/12): two pixels in 3 bytes: byte0 = high 8 bits of pixel0, byte1 = low bits of
 *   pixel0 in bits 0-3 and of pixel1 in bits 4-7, byte2 = high 8 bits of pixel1 (10-bit: the
 *   low 2 bits sit in bits 0-1 / 4-5, the high 8 bits are bits 2-9).
 *   RGB8 = R,G,B; BGR8 = B,G,R; RGBA8/BGRA8 add alpha last; YUV422_8 = Y0 U Y1 V,
 *   YUV422_8_UYVY = U Y0 V Y1 (full-range BT.601: R = Y+1.402V', G = Y-0.344136U'-0.714136V',
 *   B = Y+1.772U', U' = U-128, V' = V-128).
 *   The packings run over the whole image (no row padding), so an image takes
 *   ceil(w*h*bits/8) bytes (1.5 bytes a pixel for PACKED).
 *   Valid-bit window: the kept 8-bit value is (pixel >> window) & 0xFF, window 0..depth-8.
 *   "RGB24" (DxRaw8toRGB24, DxRaw8ImgProcess) is B,G,R per pixel, the bytes of BGR8.
 *   Bayer layouts (GX_PIXEL_COLOR_FILTER) name the 2x2 tile from the top-left pixel:
 *   RG = R G / G B, GB = G B / R G, GR = G R / B G, BG = B G / G R; NONE = mono.
 *
 * Demosaic (cvType): the pixel's own colour is its raw value. NEIGHBOUR (0): each missing
 * colour from the nearest pixel of that colour in the 3x3 window (ties: first in row-major
 * order, top row first, left to right). BILINEAR (1): rounded mean of all pixels of that colour
 * in the 3x3 window. Both use only pixels inside the image (a colour absent from the window
 * gives 0). NONE gives grey (B = G = R = raw).
 *
 * Colour correction value (Int64): nine signed 7-bit two's-complement fields, field i
 * (i = 0..8, row-major RR,RG,RB,GR,GG,GB,BR,BG,BB: output channel from input channels) at bits
 * 7i..7i+6, in units of 1/32 (identity = 32 on the diagonal); bit 63 must be 0; the value 0
 * means no correction. DxCalcCCParam/DxCalcUserSetCCParam write nine little-endian int16
 * values row-major in units of 1/256 (identity 256) into the 18-byte buffer: the matrix
 * followed by saturation s = nSaturation/64 (0..128): out = s*c + (1-s)*luma(c), luma =
 * 0.299R + 0.587G + 0.114B. User gains must lie in -4.0..4.0.
 * DxImageImprovmentEx: the matrix of the Int64 value (none when 0), then the contrast LUT,
 * then the gamma LUT (256 bytes each) on every channel, bytes in the order given
 * (DX_ORDER_RGB = R,G,B; DX_ORDER_BGR = B,G,R). DxRaw16toRaw8: uint16 pixels, window 0..8.
 *
 * Parameter ranges: contrast -50..100 (0 = identity), gamma 0.1..10.0 (1.0 = identity),
 * lightness -150..150 (0 = identity), saturation 0..128 (64 = unchanged), sharpen factor
 * 0.1..5.0 (checked only when sharpening is on). The tone curve, for a scale of max = 255
 * (8-bit tables) or 4095 (camera LUT), mid = (max+1)/2:
 *   v = clamp(x + lightness*(max+1)/256); v = clamp(mid + (v-mid)*(100+contrast)/100);
 *   v = max * (v/max)^(1/gamma); entry = round(v).
 *   Contrast LUT = curve with only contrast, gamma LUT = only gamma; all 256 bytes.
 *   LUT lengths are in/out: a null table pointer only reports the length; otherwise the length
 *   in is the capacity and must reach the table size (-104 else).
 *
 * Camera LUT (DxCalcCameraLutBuffer): 4096 entries for a 12-bit camera, each a little-endian
 * uint16 (0..4095), entry i = curve(i) on the 4095 scale; 8192 bytes, length in bytes.
 * LUT file (DxReadLutFile): exactly that layout, no header: a file of exactly 8192 bytes
 * holding 4096 little-endian uint16 entries, each 0..4095. A buffer from
 * DxCalcCameraLutBuffer written to disk as is is a valid LUT file.
 *
 * Image processing: DxRaw8ImgProcess runs, as COLOR_IMG_PROCESS flags them: defective-pixel
 * correction on the mosaic (a pixel more than 64 above the largest or below the smallest of
 * its same-colour neighbours, at least two of them, gets their rounded mean), demosaic
 * (cvType, emLayOut), the colour matrix parrCC (nCCBufLength >= 18; skipped when null),
 * denoise (3x3 mean per channel), sharpen (v + f*(v - 3x3 mean)), the LUT pProLut
 * (nLutLength >= 256; skipped when null), flip. DxMono8ImgProcess: defect correction,
 * sharpen, LUT; one byte a pixel, no flip. Same-colour neighbours are the four pixels at
 * distance 2 along the axes on a Bayer layout, at distance 1 for NONE. 3x3 means use the
 * pixels inside the image.
 *
 * Static defect correction: the position buffer is uint32 sensor positions
 * (ySensor * nImgWidthMax + xSensor), nDefectPosBufferSize bytes (a multiple of 4); image
 * x = xSensor - nImgOffsetX, y = ySensor - nImgOffsetY; positions outside the image are
 * skipped. Pixels are 1 byte when emActualBits is 8, else little-endian uint16. Each listed
 * pixel gets the rounded mean of its same-colour neighbours (above) that are inside the image
 * and not listed themselves (unchanged when there are none). Input and output may be the same.
 *
 * Converter handle defaults: output BGR8, window 0 (GX_BIT_0_7), NEIGHBOUR, alpha 255.
 * DxImageFormatConvert: from mono/Bayer 8, 10, 12, 14, 16 (unpacked, PACKED, _P), RGB8, BGR8,
 * YUV422_8, YUV422_8_UYVY; to MONO8 (the raw 8-bit values for mono and Bayer input, the luma
 * (299R+587G+114B)/1000 rounded for colour input), the 8-bit Bayer format of the same layout
 * (Bayer input only), RGB8, BGR8, RGBA8, BGRA8 (mono gives grey, Bayer is demosaiced with the
 * handle's interpolation). flip turns the output upside down (row r from row h-1-r).
 */
#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DX_API __attribute__((visibility("default")))

enum {
    DX_OK = 0,
    DX_PARAMETER_INVALID = -101,
    DX_PARAMETER_OUT_OF_BOUND = -102,
    DX_NOT_SUPPORT_FORMAT = -103,
    DX_NOT_ENOUGH_BUFFER = -104,
    DX_FILE_ERROR = -105,
    DX_NOT_ENOUGH_MEMORY = -106,
};

/* ---- records shared with the managed side ---- */

typedef struct {
    uint8_t bDefectivePixelCorrect, bSharpness, bAccelerate;
    float fSharpFactor;
    const uint8_t *pProLut;
    uint16_t nLutLength;
    uint8_t reserved[32];
} MONO_IMG_PROCESS;

typedef struct {
    uint8_t bDefectivePixelCorrect, bDenoise, bSharpness, bAccelerate;
    const uint8_t *parrCC;
    uint8_t nCCBufLength;
    float fSharpFactor;
    const uint8_t *pProLut;
    uint16_t nLutLength;
    int32_t cvType;   /* GX_BAYER_CONVERT_TYPE_LIST */
    int32_t emLayOut; /* GX_PIXEL_COLOR_FILTER */
    uint8_t bFlip;
    uint8_t reserved[32];
} COLOR_IMG_PROCESS;

typedef struct {
    uint32_t nImgWidth, nImgHeight, nImgOffsetX, nImgOffsetY, nImgWidthMax;
    int32_t nBayerType;   /* GX_PIXEL_COLOR_FILTER */
    int32_t emActualBits; /* GX_ACTUAL_BITS: 8, 10, 12, 14, 16 */
} STATIC_DEFECT_CORRECTION;

typedef struct {
    float fGainRR, fGainRG, fGainRB, fGainGR, fGainGG, fGainGB, fGainBR, fGainBG, fGainBB;
} COLOR_TRANSFORM_FACTOR;

_Static_assert(sizeof(MONO_IMG_PROCESS) == 56 && offsetof(MONO_IMG_PROCESS, fSharpFactor) == 4 &&
               offsetof(MONO_IMG_PROCESS, pProLut) == 8 && offsetof(MONO_IMG_PROCESS, nLutLength) == 16 &&
               offsetof(MONO_IMG_PROCESS, reserved) == 18, "MONO_IMG_PROCESS layout");
_Static_assert(sizeof(COLOR_IMG_PROCESS) == 80 && offsetof(COLOR_IMG_PROCESS, parrCC) == 8 &&
               offsetof(COLOR_IMG_PROCESS, nCCBufLength) == 16 && offsetof(COLOR_IMG_PROCESS, fSharpFactor) == 20 &&
               offsetof(COLOR_IMG_PROCESS, pProLut) == 24 && offsetof(COLOR_IMG_PROCESS, nLutLength) == 32 &&
               offsetof(COLOR_IMG_PROCESS, cvType) == 36 && offsetof(COLOR_IMG_PROCESS, emLayOut) == 40 &&
               offsetof(COLOR_IMG_PROCESS, bFlip) == 44 && offsetof(COLOR_IMG_PROCESS, reserved) == 45,
               "COLOR_IMG_PROCESS layout");
_Static_assert(sizeof(STATIC_DEFECT_CORRECTION) == 28 && offsetof(STATIC_DEFECT_CORRECTION, nBayerType) == 20 &&
               offsetof(STATIC_DEFECT_CORRECTION, emActualBits) == 24, "STATIC_DEFECT_CORRECTION layout");
_Static_assert(sizeof(COLOR_TRANSFORM_FACTOR) == 36 && offsetof(COLOR_TRANSFORM_FACTOR, fGainBB) == 32,
               "COLOR_TRANSFORM_FACTOR layout");

/* ---- pixel formats ---- */

enum { K_MONO, K_BAYER, K_RGB, K_BGR, K_RGBA, K_BGRA, K_YUYV, K_UYVY };
enum { P_8, P_16, P_P, P_PACKED, P_BYTES };
enum { F_NONE, F_RG, F_GB, F_GR, F_BG };

typedef struct {
    uint32_t code;
    uint8_t kind, filter, depth, pack;
} fmt_t;

#define BAYER_SET(f, c8, c10, c10p, c12, c12p, c14, c14p, c16, c10k, c12k)                             \
    {c8, K_BAYER, f, 8, P_8}, {c10, K_BAYER, f, 10, P_16}, {c10p, K_BAYER, f, 10, P_P},                 \
    {c12, K_BAYER, f, 12, P_16}, {c12p, K_BAYER, f, 12, P_P}, {c14, K_BAYER, f, 14, P_16},              \
    {c14p, K_BAYER, f, 14, P_P}, {c16, K_BAYER, f, 16, P_16}, {c10k, K_BAYER, f, 10, P_PACKED},         \
    {c12k, K_BAYER, f, 12, P_PACKED}

static const fmt_t FORMATS[] = {
    {0x01080001, K_MONO, 0, 8, P_8},       /* MONO8 */
    {0x01100003, K_MONO, 0, 10, P_16},     /* MONO10 */
    {0x010A0046, K_MONO, 0, 10, P_P},      /* MONO10_P */
    {0x01100005, K_MONO, 0, 12, P_16},     /* MONO12 */
    {0x010C0047, K_MONO, 0, 12, P_P},      /* MONO12_P */
    {0x01100025, K_MONO, 0, 14, P_16},     /* MONO14 */
    {0x010E0104, K_MONO, 0, 14, P_P},      /* MONO14_P */
    {0x01100007, K_MONO, 0, 16, P_16},     /* MONO16 */
    {0x010C0004, K_MONO, 0, 10, P_PACKED}, /* MONO10_PACKED */
    {0x010C0006, K_MONO, 0, 12, P_PACKED}, /* MONO12_PACKED */
    BAYER_SET(F_RG, 0x01080009, 0x0110000D, 0x010A0058, 0x01100011, 0x010C0059, 0x0110010A, 0x010E0106,
              0x0110002F, 0x010C0027, 0x010C002B),
    BAYER_SET(F_GB, 0x0108000A, 0x0110000E, 0x010A0054, 0x01100012, 0x010C0055, 0x0110010B, 0x010E0107,
              0x01100030, 0x010C0028, 0x010C002C),
    BAYER_SET(F_GR, 0x01080008, 0x0110000C, 0x010A0056, 0x01100010, 0x010C0057, 0x01100109, 0x010E0105,
              0x0110002E, 0x010C0026, 0x010C002A),
    BAYER_SET(F_BG, 0x0108000B, 0x0110000F, 0x010A0052, 0x01100013, 0x010C0053, 0x0110010C, 0x010E0108,
              0x01100031, 0x010C0029, 0x010C002D),
    {0x02180014, K_RGB, 0, 8, P_BYTES},  /* RGB8 */
    {0x02180015, K_BGR, 0, 8, P_BYTES},  /* BGR8 */
    {0x02200016, K_RGBA, 0, 8, P_BYTES}, /* RGBA8 (output only) */
    {0x02200017, K_BGRA, 0, 8, P_BYTES}, /* BGRA8 (output only) */
    {0x02100032, K_YUYV, 0, 8, P_BYTES}, /* YUV422_8 (input only) */
    {0x0210001F, K_UYVY, 0, 8, P_BYTES}, /* YUV422_8_UYVY (input only) */
};

static const fmt_t *find_fmt(uint32_t code)
{
    for (size_t i = 0; i < sizeof FORMATS / sizeof FORMATS[0]; i++)
        if (FORMATS[i].code == code)
            return &FORMATS[i];
    return NULL;
}

static int is_output(const fmt_t *f)
{
    return (f->kind == K_MONO || f->kind == K_BAYER) ? f->depth == 8 : f->kind <= K_BGRA;
}

/* Bytes a w x h image takes in format f: ceil(w*h*bits/8), bits from bits 16-23 of the code. */
static uint64_t fmt_bytes(const fmt_t *f, uint32_t w, uint32_t h)
{
    return ((uint64_t)w * h * ((f->code >> 16) & 0xFF) + 7) / 8;
}

/* Raw value of pixel i; len is the byte count of the image in this format. */
static uint32_t read_px(const fmt_t *f, const uint8_t *p, size_t len, size_t i)
{
    switch (f->pack) {
    case P_8:
        return p[i];
    case P_16:
        return p[2 * i] | (uint32_t)p[2 * i + 1] << 8;
    case P_P: {
        size_t bit = i * f->depth, b = bit >> 3;
        uint32_t v = 0;
        for (int k = 0; k < 3 && b + k < len; k++)
            v |= (uint32_t)p[b + k] << (8 * k);
        return (v >> (bit & 7)) & ((1u << f->depth) - 1);
    }
    default: { /* P_PACKED */
        const uint8_t *q = p + 3 * (i / 2);
        uint32_t hi = (i & 1) ? q[2] : q[0], lo = (i & 1) ? q[1] >> 4 : q[1] & 0x0F;
        return f->depth == 10 ? (hi << 2) | (lo & 3) : (hi << 4) | lo;
    }
    }
}

/* ---- small shared helpers ---- */

static uint8_t clamp8(double v)
{
    return v <= 0 ? 0 : v >= 255 ? 255 : (uint8_t)lround(v);
}

static double clampd(double v, double lo, double hi)
{
    return v < lo ? lo : v > hi ? hi : v;
}

/* Pixel count with a sanity bound, so byte counts never overflow. */
static int pixels(uint32_t w, uint32_t h, size_t *n)
{
    if (w == 0 || h == 0)
        return DX_PARAMETER_INVALID;
    if ((uint64_t)w * h > ((uint64_t)1 << 40))
        return DX_PARAMETER_OUT_OF_BOUND;
    *n = (size_t)w * h;
    return DX_OK;
}

/* Turns an image upside down in place; row = bytes a row. */
static void flip_rows(uint8_t *p, size_t row, uint32_t h)
{
    for (size_t a = 0, b = h - 1; a < b; a++, b--)
        for (size_t k = 0; k < row; k++) {
            uint8_t t = p[a * row + k];
            p[a * row + k] = p[b * row + k];
            p[b * row + k] = t;
        }
}

static void apply_lut(uint8_t *p, size_t n, const uint8_t *lut)
{
    for (size_t i = 0; i < n; i++)
        p[i] = lut[p[i]];
}

/* Colour (0 = R, 1 = G, 2 = B) of pixel (x, y) in a Bayer layout. */
static int cfa(int filter, size_t x, size_t y)
{
    static const uint8_t T[5][4] = {{1, 1, 1, 1}, {0, 1, 1, 2}, {1, 2, 0, 1}, {1, 0, 2, 1}, {2, 1, 1, 0}};
    return T[filter][(y & 1) * 2 + (x & 1)];
}

/* raw: w*h mosaic; bgr: w*h*3 output B,G,R. */
static void demosaic(const uint8_t *raw, uint8_t *bgr, uint32_t w, uint32_t h, int filter, int bilinear)
{
    for (size_t y = 0; y < h; y++)
        for (size_t x = 0; x < w; x++) {
            uint8_t *o = bgr + 3 * (y * w + x), v0 = raw[y * w + x];
            if (filter == F_NONE) {
                o[0] = o[1] = o[2] = v0;
                continue;
            }
            int own = cfa(filter, x, y);
            for (int c = 0; c < 3; c++) {
                unsigned sum = 0, n = 0, best = 0, bestd = 99;
                if (c == own) {
                    o[2 - c] = v0;
                    continue;
                }
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++) {
                        size_t xx = x + dx, yy = y + dy; /* wraps to a huge value below 0 */
                        if (xx >= w || yy >= h || cfa(filter, xx, yy) != c)
                            continue;
                        unsigned v = raw[yy * w + xx], d = dx * dx + dy * dy;
                        sum += v;
                        n++;
                        if (d < bestd)
                            bestd = d, best = v;
                    }
                o[2 - c] = n == 0 ? 0 : bilinear ? (sum + n / 2) / n : best;
            }
        }
}

/* 3x3 mean of each channel over the pixels inside the image; ch = bytes a pixel. */
static void box_mean(const uint8_t *src, uint8_t *dst, uint32_t w, uint32_t h, int ch)
{
    for (size_t y = 0; y < h; y++)
        for (size_t x = 0; x < w; x++)
            for (int c = 0; c < ch; c++) {
                unsigned sum = 0, n = 0;
                for (size_t yy = y ? y - 1 : 0; yy <= y + 1 && yy < h; yy++)
                    for (size_t xx = x ? x - 1 : 0; xx <= x + 1 && xx < w; xx++)
                        sum += src[(yy * w + xx) * ch + c], n++;
                dst[(y * w + x) * ch + c] = (uint8_t)((sum + n / 2) / n);
            }
}

static int denoise(uint8_t *p, uint32_t w, uint32_t h, int ch)
{
    uint8_t *t = malloc((size_t)w * h * ch);
    if (!t)
        return DX_NOT_ENOUGH_MEMORY;
    memcpy(t, p, (size_t)w * h * ch);
    box_mean(t, p, w, h, ch);
    free(t);
    return DX_OK;
}

static int sharpen(uint8_t *p, uint32_t w, uint32_t h, int ch, float f)
{
    size_t n = (size_t)w * h * ch;
    uint8_t *m = malloc(n);
    if (!m)
        return DX_NOT_ENOUGH_MEMORY;
    box_mean(p, m, w, h, ch);
    for (size_t i = 0; i < n; i++)
        p[i] = clamp8(p[i] + (double)f * ((int)p[i] - (int)m[i]));
    free(m);
    return DX_OK;
}

/* Same-colour neighbours: the four pixels at distance `step` along the axes. */
static const int NB[4][2] = {{0, -1}, {-1, 0}, {1, 0}, {0, 1}};

/* Dynamic defect correction of an 8-bit plane (src and dst distinct). */
#define DEFECT_THRESHOLD 64
static void defect_correct(const uint8_t *src, uint8_t *dst, uint32_t w, uint32_t h, int step)
{
    for (size_t y = 0; y < h; y++)
        for (size_t x = 0; x < w; x++) {
            int v = src[y * w + x], lo = 255, hi = 0;
            unsigned sum = 0, n = 0;
            for (int k = 0; k < 4; k++) {
                size_t xx = x + NB[k][0] * step, yy = y + NB[k][1] * step;
                if (xx >= w || yy >= h)
                    continue;
                int u = src[yy * w + xx];
                sum += u, n++;
                lo = u < lo ? u : lo;
                hi = u > hi ? u : hi;
            }
            dst[y * w + x] = (n >= 2 && (v > hi + DEFECT_THRESHOLD || v < lo - DEFECT_THRESHOLD))
                                 ? (uint8_t)((sum + n / 2) / n) : (uint8_t)v;
        }
}

/* ---- colour correction ---- */

/* Decodes the Int64 colour-correction value into a matrix (identity for 0). */
static int decode_cc(int64_t v, double m[9])
{
    if (v < 0)
        return DX_PARAMETER_OUT_OF_BOUND;
    for (int i = 0; i < 9; i++) {
        int f = (int)((v >> (7 * i)) & 0x7F);
        m[i] = v == 0 ? (i % 4 == 0) : (f >= 64 ? f - 128 : f) / 32.0;
    }
    return DX_OK;
}

/* Matrix (float) with saturation -> nine int16 in 1/256. */
static void cc_with_saturation(const double m[9], int sat, int16_t out[9])
{
    static const double L[3] = {0.299, 0.587, 0.114};
    double s = sat / 64.0;
    for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++) {
            double f = 0;
            for (int k = 0; k < 3; k++)
                f += (s * (i == k) + (1 - s) * L[k]) * m[k * 3 + j];
            out[i * 3 + j] = (int16_t)clampd(lround(f * 256), -32768, 32767);
        }
}

/* Applies a 1/256 matrix to n pixels of 3 bytes; bgr: bytes are B,G,R (else R,G,B). */
static void apply_cc(uint8_t *p, size_t n, const int16_t m[9], int bgr)
{
    int ir = bgr ? 2 : 0, ib = bgr ? 0 : 2;
    for (size_t i = 0; i < n; i++, p += 3) {
        int in[3] = {p[ir], p[1], p[ib]}, out[3];
        for (int r = 0; r < 3; r++) {
            int s = (m[r * 3] * in[0] + m[r * 3 + 1] * in[1] + m[r * 3 + 2] * in[2] + 128) >> 8;
            out[r] = s < 0 ? 0 : s > 255 ? 255 : s;
        }
        p[ir] = (uint8_t)out[0], p[1] = (uint8_t)out[1], p[ib] = (uint8_t)out[2];
    }
}

static int write_cc(const double m[9], int16_t sat, uint8_t *buf, uint8_t len)
{
    int16_t q[9];
    if (!buf)
        return DX_PARAMETER_INVALID;
    if (sat < 0 || sat > 128)
        return DX_PARAMETER_OUT_OF_BOUND;
    if (len < 18)
        return DX_NOT_ENOUGH_BUFFER;
    cc_with_saturation(m, sat, q);
    for (int i = 0; i < 9; i++)
        buf[2 * i] = (uint8_t)(q[i] & 0xFF), buf[2 * i + 1] = (uint8_t)((uint16_t)q[i] >> 8);
    return DX_OK;
}

static void read_cc(const uint8_t *buf, int16_t m[9])
{
    for (int i = 0; i < 9; i++)
        m[i] = (int16_t)(buf[2 * i] | buf[2 * i + 1] << 8);
}

DX_API int DxCalcCCParam(int64_t nColorCorrectionParam, int16_t nSaturation, uint8_t *parrCC, uint8_t nLength)
{
    double m[9];
    int r = decode_cc(nColorCorrectionParam, m);
    return r ? r : write_cc(m, nSaturation, parrCC, nLength);
}

DX_API int DxCalcUserSetCCParam(const COLOR_TRANSFORM_FACTOR *f, int16_t nSaturation, uint8_t *parrCC, uint8_t nLength)
{
    if (!f)
        return DX_PARAMETER_INVALID;
    const float *g = &f->fGainRR;
    double m[9];
    for (int i = 0; i < 9; i++) {
        if (!(g[i] >= -4.0f && g[i] <= 4.0f))
            return DX_PARAMETER_OUT_OF_BOUND;
        m[i] = g[i];
    }
    return write_cc(m, nSaturation, parrCC, nLength);
}

/* ---- LUTs ---- */

static int check_tone(int contrast, double gamma, int lightness)
{
    return (contrast < -50 || contrast > 100 || !(gamma >= 0.1 && gamma <= 10.0) || lightness < -150 ||
            lightness > 150) ? DX_PARAMETER_OUT_OF_BOUND : DX_OK;
}

static double curve(double x, double max, int contrast, double gamma, int lightness)
{
    double mid = (max + 1) / 2;
    double v = clampd(x + lightness * (max + 1) / 256.0, 0, max);
    v = clampd(mid + (v - mid) * (100 + contrast) / 100.0, 0, max);
    return max * pow(v / max, 1.0 / gamma);
}

/* Shared length protocol: null table -> report only; else capacity must hold `need`. */
static int lut8(int contrast, double gamma, int lightness, uint8_t *lut, long cap, long *len_out)
{
    int r = check_tone(contrast, gamma, lightness);
    if (r)
        return r;
    *len_out = 256;
    if (!lut)
        return DX_OK;
    if (cap < 256)
        return DX_NOT_ENOUGH_BUFFER;
    for (int i = 0; i < 256; i++)
        lut[i] = (uint8_t)lround(curve(i, 255, contrast, gamma, lightness));
    return DX_OK;
}

DX_API int DxGetLut(int32_t nContrastParam, double dGamma, int32_t nLightness, uint8_t *pLut, uint16_t *pLutLength)
{
    long len = 0;
    if (!pLutLength)
        return DX_PARAMETER_INVALID;
    int r = lut8(nContrastParam, dGamma, nLightness, pLut, *pLutLength, &len);
    if (len)
        *pLutLength = (uint16_t)len;
    return r;
}

DX_API int DxGetContrastLut(int32_t nContrastParam, uint8_t *pContrastLut, int32_t *pLutLength)
{
    long len = 0;
    if (!pLutLength)
        return DX_PARAMETER_INVALID;
    int r = lut8(nContrastParam, 1.0, 0, pContrastLut, *pLutLength, &len);
    if (len)
        *pLutLength = (int32_t)len;
    return r;
}

DX_API int DxGetGammatLut(double dGammaParam, uint8_t *pGammaLut, int32_t *pLutLength)
{
    long len = 0;
    if (!pLutLength)
        return DX_PARAMETER_INVALID;
    int r = lut8(0, dGammaParam, 0, pGammaLut, *pLutLength, &len);
    if (len)
        *pLutLength = (int32_t)len;
    return r;
}

#define CAM_LUT_ENTRIES 4096
#define CAM_LUT_BYTES (2 * CAM_LUT_ENTRIES)

DX_API int DxCalcCameraLutBuffer(int32_t nContrastParam, double dGamma, int32_t nLightness, uint8_t *pLut,
                                 uint32_t *pnLutLength)
{
    if (!pnLutLength)
        return DX_PARAMETER_INVALID;
    int r = check_tone(nContrastParam, dGamma, nLightness);
    if (r)
        return r;
    uint32_t cap = *pnLutLength;
    *pnLutLength = CAM_LUT_BYTES;
    if (!pLut)
        return DX_OK;
    if (cap < CAM_LUT_BYTES)
        return DX_NOT_ENOUGH_BUFFER;
    for (int i = 0; i < CAM_LUT_ENTRIES; i++) {
        long v = lround(curve(i, CAM_LUT_ENTRIES - 1, nContrastParam, dGamma, nLightness));
        pLut[2 * i] = (uint8_t)(v & 0xFF), pLut[2 * i + 1] = (uint8_t)(v >> 8);
    }
    return DX_OK;
}

DX_API int DxReadLutFile(const char *pchLutFilePath, uint8_t *pLut, uint32_t *pnLutLength)
{
    uint8_t buf[CAM_LUT_BYTES + 1];
    if (!pchLutFilePath || !*pchLutFilePath || !pnLutLength)
        return DX_PARAMETER_INVALID;
    FILE *fp = fopen(pchLutFilePath, "rb");
    if (!fp)
        return DX_FILE_ERROR;
    size_t got = fread(buf, 1, sizeof buf, fp);
    int bad = ferror(fp);
    fclose(fp);
    if (bad || got != CAM_LUT_BYTES)
        return DX_FILE_ERROR;
    for (int i = 0; i < CAM_LUT_ENTRIES; i++)
        if ((buf[2 * i] | buf[2 * i + 1] << 8) >= CAM_LUT_ENTRIES)
            return DX_FILE_ERROR;
    uint32_t cap = *pnLutLength;
    *pnLutLength = CAM_LUT_BYTES;
    if (!pLut)
        return DX_OK;
    if (cap < CAM_LUT_BYTES)
        return DX_NOT_ENOUGH_BUFFER;
    memcpy(pLut, buf, CAM_LUT_BYTES);
    return DX_OK;
}

/* ---- converter handle ---- */

#define HANDLE_MAGIC 0x44584356u
typedef struct {
    uint32_t magic;
    uint32_t out_fmt;
    int32_t valid_bits;
    int32_t interp;
    uint8_t alpha;
    const void *calib;
    int32_t calib_size;
    double ystep;
} conv_t;

static conv_t *handle_of(void *h)
{
    conv_t *c = h;
    return (c && c->magic == HANDLE_MAGIC) ? c : NULL;
}

DX_API int DxImageFormatConvertCreate(void **phandle)
{
    if (!phandle)
        return DX_PARAMETER_INVALID;
    conv_t *c = calloc(1, sizeof *c);
    if (!c)
        return DX_NOT_ENOUGH_MEMORY;
    c->magic = HANDLE_MAGIC;
    c->out_fmt = 0x02180015; /* BGR8 */
    c->interp = 0;
    c->alpha = 255;
    *phandle = c;
    return DX_OK;
}

DX_API int DxImageFormatConvertDestroy(void *handle)
{
    conv_t *c = handle_of(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    c->magic = 0;
    free(c);
    return DX_OK;
}

DX_API int DxImageFormatConvertSetOutputPixelFormat(void *handle, uint32_t emPixelFormat)
{
    conv_t *c = handle_of(handle);
    const fmt_t *f = find_fmt(emPixelFormat);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (!f || !is_output(f))
        return DX_NOT_SUPPORT_FORMAT;
    c->out_fmt = emPixelFormat;
    return DX_OK;
}

DX_API int DxImageFormatConvertGetOutputPixelFormat(void *handle, uint32_t *pemPixelFormat)
{
    conv_t *c = handle_of(handle);
    if (!c || !pemPixelFormat)
        return DX_PARAMETER_INVALID;
    *pemPixelFormat = c->out_fmt;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetValidBits(void *handle, int32_t emValidBits)
{
    conv_t *c = handle_of(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (emValidBits < 0 || emValidBits > 8)
        return DX_PARAMETER_OUT_OF_BOUND;
    c->valid_bits = emValidBits;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetInterpolationType(void *handle, int32_t emCvtType)
{
    conv_t *c = handle_of(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (emCvtType < 0 || emCvtType > 1)
        return DX_PARAMETER_OUT_OF_BOUND;
    c->interp = emCvtType;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetAlphaValue(void *handle, uint8_t nAlphaValue)
{
    conv_t *c = handle_of(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    c->alpha = nAlphaValue;
    return DX_OK;
}

DX_API int DxImageFormatConvertSet3DCalibParam(void *handle, const void *pCalibParamBuffer, int32_t nBufferSize)
{
    conv_t *c = handle_of(handle);
    if (!c || !pCalibParamBuffer)
        return DX_PARAMETER_INVALID;
    if (nBufferSize < 0)
        return DX_PARAMETER_OUT_OF_BOUND;
    c->calib = pCalibParamBuffer;
    c->calib_size = nBufferSize;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetYStep(void *handle, double dY)
{
    conv_t *c = handle_of(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (!isfinite(dY))
        return DX_PARAMETER_OUT_OF_BOUND;
    c->ystep = dY;
    return DX_OK;
}

DX_API int DxImageFormatConvertGetBufferSizeForConversion(void *handle, uint32_t emPixelFormat, uint32_t nImgWidth,
                                                          uint32_t nImgHeight, int32_t *pBufferSize)
{
    size_t n;
    const fmt_t *f = find_fmt(emPixelFormat);
    if (!handle_of(handle) || !pBufferSize)
        return DX_PARAMETER_INVALID;
    int r = pixels(nImgWidth, nImgHeight, &n);
    if (r)
        return r;
    if (!f)
        return DX_NOT_SUPPORT_FORMAT;
    uint64_t bytes = fmt_bytes(f, nImgWidth, nImgHeight);
    if (bytes > INT32_MAX)
        return DX_PARAMETER_OUT_OF_BOUND;
    *pBufferSize = (int32_t)bytes;
    return DX_OK;
}

/* Colour input (RGB8, BGR8, YUV422) -> B,G,R plane. */
static void colour_to_bgr(const fmt_t *f, const uint8_t *in, size_t n, uint8_t *bgr)
{
    for (size_t i = 0; i < n; i++, bgr += 3) {
        if (f->kind == K_RGB || f->kind == K_BGR) {
            const uint8_t *p = in + 3 * i;
            int sw = f->kind == K_RGB;
            bgr[0] = p[sw ? 2 : 0], bgr[1] = p[1], bgr[2] = p[sw ? 0 : 2];
            continue;
        }
        size_t base = 4 * (i / 2), iy, iu, iv;
        if (f->kind == K_YUYV)
            iy = base + 2 * (i & 1), iu = base + 1, iv = base + 3;
        else
            iy = base + 1 + 2 * (i & 1), iu = base, iv = base + 2;
        double y = in[iy], u = in[iu] - 128.0, v = (iv < 2 * n ? in[iv] : 128) - 128.0;
        bgr[0] = clamp8(y + 1.772 * u);
        bgr[1] = clamp8(y - 0.344136 * u - 0.714136 * v);
        bgr[2] = clamp8(y + 1.402 * v);
    }
}

/* B,G,R plane -> RGB8, BGR8, RGBA8, BGRA8 or MONO8 (luma). */
static void write_from_bgr(const uint8_t *bgr, size_t n, const fmt_t *out, uint8_t alpha, uint8_t *o)
{
    for (size_t i = 0; i < n; i++, bgr += 3) {
        if (out->kind == K_MONO) {
            *o++ = (uint8_t)((299u * bgr[2] + 587u * bgr[1] + 114u * bgr[0] + 500) / 1000);
            continue;
        }
        int sw = out->kind == K_RGB || out->kind == K_RGBA;
        *o++ = bgr[sw ? 2 : 0], *o++ = bgr[1], *o++ = bgr[sw ? 0 : 2];
        if (out->kind == K_RGBA || out->kind == K_BGRA)
            *o++ = alpha;
    }
}

DX_API int DxImageFormatConvert(void *handle, const uint8_t *pInputBuffer, int32_t nInBufferSize, uint8_t *pOutputBuffer,
                                int32_t nOutBufferSize, uint32_t emInPixelFormat, uint32_t nImgWidth, uint32_t nImgHeight,
                                int32_t bFlip)
{
    conv_t *c = handle_of(handle);
    size_t n;
    if (!c || !pInputBuffer || !pOutputBuffer || nInBufferSize <= 0 || nOutBufferSize <= 0)
        return DX_PARAMETER_INVALID;
    int r = pixels(nImgWidth, nImgHeight, &n);
    if (r)
        return r;
    const fmt_t *in = find_fmt(emInPixelFormat), *out = find_fmt(c->out_fmt);
    if (!in || !out || in->kind == K_RGBA || in->kind == K_BGRA)
        return DX_NOT_SUPPORT_FORMAT;
    int raw = in->kind == K_MONO || in->kind == K_BAYER;
    int out_raw = out->kind == K_MONO || out->kind == K_BAYER;
    if (out->kind == K_BAYER && (in->kind != K_BAYER || in->filter != out->filter))
        return DX_NOT_SUPPORT_FORMAT;
    if (c->valid_bits > in->depth - 8)
        return DX_PARAMETER_OUT_OF_BOUND;
    uint64_t need_in = fmt_bytes(in, nImgWidth, nImgHeight), need_out = fmt_bytes(out, nImgWidth, nImgHeight);
    if ((uint64_t)nInBufferSize < need_in || (uint64_t)nOutBufferSize < need_out)
        return DX_NOT_ENOUGH_BUFFER;

    uint8_t *plane = NULL, *bgr = NULL;
    if (raw) {
        plane = malloc(n);
        if (!plane)
            return DX_NOT_ENOUGH_MEMORY;
        for (size_t i = 0; i < n; i++)
            plane[i] = (uint8_t)(read_px(in, pInputBuffer, need_in, i) >> c->valid_bits);
    }
    if (raw && out_raw) {
        memcpy(pOutputBuffer, plane, n);
    } else {
        bgr = malloc(3 * n);
        if (!bgr) {
            free(plane);
            return DX_NOT_ENOUGH_MEMORY;
        }
        if (raw)
            demosaic(plane, bgr, nImgWidth, nImgHeight, in->kind == K_BAYER ? in->filter : F_NONE, c->interp);
        else
            colour_to_bgr(in, pInputBuffer, n, bgr);
        write_from_bgr(bgr, n, out, c->alpha, pOutputBuffer);
    }
    free(plane);
    free(bgr);
    if (bFlip)
        flip_rows(pOutputBuffer, need_out / nImgHeight, nImgHeight);
    return DX_OK;
}

/* ---- raw helpers ---- */

DX_API int DxRaw16toRaw8(const uint8_t *pInputBuffer, uint8_t *pOutputBuffer, uint32_t nWidth, uint32_t nHeight,
                         int32_t nValidBits)
{
    size_t n;
    if (!pInputBuffer || !pOutputBuffer)
        return DX_PARAMETER_INVALID;
    int r = pixels(nWidth, nHeight, &n);
    if (r)
        return r;
    if (nValidBits < 0 || nValidBits > 8)
        return DX_PARAMETER_OUT_OF_BOUND;
    for (size_t i = 0; i < n; i++)
        pOutputBuffer[i] = (uint8_t)((pInputBuffer[2 * i] | pInputBuffer[2 * i + 1] << 8) >> nValidBits);
    return DX_OK;
}

DX_API int DxRaw8toRGB24(const uint8_t *pInputBuffer, uint8_t *pOutputBuffer, uint32_t nWidth, uint32_t nHeight,
                         int32_t cvtype, int32_t nBayerType, int32_t bFlip)
{
    size_t n;
    if (!pInputBuffer || !pOutputBuffer)
        return DX_PARAMETER_INVALID;
    int r = pixels(nWidth, nHeight, &n);
    if (r)
        return r;
    if (cvtype < 0 || cvtype > 1 || nBayerType < F_NONE || nBayerType > F_BG)
        return DX_PARAMETER_OUT_OF_BOUND;
    demosaic(pInputBuffer, pOutputBuffer, nWidth, nHeight, nBayerType, cvtype);
    if (bFlip)
        flip_rows(pOutputBuffer, 3 * (size_t)nWidth, nHeight);
    return DX_OK;
}

/* ---- image improvement and processing ---- */

DX_API int DxImageImprovmentEx(const uint8_t *pInputBuffer, uint8_t *pOutputBuffer, uint32_t nWidth, uint32_t nHeight,
                               int64_t nColorCorrectionParam, const uint8_t *pContrastLut, const uint8_t *pGammaLut,
                               int32_t emChannelOrder)
{
    size_t n;
    double m[9];
    if (!pInputBuffer || !pOutputBuffer || !pContrastLut || !pGammaLut)
        return DX_PARAMETER_INVALID;
    int r = pixels(nWidth, nHeight, &n);
    if (r)
        return r;
    if (emChannelOrder < 0 || emChannelOrder > 1)
        return DX_PARAMETER_OUT_OF_BOUND;
    if ((r = decode_cc(nColorCorrectionParam, m)))
        return r;
    memmove(pOutputBuffer, pInputBuffer, 3 * n);
    if (nColorCorrectionParam != 0) {
        int16_t q[9];
        for (int i = 0; i < 9; i++)
            q[i] = (int16_t)lround(m[i] * 256);
        apply_cc(pOutputBuffer, n, q, emChannelOrder == 1);
    }
    apply_lut(pOutputBuffer, 3 * n, pContrastLut);
    apply_lut(pOutputBuffer, 3 * n, pGammaLut);
    return DX_OK;
}

/* Checks shared by both processing calls: pointers, size, sharpen factor, LUT length. */
static int check_proc(const void *in, const void *out, const void *proc, uint32_t w, uint32_t h, int sharp,
                      float factor, const uint8_t *lut, unsigned lut_len, size_t *n)
{
    if (!in || !out || !proc)
        return DX_PARAMETER_INVALID;
    int r = pixels(w, h, n);
    if (r)
        return r;
    if (sharp && !(factor >= 0.1f && factor <= 5.0f))
        return DX_PARAMETER_OUT_OF_BOUND;
    if (lut && lut_len < 256)
        return DX_NOT_ENOUGH_BUFFER;
    return DX_OK;
}

DX_API int DxRaw8ImgProcess(const uint8_t *pRaw8Buf, uint8_t *pRgb24Buf, uint32_t nWidth, uint32_t nHeight,
                            const COLOR_IMG_PROCESS *p)
{
    size_t n;
    int r = check_proc(pRaw8Buf, pRgb24Buf, p, nWidth, nHeight, p && p->bSharpness, p ? p->fSharpFactor : 0,
                       p ? p->pProLut : NULL, p ? p->nLutLength : 0, &n);
    if (r)
        return r;
    if (p->cvType < 0 || p->cvType > 1 || p->emLayOut < F_NONE || p->emLayOut > F_BG)
        return DX_PARAMETER_OUT_OF_BOUND;
    if (p->parrCC && p->nCCBufLength < 18)
        return DX_NOT_ENOUGH_BUFFER;
    uint8_t *plane = malloc(n);
    if (!plane)
        return DX_NOT_ENOUGH_MEMORY;
    if (p->bDefectivePixelCorrect)
        defect_correct(pRaw8Buf, plane, nWidth, nHeight, p->emLayOut == F_NONE ? 1 : 2);
    else
        memcpy(plane, pRaw8Buf, n);
    demosaic(plane, pRgb24Buf, nWidth, nHeight, p->emLayOut, p->cvType);
    free(plane);
    if (p->parrCC) {
        int16_t m[9];
        read_cc(p->parrCC, m);
        apply_cc(pRgb24Buf, n, m, 1);
    }
    if (p->bDenoise && (r = denoise(pRgb24Buf, nWidth, nHeight, 3)))
        return r;
    if (p->bSharpness && (r = sharpen(pRgb24Buf, nWidth, nHeight, 3, p->fSharpFactor)))
        return r;
    if (p->pProLut)
        apply_lut(pRgb24Buf, 3 * n, p->pProLut);
    if (p->bFlip)
        flip_rows(pRgb24Buf, 3 * (size_t)nWidth, nHeight);
    return DX_OK;
}

DX_API int DxMono8ImgProcess(const uint8_t *pRaw8Buf, uint8_t *pOutBuf, uint32_t nWidth, uint32_t nHeight,
                             const MONO_IMG_PROCESS *p)
{
    size_t n;
    int r = check_proc(pRaw8Buf, pOutBuf, p, nWidth, nHeight, p && p->bSharpness, p ? p->fSharpFactor : 0,
                       p ? p->pProLut : NULL, p ? p->nLutLength : 0, &n);
    if (r)
        return r;
    if (p->bDefectivePixelCorrect) {
        uint8_t *t = malloc(n);
        if (!t)
            return DX_NOT_ENOUGH_MEMORY;
        memcpy(t, pRaw8Buf, n); /* input and output may be the same buffer */
        defect_correct(t, pOutBuf, nWidth, nHeight, 1);
        free(t);
    } else {
        memmove(pOutBuf, pRaw8Buf, n);
    }
    if (p->bSharpness && (r = sharpen(pOutBuf, nWidth, nHeight, 1, p->fSharpFactor)))
        return r;
    if (p->pProLut)
        apply_lut(pOutBuf, n, p->pProLut);
    return DX_OK;
}

/* ---- static defect correction ---- */

DX_API int DxStaticDefectCorrection(const uint8_t *pInputBuffer, uint8_t *pOutputBuffer, STATIC_DEFECT_CORRECTION s,
                                    const uint8_t *pDefectPosBuffer, uint32_t nDefectPosBufferSize)
{
    size_t n;
    if (!pInputBuffer || !pOutputBuffer || !pDefectPosBuffer || nDefectPosBufferSize == 0 ||
        nDefectPosBufferSize % 4 != 0)
        return DX_PARAMETER_INVALID;
    int r = pixels(s.nImgWidth, s.nImgHeight, &n);
    if (r)
        return r;
    if (s.nBayerType < F_NONE || s.nBayerType > F_BG ||
        (s.emActualBits != 8 && s.emActualBits != 10 && s.emActualBits != 12 && s.emActualBits != 14 &&
         s.emActualBits != 16) ||
        (uint64_t)s.nImgOffsetX + s.nImgWidth > s.nImgWidthMax)
        return DX_PARAMETER_OUT_OF_BOUND;
    int bpp = s.emActualBits == 8 ? 1 : 2, step = s.nBayerType == F_NONE ? 1 : 2;
    uint32_t w = s.nImgWidth, h = s.nImgHeight;
    uint8_t *listed = calloc(n, 1);
    if (!listed)
        return DX_NOT_ENOUGH_MEMORY;
    for (uint32_t k = 0; k < nDefectPosBufferSize / 4; k++) {
        const uint8_t *q = pDefectPosBuffer + 4 * k;
        uint32_t pos = q[0] | q[1] << 8 | q[2] << 16 | (uint32_t)q[3] << 24;
        uint32_t xs = pos % s.nImgWidthMax, ys = pos / s.nImgWidthMax;
        if (xs >= s.nImgOffsetX && ys >= s.nImgOffsetY && xs - s.nImgOffsetX < w && ys - s.nImgOffsetY < h)
            listed[(size_t)(ys - s.nImgOffsetY) * w + (xs - s.nImgOffsetX)] = 1;
    }
    memmove(pOutputBuffer, pInputBuffer, n * bpp); /* unlisted pixels never change */
    for (size_t y = 0; y < h; y++)
        for (size_t x = 0; x < w; x++) {
            if (!listed[y * w + x])
                continue;
            uint32_t sum = 0, cnt = 0;
            for (int k = 0; k < 4; k++) {
                size_t xx = x + NB[k][0] * step, yy = y + NB[k][1] * step, i = yy * w + xx;
                if (xx >= w || yy >= h || listed[i])
                    continue;
                sum += bpp == 1 ? pOutputBuffer[i] : (uint32_t)(pOutputBuffer[2 * i] | pOutputBuffer[2 * i + 1] << 8);
                cnt++;
            }
            if (!cnt)
                continue;
            uint32_t v = (sum + cnt / 2) / cnt;
            size_t i = y * w + x;
            if (bpp == 1)
                pOutputBuffer[i] = (uint8_t)v;
            else
                pOutputBuffer[2 * i] = (uint8_t)(v & 0xFF), pOutputBuffer[2 * i + 1] = (uint8_t)(v >> 8);
        }
    free(listed);
    return DX_OK;
}
