/*
 * Drives the page where the user enters a printer IP address. The next-step command shows a
 * loading overlay and starts a BackgroundWorker. The worker pings the address, asks the device for
 * its WSD plug-and-play info and looks for a matching model and manufacturer in
 * BelsaTraGlobal.InstallDatas. It writes its outcome to the shared errorCode field, and the
 * completion handler hides the overlay and uses that code to show a failure dialog or open the
 * install page with the matched Information. Back and Exit navigate back in or clear the second
 * frame.
 */
using CsharpLog;
using belsatra.ViewModels.Common;
using System;
using CommonStylesLib.CustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;

using System.ComponentModel;
using belsatra.Views;

using belsatra.Models;
using belsatra.Types;
using belsatra.Models.Interfaces.Types;
using System.Linq;
using belsatra.Views.CustomWindows;
using CommonStylesLib.MsgWindows;

namespace belsatra.ViewModels
{
    public class PageAddUseIpViewModel : ViewModelBase
    {
        #region 窗口标识符变量
        /// <summary>
        /// Bound view model holding the typed address; the worker thread reads its AddressText.
        /// </summary>
        private IpAddressViewModel ipAddressText;

        private Visibility loadingWaitVisibility;

        /// <summary>
        /// A new worker replaces this one on each click of the next-step button.
        /// </summary>
        BackgroundWorker transferinfoworker = null;

        /// <summary>
        /// Shared between worker_DoWork and worker_RunWorkerCompleted: 0 means a supported device
        /// was found, 1 means no reachable WSD printer, and 2 means the device answered but no
        /// install entry matches.
        /// </summary>
        private int errorCode = 0;
        #endregion

        public PageAddUseIpViewModel()
        {
            HLog.Info("PageAddUseIpViewModel");

            ipAddressText = new IpAddressViewModel();
            // The overlay starts hidden and is shown only while a lookup runs.
            LoadingWaitVisibility = Visibility.Hidden;
            this.NextStep_BtnCommand = new DelegateCommand();
            // No CanExecuteFunc is set, so the command can always execute.
            this.NextStep_BtnCommand.ExecuteAction = NextStep;
        }

        #region 属性
        /// <summary>
        /// 返回ip地址
        /// </summary>
        public IpAddressViewModel IpAddressText
        {
            set
            {
                ipAddressText = value;
                RaisePropertyChanged("IpAddressText");
            }
            get
            {
                return ipAddressText;
            }
        }

        /// <summary>
        /// 加载时的loading界面
        /// </summary>
        public Visibility LoadingWaitVisibility
        {
            set
            {
                loadingWaitVisibility = value;
                RaisePropertyChanged("LoadingWaitVisibility");
            }
            get
            {
                return loadingWaitVisibility;
            }
        }
        #endregion

        public override void Back(object parameter)
        {
            // Sets MainBridge.AllowBack before navigating; GoBack runs only when the frame has
            // back history.
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
                MainBridge.Seccondframe.GoBack();
        }

        /// <summary>
        /// 下一步按钮command
        /// </summary>
        public DelegateCommand NextStep_BtnCommand { set; get; }

        /// <summary>
        /// 下一步按钮Action
        /// </summary>
        /// <param name="parameter"></param>
        private void NextStep(Object parameter)
        {
            HLog.Info("Click NextStep Btn");
            
            HLog.InfoFormatted("printer ip address: {0}", ipAddressText.AddressText);
            // Reset before every run so a code left by an earlier attempt cannot decide this
            // result.
            errorCode = 0;
            // Stays visible until worker_RunWorkerCompleted hides it.
            ShowLoading(true);
            transferinfoworker = new BackgroundWorker();
            transferinfoworker.WorkerSupportsCancellation = true;
            transferinfoworker.WorkerReportsProgress = true;
            transferinfoworker.DoWork += new DoWorkEventHandler(worker_DoWork);   //添加处理程序
            transferinfoworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised through the
            // synchronization context the worker started on, which is why the dialogs and
            // navigation are placed there.
            transferinfoworker.RunWorkerAsync();   //开始异步操作
        }

        private void ShowLoading(bool show)
        {
            if (show)
            {
                LoadingWaitVisibility = Visibility.Visible;
            }
            else
            {
                LoadingWaitVisibility = Visibility.Hidden;
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            HLog.Info("worker_DoWork");
            // Ping blocks for up to 4 s. An unreachable address sets code 1 without querying the
            // device.
            if (Ping(ipAddressText.AddressText))
            {
                var pnpinfo = new WSD_PNP_INFOR_1();
                // A null device cannot be queried, so it is reported like an unreachable printer
                // (code 1).
                var device = BelsaTraGlobal.Install.CreateDevice();
                if(device == null)
                {
                    HLog.Info("device is null.");
                    errorCode = 1;
                }
                else
                {
                    // Fills pnpinfo by reference with the model name, manufacturer and global
                    // identity used by the match below.
                    device.GetWsdPnpInfor1(ipAddressText.AddressText, ref pnpinfo);

                    if (pnpinfo == null)
                    {
                        errorCode = 1;
                    }

                    // An entry counts as supported only when both ModelName and Manufacturer
                    // compare equal with String.Equals, which is case-sensitive.
                    var matches = BelsaTraGlobal.InstallDatas.Where(a => a.Value.ModelName.Equals(pnpinfo.ModelName) && a.Value.Manufacturer.Equals(pnpinfo.Manufacturer));

                    if (matches.Any())
                    {
                        errorCode = 0;
                        // When several entries match, the first in enumeration order is used. It
                        // is stamped with this device's GlobalIdentity and the typed IP so the
                        // install page targets this printer.
                        Information = matches.ElementAt(0).Value;
                        Information.GlobalIdentity = pnpinfo.GlobalIdentity;
                        Information.Ip = ipAddressText.AddressText;
                        HLog.Info("It's supported device");
                    }
                    else
                    {
                        errorCode = 2;
                    }
                }
            }
            else
            {
                HLog.Info("ping false");
                errorCode = 1;
            }
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HLog.Info("worker_RunWorkerCompleted");
            ShowLoading(false);
            // A worker that threw set no code of its own, so it is reported as no printer found.
            if (e.Error != null)
            {
                HLog.Error(e.Error.StackTrace);
                errorCode = 1;
            }
            // Any code other than 1 or 2, including 0, takes the success path.
            switch (errorCode)
            {
                case 1:
                    HLog.Info("No wsd printer");
                    // Code 1: passes the no-WSD-printer title and button resources, with an empty
                    // message, to MsgWindowManager.createWindowM, then shows FindWsdFailed
                    // modally.
                    var window = new FindWsdFailed();
                    var title = (String)Application.Current.Resources["D_MsgTitle_NoWsdPrinter"];
                    var message = "";
                    var buton = (String)Application.Current.Resources["Btn_Know"];
                    CommonStylesLib.Common.MsgWindowManager.createWindowM(title, message, buton, null);
                    window.ShowDialog();
                    break;
                case 2:
                    HLog.Info("No support device");
                    // Code 2: shows a modal tip that the device is unsupported, and the user stays
                    // on this page.
                    var messagedlg = new PromptWindow();
                    PopupWindowGlobal.SetDataContent(messagedlg, "Windows_Tip", "D_Msg_UnsupportedDev", "Btn_Know", null);
                    messagedlg.ShowDialog();
                    break;
                default:
                    HLog.Info("Manual IP Succeed");
                    // Success: replaces the frame content with the install-process page and gives
                    // it the matched Information, marked as a direct WSD install.
                    var page = new PageAddPrinterProcess();
                    MainBridge.Seccondframe.Content = page;
                    Information.IsWsdDirect = true;
                    page.SetInfor(Information, InstallType.WSD);
                    break;
            }
        }

        /// <summary>
        /// Sends one ICMP echo with a 4000 ms timeout and an 8-byte ASCII payload, and returns true
        /// only for IPStatus.Success. Any exception from creating or sending the ping is logged and
        /// gives false.
        /// </summary>
        private bool Ping(string ip)
        {
            bool bret = false;
            try
            {
                using Ping pingSender = new Ping();
                PingOptions options = new PingOptions();
                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;
                string data = "TestData";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                int timeout = 4000;
                PingReply reply = pingSender.Send(ip, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                {
                    bret = true;
                }
                else
                {
                    bret = false;
                }
            }
            catch(Exception ex)
            {
                string LogStr = string.Format("Ping failed: {0}", ex.StackTrace.ToString());
                HLog.Error(LogStr);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// 退出安装
        /// </summary>
        public override void Exit(Object parameter)
        {
            // Only an explicit OK, where ShowDialog returns true, clears the frame. Cancel or
            // closing the window returns false or null and keeps the page.
            var dialogWindow = new PromptWindow();
            PopupWindowGlobal.SetDataContent(dialogWindow, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
            bool? ret = dialogWindow.ShowDialog();
            if (ret == true)
            {
                MainBridge.Seccondframe.Content = null;
            }
        }
    }
}
