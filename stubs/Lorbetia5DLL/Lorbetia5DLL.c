/*
 * Stand-in for Lorbetia5DLL.dll, the product's native video decoder and capture-device library,
 * which is not in these sources. It has only the functions the C# code declares through DllImport
 * (the snapshot creators, VCapFinder, Page3's test sends). It targets Mono on Linux, where LPTStr
 * strings arrive as UTF-8 char* (on Windows they'd be UTF-16), bool results are 4-byte ints and
 * StdCall means nothing on x86-64. Build: gcc -shared -fPIC -O2 -pthread -o libLorbetia5DLL.so
 * - A snapshot Begin connects over TCP to the URI's host and port (rtsp 554, otherwise 80) on its
 *   own thread; instead of decoding it delivers one generated 32-bit gradient frame (640x480 at
 *   30 fps; a capture device at the asked size); on failure it calls the error callback and keeps
 *   the message for GetLastError.
 * - Capture devices are read from LORBETIA5_VCAP_DEVICES="name|path|640x480@30,320x240@15/MJPG;..."
 *   (none when unset; FOURCC defaults to YUY2).
 * - SendTestMail sends over plain SMTP (SSL/TLS/STARTTLS can't be done here); SendTestLine can't
 *   reach the LINE service and only writes the notice it would send to the log file.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define SBLEN 255 /* the callers' StringBuilder(255) */
#define DEVICES_ENV "LORBETIA5_VCAP_DEVICES"

typedef void (*frame_cb)(void *rgb, int width, int height, double fps);
typedef void (*error_cb)(void);

typedef struct {
    pthread_t thread;
    int started, detached;
    volatile int stop;
    char host[256], port[16]; /* empty host: a capture device, nothing to connect to */
    int width, height;
    double fps;
    frame_cb cb;
    error_cb errcb;
    char error[SBLEN];
} session;

/* Connects to host:port with a 10 s timeout; on failure returns -1 and writes the reason to err. */
static int tcp_connect(const char *host, const char *port, char *err, size_t size)
{
    struct addrinfo hints = {0}, *res, *ai;
    struct timeval tv = {10, 0};
    int fd = -1, rc;
    hints.ai_socktype = SOCK_STREAM;
    if ((rc = getaddrinfo(host, port, &hints, &res)) != 0) {
        snprintf(err, size, "%s: %s", host, gai_strerror(rc));
        return -1;
    }
    for (ai = res; ai && fd < 0; ai = ai->ai_next) {
        if ((fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol)) < 0) continue;
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        if (connect(fd, ai->ai_addr, ai->ai_addrlen) != 0) {
            snprintf(err, size, "cannot connect to %s:%s: %s", host, port, strerror(errno));
            close(fd);
            fd = -1;
        }
    }
    freeaddrinfo(res);
    return fd;
}

/* Takes host and port from scheme://[user:pass@]host[:port]/path. */
static int parse_uri(const char *uri, char *host, char *port)
{
    const char *p = strstr(uri, "://");
    char auth[256], *h, *c;
    size_t n;
    if (!p) return 0;
    n = strcspn(p += 3, "/?#");
    if (n >= sizeof auth) return 0;
    memcpy(auth, p, n);
    auth[n] = 0;
    h = (h = strrchr(auth, '@')) ? h + 1 : auth;
    if (!(c = (*h == '[') ? strchr(h, ']') : h)) return 0;
    if ((c = strchr(c, ':'))) *c++ = 0;
    snprintf(port, 16, "%s", c ? c : strncasecmp(uri, "rtsp", 4) == 0 ? "554" : "80");
    if (*h == '[') h[strlen(h) - 1] = 0, h++;
    snprintf(host, 256, "%s", h);
    return *host != 0;
}

static void *worker(void *arg)
{
    session *s = arg;
    int fd, x, y;
    unsigned *frame;
    if (!s->error[0] && s->host[0] && (fd = tcp_connect(s->host, s->port, s->error, SBLEN)) >= 0)
        close(fd);
    if (!s->stop && s->error[0]) {
        s->errcb();
    } else if (!s->stop && (frame = malloc((size_t)s->width * s->height * 4))) {
        for (y = 0; y < s->height; y++)
            for (x = 0; x < s->width; x++)
                frame[y * s->width + x] = (x * 255 / s->width) << 16 | (y * 255 / s->height) << 8 | 0x80;
        s->cb(frame, s->width, s->height, s->fps);
        free(frame);
    }
    /* End called from inside a callback detaches this thread and leaves the session to it. */
    if (s->detached) free(s);
    return NULL;
}

/* The caller's 64-byte handle holds the session pointer. */
static session *new_session(void *handle, frame_cb cb, error_cb errcb)
{
    session *s = calloc(1, sizeof *s);
    s->cb = cb;
    s->errcb = errcb;
    s->width = 640;
    s->height = 480;
    s->fps = 30.0;
    *(session **)handle = s;
    return s;
}

static int start(session *s)
{
    if (!s->cb || !s->errcb) snprintf(s->error, SBLEN, "no callback");
    else if (pthread_create(&s->thread, NULL, worker, s) != 0) snprintf(s->error, SBLEN, "cannot start a thread");
    else s->started = 1;
    return s->started;
}

static int ip_begin(void *handle, const char *uri, frame_cb cb, error_cb errcb)
{
    session *s = new_session(handle, cb, errcb);
    if (!uri || !parse_uri(uri, s->host, s->port)) {
        snprintf(s->error, SBLEN, "invalid URI: %s", uri ? uri : "");
        return 0;
    }
    return start(s);
}

static int end(void *handle)
{
    session *s = *(session **)handle;
    if (!s) return 0;
    *(session **)handle = NULL;
    if (s->started && pthread_equal(s->thread, pthread_self())) {
        s->detached = 1;
        pthread_detach(s->thread);
        return 1;
    }
    s->stop = 1;
    if (s->started) pthread_join(s->thread, NULL);
    free(s);
    return 1;
}

static int last_error(void *handle, char *buf)
{
    session *s = *(session **)handle;
    if (!s || !buf) return 0;
    snprintf(buf, SBLEN, "%s", s->error);
    return 1;
}

int H264_Snapshot_Begin(void *handle, const char *uri, const char *user, const char *passwd, frame_cb cb, error_cb errcb)
{
    return ip_begin(handle, uri, cb, errcb);
}
int H264_Snapshot_End(void *handle) { return end(handle); }
int H264_Snapshot_GetLastError(void *handle, char *buf) { return last_error(handle, buf); }

int MJPG_Snapshot_Begin(void *handle, const char *uri, const char *user, const char *passwd, frame_cb cb, error_cb errcb)
{
    return ip_begin(handle, uri, cb, errcb);
}
int MJPG_Snapshot_End(void *handle) { return end(handle); }
int MJPG_Snapshot_GetLastError(void *handle, char *buf) { return last_error(handle, buf); }

typedef struct {
    char name[SBLEN], path[SBLEN], profiles[1024];
    int has_path;
} device;

/* Finds the device at index, or with path when one is given; with no d, counts the devices. */
static int get_device(int index, const char *path, device *d)
{
    const char *env = getenv(DEVICES_ENV);
    char list[4096], *save = NULL, *e, *p, *q;
    int i = 0;
    snprintf(list, sizeof list, "%s", env ? env : "");
    for (e = strtok_r(list, ";", &save); e; e = strtok_r(NULL, ";", &save), i++) {
        if ((p = strchr(e, '|'))) *p++ = 0;
        if ((q = p ? strchr(p, '|') : NULL)) *q++ = 0;
        if (d && (path ? p && strcmp(p, path) == 0 : i == index)) {
            snprintf(d->name, SBLEN, "%s", e);
            snprintf(d->path, SBLEN, "%s", p ? p : "");
            snprintf(d->profiles, sizeof d->profiles, "%s", q ? q : "");
            d->has_path = p != NULL;
            return 1;
        }
    }
    return d ? 0 : i;
}

/* Reads profile index ("WxH@fps[/FOURCC]") of the device at path; with index -1, counts them. */
static int profile(const char *path, int index, int *w, int *h, int *fps, char *fourcc)
{
    device d;
    char *save = NULL, *e, *f;
    int i = 0;
    if (!path || !get_device(0, path, &d)) return 0;
    for (e = strtok_r(d.profiles, ",", &save); e; e = strtok_r(NULL, ",", &save), i++) {
        if (i != index) continue;
        if ((f = strchr(e, '/'))) *f++ = 0;
        if (fourcc) snprintf(fourcc, SBLEN, "%s", f ? f : "YUY2");
        return sscanf(e, "%dx%d@%d", w, h, fps) == 3;
    }
    return index < 0 ? i : 0;
}

int VCap_GetDeviceCount(void) { return get_device(0, NULL, NULL); }

int VCap_GetFriendryName(int index, char *name)
{
    device d;
    if (!name || !get_device(index, NULL, &d)) return 0;
    snprintf(name, SBLEN, "%s", d.name);
    return 1;
}

int VCap_GetDevicePath(int index, char *path)
{
    device d;
    if (!path || !get_device(index, NULL, &d) || !d.has_path) return 0;
    snprintf(path, SBLEN, "%s", d.path);
    return 1;
}

int VCap_GetProfileCount(const char *path) { return profile(path, -1, NULL, NULL, NULL, NULL); }

int VCap_GetProfile(const char *path, int index, int *width, int *height, int *fps, char *fourcc)
{
    return index >= 0 && profile(path, index, width, height, fps, fourcc);
}

/* Opens the device's profile of the asked size (its first when a size is 0). */
int VCap_Snapshot_Begin(void *handle, const char *path, int width, int height, frame_cb cb, error_cb errcb)
{
    session *s = new_session(handle, cb, errcb);
    int i, n = profile(path, -1, NULL, NULL, NULL, NULL), w, h, fps;
    device d;
    if (!path || !get_device(0, path, &d)) {
        snprintf(s->error, SBLEN, "no such device: %s", path ? path : "");
        return start(s);
    }
    for (i = 0; i < n; i++)
        if (profile(path, i, &w, &h, &fps, NULL) && (width == 0 || height == 0 || (w == width && h == height)))
            break;
    if (i < n) s->width = w, s->height = h, s->fps = fps;
    else snprintf(s->error, SBLEN, "%s has no %dx%d profile", d.name, width, height);
    return start(s);
}
int VCap_Snapshot_End(void *handle) { return end(handle); }
int VCap_Snapshot_GetLastError(void *handle, char *buf) { return last_error(handle, buf); }

/* Appends a line in the program's log format to logfile. */
static void log_line(const char *logfile, const char *level, const char *fmt, ...)
{
    FILE *f = logfile ? fopen(logfile, "a") : NULL;
    struct timeval tv;
    struct tm tm;
    char ts[32];
    va_list ap;
    if (!f) return;
    gettimeofday(&tv, NULL);
    strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime_r(&tv.tv_sec, &tm));
    fprintf(f, "%s.%03d [%s] ", ts, (int)(tv.tv_usec / 1000), level);
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputs("\n", f);
    fclose(f);
}

/* Base64 of n bytes, in lines of 76 when wrap is set; the caller frees it. */
static char *base64(const void *data, size_t n, int wrap)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    const unsigned char *in = data;
    char *out = malloc(n / 57 * 78 + 81), *o = out;
    size_t i;
    for (i = 0; i < n; i += 3) {
        unsigned v = in[i] << 16 | (i + 1 < n ? in[i + 1] << 8 : 0) | (i + 2 < n ? in[i + 2] : 0);
        *o++ = t[v >> 18];
        *o++ = t[v >> 12 & 63];
        *o++ = i + 1 < n ? t[v >> 6 & 63] : '=';
        *o++ = i + 2 < n ? t[v & 63] : '=';
        if (wrap && (i / 3 + 1) % 19 == 0 && i + 3 < n) *o++ = '\r', *o++ = '\n';
    }
    *o = 0;
    return out;
}

static int send_all(int fd, const char *data, size_t n)
{
    ssize_t k;
    for (; n > 0; data += k, n -= k)
        if ((k = send(fd, data, n, MSG_NOSIGNAL)) <= 0) return 0;
    return 1;
}

static void send_fmt(int fd, const char *fmt, ...)
{
    char *s;
    va_list ap;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) >= 0) send_all(fd, s, strlen(s)), free(s);
    va_end(ap);
}

/* Sends a command (none for the greeting) and reads the reply; logs a reply other than expect. */
static int smtp(int fd, const char *logfile, int expect, const char *fmt, ...)
{
    char buf[1024], c;
    size_t n = 0;
    va_list ap;
    if (fmt) {
        va_start(ap, fmt);
        vsnprintf(buf, sizeof buf - 2, fmt, ap);
        va_end(ap);
        strcat(buf, "\r\n");
        if (!send_all(fd, buf, strlen(buf))) {
            log_line(logfile, "ERROR", "SendTestMail: send failed: %s", strerror(errno));
            return 0;
        }
    }
    for (;;) {
        if (recv(fd, &c, 1, 0) != 1) {
            log_line(logfile, "ERROR", "SendTestMail: no reply from the server");
            return 0;
        }
        if (c == '\n') {
            buf[n] = 0;
            if (n >= 3 && buf[3] != '-') break;
            n = 0;
        } else if (c != '\r' && n < sizeof buf - 1) {
            buf[n++] = c;
        }
    }
    if (atoi(buf) == expect) return 1;
    log_line(logfile, "ERROR", "SendTestMail: %s", buf);
    return 0;
}

/* The snapshot as a top-down 32-bit BMP. */
static unsigned char *bmp(const void *rgb, int w, int h, size_t *size)
{
    unsigned char *b = calloc(1, *size = 54 + (size_t)w * h * 4);
    unsigned hdr[] = {(unsigned)*size, 0, 54, 40, (unsigned)w, (unsigned)-h, 1 | 32 << 16, 0, (unsigned)w * h * 4};
    b[0] = 'B';
    b[1] = 'M';
    memcpy(b + 2, hdr, sizeof hdr);
    memcpy(b + 54, rgb, (size_t)w * h * 4);
    return b;
}

int SendTestMail(const char *logfile, const char *smtp_host, int smtp_port, const char *encryption,
                 const char *user, const char *password, const char *sender, const char *from_addr,
                 const char *to_addr, const char *subject, const char *camera_name,
                 const void *rgb_data, int width, int height)
{
    char port[16], err[SBLEN], host[256] = "localhost", to[1024], date[64], *save = NULL, *a, *s, *b, *u, *p;
    int fd, ok;
    time_t now = time(NULL);
    struct tm tm;
    if (encryption && strcmp(encryption, "None") != 0) {
        log_line(logfile, "ERROR", "SendTestMail: encryption %s is not available in this stand-in", encryption);
        return 0;
    }
    snprintf(port, sizeof port, "%d", smtp_port);
    if (!smtp_host || !from_addr || !to_addr || (fd = tcp_connect(smtp_host, port, err, sizeof err)) < 0) {
        log_line(logfile, "ERROR", "SendTestMail: %s", smtp_host && from_addr && to_addr ? err : "missing argument");
        return 0;
    }
    gethostname(host, sizeof host - 1);
    ok = smtp(fd, logfile, 220, NULL) && smtp(fd, logfile, 250, "EHLO %s", host);
    if (ok && user && *user) {
        u = base64(user, strlen(user), 0);
        p = base64(password ? password : "", password ? strlen(password) : 0, 0);
        ok = smtp(fd, logfile, 334, "AUTH LOGIN") && smtp(fd, logfile, 334, "%s", u) && smtp(fd, logfile, 235, "%s", p);
        free(u);
        free(p);
    }
    ok = ok && smtp(fd, logfile, 250, "MAIL FROM:<%s>", from_addr);
    snprintf(to, sizeof to, "%s", to_addr);
    for (a = strtok_r(to, ",; ", &save); ok && a; a = strtok_r(NULL, ",; ", &save))
        ok = smtp(fd, logfile, 250, "RCPT TO:<%s>", a);
    if (ok && smtp(fd, logfile, 354, "DATA")) {
        strftime(date, sizeof date, "%a, %d %b %Y %H:%M:%S %z", localtime_r(&now, &tm));
        s = base64(sender ? sender : "", sender ? strlen(sender) : 0, 0);
        u = base64(subject ? subject : "", subject ? strlen(subject) : 0, 0);
        snprintf(err, sizeof err, "カメラ「%s」からのテストメールです。\r\n", camera_name ? camera_name : "");
        b = base64(err, strlen(err), 1);
        send_fmt(fd, "From: =?UTF-8?B?%s?= <%s>\r\nTo: %s\r\nSubject: =?UTF-8?B?%s?=\r\nDate: %s\r\n"
                    "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"=_L5_\"\r\n\r\n"
                    "--=_L5_\r\nContent-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: base64\r\n\r\n%s\r\n",
                s, from_addr, to_addr, u, date, b);
        free(s);
        free(u);
        free(b);
        if (rgb_data && width > 0 && height > 0) {
            size_t n;
            unsigned char *img = bmp(rgb_data, width, height, &n);
            b = base64(img, n, 1);
            send_fmt(fd, "--=_L5_\r\nContent-Type: image/bmp; name=\"snapshot.bmp\"\r\nContent-Transfer-Encoding: base64\r\n"
                        "Content-Disposition: attachment; filename=\"snapshot.bmp\"\r\n\r\n");
            send_all(fd, b, strlen(b));
            free(img);
            free(b);
        }
        ok = smtp(fd, logfile, 250, "\r\n--=_L5_--\r\n.");
    } else {
        ok = 0;
    }
    smtp(fd, logfile, 221, "QUIT");
    close(fd);
    if (ok) log_line(logfile, "INFO", "SendTestMail: sent to %s through %s:%d", to_addr, smtp_host, smtp_port);
    return ok;
}

int SendTestLine(const char *logfile, const char *token, const char *camera_name, const void *rgb_data, int width, int height)
{
    if (!token || !*token || !camera_name || (rgb_data && (width <= 0 || height <= 0))) {
        log_line(logfile, "ERROR", "SendTestLine: %s", !token || !*token ? "no access token" : "bad argument");
        return 0;
    }
    log_line(logfile, "INFO", "SendTestLine (stand-in, the LINE service can't be reached): would send \"カメラ「%s」からのテスト通知です。\"%s",
             camera_name, rgb_data ? " with the snapshot" : "");
    return 1;
}
