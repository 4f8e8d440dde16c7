/*
 * Stand-in for the maker's PrinterCore library: Windows' print queues and WSD ports, as queue and
 * port records of the world (world.h), and the adding of a WSD printer of the network.
 */
#include "world.h"
#include <string.h>
#include <strings.h>

enum { Q_NAME, Q_PORT, Q_DRIVER, Q_DEVID, Q_IPPNAME, Q_IPPCONTAINER };

enum { ERROR_NOT_FOUND = 1168 };

typedef struct
{
    u16 PrinterName[256], PortName[256], DevIdOrUUID[512];
} PRINTER_INFOR;

typedef struct
{
    u16 PrinterName[256], OriginalFriendlyName[256], Containerid[128];
} IPP_PRINTER_INFOR;

typedef struct
{
    u16 PortName[256], DriverName[256];
} PRINTER_PROPERTY;

static int queue(const u16 *name)
{
    char s[FL];
    to8(s, name);
    return w_find("queue", Q_NAME, s);
}

/* Only the queues on that driver; an empty name gives every queue. */
EXPORT BOOL EnumPrinter(const u16 *driverName, infor_cb callback, void *parameter)
{
    char driver[FL];
    PRINTER_INFOR o;
    rec r;
    int i, gen = w_gen;
    to8(driver, driverName);
    for (i = 0; (i = w_next(i, "queue", gen, &r)) >= 0; i++)
    {
        if (*driver && strcasecmp(driver, r.f[Q_DRIVER]))
        {
            continue;
        }
        PUT(o.PrinterName, r.f[Q_NAME]);
        PUT(o.PortName, r.f[Q_PORT]);
        PUT(o.DevIdOrUUID, r.f[Q_DEVID]);
        if (!callback(&o, parameter))
        {
            break;
        }
    }
    return 1;
}

/* The queues that have an original friendly name are the IPP ones. */
EXPORT BOOL EnumIppPrinter(infor_cb callback, void *parameter)
{
    IPP_PRINTER_INFOR o;
    rec r;
    int i, gen = w_gen;
    for (i = 0; (i = w_next(i, "queue", gen, &r)) >= 0; i++)
    {
        if (!*r.f[Q_IPPNAME])
        {
            continue;
        }
        PUT(o.PrinterName, r.f[Q_NAME]);
        PUT(o.OriginalFriendlyName, r.f[Q_IPPNAME]);
        PUT(o.Containerid, r.f[Q_IPPCONTAINER]);
        if (!callback(&o, parameter))
        {
            break;
        }
    }
    return 1;
}

EXPORT BOOL GetPrinter(const u16 *printerName, PRINTER_PROPERTY *property)
{
    int i = queue(printerName);
    if (i < 0 || !property)
    {
        return 0;
    }
    PUT(property->PortName, w_recs[i].f[Q_PORT]);
    PUT(property->DriverName, w_recs[i].f[Q_DRIVER]);
    return 1;
}

EXPORT BOOL SetPrinter(const u16 *printerName, const PRINTER_PROPERTY *property)
{
    int i = queue(printerName);
    if (i < 0 || !property)
    {
        return 0;
    }
    to8(w_recs[i].f[Q_PORT], property->PortName);
    to8(w_recs[i].f[Q_DRIVER], property->DriverName);
    return 1;
}

/* The world holds no print jobs: clearing them succeeds for any queue it has. */
EXPORT BOOL ClearAllNoPrintJobs(const u16 *printerName)
{
    return queue(printerName) >= 0;
}

EXPORT BOOL RemovePrinter(const u16 *printerName)
{
    int i = queue(printerName);
    if (i < 0)
    {
        return 0;
    }
    w_recs[i].dead = 1;
    return 1;
}

/* Removes the queue, and its WSD port when no other queue uses that port. */
EXPORT BOOL RemoveWsdPrinter(const u16 *printerName)
{
    int i = queue(printerName), port;
    if (i < 0)
    {
        return 0;
    }
    w_recs[i].dead = 1;
    port = w_find("port", 0, w_recs[i].f[Q_PORT]);
    if (port >= 0 && w_find("queue", Q_PORT, w_recs[i].f[Q_PORT]) < 0)
    {
        w_recs[port].dead = 1;
    }
    return 1;
}

static unsigned add_wsd(int field, const u16 *value)
{
    char s[FL];
    int i;
    to8(s, value);
    i = w_find("wsd", field, s);
    if (i < 0)
    {
        return ERROR_NOT_FOUND;
    }
    w_bring(i);
    return 0;
}

EXPORT unsigned AddWsdPrinter(const u16 *globalIdentity)
{
    return add_wsd(0, globalIdentity);
}

EXPORT unsigned AddWsdDirectPrinter(const u16 *ip)
{
    return add_wsd(5, ip);
}

EXPORT int GetWsdPortGlobalIdentity(const u16 *portName, u16 *buffer, int size)
{
    char s[FL];
    int i;
    to8(s, portName);
    i = w_find("port", 0, s);
    return i < 0 || size < 1 ? 0 : to16(buffer, size, w_recs[i].f[1]);
}
