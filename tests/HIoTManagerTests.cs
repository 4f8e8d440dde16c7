/*
 * Tests the HIoTManager calls against a simulated printer world. Each test loads a print queue, a
 * printer record and a Wi-Fi network through NativeWorld.Load, then opens a handle with HiotInit.
 * It reads or changes status, Wi-Fi and Ethernet settings through that handle and closes it with
 * HiotEnd. The xUnit collection attribute keeps these tests from running in parallel with other
 * tests in the same collection, since all of them work on the one NativeWorld.
 */
using System;
using belsatra.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace belsatra.Tests
{
    [Collection("native world")]
    public class HIoTManagerTests
    {
        /// <summary>
        /// Printer P1, its cable plugged in or not, and the Wi-Fi network Home in its reach.
        /// </summary>
        static IntPtr Open(bool cable)
        {
            // The hiot record gives P1's state, firmware, serial number, MAC address and IP, with
            // the cable flag last. The ap record is the only network in reach, and only right-pass
            // joins it.
            NativeWorld.Load(new[]
            {
                "queue P1|USB001|Test Inkjet T1|",
                "hiot P1|IDLE|1.2.3_4|SN0001|AA:BB:CC:DD:EE:FF|10.0.0.7|" + (cable ? "1" : "0"),
                "ap Home|right-pass",
            });
            // HiotInit finds the printer by its queue name and returns a non-zero handle that
            // every later call takes.
            IntPtr h = HIoTManager.HiotInit("P1");
            Assert.NotEqual(IntPtr.Zero, h);
            return h;
        }

        [Fact]
        public void StatusFirmwareSerialAndMacAreRead()
        {
            IntPtr h = Open(false);

            HIoTManager.TupleClass<HIoTManager.StatusJson> status = HIoTManager.GetPrinterStatusInfo(h);
            // Item1 is above zero when the read succeeds and -1 when there is no handle. Item2
            // holds the parsed status.
            Assert.True(status.Item1 > 0);
            Assert.Equal("IDLE", status.Item2.State);
            Assert.Equal("1.2.3_4", HIoTManager.GetFirmwareVersion(h).Item2);
            Assert.Equal("SN0001", HIoTManager.GetSerialNumber(h));
            Assert.Equal("AA:BB:CC:DD:EE:FF", HIoTManager.GetMacAddress(h));
            Assert.Equal(0, HIoTManager.HiotEnd(h));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WifiIsKeptAndConnectsOnlyWithTheRightPassword(bool overUsb)
        {
            IntPtr h = Open(false);
            // SetWifi and ConnectToWLAN must behave alike, so the theory runs the same steps
            // through each.
            Func<string, string, int> set = overUsb ? (s, p) => HIoTManager.ConnectToWLAN(h, s, p) : (s, p) => HIoTManager.SetWifi(h, s, p);

            // A wrong password is still stored and the call returns 0. WifiState stays 0, and with
            // no cable in, CheckConnectStatus reports -1.
            Assert.Equal(0, set("Home", "wrong-pass"));
            HIoTManager.WifiStaInfoJson sta = HIoTManager.GetWifiSta(h);
            Assert.Equal(("Home", "wrong-pass", 0), (sta.Ssid, sta.Password, sta.WifiState));
            Assert.Equal(-1, HIoTManager.CheckConnectStatus(h));

            Assert.Equal(0, set("Home", "right-pass"));
            Assert.Equal(1, HIoTManager.GetWifiSta(h).WifiState);
            Assert.Equal(1, HIoTManager.CheckConnectStatus(h));

            // Resetting clears the stored SSID, which puts the printer back to not connected.
            Assert.Equal(0, HIoTManager.ResetWifiSta(h));
            Assert.Equal("", HIoTManager.GetWifiSta(h).Ssid);
            Assert.Equal(-1, HIoTManager.CheckConnectStatus(h));
            HIoTManager.HiotEnd(h);
        }

        [Fact]
        public void EthernetSettingsAreKeptAndReadBack()
        {
            // The cable is plugged in here, so the Ethernet setting alone decides the connection
            // status.
            IntPtr h = Open(true);

            // A static setting without an address does not connect; a whole one does.
            Assert.Equal(0, HIoTManager.SetEthernet(h, 1, "", "", "", 0, "", ""));
            Assert.Equal(-1, HIoTManager.CheckConnectStatus(h));
            Assert.Equal(0, HIoTManager.SetEthernet(h, 1, "10.0.0.50", "255.255.255.0", "10.0.0.1", 1, "10.0.0.1", "10.0.0.2"));
            JObject eth = JObject.Parse(HIoTManager.GetEthernet(h));
            Assert.Equal((1, "10.0.0.50", "255.255.255.0", "10.0.0.1"), ((int)eth["IpMode"], (string)eth["IpAddress"], (string)eth["IpMask"], (string)eth["IpGateway"]));
            Assert.Equal((1, "10.0.0.1", "10.0.0.2"), ((int)eth["DnsMode"], (string)eth["DnsPrimary"], (string)eth["DnsStandby"]));
            Assert.Equal(1, HIoTManager.CheckConnectStatus(h));

            Assert.Equal(0, HIoTManager.ResetEthernet(h));
            eth = JObject.Parse(HIoTManager.GetEthernet(h));
            Assert.Equal((0, "", 0), ((int)eth["IpMode"], (string)eth["IpAddress"], (int)eth["DnsMode"]));
            HIoTManager.HiotEnd(h);
        }

        [Fact]
        public void CallsWithoutAnOpenHandleGiveTheErrorValues()
        {
            // Loads the world so that HiotInit has printers to search. A name with no queue gives
            // IntPtr.Zero, and that zero handle is then passed to every call.
            Open(false);
            Assert.Equal(IntPtr.Zero, HIoTManager.HiotInit("No Such Printer"));
            IntPtr h = IntPtr.Zero;

            HIoTManager.TupleClass<HIoTManager.StatusJson> status = HIoTManager.GetPrinterStatusInfo(h);
            Assert.Equal(-1, status.Item1);
            Assert.Null(status.Item2);
            HIoTManager.TupleClass<string> firmware = HIoTManager.GetFirmwareVersion(h);
            Assert.Equal((-1, ""), (firmware.Item1, firmware.Item2));
            Assert.Equal("", HIoTManager.GetSerialNumber(h));
            Assert.Equal("", HIoTManager.GetMacAddress(h));
            Assert.Equal(-1, HIoTManager.SetWifi(h, "Home", "right-pass"));
            Assert.Null(HIoTManager.GetWifiSta(h));
            Assert.Equal("", HIoTManager.GetEthernet(h));
            // Without a handle, CheckConnectStatus gives 0 rather than the -1 that an open but
            // unconnected printer gives.
            Assert.Equal(0, HIoTManager.CheckConnectStatus(h));
        }
    }
}
