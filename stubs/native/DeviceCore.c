/*
 * Stand-in for the maker's DeviceCore library: Windows' devices and driver packages, the rescan
 * that brings back what a plugged USB printer has, and a WSD printer asked by its IP, all on the
 * world of world.h.
 */
#include "world.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { RD_OK = 0 };

typedef struct
{
    u16 Manufacturer[256], ModelName[256], GlobalIdentity[128];
} WSD_PNP_INFOR_1;

EXPORT int GetOsBit(void)
{
    return sizeof(void *) == 8 ? 64 : 32;
}

EXPORT BOOL InstallDeviceDriver(const u16 *infPath)
{
    rec r = { "driver", -1 };
    to8(r.f[0], infPath);
    if (w_find("driver", 0, r.f[0]) < 0)
    {
        w_add(&r);
    }
    return 1;
}

EXPORT BOOL UnInstallDeviceDriver(const u16 *infPath, BOOL forceDel)
{
    char s[FL];
    int i;
    (void)forceDel;
    to8(s, infPath);
    i = w_find("driver", 0, s);
    if (i < 0)
    {
        return 0;
    }
    w_recs[i].dead = 1;
    return 1;
}

/* Removes every device whose id holds VID_vid&PID_pid and the address. */
EXPORT int RemoveDevice(const u16 *vid, const u16 *pid, const u16 *address_interface)
{
    char v[FL], p[FL], a[FL], id[2 * FL + 16];
    int i;
    to8(v, vid);
    to8(p, pid);
    to8(a, address_interface);
    snprintf(id, sizeof id, "VID_%s&PID_%s", v, p);
    for (i = 0; i < w_n; i++)
    {
        if (w_live(i, "device") && strcasestr(w_recs[i].f[0], id) && strcasestr(w_recs[i].f[0], a))
        {
            w_recs[i].dead = 1;
        }
    }
    return RD_OK;
}

/* A device that is not there has nothing left to remove. */
EXPORT int RemoveDeviceUseDeviceId(const u16 *deviceId)
{
    char s[FL];
    int i;
    to8(s, deviceId);
    i = w_find("device", 0, s);
    if (i >= 0)
    {
        w_recs[i].dead = 1;
    }
    return RD_OK;
}

/* Each plugged USB device brings back what it has and the world lacks. */
EXPORT unsigned ScanDevices(void *parameter)
{
    int i;
    (void)parameter;
    for (i = 0; i < w_n; i++)
    {
        if (w_live(i, "usb") && !strcmp(w_recs[i].f[4], "1"))
        {
            w_bring(i);
        }
    }
    return 0;
}

EXPORT BOOL GetWsdPnpInfor1(const u16 *printerIp, WSD_PNP_INFOR_1 *infor)
{
    char ip[FL];
    int i;
    to8(ip, printerIp);
    i = *ip ? w_find("wsd", 5, ip) : -1;
    if (i < 0 || !infor)
    {
        return 0;
    }
    PUT(infor->Manufacturer, w_recs[i].f[2]);
    PUT(infor->ModelName, w_recs[i].f[3]);
    PUT(infor->GlobalIdentity, w_recs[i].f[0]);
    return 1;
}

/* The container of the device whose id, written with '#' for '\', lies in the interface path. */
EXPORT int GetContainerIdByDeviceInstanceFace(const u16 *deviceInstanceFace, u16 *buffer, int size)
{
    char face[FL], id[FL];
    int i;
    to8(face, deviceInstanceFace);
    for (i = 0; i < w_n && size > 0; i++)
    {
        char *c;
        if (!w_live(i, "device"))
        {
            continue;
        }
        strcpy(id, w_recs[i].f[0]);
        for (c = id; *c; c++)
        {
            *c = *c == '\\' ? '#' : *c;
        }
        if (*id && strcasestr(face, id))
        {
            return to16(buffer, size, w_recs[i].f[3]);
        }
    }
    return 0;
}
