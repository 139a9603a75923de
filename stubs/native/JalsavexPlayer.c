/* Stands in for the JalsavexPlayer native video plugin (Windows DLL) used by WinMoviePlayer: reads the MP4 header and WebVTT subtitle files, no decoding. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <errno.h>
#include <time.h>
#include "http.h"

typedef void (*cb_t)(int evt, int code, const char *msg);
typedef void (*dbg_t)(const char *msg);
enum { LOADED, ENDED, SEEK_ENDED, ERROR, READY, BUFFERING, SIZE_CHANGED, SUBTITLE };
enum { MAXT = 16, NAMELEN = 128 };

static struct {
    cb_t cb; dbg_t dbg;
    int open, playing, when_ready, ready_due, w, h;
    double pos, dur, t0; /* ms; while playing, position is pos + (now - t0) */
    int n[4], active[4]; char names[4][MAXT][NAMELEN];
    struct cue { double s, e; char text[512]; } *cues[MAXT]; /* caption tracks' WebVTT cues (ms) */
    int ncues[MAXT], shown; /* cue on screen: -1 none, -2 to be raised again */
} P;

static double now_ms(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1e3 + t.tv_nsec / 1e6; }
static double cur(void) { double p = P.playing ? P.pos + now_ms() - P.t0 : P.pos; return p > P.dur ? P.dur : p; }
static void raise_evt(int e, int code, const char *msg) { if (P.cb) P.cb(e, code, msg ? msg : ""); }
static void dbg(const char *fmt, ...) {
    char b[1024]; va_list a; va_start(a, fmt); vsnprintf(b, sizeof b, fmt, a); va_end(a);
    if (P.dbg) P.dbg(b);
}
static void tick(void) {
    /* READY comes on the first poll after the open call has returned, as a player's does; playback starts with it when asked. */
    if (P.open && P.ready_due) { P.ready_due = 0; raise_evt(READY, 0, ""); if (P.when_ready && !P.playing) { P.playing = 1; P.t0 = now_ms(); } }
    if (P.open && P.playing && P.pos + now_ms() - P.t0 >= P.dur) { P.pos = P.dur; P.playing = 0; raise_evt(ENDED, 0, ""); }
    /* The active caption track's line is sent (as SUBTITLES_LOADED's message) when it changes; "" clears it. */
    int t = P.active[3], k = -1; double now = cur();
    for (int j = 0; P.open && t >= 0 && t < MAXT && j < P.ncues[t]; j++)
        if (now >= P.cues[t][j].s && now < P.cues[t][j].e) { k = j; break; }
    if (k != P.shown) { P.shown = k; raise_evt(SUBTITLE, 0, k < 0 ? "" : P.cues[t][k].text); }
}

/* UTF-16 (what LPWStr marshals to on every platform) to UTF-8 and back. */
static void from16(const uint16_t *s, char *o, size_t n) {
    size_t k = 0;
    for (; s && *s && k + 4 < n; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) o[k++] = c;
        else if (c < 0x800) { o[k++] = 0xC0 | c >> 6; o[k++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { o[k++] = 0xE0 | c >> 12; o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
        else { o[k++] = 0xF0 | c >> 18; o[k++] = 0x80 | (c >> 12 & 63); o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
    }
    o[k] = 0;
}
static void to16(const char *s, uint16_t *o, size_t n) {
    const unsigned char *p = (const unsigned char *)s; size_t k = 0;
    while (*p && k + 2 < n) {
        uint32_t c = *p++; int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
        if (c >= 0x10000) { c -= 0x10000; o[k++] = 0xD800 + (c >> 10); o[k++] = 0xDC00 + (c & 0x3FF); }
        else o[k++] = c;
    }
    o[k] = 0;
}

/* Opens a local path, file:// URL or http(s):// URL (hosts mapped by BRITENEX_HOSTS only); returns the body stream. */
static FILE *open_url(const char *u, int *sock, char *err, size_t en) {
    *sock = 0;
    if (!strncmp(u, "http://", 7) || !strncmp(u, "https://", 8)) {
        int status;
        FILE *f = http_get(u, &status, NULL, 0, err, en);
        if (f && status != 200) { fclose(f); snprintf(err, en, "HTTP error %d for %s", status, u); return NULL; }
        *sock = f != NULL;
        return f;
    }
    char path[4096]; size_t k = 0;
    if (!strncmp(u, "file://", 7)) {
        for (u += 7; *u && k + 1 < sizeof path; u++) {
            unsigned x;
            if (*u == '%' && sscanf(u + 1, "%2x", &x) == 1) { path[k++] = x; u += 2; } else path[k++] = *u;
        }
        path[k] = 0;
    } else snprintf(path, sizeof path, "%s", u);
    FILE *f = fopen(path, "rb");
    if (!f) snprintf(err, en, "Cannot open %s: %s", path, strerror(errno));
    return f;
}

static uint32_t be32(const uint8_t *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static uint64_t be64(const uint8_t *p) { return (uint64_t)be32(p) << 32 | be32(p + 4); }
#define FOURCC(s) be32((const uint8_t *)(s))

/* Reads top-level boxes until 'moov' and returns its payload (skipping 'mdat' and the rest). */
static uint8_t *read_moov(FILE *f, int sock, size_t *len) {
    uint8_t h[16], junk[65536];
    while (fread(h, 1, 8, f) == 8) {
        uint64_t sz = be32(h), hd = 8;
        if (sz == 1) { if (fread(h + 8, 1, 8, f) != 8) return NULL; sz = be64(h + 8); hd = 16; }
        if (FOURCC(h + 4) == FOURCC("moov")) {
            size_t cap = sz ? sz - hd : 64 << 20, n = 0;
            if (sz && sz < hd) return NULL;
            if (cap > (64 << 20)) return NULL;
            uint8_t *b = malloc(cap ? cap : 1);
            n = fread(b, 1, cap, f);
            if (sz && n != cap) { free(b); return NULL; }
            *len = n;
            return b;
        }
        if (sz == 0 || sz < hd) return NULL;
        uint64_t left = sz - hd;
        if (!sock) { if (fseeko(f, (off_t)left, SEEK_CUR)) return NULL; continue; }
        while (left) { size_t r = fread(junk, 1, left < sizeof junk ? left : sizeof junk, f); if (!r) return NULL; left -= r; }
    }
    return NULL;
}

typedef struct { uint32_t handler, w, h; char lang[4], name[NAMELEN]; } trak_t;

static void add_track(int type, const char *name) {
    /* Audio and video lists start with a "Disable" entry; captions are indexed as the subtitle list (-1 = none). */
    if (P.n[type] == 0 && type != 3) { strcpy(P.names[type][0], "Disable"); P.n[type] = 1; P.active[type] = 1; }
    if (P.n[type] >= MAXT) return;
    int i = P.n[type]++;
    if (name && *name) snprintf(P.names[type][i], NAMELEN, "Track %d - [%.100s]", i, name);
    else snprintf(P.names[type][i], NAMELEN, "Track %d", i);
}

static void walk(const uint8_t *p, size_t n, trak_t *t, int *have_mvhd) {
    while (n >= 8) {
        uint64_t sz = be32(p), hd = 8;
        if (sz == 1 && n >= 16) { sz = be64(p + 8); hd = 16; } else if (sz == 0) sz = n;
        if (sz < hd || sz > n) return;
        const uint8_t *b = p + hd; size_t bn = sz - hd; uint32_t ty = be32(p + 4), v = bn ? b[0] : 0;
        if (ty == FOURCC("trak")) {
            trak_t k = { 0 };
            walk(b, bn, &k, have_mvhd);
            const char *nm = *k.name && !strstr(k.name, "Handler") ? k.name : strcmp(k.lang, "und") ? k.lang : "";
            if (k.handler == FOURCC("vide")) { if (!P.n[2]) { P.w = k.w; P.h = k.h; } add_track(2, nm); }
            else if (k.handler == FOURCC("soun")) add_track(1, nm);
            else if (k.handler == FOURCC("sbtl") || k.handler == FOURCC("text") || k.handler == FOURCC("subt")) add_track(3, nm);
        } else if (ty == FOURCC("moov") || ty == FOURCC("mdia")) walk(b, bn, t, have_mvhd);
        else if (ty == FOURCC("mvhd") && bn >= (v == 1 ? 32u : 20u)) {
            uint32_t ts = be32(b + (v == 1 ? 20 : 12));
            uint64_t d = v == 1 ? be64(b + 24) : be32(b + 16);
            P.dur = ts ? d * 1000.0 / ts : 0;
            *have_mvhd = 1;
        } else if (t && ty == FOURCC("tkhd") && bn >= (v == 1 ? 96u : 84u)) {
            t->w = be32(b + (v == 1 ? 88 : 76)) >> 16; t->h = be32(b + (v == 1 ? 92 : 80)) >> 16;
        } else if (t && ty == FOURCC("mdhd") && bn >= (v == 1 ? 34u : 22u)) {
            unsigned l = b[v == 1 ? 32 : 20] << 8 | b[v == 1 ? 33 : 21];
            for (int i = 0; i < 3; i++) t->lang[i] = 0x60 + (l >> (10 - 5 * i) & 31);
        } else if (t && ty == FOURCC("hdlr") && bn >= 24) {
            t->handler = be32(b + 8);
            size_t nl = bn - 24; const uint8_t *s = b + 24;
            if (nl && s[0] == nl - 1) { s++; nl--; } /* QuickTime Pascal string */
            snprintf(t->name, NAMELEN, "%.*s", (int)nl, (const char *)s);
        }
        p += sz; n -= sz;
    }
}

int Player_OpenVideoURL(const uint16_t *url16) {
    char u[4096], err[8300] = "", *what = err;
    from16(url16, u, sizeof u);
    dbg("Open %s", u);
    if (P.open && P.playing) { P.playing = 0; raise_evt(ENDED, 0, ""); } /* the running stream ends */
    cb_t keep = P.cb; dbg_t kd = P.dbg; int wr = P.when_ready;
    for (int i = 0; i < MAXT; i++) free(P.cues[i]);
    memset(&P, 0, sizeof P);
    P.cb = keep; P.dbg = kd; P.when_ready = wr; P.active[3] = P.shown = -1;
    int sock, mv = 0; size_t len = 0;
    FILE *f = open_url(u, &sock, err, sizeof err);
    if (f) {
        uint8_t *m = read_moov(f, sock, &len);
        fclose(f);
        if (m) walk(m, len, NULL, &mv);
        free(m);
        if (!mv) what = "Unsupported media: no MP4 header (moov/mvhd)";
    }
    if (!mv) { dbg("Error: %s", what); raise_evt(ERROR, f ? 2 : 1, what); return -1; }
    P.open = 1;
    raise_evt(LOADED, 0, "");
    raise_evt(SIZE_CHANGED, 0, "");
    P.ready_due = 1;
    return 0;
}

/* Reads a WebVTT file's cues ("[hh:]mm:ss.mmm --> [hh:]mm:ss.mmm", then text lines up to a blank line) into caption track t. */
static double vtt_ms(char *s, char **e) {
    double v = 0, d = 1; long x;
    for (;;) { v = v * 60 + strtol(s, e, 10); if (**e != ':') break; s = *e + 1; }
    if (**e == '.') { s = *e + 1; x = strtol(s, e, 10); for (; s < *e; s++) d *= 10; v += x / d; }
    return v * 1000;
}
static void read_vtt(int t, FILE *f) {
    char line[1024], *a, *e; int in = 0;
    while (t < MAXT && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if ((a = strstr(line, "-->"))) {
            P.cues[t] = realloc(P.cues[t], (P.ncues[t] + 1) * sizeof *P.cues[t]);
            struct cue *c = &P.cues[t][P.ncues[t]++];
            c->s = vtt_ms(line, &e); c->e = vtt_ms(a + 3, &e); c->text[0] = 0; in = 1;
        } else if (!*line) in = 0;
        else if (in) {
            struct cue *c = &P.cues[t][P.ncues[t] - 1]; size_t l = strlen(c->text);
            snprintf(c->text + l, sizeof c->text - l, "%s%s", l ? "\n" : "", line);
        }
    }
}

int Player_AddSubtitlesURL(const uint16_t *url16) {
    char u[4096], err[8300];
    from16(url16, u, sizeof u);
    int sock;
    FILE *f = open_url(u, &sock, err, sizeof err);
    if (f) { read_vtt(P.n[3], f); fclose(f); } else dbg("Subtitles: %s", err);
    char *b = strrchr(u, '/'), *e;
    b = b ? b + 1 : u;
    if ((e = strrchr(b, '.'))) *e = 0;
    add_track(3, b);
    return 0;
}

void Player_GetNativeTexture(void **tex) { (void)tex; }
void Player_SetNativeTexture(void *tex) { (void)tex; }
static void render_event(int id) { (void)id; tick(); }
void *OnUnityPlayerRender(void) { tick(); return (void *)render_event; }
int Player_GetVideoDimensions(int *w, int *h) { *w = P.w; *h = P.h; return 0; }
void Player_PlayVideo(void) { if (P.open && !P.playing) { P.playing = 1; P.t0 = now_ms(); } }
void Player_PauseVideo(void) { if (P.playing) { P.pos = cur(); P.playing = 0; } }
void Player_StopVideo(void) { P.playing = 0; P.pos = 0; P.open = 0; }
int Player_IsPlayingVideo(void) { tick(); return P.playing; }
void Player_SetPlayWhenReady(int b) { P.when_ready = b; }
void Player_GetCurrentTime(double *pos) { tick(); *pos = cur(); }
void Player_GetDuration(double *dur) { *dur = P.dur; }
void Player_Seek(double ms) {
    if (!P.open) return;
    P.pos = ms < 0 ? 0 : ms > P.dur ? P.dur : ms;
    P.t0 = now_ms();
    P.shown = -2;
    raise_evt(SEEK_ENDED, 0, "");
}
void Player_SetStereoVolume(float l, float r) { (void)l; (void)r; }
void Player_SetVolume(float v) { (void)v; }
void Player_SetPlayerCallBack(cb_t cb) { P.cb = cb; P.dbg = NULL; } /* the debug hook belongs to the same caller */
void Player_SetDebugCallBack(dbg_t cb) { P.dbg = cb; }
int Player_GetTrackCount(int type, int *count) {
    if (type < 1 || type > 3) { *count = 0; return -1; }
    *count = P.n[type];
    return 0;
}
int Player_GetTrackName(int type, int i, uint16_t *name) {
    int ok = type >= 1 && type <= 3 && i >= 0 && i < P.n[type];
    to16(ok ? P.names[type][i] : "", name, 1024);
    return ok ? 0 : -1;
}
int Player_SetActiveTrack(int type, int i) {
    if (type < 1 || type > 3) return -1;
    if (i == -1 && type != 3) i = 0; /* -1 = no track */
    if (i < -1 || (i >= P.n[type] && i > 0)) return -1;
    if (type == 3 && i != P.active[3]) P.shown = -2;
    P.active[type] = i;
    return 0;
}
void Player_SetAudioOrientation(float yaw, float pitch, float roll) { (void)yaw; (void)pitch; (void)roll; }
