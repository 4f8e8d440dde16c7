/*
 * Stand-in for the maker's native libraries: the world that the seven libraries share (see
 * world.h), its reader and the UTF-16 conversions.
 */
#include "world.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

rec *w_recs;
int w_n;
int w_gen;
static int cap;
/* Searches run on their own threads: they copy records under this lock, and the calls that move
   the records (a new reading, an append) take it too. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void append(const rec *r)
{
    if (w_n == cap)
    {
        cap = cap ? cap * 2 : 32;
        w_recs = realloc(w_recs, cap * sizeof(rec));
    }
    w_recs[w_n++] = *r;
}

void w_add(const rec *r)
{
    pthread_mutex_lock(&lock);
    append(r);
    pthread_mutex_unlock(&lock);
}

void w_clear(void)
{
    pthread_mutex_lock(&lock);
    free(w_recs);
    w_recs = NULL;
    w_n = cap = 0;
    w_gen++;
    pthread_mutex_unlock(&lock);
}

void w_load(void)
{
    const char *path = getenv("NATIVE_WORLD");
    FILE *fp = path ? fopen(path, "r") : NULL;
    static char line[NF * FL];
    static rec r;
    int owner = -1;

    w_clear();
    if (!fp)
    {
        return;
    }
    pthread_mutex_lock(&lock);
    while (fgets(line, sizeof line, fp))
    {
        char *p = line;
        int k;

        line[strcspn(line, "\r\n")] = 0;
        if (!*p || *p == '#')
        {
            continue;
        }
        memset(&r, 0, sizeof r);
        r.owner = -1;
        if (*p == '+')
        {
            r.owner = owner;
            p++;
        }
        k = strcspn(p, " ");
        snprintf(r.kind, sizeof r.kind, "%.*s", k, p);
        p = p[k] ? p + k + 1 : NULL;
        for (k = 0; k < NF && p; k++)
        {
            char *bar = strchr(p, '|');
            if (bar)
            {
                *bar++ = 0;
            }
            snprintf(r.f[k], FL, "%s", p);
            p = bar;
        }
        if (r.owner < 0 && (!strcmp(r.kind, "wsd") || !strcmp(r.kind, "usb")))
        {
            owner = w_n;
        }
        append(&r);
    }
    pthread_mutex_unlock(&lock);
    fclose(fp);
}

int w_live(int i, const char *kind)
{
    return !w_recs[i].dead && w_recs[i].owner < 0 && !strcmp(w_recs[i].kind, kind);
}

/* The index of the record of that kind in the world whose field equals value (ignoring case). */
int w_find(const char *kind, int field, const char *value)
{
    int i;
    for (i = 0; i < w_n; i++)
    {
        if (w_live(i, kind) && !strcasecmp(w_recs[i].f[field], value))
        {
            return i;
        }
    }
    return -1;
}

/* Copies the next record of that kind from index i on; -1 when there is none, or when the world
   was read again since gen. */
int w_next(int i, const char *kind, int gen, rec *out)
{
    int found = -1;
    pthread_mutex_lock(&lock);
    for (; gen == w_gen && i < w_n && found < 0; i++)
    {
        if (w_live(i, kind))
        {
            *out = w_recs[i];
            found = i;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

/* Adds what the record owner brings, but for a record whose kind and first field are there. */
void w_bring(int owner)
{
    static rec r;
    int i, n = w_n;
    for (i = 0; i < n; i++)
    {
        if (w_recs[i].owner == owner && w_find(w_recs[i].kind, 0, w_recs[i].f[0]) < 0)
        {
            r = w_recs[i];
            r.owner = -1;
            r.dead = 0;
            w_add(&r);
        }
    }
}

static int aborted(event *e)
{
    return e && (__atomic_load_n(&e->set, __ATOMIC_SEQ_CST) || __atomic_load_n(&e->closed, __ATOMIC_SEQ_CST));
}

/* Waits ms milliseconds, or less when the event is set or closed; returns whether it is. */
int w_wait(void *hevent, int ms)
{
    struct timespec step = { 0, 10 * 1000000 };
    for (; ms > 0 && !aborted(hevent); ms -= 10)
    {
        nanosleep(&step, NULL);
    }
    return aborted(hevent);
}

void to8(char *d, const u16 *s)
{
    char *end = d + FL - 4;
    while (s && *s && d < end)
    {
        unsigned c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
        }
        if (c < 0x80)
        {
            *d++ = c;
        }
        else if (c < 0x800)
        {
            *d++ = 0xC0 | c >> 6;
            *d++ = 0x80 | (c & 63);
        }
        else if (c < 0x10000)
        {
            *d++ = 0xE0 | c >> 12;
            *d++ = 0x80 | (c >> 6 & 63);
            *d++ = 0x80 | (c & 63);
        }
        else
        {
            *d++ = 0xF0 | c >> 18;
            *d++ = 0x80 | (c >> 12 & 63);
            *d++ = 0x80 | (c >> 6 & 63);
            *d++ = 0x80 | (c & 63);
        }
    }
    *d = 0;
}

/* Writes at most cap units, the terminator included; returns the number before it. */
int to16(u16 *d, int cap, const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (*p && n < cap - 2)
    {
        unsigned c = *p++;
        if (c >= 0xC0)
        {
            int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
            c &= 0x3F >> k;
            for (; k > 0 && (*p & 0xC0) == 0x80; k--)
            {
                c = c << 6 | (*p++ & 63);
            }
        }
        if (c >= 0x10000)
        {
            d[n++] = 0xD800 + ((c - 0x10000) >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        d[n++] = c;
    }
    d[n] = 0;
    return n;
}
