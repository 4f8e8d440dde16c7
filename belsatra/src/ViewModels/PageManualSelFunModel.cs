/*
 * Backs the manual-install choice page, where the user picks USB or IP. The choice is held in one
 * SelType field and shown as the two mutually exclusive flags IsUsb and IsIp. NextCommand opens
 * the USB-connect page in WSD mode or the IP-entry page, then records which path was taken. Back
 * and Exit navigate back in or clear the second frame.
 */
using BigDataLibrary;
using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using System;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.ViewModels
{
    public class PageManualSelFunModel : ViewModelBase
    {
      public  enum SelType
        {
            Usb,
            Ip
        }

        /// <summary>
        /// Only assigning true changes the selection; false leaves it as it is. Both flags are
        /// still re-notified so both bindings refresh.
        /// </summary>
        public bool IsUsb {
            get {
                return (type == SelType.Usb);
            }
            set {
                if (value)
                {
                    type = SelType.Usb;
                }
                base.RaisePropertyChanged("IsUsb");
                base.RaisePropertyChanged("IsIp");
            }
        }

        public bool IsIp
        {
            get
            {
                return (type == SelType.Ip);
            }
            set
            {
                if (value)
                {
                    type = SelType.Ip;
                }
                base.RaisePropertyChanged("IsIp");
                base.RaisePropertyChanged("IsUsb");
            }
        }

        /// <summary>
        /// Hidden when MainBridge.RussianVersion is set, visible otherwise.
        /// </summary>
        public Visibility isEnable {
            get {
                return MainBridge.RussianVersion ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// USB stays selected until the user or SetManualType picks another type.
        /// </summary>
        private SelType type = SelType.Usb;

        public PageManualSelFunModel()
            : base()
        {
            NextCommand = new DelegateCommand();
            // Navigates before recording the event, so the page change does not wait on
            // RecordEvent. The lambda is async void, so the command's caller never sees a failure
            // in RecordEvent.
            NextCommand.ExecuteAction = async (o) =>
            {
                HLog.Info($"Use WSD Direct IsUsb?:{IsUsb}");
                if (IsUsb)
                {
                    PageUsbConnect page = new PageUsbConnect();
                    page.SetInstallType(InstallType.WSD);
                    MainBridge.Seccondframe.Content = page;

                    await BigDataProvider.BigDataInstance.RecordEvent("PageManualSelFunPage_USB");
                }
                else
                {
                    PageAddUseIp page = new PageAddUseIp();
                    MainBridge.Seccondframe.Content = page;

                    await BigDataProvider.BigDataInstance.RecordEvent("PageManualSelFunPage_IPADDRESS");
                }
            };
        }

        /// <summary>
        /// Sets the selection directly and raises the notifications for both flags.
        /// </summary>
        public void SetManualType(PageManualSelFunModel.SelType _type)
        {
            type = _type;
            base.RaisePropertyChanged("IsUsb");
            base.RaisePropertyChanged("IsIp");
        }

        public override void Back(object parameter)
        {
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
                MainBridge.Seccondframe.GoBack();
        }

        public override void Exit(object parameter)
        {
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
