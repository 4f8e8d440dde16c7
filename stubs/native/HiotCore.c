/*
 * Stand-in for the maker's HiotCore library: a printer's own HIoT interface, on the hiot records
 * of the world (world.h). A printer opens when the world has its queue and its hiot record
 * (OpenHLM), or a hiot record with that IP (OpenHLMForIpp).
 *
 * A Get call that fills a buffer writes UTF-16 JSON, sets len to its length and returns it, or
 * returns 0 when it does not fit in len characters. SetWifiSta and UsbConnectToAp keep an SSID
 * and password, SetEthernet an IP mode (0 DHCP, 1 static), address, mask, gateway, DNS mode
 * (0 automatic, 1 manual) and two DNS servers; the Reset calls clear them. Those calls return 0.
 * The printer is connected on Wi-Fi when an ap record has its SSID and password, on its cable
 * when CABLE is 1 and it has DHCP or an address. The status calls set is_on to whether the
 * channel (0 to 7) is switched on and return 2 when it is and, for the network, connected; else 0.
 * Every call on a handle that is not open returns -1.
 */
#include "world.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { H_NAME, H_STATE, H_FW, H_SN, H_MAC, H_IP, H_CABLE, H_SSID, H_PW, H_IPMODE, H_ADDR, H_MASK, H_GW, H_DNSMODE, H_DNS1, H_DNS2 };

enum { SLOTS = 64, JL = 16 * FL };

/* An open handle is a slot number + 1; the slot holds the record and the reading it belongs to. */
static int slot_rec[SLOTS], slot_gen[SLOTS];

static rec *printer(void *h)
{
    intptr_t s = (intptr_t)h - 1;
    return s >= 0 && s < SLOTS && w_gen > 0 && slot_gen[s] == w_gen ? &w_recs[slot_rec[s]] : NULL;
}

static void *open_slot(int i)
{
    int s;
    for (s = 0; i >= 0 && s < SLOTS; s++)
    {
        if (slot_gen[s] != w_gen)
        {
            slot_rec[s] = i;
            slot_gen[s] = w_gen;
            return (void *)(intptr_t)(s + 1);
        }
    }
    return NULL;
}

EXPORT void *OpenHLM(const u16 *printerName, const u16 **driverNames, int driverCount)
{
    char name[FL];
    (void)driverNames;
    (void)driverCount;
    to8(name, printerName);
    return open_slot(w_find("queue", 0, name) < 0 ? -1 : w_find("hiot", H_NAME, name));
}

/* A printer's address as the plug-in passes it: a bare IP, or the WSD address the network search
   reports ("http://IP:PORT/PATH"), whose host part is the IP. */
static void host_of(char *s)
{
    char *p = strstr(s, "://");
    if (p)
    {
        memmove(s, p + 3, strlen(p + 3) + 1);
        s[strcspn(s, ":/")] = 0;
    }
}

EXPORT void *OpenHLMForIpp(const u16 *printerName, const u16 *deviceName, const u16 *ip)
{
    char s[FL];
    (void)printerName;
    (void)deviceName;
    to8(s, ip);
    host_of(s);
    return open_slot(*s ? w_find("hiot", H_IP, s) : -1);
}

EXPORT void CloseHLM(void **hprinter)
{
    if (hprinter && printer(*hprinter))
    {
        slot_gen[(intptr_t)*hprinter - 1] = -1;
        *hprinter = NULL;
    }
}

/* Appends "key":"value" (or a number when value is NULL) to the JSON object in j. */
static void add(char *j, const char *key, const char *value, int number)
{
    char *d = j + strlen(j);
    d += sprintf(d, "%s\"%s\":", j[1] ? "," : "", key);
    if (!value)
    {
        sprintf(d, "%d", number);
        return;
    }
    *d++ = '"';
    for (; *value; value++)
    {
        if (*value == '"' || *value == '\\')
        {
            *d++ = '\\';
        }
        *d++ = *value;
    }
    strcpy(d, "\"");
}

static int answer(char *j, u16 *buffer, int *len)
{
    u16 t[JL];
    int n;
    strcat(j, "}");
    n = to16(t, JL, j);
    if (!buffer || !len || n >= *len)
    {
        return 0;
    }
    memcpy(buffer, t, (n + 1) * sizeof(u16));
    return *len = n;
}

static int wifi_on(const rec *r)
{
    int i;
    for (i = 0; *r->f[H_SSID] && i < w_n; i++)
    {
        if (w_live(i, "ap") && !strcmp(w_recs[i].f[0], r->f[H_SSID]) && !strcmp(w_recs[i].f[1], r->f[H_PW]))
        {
            return 1;
        }
    }
    return 0;
}

static int connected(const rec *r)
{
    return wifi_on(r) || (!strcmp(r->f[H_CABLE], "1") && (atoi(r->f[H_IPMODE]) == 0 || *r->f[H_ADDR]));
}

static int get(void *h, u16 *buffer, int *len, const char *key, int field)
{
    char j[JL] = "{";
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    add(j, key, r->f[field], 0);
    return answer(j, buffer, len);
}

EXPORT int GetPrinterStatus(void *h, u16 *buffer, int *len)
{
    char j[JL] = "{";
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    add(j, "State", r->f[H_STATE], 0);
    add(j, "SubState", "", 0);
    add(j, "InfoAlerts", "", 0);
    add(j, "WarningAlerts", "", 0);
    add(j, "ErrorAlerts", "", 0);
    return answer(j, buffer, len);
}

EXPORT int GetFirmwareVersion(void *h, u16 *buffer, int *len)
{
    return get(h, buffer, len, "Version", H_FW);
}

EXPORT int GetMacAddress(void *h, u16 *buffer, int *len)
{
    return get(h, buffer, len, "MacAddress", H_MAC);
}

EXPORT int GetSerialNumber(void *h, u16 *buffer, int *len)
{
    return get(h, buffer, len, "SerialNumber", H_SN);
}

/* Type 1: an IPv4 address. */
EXPORT int GetPrinterIp(void *h, u16 *buffer, int *len, BOOL flag)
{
    char j[JL] = "{";
    rec *r = printer(h);
    (void)flag;
    if (!r)
    {
        return -1;
    }
    add(j, "Ip", r->f[H_IP], 0);
    add(j, "Type", NULL, 1);
    return answer(j, buffer, len);
}

EXPORT int GetEthernet(void *h, u16 *buffer, int *len)
{
    char j[JL] = "{";
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    add(j, "IpMode", NULL, atoi(r->f[H_IPMODE]));
    add(j, "IpAddress", r->f[H_ADDR], 0);
    add(j, "IpMask", r->f[H_MASK], 0);
    add(j, "IpGateway", r->f[H_GW], 0);
    add(j, "DnsMode", NULL, atoi(r->f[H_DNSMODE]));
    add(j, "DnsPrimary", r->f[H_DNS1], 0);
    add(j, "DnsStandby", r->f[H_DNS2], 0);
    return answer(j, buffer, len);
}

/* WifiState 1: connected. */
EXPORT int GetWifiSta(void *h, u16 *buffer, int *len)
{
    char j[JL] = "{";
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    add(j, "Ssid", r->f[H_SSID], 0);
    add(j, "Password", r->f[H_PW], 0);
    add(j, "WifiState", NULL, wifi_on(r));
    return answer(j, buffer, len);
}

EXPORT int SetWifiSta(void *h, const u16 *ssid, const u16 *password)
{
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    to8(r->f[H_SSID], ssid);
    to8(r->f[H_PW], password);
    return 0;
}

EXPORT int UsbConnectToAp(void *h, const u16 *ssid, const u16 *password)
{
    return SetWifiSta(h, ssid, password);
}

EXPORT int ResetWifiSta(void *h)
{
    return SetWifiSta(h, NULL, NULL);
}

EXPORT int SetEthernet(void *h, int ip_mode, const u16 *ip_address, const u16 *ip_mask, const u16 *ip_gateway, int dns_mode, const u16 *dns_primary, const u16 *dns_standby)
{
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    snprintf(r->f[H_IPMODE], FL, "%d", ip_mode);
    to8(r->f[H_ADDR], ip_address);
    to8(r->f[H_MASK], ip_mask);
    to8(r->f[H_GW], ip_gateway);
    snprintf(r->f[H_DNSMODE], FL, "%d", dns_mode);
    to8(r->f[H_DNS1], dns_primary);
    to8(r->f[H_DNS2], dns_standby);
    return 0;
}

EXPORT int ResetEthernet(void *h)
{
    return SetEthernet(h, 0, NULL, NULL, NULL, 0, NULL, NULL);
}

static int set_channel(void *h, int k, int channel, BOOL on)
{
    rec *r = printer(h);
    if (!r || channel < 0 || channel >= 8)
    {
        return -1;
    }
    r->off[k][channel] = !on;
    return 0;
}

static int channel_status(void *h, int k, int channel, int *is_on)
{
    rec *r = printer(h);
    if (!r || !is_on || channel < 0 || channel >= 8)
    {
        return -1;
    }
    *is_on = !r->off[k][channel];
    return *is_on && (k == 0 || connected(r)) ? 2 : 0;
}

EXPORT int SetPhysicalConnect(void *h, int channel, BOOL on)
{
    return set_channel(h, 0, channel, on);
}

EXPORT int GetPhysicalConnectStatus(void *h, int channel, int *is_on)
{
    return channel_status(h, 0, channel, is_on);
}

EXPORT int SetNetworkConnect(void *h, int channel, BOOL on)
{
    return set_channel(h, 1, channel, on);
}

EXPORT int GetNetworkConnectStatus(void *h, int channel, int *is_on)
{
    return channel_status(h, 1, channel, is_on);
}

/* Prints when the printer is idle or asleep; 1 when it is not. */
EXPORT int PrintReport(void *h)
{
    rec *r = printer(h);
    if (!r)
    {
        return -1;
    }
    return strcasecmp(r->f[H_STATE], "IDLE") && strcasecmp(r->f[H_STATE], "SLEEP");
}
