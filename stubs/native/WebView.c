/* Stands in for the WebView native browser plugin (Windows DLL) used by WindowsWebView: GETs the URL (following redirects), keeps the final URL, reports it loaded, draws nothing. */
#include <stdint.h>
#include <string.h>
#include "http.h"

typedef void (*cb_t)(int evt, int code, const char *msg);
enum { PAGE_LOADING, PAGE_LOADED, PAGE_ERROR };

static cb_t cb;
static char url[8192];
static unsigned tex_w, tex_h, off_x, off_y;

static void raise_evt(int e, const char *msg) { if (cb) cb(e, 0, msg); }
static void render_event(int id) { (void)id; }

void WebView_SetCallback(cb_t fp) { cb = fp; }
int WebView_LoadURL(const uint16_t *s) {
    size_t k = 0;
    for (; s && *s && k + 4 < sizeof url; s++) { /* UTF-16 to UTF-8 */
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) url[k++] = c;
        else if (c < 0x800) { url[k++] = 0xC0 | c >> 6; url[k++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { url[k++] = 0xE0 | c >> 12; url[k++] = 0x80 | (c >> 6 & 63); url[k++] = 0x80 | (c & 63); }
        else { url[k++] = 0xF0 | c >> 18; url[k++] = 0x80 | (c >> 12 & 63); url[k++] = 0x80 | (c >> 6 & 63); url[k++] = 0x80 | (c & 63); }
    }
    url[k] = 0;
    off_x = off_y = 0;
    raise_evt(PAGE_LOADING, "");
    /* http(s) pages come from the loopback server (an unreachable one is a page error); a redirect's Location becomes the current URL. */
    char err[512] = "", loc[sizeof url];
    for (int hops = 0; hops < 10 && (!strncmp(url, "http://", 7) || !strncmp(url, "https://", 8)); hops++) {
        int status;
        FILE *f = http_get(url, &status, loc, sizeof loc, err, sizeof err);
        if (!f) break;
        fclose(f);
        if (status < 300 || status >= 400 || !*loc) break;
        strcpy(url, loc);
    }
    raise_evt(*err ? PAGE_ERROR : PAGE_LOADED, err);
    return *err ? -1 : 0;
}
int WebView_GetCurrentURL(char *buf, int size) {
    if (size <= (int)strlen(url)) return -1;
    strcpy(buf, url);
    return 0;
}
int WebView_GetRawCookies(char *buf, int size) { if (size < 1) return -1; buf[0] = 0; return 0; }
void *WebView_Render(void) { return (void *)render_event; }
void WebView_GetNativeTexture(void **tex) { (void)tex; }
void WebView_SetNativeTexture(void *tex, unsigned w, unsigned h) { (void)tex; tex_w = w; tex_h = h; }
int WebView_GoBack(void) { return -1; }
void WebView_GetContentSize(unsigned *w, unsigned *h) { *w = tex_w; *h = tex_h; }
void WebView_GetContentOffset(unsigned *x, unsigned *y) { *x = off_x; *y = off_y; }
void WebView_SetContentOffset(unsigned x, unsigned y, int animated) { (void)animated; off_x = x; off_y = y; }
void WebView_TouchDown(unsigned x, unsigned y) { (void)x; (void)y; }
void WebView_TouchUp(unsigned x, unsigned y) { (void)x; (void)y; }
void WebView_SendChar(const uint16_t *c) { (void)c; }
void WebView_Clear(void) {}
void WebView_Open(void) {}
void WebView_Close(void) {}
void WebView_SetTitle(const uint16_t *t) { (void)t; }
