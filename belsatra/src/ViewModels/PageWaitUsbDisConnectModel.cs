using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using CommonStylesLib.BaseControls;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the diagnosis page that asks for the printer's USB cable to be unplugged.
    /// </summary>
    public class PageWaitUsbDisConnectModel : ViewModelBase
    {
        /// <summary>
        /// The page shown, set by the page itself.
        /// </summary>
        public TemplatedPage page = null;

        /// <summary>
        /// The model tag of the printer to diagnose, VID_PID (e.g. 302C_1011).
        /// </summary>
        private string type;

        private IDevice device = null;
        private ManualResetEvent ablortEvent = new ManualResetEvent(false);

        public PageWaitUsbDisConnectModel(string type)
        {
            this.type = type;
            NextCommand = new DelegateCommand();
            // The searches block for up to 30 s each, so they run on their own thread and what
            // they show goes through page.Dispatcher.
            NextCommand.ExecuteAction = (o) =>
            {
                new Thread(NextO).Start(o);
            };
        }

        /// <summary>
        /// The device is created once and cached. If the factory returns null, the next call tries
        /// again.
        /// </summary>
        bool CreateDevice()
        {
            if (this.device == null)
            {
                device = BelsaTraGlobal.Install.CreateDevice();
            }

            return this.device != null;
        }

        /// <summary>
        /// The USB device records of this model: a PnP instance id "USB\VID_302C&PID_1011\serial"
        /// gives the tag "302C_1011". With showNotPresent the records of unplugged devices come
        /// too.
        /// </summary>
        private List<USB_PNP_INFOR> SearchModelDevices(bool showNotPresent)
        {
            List<USB_PNP_INFOR> devices = new List<USB_PNP_INFOR>();
            Regex re = new Regex(@"USB\\VID_([^_&]+)&PID_([^_&]+)\\");
            device.SearchUsbInformation((_infor) =>
            {
                Match m = re.Match(_infor.InstanceId);
                if (m.Success && m.Groups[1].Value + "_" + m.Groups[2].Value == type)
                {
                    devices.Add(_infor);
                    HLog.Info(_infor.InstanceId + "\t--\t" + _infor.ContainerId);
                }
                return true;
            }, ablortEvent, 30000, showNotPresent);
            return devices;
        }

        private void NextO(object o)
        {
            try
            {
                HLog.Info("Diag check USB:" + type);
                if (!this.CreateDevice())
                {
                    HLog.Error("create device is error.");
                    return;
                }

                if (SearchModelDevices(false).Count > 0)
                {
                    HLog.Info("usb still plugged in.");
                    ShowMsg("D_MsgTitle", "PageWaitUsbDisConnect_Plugged", "Button_Ok2");
                    return;
                }

                // One entry per device record, each with its own ids; '#' separators, as the
                // diagnosis turns them back into the device id.
                HashSet<InstallInformation> informations = new HashSet<InstallInformation>();
                InstallInformation model = null;
                BelsaTraGlobal.InstallDatas.TryGetValue(type, out model);
                foreach (var item in SearchModelDevices(true))
                {
                    informations.Add(new InstallInformation()
                    {
                        ModelName = model?.ModelName,
                        DeviceName = model?.DeviceName,
                        InstanceId = item.InstanceId.Replace(@"\", "#"),
                        ContainerId = item.ContainerId
                    });
                }

                if (informations.Count == 0)
                {
                    HLog.Info("no device of the model.");
                    ShowMsg("D_MsgTitle", "PageWaitUsbDisConnect_NoDevice", "Button_Ok2");
                    return;
                }

                page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // SetInfor comes before the page is shown: the diagnosis starts when it loads.
                    var diag_page = new PageDiagPrinterProcess();
                    diag_page.SetInfor(informations, InstallType, type);
                    MainBridge.Seccondframe.Content = diag_page;
                }));
            }
            catch (Exception e)
            {
                HLog.Info(e.StackTrace);
            }
        }

        void ShowMsg(string title_id, string msgid, string okid)
        {
            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var prompt = new PromptWindow();
                PopupWindowGlobal.SetDataContent(prompt, title_id, msgid, okid, null);
                prompt.ShowDialog();
            }));
        }
    }
}
