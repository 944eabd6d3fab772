/*
 * Stand-in for the scanner driver MFS100R0.dll: a plain simulated scanner, not the
 * vendor's library. Built as libMFS100R0.so, which Mono loads for DllImport "MFS100R0.dll".
 *
 *   gcc -shared -fPIC -O2 -o libMFS100R0.so stubs/MFS100R0.c -lm
 *
 * Only the entry points the program needs for capture and registration are provided.
 * Environment (read on every call):
 *   MFS100_CONNECTED  "0" = unplugged; anything else or unset = connected
 *   MFS100_FINGER     "0" = no finger is placed, captures time out; default a finger comes
 *   MFS100_SERIAL     device serial, digits only (default 2216123)
 *   MFS100_STUB_DIR   folder for the stand-ins' files (default $HOME/.mfs100-stub)
 * The "scanner memory" written by MFS100R0SetRegParam is <MFS100_STUB_DIR>/regparam-<serial>.txt
 * holding one line "<36-char device code> <level>".
 */
#define _DEFAULT_SOURCE
#include <ctype.h>
#include <errno.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "stub_common.h"

#define W 300                 /* sensor width in pixels (a multiple of 4: BMP rows need no padding) */
#define H 400                 /* sensor height in pixels */
#define BMP_HDR 1078          /* 14 file header + 40 info header + 256 * 4 palette */
#define ISO_IMG_HDR 46

#define E_SUCCESS 0
#define E_NO_DEVICE (-1307)
#define E_INVALIDPARAM (-1101)
#define E_NULLPARAM (-1121)
#define E_TIMEOUT (-1140)
#define E_MEMORY_WRITE_FAILED (-1326)

#ifndef M_PI
#define M_PI 3.14159265358979323846
#endif

/* ---- small PRNG (xorshift64*), seeded from the clock, the pid and a call counter ---- */
static uint64_t rng_next(uint64_t *s)
{
    *s ^= *s >> 12; *s ^= *s << 25; *s ^= *s >> 27;
    return *s * 2685821657736338717ULL;
}
static double rng_unit(uint64_t *s) { return (double)(rng_next(s) >> 11) / 9007199254740992.0; }
static double rng_range(uint64_t *s, double lo, double hi) { return lo + (hi - lo) * rng_unit(s); }

static uint64_t fresh_seed(void)
{
    static unsigned counter;
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    uint64_t s = ((uint64_t)ts.tv_sec * 1000000007ULL) ^ (uint64_t)ts.tv_nsec
               ^ ((uint64_t)getpid() << 32) ^ ((uint64_t)++counter * 0x9E3779B97F4A7C15ULL);
    return s ? s : 1;
}

/* ---- synthetic fingerprint ---- */
typedef struct {
    double cx, cy;            /* ridge core */
    double mx, my, ax, ay;    /* elliptical contact area */
    double period, amp, noise, squash, spiral;
} finger_t;

static void finger_random(finger_t *f, uint64_t *s)
{
    f->cx = W / 2.0 + rng_range(s, -40, 40);
    f->cy = H * 0.45 + rng_range(s, -50, 50);
    f->mx = W / 2.0 + rng_range(s, -15, 15);
    f->my = H / 2.0 + rng_range(s, -15, 15);
    f->ax = W * rng_range(s, 0.36, 0.46);
    f->ay = H * rng_range(s, 0.40, 0.48);
    f->period = rng_range(s, 8.5, 10.5);   /* ~0.5 mm ridge spacing at 500 dpi */
    f->amp = rng_range(s, 30, 110);
    f->noise = rng_range(s, 4, 30);
    f->squash = rng_range(s, 1.1, 1.5);
    f->spiral = (double)(rng_next(s) % 3);
}

/* Draws the finger pressed with the given strength (0..1]: a weak press has a smaller
 * contact area and fainter ridges, as in the preview frames before the final one. */
static void draw_finger(const finger_t *f, double press, unsigned char *img, uint64_t *s)
{
    double ax = f->ax * (0.5 + 0.5 * press), ay = f->ay * (0.5 + 0.5 * press);
    for (int y = 0; y < H; y++) {
        for (int x = 0; x < W; x++) {
            double ex = (x - f->mx) / ax, ey = (y - f->my) / ay;
            double d = sqrt(ex * ex + ey * ey);
            double m = d < 0.9 ? 1.0 : (d > 1.0 ? 0.0 : (1.0 - d) / 0.1);
            double dx = x - f->cx, dy = (y - f->cy) * f->squash;
            double r = sqrt(dx * dx + dy * dy);
            double th = atan2(dy, dx);
            double phase = 2.0 * M_PI * r / f->period + f->spiral * th + 0.8 * sin(th * 2.0 + r / 40.0);
            double v = 150.0 - f->amp * press * cos(phase);
            double n = (rng_unit(s) + rng_unit(s) - 1.0) * f->noise;
            double p = 255.0 * (1.0 - m) + v * m + n * m;
            img[y * W + x] = (unsigned char)(p < 0 ? 0 : (p > 255 ? 255 : p));
        }
    }
}

/* Quality 0..100 from the ridge contrast (standard deviation over the finger area) and how
 * much of the sensor the finger covers. contrast = mean grey level (an empty sensor reads
 * near 255; the program treats 240 or more as "no finger"). nfiq 1 (best) .. 5 (worst). */
static void image_quality(const unsigned char *img, int *quality, int *contrast, int *nfiq)
{
    double sum = 0, fsum = 0, fsq = 0;
    long fg = 0;
    for (long i = 0; i < (long)W * H; i++) {
        sum += img[i];
        if (img[i] < 230) { fg++; fsum += img[i]; fsq += (double)img[i] * img[i]; }
    }
    double cover = (double)fg / ((double)W * H), q = 0;
    if (fg > 100) {
        double mean = fsum / (double)fg, var = fsq / (double)fg - mean * mean;
        double sd = var > 0 ? sqrt(var) : 0;
        q = sd * 1.55 * (cover >= 0.45 ? 1.0 : cover / 0.45);
    }
    int qi = (int)(q > 100 ? 100 : q);
    *quality = qi;
    *contrast = (int)(sum / ((double)W * H) + 0.5);
    int nf = 5 - (qi - 40) / 12;
    *nfiq = nf < 1 ? 1 : (nf > 5 ? 5 : nf);
}

static void put16be(unsigned char *p, unsigned v) { p[0] = (unsigned char)(v >> 8); p[1] = (unsigned char)v; }
static void put32le(unsigned char *p, uint32_t v)
{
    p[0] = (unsigned char)v; p[1] = (unsigned char)(v >> 8);
    p[2] = (unsigned char)(v >> 16); p[3] = (unsigned char)(v >> 24);
}

static void make_bmp(const unsigned char *img, unsigned char *bmp)
{
    memset(bmp, 0, BMP_HDR);
    bmp[0] = 'B'; bmp[1] = 'M';
    put32le(bmp + 2, BMP_HDR + W * H);
    put32le(bmp + 10, BMP_HDR);
    put32le(bmp + 14, 40);
    put32le(bmp + 18, W);
    put32le(bmp + 22, H);            /* positive height: rows stored bottom-up */
    bmp[26] = 1;                      /* planes */
    bmp[28] = 8;                      /* bits per pixel */
    put32le(bmp + 34, W * H);
    put32le(bmp + 38, 19685);         /* 500 dpi in pixels per metre */
    put32le(bmp + 42, 19685);
    put32le(bmp + 46, 256);
    for (int i = 0; i < 256; i++)
        bmp[54 + 4 * i] = bmp[55 + 4 * i] = bmp[56 + 4 * i] = (unsigned char)i;
    for (int y = 0; y < H; y++)
        memcpy(bmp + BMP_HDR + (long)(H - 1 - y) * W, img + (long)y * W, W);
}

/* ISO/IEC 19794-2:2005 finger minutiae record. Minutiae are picked on dark ridge pixels
 * inside the finger area, at least 12 px apart, with the angle taken from the local ridge
 * direction (Sobel gradient) and the quality from the local contrast. Returns the length. */
static int make_iso_template(const unsigned char *img, int quality, unsigned char *t)
{
    uint64_t s = 1469598103934665603ULL;       /* FNV-1a of the image seeds the picks */
    for (long i = 0; i < (long)W * H; i++) s = (s ^ img[i]) * 1099511628211ULL;
    if (!s) s = 1;
    int want = 25 + (quality - 40) * 35 / 55 + (int)(rng_next(&s) % 7) - 3;
    want = want < 25 ? 25 : (want > 60 ? 60 : want);
    int n = 0, px[60], py[60];
    for (int tries = 0; tries < 20000 && n < want; tries++) {
        int x = 16 + (int)(rng_next(&s) % (W - 32)), y = 16 + (int)(rng_next(&s) % (H - 32));
        int lo = 255, hi = 0, sum = 0;
        for (int j = -4; j <= 4; j++)
            for (int i = -4; i <= 4; i++) {
                int v = img[(y + j) * W + x + i];
                sum += v; lo = v < lo ? v : lo; hi = v > hi ? v : hi;
            }
        if (sum / 81 >= 220 || img[y * W + x] >= sum / 81) continue;   /* off the finger or not on a ridge */
        int k, close = 0;
        for (k = 0; k < n; k++)
            if ((px[k] - x) * (px[k] - x) + (py[k] - y) * (py[k] - y) < 144) { close = 1; break; }
        if (close) continue;
        const unsigned char *c = img + y * W + x;
        int gx = (c[-W + 1] + 2 * c[1] + c[W + 1]) - (c[-W - 1] + 2 * c[-1] + c[W - 1]);
        int gy = (c[W - 1] + 2 * c[W] + c[W + 1]) - (c[-W - 1] + 2 * c[-W] + c[-W + 1]);
        double dir = atan2((double)gy, (double)gx) + M_PI / 2.0;    /* along the ridge */
        dir = fmod(dir + 2.0 * M_PI, 2.0 * M_PI);
        unsigned char *m = t + 28 + 6 * n;
        unsigned type = (rng_next(&s) & 1) ? 1u : 2u;               /* ridge ending / bifurcation */
        put16be(m, (type << 14) | (unsigned)x);
        put16be(m + 2, (unsigned)y);
        m[4] = (unsigned char)((int)(dir / (2.0 * M_PI) * 256.0) & 0xFF);
        int mq = (hi - lo) * 100 / 160;
        m[5] = (unsigned char)(mq > 100 ? 100 : mq);
        px[n] = x; py[n] = y; n++;
    }
    int len = 28 + 6 * n + 2;
    memcpy(t, "FMR\0 20\0", 8);
    t[8] = (unsigned char)(len >> 24); t[9] = (unsigned char)(len >> 16);
    t[10] = (unsigned char)(len >> 8); t[11] = (unsigned char)len;
    put16be(t + 12, 0);               /* capture equipment */
    put16be(t + 14, W);
    put16be(t + 16, H);
    put16be(t + 18, 197);             /* 500 dpi in pixels per cm */
    put16be(t + 20, 197);
    t[22] = 1; t[23] = 0;             /* one finger view, reserved */
    t[24] = 0; t[25] = 0;             /* finger position, view number / impression type */
    t[26] = (unsigned char)quality;
    t[27] = (unsigned char)n;
    put16be(t + 28 + 6 * n, 0);       /* no extended data */
    return len;
}

static void sleep_ms(int ms)
{
    struct timespec ts = { ms / 1000, (long)(ms % 1000) * 1000000L };
    while (nanosleep(&ts, &ts) != 0 && errno == EINTR) { }
}

int MFS100DeviceConnected(void) { return connected() ? E_SUCCESS : E_NO_DEVICE; }
int MFS100GetWidth(void) { return W; }
int MFS100GetHeight(void) { return H; }
int MFS100Uninit(void) { return E_SUCCESS; }

int MFS100AutoCapture(void (*preview)(unsigned char *raw), int timeoutMs, unsigned char *finalFrame,
                      unsigned char *bitmapData, unsigned char *isoTemplate, int *isoLen,
                      unsigned char *ansiTemplate, int *ansiLen, int *quality, int *nfiq, int detectFinger)
{
    (void)detectFinger;   /* the simulated sensor always knows whether a finger is there */
    if (!finalFrame || !bitmapData || !isoTemplate || !isoLen || !ansiTemplate || !ansiLen || !quality || !nfiq)
        return E_NULLPARAM;
    if (!connected()) return E_NO_DEVICE;
    if (env_is_zero("MFS100_FINGER")) {
        sleep_ms(timeoutMs > 0 ? timeoutMs : 10000);
        return E_TIMEOUT;
    }
    uint64_t s = fresh_seed();
    finger_t f;
    finger_random(&f, &s);
    static const double press[3] = { 0.4, 0.75, 1.0 };
    for (int i = 0; i < 3; i++) {
        draw_finger(&f, press[i], finalFrame, &s);
        if (preview) preview(finalFrame);
    }
    int q, contrast, nf;
    image_quality(finalFrame, &q, &contrast, &nf);
    q = q < 40 ? 40 : (q > 95 ? 95 : q);
    nf = 5 - (q - 40) / 12;
    make_bmp(finalFrame, bitmapData);
    int len = make_iso_template(finalFrame, q, isoTemplate);
    memcpy(ansiTemplate, isoTemplate, (size_t)len);   /* ANSI copy: same record */
    *isoLen = len; *ansiLen = len;
    *quality = q; *nfiq = nf < 1 ? 1 : nf;
    return E_SUCCESS;
}

int MFS100GetQuality(unsigned char *raw, int *quality, int *contrast, int *nfiq)
{
    if (!raw || !quality || !contrast || !nfiq) return E_NULLPARAM;
    image_quality(raw, quality, contrast, nfiq);
    return E_SUCCESS;
}

/* ISO/IEC 19794-4 finger image record: the same 46-byte header that MFS100.CreateISoImage
 * builds (uncompressed 8-bit, 500 ppi), followed by the W*H raw pixels. */
int MFS100ExtractISOImage(unsigned char *raw, unsigned char *isoImage, int *isoImageSize, unsigned char fingerPosition)
{
    if (!raw || !isoImage || !isoImageSize) return E_NULLPARAM;
    unsigned char *h = isoImage;
    uint64_t total = (uint64_t)W * H + ISO_IMG_HDR;
    uint32_t block = (uint32_t)W * H + 14;
    memset(h, 0, ISO_IMG_HDR);
    memcpy(h, "FIR\0" "010\0", 8);
    for (int i = 0; i < 6; i++) h[8 + i] = (unsigned char)(total >> (8 * (5 - i)));
    h[14] = 0x01; h[15] = 0x02;       /* capture device id */
    put16be(h + 16, 30);              /* image acquisition level */
    h[18] = 1;                        /* number of fingers */
    h[19] = 1;                        /* scale units: pixels per inch */
    put16be(h + 20, 500); put16be(h + 22, 500);   /* scan resolution */
    put16be(h + 24, 500); put16be(h + 26, 500);   /* image resolution */
    h[28] = 8;                        /* bits per pixel */
    h[29] = 0;                        /* uncompressed */
    h[32] = (unsigned char)(block >> 24); h[33] = (unsigned char)(block >> 16);
    h[34] = (unsigned char)(block >> 8);  h[35] = (unsigned char)block;
    h[36] = fingerPosition;
    h[37] = 1; h[38] = 1;             /* count of views, view number */
    h[39] = 100;                      /* image quality, as CreateISoImage writes it */
    h[40] = 0;                        /* impression type: live-scan plain */
    put16be(h + 41, W);
    put16be(h + 43, H);
    memcpy(h + ISO_IMG_HDR, raw, (size_t)W * H);
    *isoImageSize = (int)total;
    return E_SUCCESS;
}

int MFS100R0SetRegParam(char *uuid, int level)
{
    if (!uuid) return E_NULLPARAM;
    if (!connected()) return E_NO_DEVICE;
    if (level != 0 && level != 1) return E_INVALIDPARAM;
    for (int i = 0; i < 36; i++)
        if (!isgraph((unsigned char)uuid[i])) return E_INVALIDPARAM;
    char serial[32], name[64], path[4096];
    serial_digits(serial, sizeof serial);
    snprintf(name, sizeof name, "regparam-%s.txt", serial);
    if (stub_file(path, sizeof path, name) != 0) return E_MEMORY_WRITE_FAILED;
    FILE *fp = fopen(path, "w");
    if (!fp) return E_MEMORY_WRITE_FAILED;
    int ok = fprintf(fp, "%.36s %d\n", uuid, level) > 0;
    if (fclose(fp) != 0) ok = 0;
    return ok ? E_SUCCESS : E_MEMORY_WRITE_FAILED;
}
