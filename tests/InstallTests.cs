/*
 * Drives Install.InstallPrinter, printer removal and queue-name lookups against NativeWorld, a
 * simulated set of queues, ports and devices loaded from text records. The string arrays hold
 * those records. Lines starting with + stand for what adding the network printer or rescanning the
 * USB one brings. Each install test checks the exit code, the queue name passed back through ref,
 * the stages notified in order, and which queues and devices remain afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using belsatra.Models;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using Xunit;

namespace belsatra.Tests
{
    [Collection("native world")]
    public class InstallTests
    {
        /// <summary>
        /// Driver is both the device name the install is given and the driver name on this model's
        /// test queues.
        /// </summary>
        const string Driver = "Test Inkjet T1";
        /// <summary>
        /// Gi is the WSD identity carried by the wsd record, the new port and the old port, and it
        /// is matched against GlobalIdentity.
        /// </summary>
        const string Gi = "urn:uuid:5f1c0e2a-1b2c-4d3e-8f90-a1b2c3d4e5f6";
        /// <summary>
        /// Cid is the container id shared by the old and the new WSD devices, so removing by
        /// container takes all of them.
        /// </summary>
        const string Cid = "{5F1C0E2A-1B2C-4D3E-8F90-A1B2C3D4E5F6}";
        const string IppCid = "{0D0D0D0D-1111-2222-3333-444455556666}";
        const string UsbCid = "{C0FFEE00-1111-2222-3333-444455556666}";
        /// <summary>
        /// NewPort is the port the network install adds.
        /// </summary>
        const string NewPort = "WSD-0a1b2c3d-0000-1111-2222-333344445555";
        /// <summary>
        /// OldPort belongs to the earlier WSD queue and is bound to the same Gi as NewPort.
        /// </summary>
        const string OldPort = "WSD-9e8d7c6b-0000-1111-2222-333344445555";
        const string Ip = "10.0.0.7";
        const string Office = "Test Inkjet T1 (Office)";
        const string UsbQueue = "Test Inkjet T1 (USB)";
        /// <summary>
        /// Composite, Interface and UsbPrint are the instance ids of the USB device, its printing
        /// interface and its print device. Each one is named in the last field of the record above
        /// it in the chain.
        /// </summary>
        const string Composite = @"USB\VID_302C&PID_1011\SN0001";
        const string Interface = @"USB\VID_302C&PID_1011&MI_00\7&1A2B3C&0&0000";
        const string UsbPrint = @"USBPRINT\TestInkjetT1\8&2F3E&0&USB001";
        // The interface path that the wizard gets when the printer is plugged in.
        const string UsbPath = @"\\?\USB#VID_302C&PID_1011&MI_00#7&1a2b3c&0&0000#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";

        // What an earlier set-up of the model left: an IPP queue with its scanner, a WSD queue of
        // the same device with its devices, a queue on a local port; and another model's queue.
        static readonly string[] Old =
        {
            "queue Test Inkjet T1 (IPP)|IPP_01|Microsoft IPP Class Driver|" + IppCid + "|Test Inkjet T1|" + IppCid,
            @"device SWD\ESCL\IPP01|scanner|IPP scanner|" + IppCid + "|",
            "queue Test Inkjet T1 (old)|" + OldPort + "|" + Driver + "|" + Gi,
            "port " + OldPort + "|" + Gi,
            @"device SWD\PRINTENUM\" + OldPort + "|printer|Test Inkjet T1|" + Cid + "|",
            @"device SWD\WSDSCAN\OLD|scanner|Test Inkjet T1|" + Cid + "|",
            @"device WSDPRINT\OLD|wsdprint|Test Inkjet T1|" + Cid + "|",
            @"device SWD\PRINTSYS\OLD|wsdsystem|Test Inkjet T1|" + Cid + "|",
            "queue Test Inkjet T1 (local)|10.0.0.9|" + Driver + "|",
            "queue Other Model|USB003|Other Driver|",
        };

        // The WSD printer on the network, and what adding it brings.
        static readonly string[] Network =
        {
            "wsd " + Gi + "|" + Office + "|Maker|Test Inkjet T1|http://10.0.0.7:5357/print|" + Ip + "|0",
            "+queue " + Office + "|" + NewPort + "|" + Driver + "|" + Gi,
            "+port " + NewPort + "|" + Gi,
            @"+device SWD\PRINTENUM\" + NewPort + "|printer|Test Inkjet T1|" + Cid + "|",
            @"+device WSDPRINT\NEW|wsdprint|Test Inkjet T1|" + Cid + "|",
            @"+device SWD\PRINTSYS\NEW|wsdsystem|Test Inkjet T1|" + Cid + "|",
        };

        // The USB printer, plugged in, whose queue and printer devices a rescan brings back; and
        // another printer of the model on another USB port.
        static readonly string[] Usb =
        {
            "device " + Composite + "|" + NativeWorld.UsbClass + "|USB Composite Device|" + UsbCid + "|" + Interface,
            "device " + Interface + "|" + NativeWorld.UsbClass + "|USB Printing Support|" + UsbCid + "|" + UsbPrint,
            "queue Other USB|USB002|" + Driver + "|{DDDDDDDD-1111-2222-3333-444455556666}",
            "usb " + Composite + @"|USB\ROOT_HUB30\4&1&0&0|" + UsbCid + "|usbccgp|1",
            "+queue " + UsbQueue + "|USB001|" + Driver + "|" + UsbCid,
            "+device " + UsbPrint + "|printer|Test Inkjet T1|" + UsbCid + "|",
            @"+device SWD\PRINTENUM\{7A7A7A7A-1111-2222-3333-444455556666}|" + NativeWorld.QueueClass + "|" + UsbQueue + "|" + UsbCid + "|",
            @"+device SWD\ESCLUSB\" + UsbCid + "|scanner|Test Inkjet T1 scanner|" + UsbCid + "|",
        };

        /// <summary>
        /// WsdStages is the full WSD install's order of notified stages, with the composite-device
        /// stage notified twice. The USB install expects the same order without the IPP removal
        /// stage, and failed or aborted runs expect a leading part of it.
        /// </summary>
        static readonly InstallProcess[] WsdStages =
        {
            InstallProcess.INSTALLSTART_PREPARE, InstallProcess.REMOVEIPPPRINTER_STOPPING,
            InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE,
            InstallProcess.ADDPRINTER_STOPPING_SCANDEVICE, InstallProcess.CHECKADDPRINTER_STOPPING_FINDPRINTER,
            InstallProcess.FINSIH_STOPPING_FINDPRINTER,
        };

        /// <summary>
        /// Builds the install input for a WSD printer. The defaults are the identity and address of
        /// the wsd record, while other values describe a printer that no record matches.
        /// </summary>
        static InstallInformation Wsd(string gi = Gi, string ip = Ip)
        {
            return new InstallInformation { DeviceName = Driver, GlobalIdentity = gi, Ip = ip };
        }

        /// <summary>
        /// Installs as the wizard does (no driver install); stages gets each notified stage.
        /// </summary>
        static InstallResult Run(Install install, InstallInformation infor, DeviceInstallType type, List<InstallProcess> stages, out string name, int checkTimeOut = 3)
        {
            // The name starts empty and is only checked to hold the new queue after a successful
            // run. The callback records each stage and returns true so every stage may go on.
            name = "";
            bool abort = false;
            return install.InstallPrinter(infor, type, p => { stages.Add(p); return true; }, ref name, false, checkTimeOut, null, ref abort);
        }

        static void SameSet(IEnumerable<string> expected, IEnumerable<string> actual)
        {
            // Sorting both sides makes the comparison ignore order while still counting
            // duplicates.
            Assert.Equal(expected.OrderBy(s => s), actual.OrderBy(s => s));
        }

        [Fact]
        public void WsdInstallRemovesTheOlderQueuesAndDevicesThenReturnsTheNewQueue()
        {
            Install install = NativeWorld.Load(Old.Concat(Network));
            List<InstallProcess> stages = new List<InstallProcess>();
            List<string> stopped = new List<string>();
            string name = "";
            bool abort = false;

            // stopped.Add receives each queue name that the install reports stopping. Only the old
            // WSD queue of the same device is expected there.
            InstallResult result = install.InstallPrinter(Wsd(), DeviceInstallType.TYPE_WSD, p => { stages.Add(p); return true; }, ref name, false, 3, stopped.Add, ref abort);

            Assert.Equal(RDExit.RD_OK, result.Exit);
            Assert.Equal(Office, name);
            Assert.Equal(WsdStages, stages);
            Assert.Equal(new[] { "Test Inkjet T1 (old)" }, stopped);
            // Only the other model's queue and the new Office queue remain, so the IPP, old WSD
            // and local-port queues of this model are gone. Of the devices, only the three the
            // network install added are left.
            SameSet(new[] { "Other Model", Office }, NativeWorld.Queues());
            SameSet(new[] { @"SWD\PRINTENUM\" + NewPort, @"WSDPRINT\NEW", @"SWD\PRINTSYS\NEW" }, NativeWorld.Devices().Select(d => d.DevId));
        }

        [Fact]
        public void WsdDirectInstallAddsThePrinterFoundAtItsIp()
        {
            Install install = NativeWorld.Load(Network);
            IDevice device = install.CreateDevice();
            WSD_PNP_INFOR_1 pnp = new WSD_PNP_INFOR_1();
            // No WSD printer answers at another address, and the record is left as it was.
            Assert.False(device.GetWsdPnpInfor1("10.0.0.99", ref pnp));
            Assert.Null(pnp.GlobalIdentity);
            // At Ip the wsd record answers, and the identity it fills in is then used for the
            // install.
            Assert.True(device.GetWsdPnpInfor1(Ip, ref pnp));
            Assert.Equal(("Maker", "Test Inkjet T1"), (pnp.Manufacturer, pnp.ModelName));
            List<InstallProcess> stages = new List<InstallProcess>();

            InstallResult result = Run(install, Wsd(pnp.GlobalIdentity), DeviceInstallType.TYPE_WSD_DIRECT, stages, out string name);

            Assert.Equal(RDExit.RD_OK, result.Exit);
            Assert.Equal(Office, name);
            Assert.Equal(WsdStages, stages);
        }

        [Fact]
        public void UsbInstallFindsTheQueueOnItsUsbPortAfterTheRescan()
        {
            Install install = NativeWorld.Load(Usb);
            List<InstallProcess> stages = new List<InstallProcess>();

            // InstanceId is the interface path the wizard sees. The install must pick the queue on
            // USB001, not Other USB on USB002, which has the same driver.
            InstallResult result = Run(install, new InstallInformation { DeviceName = Driver, InstanceId = UsbPath }, DeviceInstallType.TYPE_USB, stages, out string name);

            Assert.Equal(RDExit.RD_OK, result.Exit);
            Assert.Equal(UsbQueue, name);
            // A USB install skips the IPP removal stage but otherwise notifies the same stages as
            // the WSD install.
            Assert.Equal(WsdStages.Where(s => s != InstallProcess.REMOVEIPPPRINTER_STOPPING), stages);
        }

        /// <summary>
        /// The user aborts while the IPP queues are being removed. A click before that stage's
        /// notification is refused there; a click after it is seen when the flag is next read, and
        /// the result so far comes back.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UserAbortStopsTheInstallBetweenStages(bool beforeNotification)
        {
            Install install = NativeWorld.Load(Old.Concat(Network));
            List<InstallProcess> stages = new List<InstallProcess>();
            string name = "";
            bool abort = false;

            // The lambda writes the same abort variable that InstallPrinter reads through ref, so
            // setting it inside the callback is what the install sees next.
            InstallResult result = install.InstallPrinter(Wsd(), DeviceInstallType.TYPE_WSD, p =>
            {
                stages.Add(p);
                // abort turns true at the IPP removal stage. Returning false there refuses that
                // stage, while returning true lets it run.
                abort |= p == InstallProcess.REMOVEIPPPRINTER_STOPPING;
                return !(abort && beforeNotification);
            }, ref name, false, 3, null, ref abort);

            // A refused stage ends in RD_USER_ABORT and keeps the IPP queue. An abort seen only
            // afterwards ends in RD_OK with the IPP queue already removed. Either way nothing
            // after the second stage is notified, so the old WSD queue stays and Office is never
            // added.
            Assert.Equal(beforeNotification ? RDExit.RD_USER_ABORT : RDExit.RD_OK, result.Exit);
            Assert.Equal(WsdStages.Take(2), stages);
            Assert.Equal("", name);
            List<string> queues = NativeWorld.Queues();
            Assert.Equal(beforeNotification, queues.Contains("Test Inkjet T1 (IPP)"));
            Assert.Contains("Test Inkjet T1 (old)", queues);
            Assert.DoesNotContain(Office, queues);
        }

        [Fact]
        public void APrinterNeverFoundEndsInAnErrorAfterCheckTimeOutTries()
        {
            Install install = NativeWorld.Load(Network);
            List<InstallProcess> stages = new List<InstallProcess>();
            Stopwatch watch = Stopwatch.StartNew();

            // This identity and address match no record, and checkTimeOut is set to 2 tries.
            InstallResult result = Run(install, Wsd("urn:uuid:00000000-0000-0000-0000-0000000000aa", "10.0.0.99"), DeviceInstallType.TYPE_WSD, stages, out string name, 2);

            Assert.Equal(RDExit.RD_ERROR, result.Exit);
            Assert.Equal("", name);
            // Every stage but the last is notified. The run must take at least 2000 ms, and no
            // queue is ever added.
            Assert.Equal(WsdStages.Take(6), stages);
            Assert.True(watch.ElapsedMilliseconds >= 2000);
            Assert.Empty(NativeWorld.Queues());
        }

        [Theory]
        [InlineData(Office, Cid)]
        [InlineData(UsbQueue, UsbCid)]
        public void RemovePrinterForUiRemovesTheQueueAndTheDevicesOfItsPrinter(string queue, string container)
        {
            // Installed loads the network and USB printers as already set up, so both queues and
            // their devices exist before the removal.
            Install install = NativeWorld.Load(NativeWorld.Installed(Network.Concat(Usb)));
            List<string> queues = NativeWorld.Queues();

            Assert.True(install.RemovePrinterForUi(queue));

            // The other queues stay in their former order. Every device with the removed printer's
            // container id is gone, while devices of the other printer remain.
            Assert.Equal(queues.Where(q => q != queue), NativeWorld.Queues());
            List<DEVICE_INFOR> devices = NativeWorld.Devices();
            Assert.DoesNotContain(devices, d => d.ContainerId == container);
            Assert.Contains(devices, d => d.ContainerId != container);
        }

        [Fact]
        public void GetPrinterNameFindsTheQueueOfAUsbInterface()
        {
            Install install = NativeWorld.Load(NativeWorld.Installed(Network.Concat(Usb)));

            // UsbPath writes the instance id in lower case with # separators, yet it still
            // resolves to UsbQueue. The same queue is also found from its container id alone.
            Assert.Equal(UsbQueue, install.GetPrinterName(Driver, UsbPath));
            Assert.Equal(UsbQueue, SystemInfo.GetPrinterNameByContainerId(UsbCid));
            // A path whose instance part names no device gives an empty name instead of failing,
            // and so does a string that is no interface path.
            Assert.Equal("", install.GetPrinterName(Driver, UsbPath.Replace("7&1a2b3c", "7&ffff")));
            Assert.Equal("", install.GetPrinterName(Driver, "not an interface path"));
        }

        [Fact]
        public void GetWsdPrinterNameListsTheQueuesOfAWsdDevice()
        {
            Install install = NativeWorld.Load(NativeWorld.Installed(Network.Concat(Usb)));

            // The upper-cased identity still finds Office, so matching ignores case. An identity
            // no device has gives an empty list.
            Assert.Equal(new[] { Office }, install.GetWsdPrinterName(Gi.ToUpper()));
            Assert.Empty(install.GetWsdPrinterName("urn:uuid:00000000-0000-0000-0000-0000000000aa"));
        }
    }
}
