/*
 * Stand-in for the maker's DiscoveryCore library: the WSD search of the network, the USB search
 * and the device enumerations of Windows, over the world of world.h. A search reports one record
 * at a time and ends when the callback returns false, the abort event is set or the list ends.
 */
#include "world.h"
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    u16 FriendlyName[256], Manufacturer[256], ModelName[256], GlobalIdentity[128], XAddrs[512];
} WSD_PNP_INFOR;

typedef struct
{
    u16 InstanceId[512], Parent[512], ContainerId[128], DeviceService[128];
} USB_PNP_INFOR;

typedef struct
{
    u16 Name[256], DevId[512], InstanceId[512], ContainerId[128], Children[2048];
} DEVICE_INFOR;

/* Each printer answers ANSWER_DELAY_MS after the one before it. Returns false when aborted. */
EXPORT BOOL SearchWsdPrinter(infor_cb callback, void *parameter, void *habort)
{
    WSD_PNP_INFOR o;
    rec r;
    int i, gen = w_gen;
    for (i = 0; (i = w_next(i, "wsd", gen, &r)) >= 0; i++)
    {
        if (w_wait(habort, atoi(r.f[6])))
        {
            return 0;
        }
        PUT(o.GlobalIdentity, r.f[0]);
        PUT(o.FriendlyName, r.f[1]);
        PUT(o.Manufacturer, r.f[2]);
        PUT(o.ModelName, r.f[3]);
        PUT(o.XAddrs, r.f[4]);
        if (!callback(&o, parameter))
        {
            break;
        }
    }
    return 1;
}

EXPORT BOOL SearchUsbInfor(infor_cb callback, void *parameter, void *habort, BOOL showNotPresent)
{
    USB_PNP_INFOR o;
    rec r;
    int i, gen = w_gen;
    for (i = 0; (i = w_next(i, "usb", gen, &r)) >= 0; i++)
    {
        if (w_wait(habort, 0))
        {
            return 0;
        }
        if (!showNotPresent && strcmp(r.f[4], "1"))
        {
            continue;
        }
        PUT(o.InstanceId, r.f[0]);
        PUT(o.Parent, r.f[1]);
        PUT(o.ContainerId, r.f[2]);
        PUT(o.DeviceService, r.f[3]);
        if (!callback(&o, parameter))
        {
            break;
        }
    }
    return 1;
}

static BOOL enum_devices(const char *cls, infor_cb callback, void *parameter)
{
    DEVICE_INFOR o;
    rec r;
    int i, gen = w_gen;
    for (i = 0; (i = w_next(i, "device", gen, &r)) >= 0; i++)
    {
        if (strcasecmp(r.f[1], cls))
        {
            continue;
        }
        PUT(o.DevId, r.f[0]);
        PUT(o.InstanceId, r.f[0]);
        PUT(o.Name, r.f[2]);
        PUT(o.ContainerId, r.f[3]);
        PUT(o.Children, r.f[4]);
        if (!callback(&o, parameter))
        {
            break;
        }
    }
    return 1;
}

EXPORT BOOL EnumPrinterDevice(infor_cb callback, void *parameter)
{
    return enum_devices("printer", callback, parameter);
}

EXPORT BOOL EnumWSDPrintDevice(infor_cb callback, void *parameter)
{
    return enum_devices("wsdprint", callback, parameter);
}

EXPORT BOOL EnumWSDPrintSystemDevice(infor_cb callback, void *parameter)
{
    return enum_devices("wsdsystem", callback, parameter);
}

EXPORT BOOL EnumDevice(const u16 *guid, infor_cb callback, void *parameter)
{
    char cls[FL];
    to8(cls, guid);
    return enum_devices(cls, callback, parameter);
}

EXPORT BOOL EnumScanner(infor_cb callback, void *parameter)
{
    return enum_devices("scanner", callback, parameter);
}

/* No device-change message is posted here; an id is handed out for UnRegisterNotifiaction. */
EXPORT int RegisterNotifiaction(void *hwnd, unsigned msgid)
{
    static int last;
    (void)hwnd;
    (void)msgid;
    return __atomic_add_fetch(&last, 1, __ATOMIC_SEQ_CST);
}

EXPORT void UnRegisterNotifiaction(int id)
{
    (void)id;
}
