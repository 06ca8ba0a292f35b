/*
 * kernel32.c - a stand-in for two Windows functions, for running the tool under
 * Mono on Linux. This is NOT Windows' kernel32: it only provides
 * GetPrivateProfileString and WritePrivateProfileString (the INI file API)
 * as src/ReadIni.cs and src/Global.cs declare them with [DllImport("kernel32")].
 *
 * Build:  gcc -shared -fPIC -O2 -o libkernel32.so kernel32.c -ldl
 * Mono finds libkernel32.so when it lies beside the exe (no .config needed).
 *
 * Strings are UTF-8, as Mono marshals `string` and `StringBuilder` here.
 * `size` is taken as the buffer size in bytes (Mono's StringBuilder buffer is
 * capacity+1 bytes), the value is cut there on a UTF-8 character boundary, and
 * the return value counts the UTF-16 characters copied, so that the callers'
 * Substring(0, returned) matches the string Mono builds.
 *
 * Behaviour follows the documented Windows one for what the callers use:
 *  - section and key names match ASCII case-insensitively, blanks around
 *    section names, keys and values are ignored, a value wrapped in matching
 *    "double" or 'single' quotes loses them;
 *  - a missing file, section or key gives the default (NULL = ""; trailing
 *    blanks of the default are dropped);
 *  - lines whose first non-blank character is ';' are comments; LF and CRLF
 *    both read;
 *  - writing creates the file, appends a missing section at the end of the
 *    file and a missing key at the end of its section, replaces an existing
 *    value in place, and keeps every other line and the file's line endings
 *    (a new file gets CRLF, as on Windows). A NULL key deletes the section,
 *    a NULL value deletes the key.
 * Not done: listing sections or keys (NULL section or key on reading gives an
 * empty string and 0), the Windows-directory lookup for bare file names
 * (a file name is used as given), and ANSI code pages.
 */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static pthread_mutex_t ini_lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct {
    const char *start; /* first byte of the line */
    size_t len;        /* length without the line ending */
    size_t full;       /* length with the line ending */
} Line;

typedef struct {
    char *data;
    size_t size;
    Line *lines;
    size_t count;
} Ini;

static int is_blank(char c) { return c == ' ' || c == '\t' || c == '\r'; }

/* Trims blanks from both ends of [*s, *s + *n). */
static void trim(const char **s, size_t *n)
{
    while (*n > 0 && is_blank(**s)) { (*s)++; (*n)--; }
    while (*n > 0 && is_blank((*s)[*n - 1])) (*n)--;
}

static int same_name(const char *a, size_t an, const char *b)
{
    size_t bn;
    trim(&a, &an);
    bn = strlen(b);
    trim(&b, &bn);
    if (an != bn) return 0;
    for (size_t i = 0; i < an; i++) {
        char x = a[i], y = b[i];
        if (x >= 'A' && x <= 'Z') x += 'a' - 'A';
        if (y >= 'A' && y <= 'Z') y += 'a' - 'A';
        if (x != y) return 0;
    }
    return 1;
}

/* Reads the whole file and splits it into lines. Returns 1 on success, 0 if
 * the file does not exist, -1 if it can't be read. */
static int ini_load(Ini *ini, const char *path)
{
    FILE *f = fopen(path, "rb");
    size_t cap = 4096, n;
    memset(ini, 0, sizeof *ini);
    if (!f) return errno == ENOENT ? 0 : -1;
    ini->data = malloc(cap);
    while (ini->data && (n = fread(ini->data + ini->size, 1, cap - ini->size, f)) > 0) {
        ini->size += n;
        if (ini->size == cap) {
            char *p = realloc(ini->data, cap *= 2);
            if (!p) { free(ini->data); ini->data = NULL; }
            ini->data = p;
        }
    }
    if (ferror(f) || !ini->data) { fclose(f); free(ini->data); ini->data = NULL; return -1; }
    fclose(f);
    ini->lines = malloc((ini->size + 1) * sizeof(Line));
    if (!ini->lines) { free(ini->data); ini->data = NULL; return -1; }
    for (size_t i = 0; i < ini->size;) {
        Line *l = &ini->lines[ini->count++];
        const char *nl = memchr(ini->data + i, '\n', ini->size - i);
        size_t end = nl ? (size_t)(nl - ini->data) : ini->size;
        l->start = ini->data + i;
        l->len = end - i;
        if (l->len > 0 && l->start[l->len - 1] == '\r') l->len--;
        l->full = (nl ? end + 1 : end) - i;
        i += l->full;
    }
    return 1;
}

static void ini_free(Ini *ini) { free(ini->data); free(ini->lines); }

/* If line i is a section header, returns 1 and its name (not trimmed). */
static int header(const Ini *ini, size_t i, const char **name, size_t *n)
{
    const char *s = ini->lines[i].start;
    size_t len = ini->lines[i].len;
    const char *close;
    trim(&s, &len);
    if (len == 0 || s[0] != '[') return 0;
    close = memchr(s, ']', len);
    *name = s + 1;
    *n = close ? (size_t)(close - s - 1) : len - 1;
    return 1;
}

/* If line i is a key line, returns 1 with the key and the value (not trimmed). */
static int key_line(const Ini *ini, size_t i, const char **key, size_t *kn,
                    const char **val, size_t *vn)
{
    const char *s = ini->lines[i].start;
    size_t len = ini->lines[i].len;
    const char *eq = memchr(s, '=', len);
    const char *t = s;
    size_t tn = len;
    trim(&t, &tn);
    if (!eq || tn == 0 || t[0] == ';' || t[0] == '[') return 0;
    *key = s;
    *kn = (size_t)(eq - s);
    *val = eq + 1;
    *vn = len - *kn - 1;
    return 1;
}

/* Finds the first section named `section`: *first = its header line, *end = the
 * line after it (next header or end of file). Returns 0 if there is none. */
static int find_section(const Ini *ini, const char *section, size_t *first, size_t *end)
{
    const char *name;
    size_t n, i;
    for (i = 0; i < ini->count; i++)
        if (header(ini, i, &name, &n) && same_name(name, n, section)) break;
    if (i == ini->count) return 0;
    *first = i;
    for (i++; i < ini->count && !header(ini, i, &name, &n); i++) {}
    *end = i;
    return 1;
}

/* Finds the first line of key `key` between lines from and end; returns end if none. */
static size_t find_key(const Ini *ini, size_t from, size_t end, const char *key,
                       const char **val, size_t *vn)
{
    const char *k;
    size_t kn;
    for (size_t i = from; i < end; i++)
        if (key_line(ini, i, &k, &kn, val, vn) && same_name(k, kn, key)) return i;
    return end;
}

/* Copies up to size-1 bytes of src, cut on a UTF-8 character boundary, and
 * returns the number of UTF-16 characters copied. */
static int copy_out(char *dst, int size, const char *src, size_t n)
{
    size_t i = 0;
    int units = 0;
    if (!dst || size <= 0) return 0;
    while (i < n) {
        unsigned char c = (unsigned char)src[i];
        size_t step = c >= 0xF0 && c < 0xF8 ? 4 : c >= 0xE0 ? 3 : c >= 0xC0 ? 2 : 1;
        if (c >= 0xF8) step = 1;
        if (i + step > n) step = n - i;
        if (i + step > (size_t)size - 1) break;
        units += step == 4 ? 2 : 1;
        i += step;
    }
    memcpy(dst, src, i);
    dst[i] = '\0';
    return units;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    const char *val = def ? def : "";
    size_t vn = strlen(val);
    size_t first, end;
    Ini ini;
    int count;

    if (!section || !key) return copy_out(ret, size, "", 0);
    while (vn > 0 && (val[vn - 1] == ' ' || val[vn - 1] == '\t')) vn--;

    pthread_mutex_lock(&ini_lock);
    if (path && ini_load(&ini, path) == 1) {
        const char *v;
        size_t n;
        if (find_section(&ini, section, &first, &end) &&
            find_key(&ini, first + 1, end, key, &v, &n) < end) {
            trim(&v, &n);
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v++; n -= 2; }
            val = v;
            vn = n;
        }
        count = copy_out(ret, size, val, vn);
        ini_free(&ini);
    } else {
        count = copy_out(ret, size, val, vn);
    }
    pthread_mutex_unlock(&ini_lock);
    return count;
}

/* Writes parts to the file: lines [0, a), then the text `mid`, then lines [b, count). */
static int save(const char *path, const Ini *ini, size_t a, const char *mid, size_t b)
{
    FILE *f = fopen(path, "wb");
    int ok = f != NULL;
    size_t i;
    if (!f) return 0;
    for (i = 0; i < a && ok; i++)
        ok = fwrite(ini->lines[i].start, 1, ini->lines[i].full, f) == ini->lines[i].full;
    if (ok && mid[0]) ok = fputs(mid, f) >= 0;
    for (i = b; i < ini->count && ok; i++)
        ok = fwrite(ini->lines[i].start, 1, ini->lines[i].full, f) == ini->lines[i].full;
    if (fclose(f) != 0) ok = 0;
    return ok;
}

long long WritePrivateProfileString(const char *section, const char *key, const char *val,
                                    const char *path)
{
    const char *nl = "\r\n";
    size_t first, end, at, vn;
    const char *v;
    char *mid = NULL;
    int ok = 0;
    Ini ini;

    if (!section || !path) return !section && !key && !val; /* (NULL,NULL,NULL): flush */

    pthread_mutex_lock(&ini_lock);
    if (ini_load(&ini, path) < 0) goto done;     /* unreadable: leave it alone */

    /* Keep the file's line ending: that of its first line. */
    if (ini.count > 0 && ini.lines[0].full > ini.lines[0].len)
        nl = ini.lines[0].full - ini.lines[0].len == 1 ? "\n" : "\r\n";

    mid = malloc(strlen(section) + (key ? strlen(key) : 0) + (val ? strlen(val) : 0) + 16);
    if (!mid) goto done;

    if (!find_section(&ini, section, &first, &end)) {
        if (!key || !val) { ok = 1; goto done; }         /* nothing to delete */
        /* New section at the end; finish an unterminated last line first. */
        int open_end = ini.count > 0 && ini.lines[ini.count - 1].full == ini.lines[ini.count - 1].len;
        sprintf(mid, "%s[%s]%s%s=%s%s", open_end ? nl : "", section, nl, key, val, nl);
        ok = save(path, &ini, ini.count, mid, ini.count);
    } else if (!key) {                                   /* delete the section */
        ok = save(path, &ini, first, "", end);
    } else if ((at = find_key(&ini, first + 1, end, key, &v, &vn)) < end) {
        const Line *l = &ini.lines[at];
        const char *k = l->start;
        size_t kn = (size_t)(v - 1 - k);
        if (!val) {                                      /* delete the key */
            ok = save(path, &ini, at, "", at + 1);
        } else {                                         /* replace the value in place */
            trim(&k, &kn);
            free(mid);
            mid = malloc(kn + strlen(val) + 4);
            if (!mid) goto done;
            sprintf(mid, "%.*s=%s%.*s", (int)kn, k, val,
                    (int)(l->full - l->len), l->start + l->len);
            ok = save(path, &ini, at, mid, at + 1);
        }
    } else if (!val) {
        ok = 1;                                          /* no such key to delete */
    } else {
        /* New key after the section's last non-blank, non-comment line. */
        const Line *l;
        const char *t;
        size_t tn;
        at = end;
        while (at > first + 1) {
            t = ini.lines[at - 1].start;
            tn = ini.lines[at - 1].len;
            trim(&t, &tn);
            if (tn > 0 && t[0] != ';') break;
            at--;
        }
        l = &ini.lines[at - 1];
        sprintf(mid, "%s%s=%s%s", l->full == l->len ? nl : "", key, val, nl);
        ok = save(path, &ini, at, mid, at);
    }
done:
    free(mid);
    ini_free(&ini);
    pthread_mutex_unlock(&ini_lock);
    return ok;
}
