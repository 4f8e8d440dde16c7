/*
 * Tears down earlier printer installs and their related device nodes through IPrinter and IDevice,
 * then adds a printer again and finds the queue it produced. InstallPrinter runs the sequence: it
 * removes matching IPP printers, local-port printers and earlier WSD printers, optionally installs
 * drivers, adds the printer by USB rescan or by WSD address, and polls CheckAddPrinter for a
 * queue. Matching relies on GetWsdLowerUuid, which reduces identifiers to a bare lowercase
 * five-part id, and on _getPortName, which extracts a lowercase port name. Step results pass
 * through the merge helpers, so an earlier RD_REBOOT survives a later RD_OK.
 */
using belsatra.Models.Core;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace belsatra.Models
{
    /// <summary>
    /// Keeps no state between calls apart from the _getPortName delegate. InstallPrinter,
    /// GetPrinterName, GetWsdPrinterName and RemovePrinterForUi each build fresh IPrinter and
    /// IDevice objects through the Create methods. The private removal helpers work on whatever
    /// instances their caller passes in.
    /// </summary>
    public class Install : IInstall
    {
        /// <summary>
        /// Forwards to InstallCore.HGlobalInit with IntPtr.Zero, and InstalllClean below forwards
        /// to InstallCore.HGlobalClean. Neither touches the printers or devices handled elsewhere
        /// in this class.
        /// </summary>
        public void InstallInit()
        {
            InstallCore.HGlobalInit(IntPtr.Zero);
        }
        public void InstalllClean()
        {
            InstallCore.HGlobalClean();
        }

        /// <summary>
        /// Each Create call returns a new object. Callers in this class create one IPrinter and one
        /// IDevice per operation and pass them down to the helpers.
        /// </summary>
        public IDevice CreateDevice()
        {
            return new Device();
        }

        public IPrinter CreatePrinter()
        {
            return new Printer();
        }

        public IPrinterDriver CreatePrinterDeriver()
        {
            return new PrinterDriver();
        }

        public static int RemovePrinterErrorId = -500;

        /// <summary>
        /// Deletes one printer queue by name and reports whether the final removal call succeeded.
        /// The result of clearing jobs is stored in hr but overwritten by the removal step, so a
        /// failed clear is only logged. WSD types go through RemoveWsdPrinter. Every other type,
        /// including TYPE_USB and Un_Known, takes the port-reset path below. Returns false without
        /// touching anything when printer is null or the name is null or empty.
        /// </summary>
        public bool RemovePrinter(IPrinter printer, string printerName, DeviceInstallType type)
        {
            if(printer==null||string.IsNullOrEmpty(printerName))
            {
                CsharpLog.HLog.Info("args is null.");
                return false;
            }

            bool hr = true;

            CsharpLog.HLog.Debug("to remove "+printerName);
            if (!(hr = printer.ClearAllNoPrintJobs(printerName)))
            {
                CsharpLog.HLog.Error("clear job is error." + printerName);
            }

           
            if (type==DeviceInstallType.TYPE_WSD||type==DeviceInstallType.TYPE_WSD_DIRECT)
            {
                if(!(hr=printer.RemoveWsdPrinter(printerName)))
                {
                    CsharpLog.HLog.Error("remove printer is error." + printerName);
                }
            }
            else
            {
                // The current properties are read first so that SetPrinter writes them back with
                // only PortName changed. The bool returned by GetPrinter is not checked.
                PRINTER_PROPERTY printer_properties = new PRINTER_PROPERTY();
                printer.GetPrinter(printerName, ref printer_properties);
                // The printer is moved onto the LPT1: port before it is deleted, so the deletion
                // does not run while it still points at its earlier port.
                printer_properties.PortName = "LPT1:";
                printer.SetPrinter(printerName, printer_properties);
                if (!(hr = printer.RemovePrinter(printerName)))
                {
                    CsharpLog.HLog.Error("remove printer is error." + printerName);
                }
            }
            return hr;
        }

        /// <summary>
        /// Removes the listed printers in order through RemovePrinter and stops at the first
        /// failure, leaving later entries in place. An empty list returns true. The type is passed
        /// unchanged to each call, which picks the WSD or the port-reset path from it.
        /// </summary>
        private bool RemovePrinters(IPrinter printer, List<PRINTER_INFOR> printers, DeviceInstallType type)
        {
            if (printer == null)
            {
                CsharpLog.HLog.Info("args is null.");
                return false;
            }

            bool hr = true;
            foreach (PRINTER_INFOR p in printers)
            {
                if (!(hr = RemovePrinter(printer, p.PrinterName, type)))
                {
                    break;
                }
            }

            return hr;
        }

        /// <summary>
        /// Takes the first run of five dash-separated pieces that contain no brace, colon or dash,
        /// and lowercases it. When no such run exists, the input comes back unchanged with its case
        /// kept. For example, "urn:uuid:ABCD1234-0000-1111-2222-333344445555" yields
        /// "abcd1234-0000-1111-2222-333344445555", because the colons stop the match before "uuid".
        /// A value wrapped in braces loses the braces the same way. Most id comparisons in this
        /// class pass both sides through here, so case and wrappers do not matter.
        /// </summary>
        public static string GetWsdLowerUuid(string GlobalIdentity)
        {
            Regex reg = new Regex("([^}{:-]+(-[^}{:-]+){4})");
            Match match = reg.Match(GlobalIdentity);
            if (match.Success)
            {
                return match.Groups[1].ToString().ToLower();
            }
            return GlobalIdentity;
        }

        /// <summary>
        /// Removes IPP printers whose original friendly name contains deviceName, together with the
        /// scanners that share a container id with them. Scanners go first, and the first failed
        /// scanner removal ends the method with RD_ERROR. The printers are then removed by name,
        /// and a failed removal turns the exit into RD_ERROR. Otherwise the exit is the last
        /// scanner removal result, or RD_OK when no scanner matched, so an RD_REBOOT from the last
        /// scanner is passed on.
        /// </summary>
        public InstallResult RemoveIppPrinter(IPrinter printer, IDevice device, DeviceInstallType type, string deviceName, InstallNotify notify)
        {          
            if (notify != null && !notify(InstallProcess.REMOVEIPPPRINTER_STOPPING))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.REMOVEIPPPRINTER_STOPPING);
            }
            //先枚举符合的扫描仪,拿出containerid
            List<DEVICE_INFOR> scanners = new List<DEVICE_INFOR>();
            bool hr= device.EnumScanner(delegate (DEVICE_INFOR _infor)
            {
                scanners.Add(_infor);
            });
            if(!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEIPPPRINTER_STOPPING);
            }
            List<IPP_PRINTER_INFOR> ipps = new List<IPP_PRINTER_INFOR>();
            // Name matching is a case-insensitive substring test done by uppercasing both sides.
            // For example, deviceName "abc" matches a friendly name "ABC 100 series". An empty
            // deviceName matches every IPP printer, since IndexOf of an empty string returns 0. A
            // null deviceName throws on ToUpper.
            string device_n_upper = deviceName.ToUpper();
            hr = printer.EnumIppPrinter(delegate (IPP_PRINTER_INFOR _ipp_infor)
            {
                if(_ipp_infor.OriginalFriendlyName.ToUpper().IndexOf(device_n_upper)==-1)
                {
                    CsharpLog.HLog.Debug(_ipp_infor.OriginalFriendlyName);
                    return;
                }
                ipps.Add(_ipp_infor);
            });

            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEIPPPRINTER_STOPPING);
            }

            // This inner join on uppercased container ids keeps only the scanner side. A scanner
            // appears once for each IPP printer in the same container, so the removal loop can
            // visit it more than once.
            List<DEVICE_INFOR> matched_scanners = scanners.Join(ipps,
                s=>s.ContainerId.ToUpper(),
                ipp=>ipp.Containerid.ToUpper(),
                (s,ipp)=>s
                ).ToList();

            CsharpLog.HLog.Info(string.Format("to remove scanner.{0}\thr:{1}",matched_scanners.Count,hr));
            RDExit exit = RDExit.RD_OK;
            // Entries with an empty DevId are skipped without changing exit. The loop stops at the
            // first RD_ERROR; any other result, such as RD_REBOOT, lets it continue.
            foreach(DEVICE_INFOR d in matched_scanners)
            {
                CsharpLog.HLog.Debug("to remove scanner."+d.Name);
                if(!string.IsNullOrEmpty(d.DevId)&&((exit=device.RemoveDeviceByDeviceId(d.DevId))== RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove scanner error."+d.Name);
                    break;
                }
            }

            if(exit==RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            if (hr)
            {
                CsharpLog.HLog.Info(string.Format("to remove ipp printer.{0}\thr:{1}", ipps.Count, hr));
                foreach (IPP_PRINTER_INFOR ipp in ipps)
                {
                    if (!(hr = RemovePrinter(printer,ipp.PrinterName,type)))
                    {
                        break;
                    }
                }
            }
            // hr can be false here only when a printer removal failed, because both enumeration
            // failures have already returned.
            if(!hr)
            {
                exit = RDExit.RD_ERROR;
            }
            return new InstallResult(exit, 0, InstallProcess.REMOVEIPPPRINTER_STOPPING);
        }

        /// <summary>
        /// Removes each device that has a non-empty DevId, in list order, and stops at the first
        /// RD_ERROR. The returned value is the result of the last removal call made, so an
        /// RD_REBOOT from an early device is replaced by a later RD_OK. An empty list, or one whose
        /// DevIds are all empty, gives RD_OK.
        /// </summary>
        private RDExit RemoveDeviceByList(IDevice device, List<DEVICE_INFOR> devices)
        {
            RDExit exit = RDExit.RD_OK;
            foreach (DEVICE_INFOR d in devices)
            {
                if (!string.IsNullOrEmpty(d.DevId) && ((exit = device.RemoveDeviceByDeviceId(d.DevId)) == RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove device error." + d.Name);
                    break;
                }
                CsharpLog.HLog.Debug("remove device ok." + d.Name);
            }
            return exit;
        }

        /// <summary>
        /// Removes the items that share containerId with a USB printer, in this order: scanners,
        /// USB-class nodes, an ESCLUSB software device, printer queues, queue devices, printer
        /// devices and the interface named by uuid_or_instanceid. containerId must already be in
        /// the form GetWsdLowerUuid produces, because each enumerated id is normalised before a
        /// plain equality test. The returned result carries the exit of the scanner step. Later
        /// steps can only replace it by returning early.
        /// </summary>
        private  InstallResult RemoveUsbPrinter(IDevice device, IPrinter printer,string uuid_or_instanceid, string deviceName,string containerId, InstallNotify notify,bool isInstall=true)
        {
            List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
            List<DEVICE_INFOR> printer_devices = new List<DEVICE_INFOR>();
            List<DEVICE_INFOR> printer_Queue = new List<DEVICE_INFOR>();
            List<DEVICE_INFOR> scanners = new List<DEVICE_INFOR>();
            List<DEVICE_INFOR> _devices = new List<DEVICE_INFOR>();
            CsharpLog.HLog.Info("to remove "+deviceName);
            RDExit exit = RDExit.RD_OK;
            // The id must use '#' separators, as in "USB#VID_1234&PID_5678&MI_00#7&abc&0&0000". An
            // id with backslashes fails here, and the method returns RD_ERROR before anything is
            // removed. RemovePrinterForUi converts backslashes to '#' before calling in, which
            // satisfies this check.
            Regex reg = new Regex("USB#VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)#(([^#&]+&)+)[^#&]+");
            Match match = reg.Match(uuid_or_instanceid);
            if (!match.Success)
            {
                CsharpLog.HLog.Info("usb instance id error: "+uuid_or_instanceid);
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }
            reg = new Regex("USB\\\\VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)\\\\(([^#&]+&)+)[^#&]+");
            bool hr = true;

            printers = new List<PRINTER_INFOR>();

            // The four lists starting here are gathered before the first removal. The USB-class
            // list further down is gathered only after the scanners are gone. PortName is
            // lowercased on the enumerated item, but only DevIdOrUUID takes part in the match.
            hr = printer.EnumPrinter(deviceName,delegate (PRINTER_INFOR _infor)
            {
                _infor.PortName = _infor.PortName.ToLower();
                if (containerId== GetWsdLowerUuid(_infor.DevIdOrUUID))
                {
                    printers.Add(_infor);
                }
            });

            if(!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            hr = device.EnumPrinterDevice(delegate (DEVICE_INFOR _infor)
            {
                if (containerId== GetWsdLowerUuid(_infor.ContainerId))
                {
                    printer_devices.Add(_infor);
                }
            });

            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            hr = device.EnumDevice("{1ed2bbf9-11f0-4084-b21f-ad83a8e6dcdc}", delegate (DEVICE_INFOR _infor)
            {
                if (containerId == GetWsdLowerUuid(_infor.ContainerId))
                {
                    printer_Queue.Add(_infor);
                }
            });

            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            hr = device.EnumScanner(delegate (DEVICE_INFOR _infor)
            {
                if(containerId == GetWsdLowerUuid(_infor.ContainerId))
                {
                    scanners.Add(_infor);
                }
            });

            CsharpLog.HLog.Info(string.Format("to remove scanner.{0}\thr:{1}", scanners.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            // Scanners are removed first. An RD_ERROR ends the method before any USB node or
            // printer is touched.
            exit = RemoveDeviceByList(device,scanners);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            if (notify != null && !notify(InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT);
            }

            // Captures the scanner step's exit. This value is returned at the end unless a later
            // step returns early.
            InstallResult result = new InstallResult(exit, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT);

            CsharpLog.HLog.Info(string.Format("containerid:{0} \t exit:{1}", containerId, exit));
            // Keeps only entries whose InstanceId contains "USB" (case-sensitive) and whose
            // normalised container id equals containerId. The kept entries are then split by their
            // Children string.
            hr = device.EnumDevice("{36fc9e60-c465-11cf-8056-444553540000}", delegate (DEVICE_INFOR _infor)
            {
                if (_infor.InstanceId.IndexOf("USB") == -1)
                {
                    return;
                }

                if(GetWsdLowerUuid(_infor.ContainerId)==containerId)
                {
                    _devices.Add(_infor);
                }
            });


            if(!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

          
            // The entries fall into three disjoint groups: nodes with no children, nodes whose
            // children name no USBPRINT device, and nodes whose children include one. For example,
            // a node whose Children contains "USBPRINT\X\USB001" lands in the third group.
            List<DEVICE_INFOR> _usb_normal_devices = _devices.Where(_d => string.IsNullOrEmpty(_d.Children)).ToList();
            List<DEVICE_INFOR> _usb_composite_devices = _devices.Where(_d => !string.IsNullOrEmpty(_d.Children) && _d.Children.IndexOf("USBPRINT") == -1).ToList();
            List<DEVICE_INFOR> _children_usbprint = _devices.Where(_d => !string.IsNullOrEmpty(_d.Children) && _d.Children.IndexOf("USBPRINT")!=-1).ToList();

            CsharpLog.HLog.Info(string.Format("to remove rest. {0}",_usb_normal_devices.Count));
            exit = RemoveDeviceByList(device, _usb_normal_devices);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            CsharpLog.HLog.Info("to remove ESCLUSB");
            // Builds a software device id from the uppercased container id, so
            // "abcd1234-0000-1111-2222-333344445555" gives
            // "SWD\ESCLUSB\{ABCD1234-0000-1111-2222-333344445555}". The removal result is ignored,
            // so a missing node does not stop the sequence.
            string esclusb_device = "SWD\\ESCLUSB\\{" + containerId.ToUpper() + "}";
            device.RemoveDeviceByDeviceId(esclusb_device);


            CsharpLog.HLog.Info(string.Format("to remove USB Printing Support. {0}",_children_usbprint.Count));
            exit = RemoveDeviceByList(device, _children_usbprint);

            // hr is still true at this point. This branch is therefore taken when a USBPRINT
            // parent could not be removed, and it reports RD_USAGE rather than RD_ERROR.
            if (!hr || exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_USAGE, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            CsharpLog.HLog.Info(string.Format("to remove printer. {0}", printers.Count));
            // Stops at the first printer that cannot be removed. That failure does not change
            // exit, so the queue and device steps still run.
            foreach (PRINTER_INFOR _infor in printers)
            {
                if (!(hr = RemovePrinter(printer, _infor.PrinterName, DeviceInstallType.TYPE_USB)))
                {
                    break;
                }
            }

            CsharpLog.HLog.Info(string.Format("to remove Queue. {0}", printer_Queue.Count));
            exit = RemoveDeviceByList(device, printer_Queue);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            CsharpLog.HLog.Info(string.Format("to remove printer device. {0}", printer_devices.Count));
            exit = RemoveDeviceByList(device, printer_devices);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }
            // The interface named by uuid_or_instanceid is removed after its queues and printer
            // devices, and before the composite parents.
            exit = device.RemoveDeviceByDeviceId(uuid_or_instanceid);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            CsharpLog.HLog.Info(string.Format("to remove USB Composite Device. {0}", _usb_composite_devices.Count));
            // Composite parents are removed last, after all the other nodes of this container.
            exit = RemoveDeviceByList(device, _usb_composite_devices);

            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            return result;
        }

        /// <summary>
        /// Returns RD_OK without calling the device or the printer, so the USB branch of
        /// InstallPrinter moves straight on to the local-port step.
        /// </summary>
        private InstallResult RemoveIppUsbPrinter(IDevice device, IPrinter printer,string instanceId, InstallNotify notify)
        {
            return new InstallResult(RDExit.RD_OK, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
        }

        /// <summary>
        /// Splits a '#'-separated USB interface id and asks IDevice to remove the device by vendor
        /// id, product id and the text after the second '#'. For
        /// "USB#VID_1234&amp;PID_5678&amp;MI_00#7&amp;abc&amp;0&amp;0000#{x}" the parts are "1234",
        /// "5678" and "7&amp;abc&amp;0&amp;0000". A non-matching id, or an RD_ERROR from
        /// RemoveDevice, returns RD_ERROR. Any other exit, such as RD_REBOOT, is passed through.
        /// </summary>
        private InstallResult RemoveUsbDevice(IDevice device,string instanceId, InstallNotify notify)
        {
            string vid = "", pid = "", address_interface = "";
            Regex reg = new Regex("USB#VID_([^_&]+)&PID_([^_&]+)&MI_([^_&]+)#([^#]+)");            
            Match match = reg.Match(instanceId);
            if(!match.Success)
            {
                CsharpLog.HLog.Error("instance error."+instanceId);
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT);
            }
            vid = match.Groups[1].Value;
            pid = match.Groups[2].Value;
            address_interface = match.Groups[4].Value;

            CsharpLog.HLog.Info("vid:" + vid+"\tpid:"+pid+"\t" +address_interface);

            RDExit exit = device.RemoveDevice(vid,pid,address_interface);

            if (exit == RDExit.RD_ERROR)
            {
                CsharpLog.HLog.Error("remove device error."+instanceId);
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT);
            }

            return new InstallResult(exit,0, InstallProcess.REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT);
        }

        /// <summary>
        /// Removes the printers of deviceName whose port name contains neither "USB" nor "WSD". The
        /// test is case-sensitive, so a port spelled "usb001" is not excluded. These printers go
        /// through RemovePrinters with TYPE_USB, which sends each one down RemovePrinter's
        /// port-reset path. The first failure stops the loop and yields RD_ERROR, as does a failed
        /// enumeration.
        /// </summary>
        private InstallResult RemoveLocalPortPrinter(IPrinter printer, DeviceInstallType type, string deviceName, InstallNotify notify)
        {
            List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
            bool hr= printer.EnumPrinter(deviceName,delegate (PRINTER_INFOR _infor)
            {
                if (_infor.PortName.IndexOf("USB")==-1&&_infor.PortName.IndexOf("WSD")==-1)
                {
                    printers.Add(_infor);
                }
            });
            if (hr)
            {
                hr = RemovePrinters(printer,printers,DeviceInstallType.TYPE_USB);
            }            

            return new InstallResult(hr ? RDExit.RD_OK : RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
        }

        /// <summary>
        /// Removes, in this order, the printer queues, scanners, printer devices, WSD print devices
        /// and WSD print system devices whose identifiers contain _uuid, pausing 100 ms between
        /// groups. _uuid is expected in GetWsdLowerUuid form: printer ids are normalised before the
        /// substring test, and device container ids are lowercased. An empty _uuid matches
        /// everything, because IndexOf of an empty string returns 0. Device results are folded
        /// together with mergeInstallRDExit.
        /// </summary>
        private InstallResult RemoveWsdPrinter(IDevice device, IPrinter printer,string _uuid, string deviceName, StopPrinterLoop onStopPrinterLoop)
        {
            RDExit exit = RDExit.RD_OK;
            List<DEVICE_INFOR> devices = new List<DEVICE_INFOR>();
            
            bool hr = false;

            List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
            hr = printer.EnumPrinter(deviceName,delegate (PRINTER_INFOR _infor)
            {
                _infor.DevIdOrUUID = GetWsdLowerUuid( _infor.DevIdOrUUID);
                if (_infor.DevIdOrUUID.IndexOf(_uuid) != -1)
                {
                    printers.Add(_infor);
                }
                else
                {
                    CsharpLog.HLog.Debug("["+_uuid+"]\t["+_infor.DevIdOrUUID+"]");
                }
            });
            CsharpLog.HLog.Info(string.Format("to remove printer.{0}\thr:{1}", printers.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            // When onStopPrinterLoop is given, it receives each printer name just before that
            // printer is removed. RemovePrinterForUi passes null.
            foreach (PRINTER_INFOR _infor in printers)
            {
                if(onStopPrinterLoop!=null)
                {
                    onStopPrinterLoop(_infor.PrinterName);
                }

                if (!(hr=RemovePrinter(printer,_infor.PrinterName,DeviceInstallType.TYPE_WSD)))
                {
                    CsharpLog.HLog.Error("clear job is error."+_infor.PrinterName);
                    break;
                }
            }

            // A printer removal failure ends the method here, before any device is touched. hr is
            // false inside this branch, so the result is RD_USAGE.
            if (!hr)
            {
                return new InstallResult(hr ? RDExit.RD_OK : RDExit.RD_USAGE, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            System.Threading.Thread.Sleep(100);


            List<DEVICE_INFOR> scanners = new List<DEVICE_INFOR>();
            hr = device.EnumScanner(delegate (DEVICE_INFOR _infor)
            {
                _infor.ContainerId = _infor.ContainerId.ToLower();
                if (_infor.ContainerId.IndexOf(_uuid) != -1)
                {
                    scanners.Add(_infor);
                }
            });
            CsharpLog.HLog.Info(string.Format("to remove scanner.{0}\thr:{1}", scanners.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            foreach (DEVICE_INFOR d in scanners)
            {
                CsharpLog.HLog.Debug("to remove scanner."+d.Name);
                if (!string.IsNullOrEmpty(d.DevId) && ((exit = device.RemoveDeviceByDeviceId(d.DevId)) == RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove scanner error."+d.Name);
                    break;
                }
            }
            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(exit, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            System.Threading.Thread.Sleep(100);

            devices.Clear();
            hr = device.EnumPrinterDevice(delegate (DEVICE_INFOR _infor)
            {
                _infor.ContainerId = _infor.ContainerId.ToLower();
                if (_infor.ContainerId.IndexOf(_uuid) != -1)
                {
                    devices.Add(_infor);
                }
            });
            CsharpLog.HLog.Info(string.Format("to remove printer device.{0}\thr:{1}", devices.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            // loop_exit is not reset between the three device loops. When a group is empty, or all
            // of its entries lack a DevId, the previous group's result is merged again.
            RDExit loop_exit = RDExit.RD_OK;
            foreach (DEVICE_INFOR d in devices)
            {
                if (!string.IsNullOrEmpty(d.DevId) && ((loop_exit = device.RemoveDeviceByDeviceId(d.DevId)) == RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove scanner error." + d.Name);
                    break;
                }
            }
            exit=mergeInstallRDExit(exit, loop_exit);
            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(exit, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            System.Threading.Thread.Sleep(100);

            List<DEVICE_INFOR> WSDdevices = new List<DEVICE_INFOR>();

            hr = device.EnumWSDPrintDevice(delegate (DEVICE_INFOR _infor)
            {
                _infor.ContainerId = _infor.ContainerId.ToLower();
                if (_infor.ContainerId.IndexOf(_uuid) != -1)
                {
                    WSDdevices.Add(_infor);
                }
            });
            CsharpLog.HLog.Info(string.Format("to remove  wsd printer device.{0}\thr:{1}", WSDdevices.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            foreach (DEVICE_INFOR d in WSDdevices)
            {
                CsharpLog.HLog.Debug("to remove wsd device."+d.Name);
                if (!string.IsNullOrEmpty(d.DevId) && ((loop_exit = device.RemoveDeviceByDeviceId(d.DevId)) == RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove wsd device error."+d.Name);
                    break;
                }
            }

            exit = mergeInstallRDExit(exit, loop_exit);
            if (exit == RDExit.RD_ERROR)
            {
                return new InstallResult(exit, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            System.Threading.Thread.Sleep(100);

            devices.Clear();

            //枚举wsd打印扩展设备
            hr = device.EnumWSDPrintSystemDevice(delegate (DEVICE_INFOR _infor)
            {
                _infor.ContainerId = _infor.ContainerId.ToLower();
                if (_infor.ContainerId.IndexOf(_uuid) != -1)
                {
                    devices.Add(_infor);
                }
            });
            CsharpLog.HLog.Info(string.Format("to remove  wsd system device.{0}\thr:{1}", devices.Count, hr));
            if (!hr)
            {
                return new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            foreach (DEVICE_INFOR d in devices)
            {
                CsharpLog.HLog.Debug("to remove wsd system device." + d.Name);
                if (!string.IsNullOrEmpty(d.DevId) && ((loop_exit = device.RemoveDeviceByDeviceId(d.DevId)) == RDExit.RD_ERROR))
                {
                    CsharpLog.HLog.Error("remove scanner error."+d.Name);
                    break;
                }
            }

            exit = mergeInstallRDExit(exit, loop_exit);

            return new InstallResult(exit, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
        }
    
        /// <summary>
        /// Only the WSD and direct WSD types do work here: the identity is normalised and handed to
        /// RemoveWsdPrinter together with the caller's onStopPrinterLoop. Every other type returns
        /// RD_OK, and notify is not consulted.
        /// </summary>
        private InstallResult RemoveCurrentPrinter(IDevice device, IPrinter printer, DeviceInstallType type, string uuid_or_instanceid, string deviceName, InstallNotify notify, StopPrinterLoop onStopPrinterLoop)
        {
            if (type == DeviceInstallType.TYPE_WSD || type == DeviceInstallType.TYPE_WSD_DIRECT)
            {
                string _uuid = GetWsdLowerUuid(uuid_or_instanceid);

                return RemoveWsdPrinter(device, printer,_uuid, deviceName, onStopPrinterLoop);
            }

            return new InstallResult(RDExit.RD_OK, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
        }

        /// <summary>
        /// Installs each DeviceInformation in list order, waits 200 ms after each one and then asks
        /// notify whether to go on. A false answer returns RD_USER_ABORT with INSTALLSTART_PREPARE.
        /// The first failed install stops the loop and yields RD_ERROR, and an empty list yields
        /// RD_OK.
        /// </summary>
        private InstallResult InstallDevice(IDevice device, List<DeviceInformation> devices, InstallNotify notify)
        {
            bool hr = true;

            foreach (DeviceInformation d in devices)
            {
                CsharpLog.HLog.Debug("to install device("+d.InfName+")");
                if (!(hr = device.InstallDeviceDriver(d))){
                    CsharpLog.HLog.Error("install driver is error."+d.InfFolder);
                    break;
                }
                System.Threading.Thread.Sleep(200);

                if (notify != null && !notify(InstallProcess.INSTALLSTART_PREPARE))
                {
                    return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.INSTALLSTART_PREPARE);
                }
            }

            return new InstallResult(hr ? RDExit.RD_OK : RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
        }

        /// <summary>
        /// Looks for the printer queue that belongs to the device named by uuid_or_instanceid and
        /// writes its name into printerName. The result is RD_OK when a queue is found and RD_ERROR
        /// otherwise, including after any enumeration failure. Queues are paired with device nodes
        /// by port name, and for USB also by container id. printerName is left unchanged when
        /// nothing matches.
        /// </summary>
        private InstallResult CheckAddPrinter(IDevice device, IPrinter printer, DeviceInstallType type, string deviceName, string uuid_or_instanceid, InstallNotify notify, ref string printerName)
        {
            List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
            InstallResult result = new InstallResult(RDExit.RD_ERROR, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);

            bool hr = true;

            // Parses a '#'-separated USB id with exactly two "x&" pieces before the final two. For
            // example, "USB#VID_1234&PID_5678&MI_01#7&ab12&0&0001" gives vid "1234", pid "5678"
            // and address "7&ab12&", all lowercased. If the id does not match, all three stay
            // empty, and no device can pass the USB test below, because the device pattern never
            // captures an empty piece.
            Regex reg = new Regex("USB#VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)#(([^#&]+&){2})[^#&]+&[^#&]+");
            Match match = null;

            string vid = "", pid = "", address_interface = "";
            match = reg.Match(uuid_or_instanceid);
            if(match.Success)
            {
                vid = match.Groups[1].Value.ToLower();
                pid = match.Groups[2].Value.ToLower();
                address_interface = match.Groups[4].Value.ToLower();
            }

            string _uuid = GetWsdLowerUuid(uuid_or_instanceid);
            //先枚举打印机，拿到portname,然后枚举printer device,根据该instanceid,继续枚举符合的打印机portname,然后和第一个匹配。

            reg = new Regex("USB\\\\VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)\\\\(([^#&]+&){2})[^#&]+&([^#&]+)");


            printers.Clear();

            hr = printer.EnumPrinter(deviceName,delegate (PRINTER_INFOR _infor)
            {
                _infor.PortName = _infor.PortName.ToLower();
                _infor.DevIdOrUUID = GetWsdLowerUuid(_infor.DevIdOrUUID);
                printers.Add(_infor);
            });


            // If deviceName yields no queues, the enumeration is repeated with "Microsoft IPP
            // Class Driver" in place of deviceName. hr then reflects that second enumeration.
            if (printers.Count==0)
            {
                hr = printer.EnumPrinter("Microsoft IPP Class Driver",delegate (PRINTER_INFOR _infor)
                {
                    _infor.PortName = _infor.PortName.ToLower();
                    _infor.DevIdOrUUID = GetWsdLowerUuid(_infor.DevIdOrUUID);
                    printers.Add(_infor);
                });
            }

            if (!hr)
            {
                return result;
            }

            List<dev_infor> _devices = new List<dev_infor>();

            // For WSD types, each printer device whose InstanceId contains "WSD" contributes its
            // WSD port name and its normalised container id.
            if (type==DeviceInstallType.TYPE_WSD|| type == DeviceInstallType.TYPE_WSD_DIRECT)
            {
                hr = device.EnumPrinterDevice(delegate (DEVICE_INFOR _infor)
                {
                    if (_infor.InstanceId.IndexOf("WSD") != -1 && (type == DeviceInstallType.TYPE_WSD || type == DeviceInstallType.TYPE_WSD_DIRECT))
                    {
                        _devices.Add(new dev_infor() { PortName = _getPortName(_infor.InstanceId, type), DevId =GetWsdLowerUuid( _infor.ContainerId) });
                    }
                });

                if (!hr)
                {
                    return result;
                }

                // A queue matches when its lowercased port equals a WSD device's port name and its
                // normalised id equals _uuid. The first such pair supplies the name.
                var wsd_matches = from p in printers
                                  join ds in _devices
                                  on p.PortName equals ds.PortName
                                  where p.DevIdOrUUID.Equals(_uuid)
                                  select new { ds = ds, pr = p };

                if (wsd_matches.Any())
                {
                    printerName = wsd_matches.ElementAt(0).pr.PrinterName;
                    result.Exit = RDExit.RD_OK;
                }
            }
            else
            {
                // For USB, a node of the enumerated class is kept only if its id uses backslash
                // separators and has the same vid, pid and two-piece address, with interface
                // MI_00. Its port name comes from its Children string. For example,
                // "USB\VID_1234&PID_5678&MI_00\7&AB12&0&0000" matches the id parsed above even
                // though that id named MI_01. For types other than TYPE_USB nothing is collected,
                // so the result stays RD_ERROR.
                hr = device.EnumDevice("{36fc9e60-c465-11cf-8056-444553540000}", delegate (DEVICE_INFOR _infor)
                {
                    if (_infor.InstanceId.IndexOf("USB") != -1 && type == DeviceInstallType.TYPE_USB)//是USB接口设备
                    {
                        Match m = reg.Match(_infor.InstanceId);
                        if (m.Success && vid.Equals(m.Groups[1].Value.ToLower()) && pid.Equals(m.Groups[2].Value.ToLower()) && "00".Equals(m.Groups[3].Value) && address_interface.Equals(m.Groups[4].Value.ToLower()))
                        {
                            _devices.Add(new dev_infor() { PortName = _getPortName(_infor.Children, type), DevId = GetWsdLowerUuid( _infor.ContainerId) });
                        }
                    }
                });

                if (!hr)
                {
                    return result;
                }

                var port_matches = from p in printers
                                   join ds in _devices
                                   on p.PortName equals ds.PortName
                                   select new { ds = ds, pr = p };
                var id_matches = from p in printers
                                 join ds in _devices
                                 on p.DevIdOrUUID equals ds.DevId
                                 select new { ds = ds, pr = p };

                // A port match wins over a device-id match. The result stays RD_ERROR when the
                // chosen printer has an empty name.
                if (port_matches.Any()||id_matches.Any())
                {
                    if (port_matches.Any())
                    {
                        printerName = port_matches.ElementAt(0).pr.PrinterName;
                    }
                    else
                    {
                        printerName = id_matches.ElementAt(0).pr.PrinterName;
                    }

                    if (!string.IsNullOrEmpty(printerName))
                    {
                        result.Exit = RDExit.RD_OK;
                    }
                    else
                    {
                        CsharpLog.HLog.Debug("Failed to get printer name...");
                    }
                    
                }
                else
                {
                    CsharpLog.HLog.Debug("to show printers infor.....");
                    foreach (PRINTER_INFOR _infor in printers)
                    {
                        CsharpLog.HLog.Debug((_infor.PortName == null ? "" : _infor.PortName));
                    }
                    CsharpLog.HLog.Debug("to show device infor.....");
                    foreach (dev_infor _infor in _devices)
                    {
                        CsharpLog.HLog.Debug((_infor.PortName == null ? "" : _infor.PortName));
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Combines two step results. An earlier RD_REBOOT is kept when the later step returns
        /// RD_OK; in every other case the later result wins. For example, (RD_REBOOT, RD_OK) gives
        /// RD_REBOOT, (RD_REBOOT, RD_ERROR) gives RD_ERROR and (RD_OK, RD_REBOOT) gives RD_REBOOT.
        /// The whole chosen InstallResult object is returned, not only its exit.
        /// </summary>
        private InstallResult mergeInstallResult(InstallResult one, InstallResult tow)
        {
            if (one.Exit == RDExit.RD_REBOOT && tow.Exit == RDExit.RD_OK)
            {
                return one;
            }
            return tow;
        }

        /// <summary>
        /// Applies the same rule as mergeInstallResult to bare exit codes. RemoveWsdPrinter uses it
        /// to fold each device group's result into the running exit.
        /// </summary>
        private RDExit mergeInstallRDExit(RDExit one, RDExit tow)
        {
            if (one == RDExit.RD_REBOOT && tow == RDExit.RD_OK)
            {
                return one;
            }
            return tow;
        }

        /// <summary>
        /// Runs the full reinstall for one device and writes the found queue name into printerName.
        /// Between phases it calls notify, returning RD_USER_ABORT tagged with that phase on a
        /// false answer. It also checks userAbort and, when that is set, returns the merged result
        /// so far. userAbort is read through its reference and never written here, so a change the
        /// caller makes to that variable is seen at the next check.
        /// </summary>
        public InstallResult InstallPrinter(InstallInformation infor, DeviceInstallType type, InstallNotify notify, ref string printerName, bool installDevice, int checkTimeOut, StopPrinterLoop onStopPrinterLoop, ref bool userAbort)
        {
            IPrinter iPrinter = this.CreatePrinter();
            IDevice iDevice = this.CreateDevice();
            InstallResult result = new InstallResult(RDExit.RD_OK, 0, InstallProcess.INSTALLEND);

            // Rejects missing input with RD_ERROR, code 87 and INSTALLSTART. WSD needs
            // GlobalIdentity, direct WSD needs GlobalIdentity and Ip, USB needs InstanceId, and
            // notify and printerName must not be null. Other types pass with no field checked.
            // Because notify is non-null past this point, every later notify check calls it.
            if ((type == DeviceInstallType.TYPE_WSD && string.IsNullOrEmpty(infor.GlobalIdentity)) ||
                (type == DeviceInstallType.TYPE_WSD_DIRECT
                && (string.IsNullOrEmpty(infor.GlobalIdentity) || string.IsNullOrEmpty(infor.Ip))) || 
                (type == DeviceInstallType.TYPE_USB && string.IsNullOrEmpty(infor.InstanceId))||
                notify==null ||iPrinter==null || iDevice==null 
                || printerName==null)
            {
                 CsharpLog.HLog.Error("args is null.");
                return new InstallResult(RDExit.RD_ERROR, 87, InstallProcess.INSTALLSTART);
            }

            CsharpLog.HLog.Debug("device name :"+infor.DeviceName);

            if (notify != null && !notify(InstallProcess.INSTALLSTART_PREPARE))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.INSTALLSTART_PREPARE);
            }

            InstallResult hResult = new InstallResult(RDExit.RD_OK, 0, InstallProcess.INSTALLEND);

            // WSD types remove matching IPP printers and their scanners by device name. Every
            // other type goes to RemoveIppUsbPrinter, which reports RD_OK.
            if (type == DeviceInstallType.TYPE_WSD || type == DeviceInstallType.TYPE_WSD_DIRECT)
            {
                hResult = RemoveIppPrinter(iPrinter,iDevice, type, infor.DeviceName, notify);                
            }   
            else
            {
                hResult = RemoveIppUsbPrinter(iDevice, iPrinter, infor.InstanceId, notify);
            }

            result = mergeInstallResult(result, hResult);

            // Any exit other than RD_OK or RD_REBOOT stops the install with the merged result. The
            // same test follows each later phase.
            if (result.Exit != RDExit.RD_OK && result.Exit != RDExit.RD_REBOOT)
            {
                CsharpLog.HLog.Info("remove ipp pritner error.");
                return result;
            }
            if (userAbort)
            {
                return result;
            }

            System.Threading.Thread.Sleep(50);

            if (notify != null && !notify(InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }
           
            // Local-port printers of this device name are removed for every type, WSD included.
            hResult = RemoveLocalPortPrinter(iPrinter, type, infor.DeviceName, notify);
            result = mergeInstallResult(result, hResult);
            if (result.Exit != RDExit.RD_OK && result.Exit != RDExit.RD_REBOOT)
            {
                CsharpLog.HLog.Info("remove local pritner error.");
                return result;
            }
            if (userAbort)
            {
                return result;
            }

            System.Threading.Thread.Sleep(50);

            // USB work is keyed by the interface instance id, and everything else by the WSD
            // global identity. The same value is reused by the queue search below.
            var uuid_or_instanceid = type == DeviceInstallType.TYPE_USB ? infor.InstanceId : infor.GlobalIdentity;

            if (notify != null && !notify(InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE);
            }

            hResult = RemoveCurrentPrinter(iDevice,iPrinter,type,uuid_or_instanceid,infor.DeviceName, notify, onStopPrinterLoop);
            result = mergeInstallResult(result, hResult);
            if (result.Exit != RDExit.RD_OK && result.Exit != RDExit.RD_REBOOT)
            {
                CsharpLog.HLog.Info("remove current pritner error.");
                return result;
            }
            if (userAbort)
            {
                return result;
            }

            System.Threading.Thread.Sleep(150);

            // Drivers are installed only when installDevice is set, after all removals and before
            // the printer is added.
            if (installDevice)
            {
                if (notify != null && !notify(InstallProcess.INSTALLSTART_INSTALLINGDRIVER))
                {
                    return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.INSTALLSTART_INSTALLINGDRIVER);
                }

                hResult = InstallDevice(iDevice, infor.Devices, notify);
                result = mergeInstallResult(result, hResult);
                if (result.Exit != RDExit.RD_OK && result.Exit != RDExit.RD_REBOOT)
                {
                    CsharpLog.HLog.Info("install device driver error.");
                    return result;
                }
                if (userAbort)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(100);
            }

            if (notify != null && !notify(InstallProcess.ADDPRINTER_STOPPING_SCANDEVICE))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.ADDPRINTER_STOPPING_SCANDEVICE);
            }

            uint i_hr = 0;
            // USB calls ScanDevices. Direct WSD tries the IP address first and falls back to the
            // global identity when that returns non-zero and an identity is present. The final
            // else covers TYPE_WSD and any other type: it tries the identity first and falls back
            // to the IP.
            if (type == DeviceInstallType.TYPE_USB)
            {
                i_hr = iDevice.ScanDevices();
            }
            else if (type == DeviceInstallType.TYPE_WSD_DIRECT)
            {
                i_hr = iPrinter.AddWsdDirectPrinter(infor.Ip);
                if (i_hr != 0 && !string.IsNullOrEmpty(infor.GlobalIdentity) )
                {
                    i_hr = iPrinter.AddWsdPrinter(infor.GlobalIdentity);
                }
            }
            else
            {
                i_hr = iPrinter.AddWsdPrinter(infor.GlobalIdentity);
                if (i_hr != 0 && !string.IsNullOrEmpty(infor.Ip))
                {
                    i_hr = iPrinter.AddWsdDirectPrinter(infor.Ip);
                }
            }

            // A non-zero code from the add step is logged and otherwise ignored. Success is
            // decided by the queue search that follows.
            if(i_hr!=0)
            {
                CsharpLog.HLog.Info(string.Format("add pritner error:{0},but we ignore",i_hr));
            }

            if (userAbort)
            {
                return result;
            }

            System.Threading.Thread.Sleep(100);

            if (notify != null && !notify(InstallProcess.CHECKADDPRINTER_STOPPING_FINDPRINTER))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.CHECKADDPRINTER_STOPPING_FINDPRINTER);
            }

            bool check_finded = false;
            // Tries CheckAddPrinter up to checkTimeOut times, sleeping 1000 ms after every
            // attempt, including the one that succeeds. It stops early on a match or once
            // userAbort becomes true. With checkTimeOut of 5 and a queue appearing on the third
            // try, it makes three attempts and sleeps about three seconds. With checkTimeOut of
            // zero or less no attempt runs, and hResult still holds the result of the last earlier
            // step.
            for (int i = 0; i < checkTimeOut && !check_finded && !userAbort; i++)
            {
                hResult = CheckAddPrinter(iDevice, iPrinter, type, infor.DeviceName, uuid_or_instanceid, notify,ref printerName);
                check_finded = hResult.Exit == RDExit.RD_OK;
                System.Threading.Thread.Sleep(1000);
            }

            // An unmatched search leaves hResult at RD_ERROR, which replaces any earlier result
            // here. The method then logs and returns RD_ERROR.
            result = mergeInstallResult(result, hResult);
            if (result.Exit != RDExit.RD_OK && result.Exit != RDExit.RD_REBOOT)
            {
                CsharpLog.HLog.Info("not found printer.");
                return result;
            }
            if (userAbort)
            {
                return result;
            }

            System.Threading.Thread.Sleep(100);

            if (notify != null && !notify(InstallProcess.FINSIH_STOPPING_FINDPRINTER))
            {
                return new InstallResult(RDExit.RD_USER_ABORT, 0, InstallProcess.FINSIH_STOPPING_FINDPRINTER);
            }
            System.Threading.Thread.Sleep(50);

            return result;
        }

        /// <summary>
        /// Finds the queue name for a '#'-separated USB interface id among the printers of
        /// deviceName. Returns an empty string when the id does not parse, an enumeration fails or
        /// nothing matches. Unlike CheckAddPrinter, the address keeps every "x&amp;" piece before
        /// the last one, and there is no IPP-driver fallback.
        /// </summary>
        public string GetPrinterName(string deviceName, string _instanceid)
        {
            List<dev_infor> _devices = new List<dev_infor>();
            // For "USB#VID_1234&PID_5678&MI_01#7&ab12&0&0001" the greedy group captures
            // "7&ab12&0&" as the address, leaving "0001" for the final piece. The backslash
            // pattern below splits a device id the same way, so the two addresses line up.
            Regex reg = new Regex("USB#VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)#(([^#&]+&)+)[^#&]+");

            string vid = "", pid = "", address_interface = "";
            Match match = reg.Match(_instanceid);
            if (match.Success)
            {
                vid = match.Groups[1].Value.ToLower();
                pid = match.Groups[2].Value.ToLower();
                address_interface = match.Groups[4].Value.ToLower();
            }
            else
            {
                CsharpLog.HLog.Info("instance id format err."+_instanceid);
                return string.Empty;
            }

            IPrinter iPrinter = this.CreatePrinter();
            List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
            bool hr = iPrinter.EnumPrinter(deviceName,delegate (PRINTER_INFOR _infor)
            {
                _infor.PortName =_infor.PortName.ToLower();
                _infor.DevIdOrUUID = GetWsdLowerUuid(_infor.DevIdOrUUID);
                printers.Add(_infor);
            });
            if (!hr)
            {
                return string.Empty;
            }


            IDevice iDevice = this.CreateDevice();
            // Device ids here use backslashes. Only interface MI_00 with the same vid, pid and
            // address is accepted, and its port name is read from its Children.
            reg = new Regex("USB\\\\VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)\\\\(([^#&]+&)+)([^#&]+)");

            hr = iDevice.EnumDevice("{36fc9e60-c465-11cf-8056-444553540000}", delegate (DEVICE_INFOR _infor)
            {

                if (_infor.InstanceId.IndexOf("USB") != -1)//是USB接口设备
                {
                    Match m = reg.Match(_infor.InstanceId);

                    if (m.Success && vid.Equals(m.Groups[1].Value.ToLower()) && pid.Equals(m.Groups[2].Value.ToLower()) && "00".Equals(m.Groups[3].Value) && address_interface.Equals(m.Groups[4].Value.ToLower()))
                    {

                        _devices.Add(new dev_infor() { PortName = _getPortName(_infor.Children, DeviceInstallType.TYPE_USB), DevId = GetWsdLowerUuid( _infor.ContainerId) });
                    }
                }
            });

            if (!hr)
            {
                return string.Empty;
            }

            var port_matches = from p in printers
                               join ds in _devices
                               on p.PortName equals ds.PortName
                               select new { ds = ds, pr = p };

            var id_matches = from p in printers
                             join ds in _devices
                             on p.DevIdOrUUID equals ds.DevId
                             select new { ds = ds, pr = p };

            // A port match is preferred over a device-id match. When neither matches, both
            // lists are logged as JSON and an empty string is returned.
            if (port_matches.Any()) return port_matches.ElementAt(0).pr.PrinterName;

            if (id_matches.Any()) return id_matches.ElementAt(0).pr.PrinterName;

            CsharpLog.HLog.Info(Newtonsoft.Json.JsonConvert.SerializeObject(printers));
            CsharpLog.HLog.Info(Newtonsoft.Json.JsonConvert.SerializeObject(_devices));

            return string.Empty;
        }

        /// <summary>
        /// Pairs a lowercase port name from _getPortName with a normalised container id. These are
        /// the two keys used to join device nodes to printer queues.
        /// </summary>
        private class dev_infor
        {
            public string PortName { get; set; }
            public string DevId { get; set; }
        }

        /// <summary>
        /// Returns, in enumeration order, the names of printers whose normalised DevIdOrUUID
        /// contains the normalised uuid. The list may be empty, and the bool from EnumPrinter is
        /// not consulted. An identity that GetWsdLowerUuid cannot reduce is compared as given, case
        /// included.
        /// </summary>
        public List<string> GetWsdPrinterName(string uuid)
        {
            IPrinter iPrinter = this.CreatePrinter();
            string _uuid = GetWsdLowerUuid(uuid);
            List<string> printers = new List<string>();
            bool hr = iPrinter.EnumPrinter("", delegate (PRINTER_INFOR _infor)
            {
                _infor.DevIdOrUUID = GetWsdLowerUuid(_infor.DevIdOrUUID);

                if (_infor.DevIdOrUUID.IndexOf(_uuid) != -1)
                {
                    printers.Add(_infor.PrinterName);
                }
                else
                {
                    CsharpLog.HLog.Debug("[" + _uuid + "]\t[" + _infor.DevIdOrUUID + "]");
                }
            });

            return printers;
        }

        /// <summary>
        /// Removes one printer and picks the cleanup from its port name. A WSD port removes
        /// everything tied to the WSD identity. A USB port removes the USB device tree or, when no
        /// device matches, the printers on that port. Any other port removes just the queue.
        /// Returns false when the printer cannot be read, a lookup fails or an exception is thrown.
        /// </summary>
        public bool RemovePrinterForUi(string printerName)
        {
            IPrinter iPrinter = this.CreatePrinter();
            IDevice iDevice = this.CreateDevice();
            try
            {
                PRINTER_PROPERTY printer_properties = new PRINTER_PROPERTY();
                if (!iPrinter.GetPrinter(printerName, ref printer_properties))
                {
                    return false;
                }

                if (!iPrinter.ClearAllNoPrintJobs(printerName))
                {
                    CsharpLog.HLog.Error("clear job is error." + printerName);
                }

                string lower_port = printer_properties.PortName.ToLower();

                // This branch passes the printer's driver name as the device name, so
                // RemoveWsdPrinter considers only the printers enumerated for that name.
                if (lower_port.IndexOf("wsd") != -1)
                {
                    string uuid = iPrinter.GetWsdPortGlobalIdentity(printer_properties.PortName);
                    CsharpLog.HLog.Info("uuid:" + uuid);
                    // When the port has no stored identity, it is recovered from the WSD printer
                    // device whose port name matches this port, prefixed with "urn:uuid:".
                    // GetWsdLowerUuid below strips that prefix again. With several matches the
                    // last one enumerated wins; with none, the method returns false.
                    if (string.IsNullOrEmpty(uuid))
                    {
                        bool hr = iDevice.EnumPrinterDevice(delegate (DEVICE_INFOR _infor)
                        {
                            if (_infor.InstanceId.IndexOf("WSD") != -1)
                            {
                                if (lower_port == _getPortName(_infor.InstanceId, DeviceInstallType.TYPE_WSD))
                                {
                                    uuid = "urn:uuid:" + GetWsdLowerUuid(_infor.ContainerId);
                                }
                            }
                        });
                        if (string.IsNullOrEmpty(uuid))
                        {
                            return false;
                        }
                    }

                    string _uuid = GetWsdLowerUuid(uuid);

                    InstallResult result = RemoveWsdPrinter(iDevice, iPrinter, _uuid, printer_properties.DriverName,null);
                    // The port's registry entry is deleted only on RD_OK. An RD_REBOOT still
                    // counts as success but leaves the entry in place.
                    if (result.Exit == RDExit.RD_OK)
                    {
                        RemoveWsdPortInRegistry(printer_properties.PortName);
                    }
                    return result.Exit==RDExit.RD_OK||result.Exit==RDExit.RD_REBOOT;

                }
                else if (lower_port.IndexOf("usb") != -1)
                {
                    //search all printers by driver name
                    List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
                    // Collects the printers of the same driver on exactly this port, with
                    // lowercased ports and normalised ids for the container join below.
                    bool hr = iPrinter.EnumPrinter(printer_properties.DriverName,delegate (PRINTER_INFOR _infor)
                    {
                        _infor.PortName = _infor.PortName.ToLower();
                        if (_infor.PortName == lower_port)
                        {
                            _infor.DevIdOrUUID = GetWsdLowerUuid( _infor.DevIdOrUUID);
                            printers.Add(_infor);
                        }
                    });
                    if (!hr)
                    {
                        return false;
                    }

                    List<DEVICE_INFOR> _devices = new List<DEVICE_INFOR>();
                    // Keeps every MI_00 interface node of the enumerated class, with no vid or pid
                    // test, and normalises its container id for the join.
                    Regex reg = new Regex("USB\\\\VID_([^#_&]+)&PID_([^#_&]+)&MI_([^#_&]+)\\\\(([^#&]+&)+)([^#&]+)");

                    hr = iDevice.EnumDevice("{36fc9e60-c465-11cf-8056-444553540000}", delegate (DEVICE_INFOR _infor)
                    {

                        if (_infor.InstanceId.IndexOf("USB") != -1)//是USB接口设备
                        {
                            Match m = reg.Match(_infor.InstanceId);

                            if (m.Success &&  "00".Equals(m.Groups[3].Value))
                            {
                                _infor.ContainerId = GetWsdLowerUuid(_infor.ContainerId);
                                _devices.Add(_infor);
                            }
                        }
                    });

                    if (!hr)
                    {
                        return false;
                    }


                    // A device matches when its container id equals a printer's normalised id. A
                    // device with several printers on this port appears once per printer, and
                    // First takes the earliest pair.
                    var device_matches = from p in printers
                                         join d in _devices
                                         on p.DevIdOrUUID equals d.ContainerId
                                         where p.PortName== lower_port
                                         select d;

                    List<DEVICE_INFOR> matched_devices = device_matches.ToList();

                    if(matched_devices.Any())
                    {
                        DEVICE_INFOR d = matched_devices.First();
                        // RemoveUsbPrinter accepts only '#'-separated ids, so backslashes are
                        // replaced first. For example, "USB\VID_1234&PID_5678&MI_00\7&ab12&0&0000"
                        // becomes "USB#VID_1234&PID_5678&MI_00#7&ab12&0&0000". The driver name is
                        // passed as the device name, and no notify callback is given.
                        d.InstanceId = d.InstanceId.Replace("\\", "#");
                        InstallResult result = RemoveUsbPrinter(iDevice, iPrinter, d.InstanceId, printer_properties.DriverName,d.ContainerId,null,false);
                        return result.Exit == RDExit.RD_OK || result.Exit == RDExit.RD_REBOOT;
                    }
                    else
                    {
                        // Without a matching device, each printer on the port goes through the
                        // port-reset path. True is returned whatever those removals report.
                        foreach (PRINTER_INFOR _infor in printers)
                        {
                            RemovePrinter(iPrinter, _infor.PrinterName, DeviceInstallType.TYPE_USB);
                        }
                        return true;
                    }
                }
                else
                {
                    // A port without "wsd" or "usb" in its name only has its queue deleted,
                    // through RemovePrinter's port-reset path.
                    return RemovePrinter(iPrinter, printerName, DeviceInstallType.Un_Known);
                }
            }
            catch (Exception e)
            {
                // Any exception from the branches above is logged, and the method falls through to
                // return false.
                CsharpLog.HLog.Error(e.StackTrace);
            }


            return false;
        }

        /// <summary>
        /// Deletes the named subkey under the WSD Port monitor's Ports key in HKEY_LOCAL_MACHINE.
        /// Opening for write or deleting can throw, for instance when the subkey is absent or
        /// access is denied. Any exception is logged at info level and swallowed, and the key is
        /// closed in finally either way.
        /// </summary>
        private void RemoveWsdPortInRegistry(string portName)
        {
            Microsoft.Win32.RegistryKey RK = null;
            try
            {
                RK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\WSD Port\Ports", true);
                if (RK != null)
                {
                    RK.DeleteSubKey(portName);
                }
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Info(e.StackTrace);
            }
            finally
            {
                if (RK != null)
                {
                    RK.Close();
                }
            }
        }


        /// <summary>
        /// Produces the lowercase port name used as the join key against lowercased printer
        /// PortName values. WSD types take "WSD" plus five dash-led pieces, so
        /// "WSD-1111-2222-3333-4444-5555" gives "wsd-1111-2222-3333-4444-5555". Other types take
        /// the first "USB" followed by three or more digits: "USBPRINT\X\7&amp;AB&amp;0&amp;USB001"
        /// gives "usb001", because "USBPRINT" has no digits. Both patterns are case-sensitive. No
        /// match returns an empty string, which equals any empty port.
        /// </summary>
        private Func<string, DeviceInstallType, string> _getPortName = delegate (string instance_id, DeviceInstallType _type)
        {
            Regex reg;

            if (_type == DeviceInstallType.TYPE_WSD || _type == DeviceInstallType.TYPE_WSD_DIRECT)
            {
                reg = new Regex("WSD(-[^-]+){5}");
            }
            else
            {
                reg = new Regex("USB[0-9]{3,}");
            }
            
            Match match = reg.Match(instance_id);
            if (match.Success)
            {
                return match.Value.ToLower();
            }
            return "";
        };
    }
}
