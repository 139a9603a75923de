/* Plain HTTP/1.0 GET for the native stand-ins: http(s) URLs of the hosts that BRITENEX_HOSTS maps to a loopback address. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/time.h>

/* Sends the request and reads the status line and headers (Location kept when asked); returns the body stream, or NULL with err. */
static FILE *http_get(const char *u, int *status, char *location, size_t ln, char *err, size_t en) {
    const char *h = strstr(u, "://") + 3;
    size_t hl = strcspn(h, ":/?#");
    const char *path = h + strcspn(h, "/?#");
    char host[256], addr[256] = "", port[16] = "", req[8400];
    snprintf(host, sizeof host, "%.*s", (int)hl, h);
    const char *m = getenv("BRITENEX_HOSTS");
    for (; m && *m; m += strcspn(m, ",") + (m[strcspn(m, ",")] == ',')) {
        while (*m == ' ') m++;
        size_t l = strcspn(m, ",");
        if (!strncmp(m, host, hl) && m[hl] == '=') {
            const char *a = m + hl + 1, *c = NULL;
            for (const char *q = a; q < m + l; q++) if (*q == ':') c = q;
            if (!c) break;
            snprintf(addr, sizeof addr, "%.*s", (int)(c - a), a);
            snprintf(port, sizeof port, "%.*s", (int)(m + l - c - 1), c + 1);
            break;
        }
    }
    if (!*addr) { snprintf(err, en, "Host not reachable: %s", host); return NULL; }
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *ai;
    if (getaddrinfo(addr, port, &hints, &ai)) { snprintf(err, en, "Cannot resolve %s:%s", addr, port); return NULL; }
    int fd = socket(ai->ai_family, SOCK_STREAM, 0);
    struct timeval tv = { 10, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    int ok = fd >= 0 && connect(fd, ai->ai_addr, ai->ai_addrlen) == 0;
    freeaddrinfo(ai);
    int rl = snprintf(req, sizeof req, "GET %s%.*s HTTP/1.0\r\nHost: %s\r\n\r\n", *path == '/' ? "" : "/", (int)strcspn(path, "#"), path, host);
    if (!ok || rl >= (int)sizeof req || write(fd, req, rl) != rl) { if (fd >= 0) close(fd); snprintf(err, en, "Cannot connect to %s:%s", addr, port); return NULL; }
    FILE *f = fdopen(fd, "rb");
    char line[8400];
    *status = 0;
    if (location && ln) *location = 0;
    if (fgets(line, sizeof line, f)) sscanf(line, "HTTP/%*s %d", status);
    while (fgets(line, sizeof line, f) && strcmp(line, "\r\n") && strcmp(line, "\n"))
        if (location && ln && !strncasecmp(line, "Location:", 9)) {
            char *v = line + 9 + strspn(line + 9, " ");
            snprintf(location, ln, "%.*s", (int)strcspn(v, "\r\n"), v);
        }
    return f;
}
