/*
 * Stand-in for the maker's native libraries behind belsatra.Models.Core (InstallCore, DeviceCore,
 * DiscoveryCore, EventCore, HiotCore, PrinterCore, SystemInfoCore): what they reach on Windows
 * (the device and print subsystems, the network's WSD printers, a printer's HIoT interface) is a
 * world of records read from a plain text file. libnativeworld.so holds that world once per
 * process; each of the seven lib<Name>.so exports its own calls and links to it.
 *
 * The file is named by the environment variable NATIVE_WORLD and read at HGlobalInit. One record
 * a line: a kind, a space, then fields separated by '|'. Blank lines and lines starting with '#'
 * are skipped. A line starting with '+' is not in the world yet: it is what the wsd or usb record
 * above it brings (AddWsdPrinter / AddWsdDirectPrinter, ScanDevices).
 *
 *   queue  NAME|PORT|DRIVER|DEVID_OR_UUID[|IPP_ORIGINAL_FRIENDLY_NAME|IPP_CONTAINER_ID]
 *   port   NAME|GLOBAL_IDENTITY                        a WSD port
 *   device ID|CLASS|NAME|CONTAINER_ID|CHILDREN         CLASS: printer, wsdprint, wsdsystem,
 *                                                      scanner, or a class GUID (EnumDevice)
 *   wsd    GLOBAL_IDENTITY|FRIENDLY_NAME|MANUFACTURER|MODEL|XADDRS|IP|ANSWER_DELAY_MS
 *   usb    INSTANCE_ID|PARENT|CONTAINER_ID|SERVICE|PRESENT(1/0)
 *   hiot   QUEUE_NAME|STATE|FIRMWARE|SERIAL|MAC|IP|CABLE(1/0)[|SSID|PASSWORD|IP_MODE|IP|MASK|
 *          GATEWAY|DNS_MODE|DNS1|DNS2]                 a printer's HIoT side; the rest is kept
 *   ap     SSID|PASSWORD                               a Wi-Fi network in the printers' reach
 *   net    NAME                                        a network this computer is connected to
 *   driver INF_PATH                                    written by InstallDeviceDriver
 */
#ifndef WORLD_H
#define WORLD_H

#include <stdint.h>

typedef uint16_t u16; /* a UTF-16 unit, as CharSet.Unicode passes strings (wchar_t is 4 bytes) */
typedef int BOOL;     /* a C# bool crosses as a 4-byte int */
typedef BOOL (*infor_cb)(void *infor, void *parameter);

#define EXPORT __attribute__((visibility("default")))

enum { NF = 16, FL = 512 };

typedef struct
{
    char kind[12];
    int owner;     /* -1: in the world; else the index of the wsd or usb record that brings it */
    int dead;      /* removed; indices stay stable until the world is read again */
    int off[2][8]; /* hiot: physical and network channels switched off */
    char f[NF][FL];
} rec;

/* An EventCore event. It is never freed: a search on another thread may still poll it after the
   caller closed it, as a Windows handle outlives CloseHandle while a wait holds it. */
typedef struct
{
    int set;
    int closed;
} event;

extern rec *w_recs;
extern int w_n;
extern int w_gen; /* counts readings of the world */

void w_load(void);
void w_clear(void);
void w_add(const rec *r);
int w_live(int i, const char *kind);
int w_find(const char *kind, int field, const char *value);
int w_next(int i, const char *kind, int gen, rec *out);
void w_bring(int owner);
int w_wait(void *hevent, int ms);
void to8(char *dst, const u16 *src);
int to16(u16 *dst, int cap, const char *src);

#define PUT(dst, src) to16(dst, sizeof(dst) / sizeof(u16), src)

#endif
