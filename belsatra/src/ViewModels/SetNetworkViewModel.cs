/*
 * Drives the screen where the user picks a network connection type before moving on. The
 * constructor sets the default type through NetworkType, whose setter also refreshes ButtonStr,
 * and it wires Back, NextStep and Exit into their commands. NextStep puts a new PageUsbConnect
 * into MainBridge.Seccondframe with a wired or distribution-network install type, then records the
 * choice as an event. Back and Exit also act on that shared frame.
 */
using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Models;
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using BigDataLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.ViewModels
{
    public class SetNetworkViewModel : NotificationObject
    {
        private string printerType;

        private String _networkType;

        private string _ButtonStr;

        public String PrinterType
        {
            get => printerType;
            set
            {
                if (printerType != value)
                {
                    printerType = value;
                    this.RaisePropertyChanged(nameof(PrinterType));
                } 
            }
        }

        public string NetworkType 
        {
            get { return _networkType; }
            set
            {
                this._networkType = value;
                RaisePropertyChanged("NetworkType");
                // Each assignment updates ButtonStr too: "app" gives "Primary", and any other
                // value, null included, gives the localized Next text.
                this.subTypeClickedCmd(_networkType);
            }
        }

        /// <summary>
        /// True unless MainBridge.RussianVersion is set, so the option is disabled in the Russian
        /// build.
        /// </summary>
        public bool isEnable
        {
            get
            {
                return !MainBridge.RussianVersion;
            }
        }


        /// <summary>
        /// Back按钮点击
        /// </summary>
        public DelegateCommand AddPrinter_BackCommand { get; set; }

        private void Back(object parameter)
        {
            // AllowBack is set even when the frame has no back entry and no navigation happens.
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
            {
                MainBridge.Seccondframe.GoBack();
            }
        }

        /// <summary>
        /// 下一步点击
        /// </summary>
        public DelegateCommand NextStep_BtnCommand { get; set; }
        private async void NextStep(object parameter)
        {
            HLog.Info($"NextStep NetworkType: {NetworkType}");
            // Only the exact string "wired" selects Wired; "wireless", "app", null or anything
            // else falls through to DistributionNetwork.
            if (this.NetworkType == "wired")
            {
                PageUsbConnect mPageUsbConnect = new PageUsbConnect();
                mPageUsbConnect.SetInstallType(Types.InstallType.Wired);
                MainBridge.Seccondframe.Content = mPageUsbConnect;
            }
            else
            {
                PageUsbConnect mPageUsbConnect = new PageUsbConnect();
                mPageUsbConnect.SetInstallType(Types.InstallType.DistributionNetwork);
                MainBridge.Seccondframe.Content = mPageUsbConnect;
            }

            // Runs after the new page is already in the frame, so navigation does not wait on it;
            // the default choice records "SetNetWork:wireless".
            await BigDataProvider.BigDataInstance.RecordEvent($"SetNetWork:{NetworkType}");
        }

        public DelegateCommand ExitCommand { get; set; }

        public void Exit(object parameter)
        {
            PromptWindow pw = new PromptWindow();
            PopupWindowGlobal.SetDataContent(pw, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
            // The frame's content is cleared only when the dialog returns true; cancelling or
            // closing it leaves the current page showing.
            if (pw.ShowDialog() == true)
            {
                MainBridge.Seccondframe.Content = null;
            }
        }

        public string ButtonStr
        {
            get
            {
                return _ButtonStr;
            }
            set
            {
                this._ButtonStr = value;
                this.RaisePropertyChanged("ButtonStr");
            }
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        public DelegateCommand PrinterTypeClickedCmd { get; set; }
        private void subTypeClickedCmd(Object parameter)
        {
            String networkType = parameter as String;

            if (networkType == "app")
            {
                this.ButtonStr = "Primary";
            }
            else
            {
                // If the "Button_Next" key is missing, the indexer yields null and the button text
                // becomes null.
                this.ButtonStr = (String)Application.Current.Resources["Button_Next"];
            }
        }
        public SetNetworkViewModel()
        {
            HLog.Info("SetNetworkViewModel");
            // "rmy" in the Russian build, "lgr" otherwise; the value is fixed once at
            // construction.
            PrinterType = MainBridge.RussianVersion ? "rmy" : "lgr";

            // Assigned through the property rather than the field, so ButtonStr gets its initial
            // Next text here.
            NetworkType = "wireless";

            NextStep_BtnCommand = new DelegateCommand();
            NextStep_BtnCommand.ExecuteAction = new Action<object>(NextStep);

            AddPrinter_BackCommand = new DelegateCommand();
            AddPrinter_BackCommand.ExecuteAction = new Action<object>(Back);

            ExitCommand = new DelegateCommand();
            ExitCommand.ExecuteAction = new Action<object>(Exit);
        }


    }
}
